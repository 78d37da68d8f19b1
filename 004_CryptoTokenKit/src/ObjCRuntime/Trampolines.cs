/*
 * Bridges Objective-C blocks and managed delegates in both directions for the callback shapes used
 * here. Each SD class exposes a static Handler that native code can call: it casts the block
 * pointer to a BlockLiteral, takes the managed delegate from Target, converts native handles to
 * managed objects, and invokes it. Each NID class goes the other way: Create wraps a native block
 * pointer as a managed Action or Func whose Invoke turns managed objects back into handles and
 * calls the block's function. The D delegates fix the Cdecl signatures shared by both sides, with
 * the block pointer always as the first argument.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using CoreFoundation;
using CoreGraphics;
using Foundation;
using ObjCRuntime;
namespace ObjCRuntime {
	[BindingImpl (BindingImplOptions.Optimizable)]
	internal static class Trampolines {
		/// <summary>
		/// Native-to-managed entry for blocks whose managed target is an Action taking a
		/// TKSmartCardSlot.
		/// </summary>
		internal static class SDActionArity1V0 {
			[MonoPInvokeCallback (typeof (DActionArity1V0))]
			static unsafe  void Invoke (IntPtr block, IntPtr obj)
			{
				// Target holds the managed delegate; if it is null, the call does nothing.
				var descriptor = (BlockLiteral *) block;
				var del = (Action<CryptoTokenKit.TKSmartCardSlot>) (descriptor->Target);
				if (del != null) {
					// The raw object handle is turned into its managed TKSmartCardSlot wrapper
					// before the delegate runs.
					del (Runtime.GetNSObject<CryptoTokenKit.TKSmartCardSlot> (obj));
				}
			}
			/// <summary>
			/// Holding the delegate in a static readonly field keeps the same instance reachable
			/// for the life of the process.
			/// </summary>
			internal readonly static DActionArity1V0 Handler = Invoke;
		}
		/// <summary>
		/// Native calling shape: the block itself first, then the object handle.
		/// </summary>
		[UnmanagedFunctionPointerAttribute (CallingConvention.Cdecl)]
		[UserDelegateType (typeof (Action<CryptoTokenKit.TKSmartCardSlot>))]
		internal delegate void DActionArity1V0 (IntPtr block, IntPtr obj);
		/// <summary>
		/// Wraps an existing native block so managed code can call it as an Action taking a
		/// TKSmartCardSlot.
		/// </summary>
		internal sealed class NIDActionArity1V0 : TrampolineBlockBase {
			DActionArity1V0 invoker;
			[BindingImpl (BindingImplOptions.Optimizable)]
			public unsafe NIDActionArity1V0 (BlockLiteral* block) : base (block)
			{
				// The invoker is a managed delegate over the block's own native function.
				invoker = block->GetDelegateForBlock<DActionArity1V0> ();
			}
			[Preserve (Conditional = true)]
			[BindingImpl (BindingImplOptions.Optimizable)]
			public static unsafe Action<CryptoTokenKit.TKSmartCardSlot> Create (IntPtr block)
			{
				// A zero block pointer yields null instead of a wrapper.
				if (block == IntPtr.Zero)
					return null;
				// If the block already carries a managed delegate of this exact type, it is
				// returned as is; a mismatch makes the cast null and falls through to a new
				// wrapper.
				var del = TrampolineBlockBase.GetExistingManagedDelegate (block) as Action<CryptoTokenKit.TKSmartCardSlot>;
				return del ?? new Action<CryptoTokenKit.TKSmartCardSlot> (new NIDActionArity1V0 ((BlockLiteral *)block).Invoke);
			}
			[BindingImpl (BindingImplOptions.Optimizable)]
			void Invoke (CryptoTokenKit.TKSmartCardSlot obj)
			{
				// A null managed object is sent to the block as IntPtr.Zero.
				IntPtr objPtr = obj == null ? IntPtr.Zero : obj.Handle;
				// BlockPointer goes first, matching the DActionArity1V0 signature.
				invoker (BlockPointer, objPtr);
			}
		}
		/// <summary>
		/// Same pattern as SDActionArity1V0, with an NSString argument.
		/// </summary>
		internal static class SDActionArity1V1 {
			[MonoPInvokeCallback (typeof (DActionArity1V1))]
			static unsafe  void Invoke (IntPtr block, IntPtr obj)
			{
				var descriptor = (BlockLiteral *) block;
				var del = (Action<NSString>) (descriptor->Target);
				if (del != null) {
					del (Runtime.GetNSObject<NSString> (obj));
				}
			}
			internal readonly static DActionArity1V1 Handler = Invoke;
		}
		[UnmanagedFunctionPointerAttribute (CallingConvention.Cdecl)]
		[UserDelegateType (typeof (Action<NSString>))]
		internal delegate void DActionArity1V1 (IntPtr block, IntPtr obj);
		/// <summary>
		/// Managed wrapper over a native block taking one NSString.
		/// </summary>
		internal sealed class NIDActionArity1V1 : TrampolineBlockBase {
			DActionArity1V1 invoker;
			[BindingImpl (BindingImplOptions.Optimizable)]
			public unsafe NIDActionArity1V1 (BlockLiteral* block) : base (block)
			{
				invoker = block->GetDelegateForBlock<DActionArity1V1> ();
			}
			[Preserve (Conditional = true)]
			[BindingImpl (BindingImplOptions.Optimizable)]
			public static unsafe Action<NSString> Create (IntPtr block)
			{
				if (block == IntPtr.Zero)
					return null;
				var del = TrampolineBlockBase.GetExistingManagedDelegate (block) as Action<NSString>;
				// Same rule: reuse a matching existing delegate, otherwise wrap the block.
				return del ?? new Action<NSString> (new NIDActionArity1V1 ((BlockLiteral *)block).Invoke);
			}
			[BindingImpl (BindingImplOptions.Optimizable)]
			void Invoke (NSString obj)
			{
				IntPtr objPtr = obj == null ? IntPtr.Zero : obj.Handle;
				invoker (BlockPointer, objPtr);
			}
		}
		/// <summary>
		/// Entry for an Action taking a bool and an NSError; the bool crosses as a value and needs
		/// no conversion.
		/// </summary>
		internal static class SDActionArity2V0 {
			[MonoPInvokeCallback (typeof (DActionArity2V0))]
			static unsafe  void Invoke (IntPtr block, bool arg1, IntPtr arg2)
			{
				var descriptor = (BlockLiteral *) block;
				var del = (Action<bool, NSError>) (descriptor->Target);
				if (del != null) {
					// Only the NSError handle goes through GetNSObject.
					del (arg1, Runtime.GetNSObject<NSError> (arg2));
				}
			}
			internal readonly static DActionArity2V0 Handler = Invoke;
		}
		[UnmanagedFunctionPointerAttribute (CallingConvention.Cdecl)]
		[UserDelegateType (typeof (Action<bool, NSError>))]
		internal delegate void DActionArity2V0 (IntPtr block, bool arg1, IntPtr arg2);
		internal sealed class NIDActionArity2V0 : TrampolineBlockBase {
			DActionArity2V0 invoker;
			[BindingImpl (BindingImplOptions.Optimizable)]
			public unsafe NIDActionArity2V0 (BlockLiteral* block) : base (block)
			{
				invoker = block->GetDelegateForBlock<DActionArity2V0> ();
			}
			[Preserve (Conditional = true)]
			[BindingImpl (BindingImplOptions.Optimizable)]
			public static unsafe Action<bool, NSError> Create (IntPtr block)
			{
				if (block == IntPtr.Zero)
					return null;
				var del = TrampolineBlockBase.GetExistingManagedDelegate (block) as Action<bool, NSError>;
				// Reuse a matching existing delegate, or build a new wrapper around the block.
				return del ?? new Action<bool, NSError> (new NIDActionArity2V0 ((BlockLiteral *)block).Invoke);
			}
			[BindingImpl (BindingImplOptions.Optimizable)]
			void Invoke (bool arg1, NSError arg2)
			{
				// The bool is passed through unchanged, and a null error becomes IntPtr.Zero.
				IntPtr arg2Ptr = arg2 == null ? IntPtr.Zero : arg2.Handle;
				invoker (BlockPointer, arg1, arg2Ptr);
			}
		}
		/// <summary>
		/// Entry for an Action taking NSData and NSError, each passed as its own handle.
		/// </summary>
		internal static class SDActionArity2V1 {
			[MonoPInvokeCallback (typeof (DActionArity2V1))]
			static unsafe  void Invoke (IntPtr block, IntPtr arg1, IntPtr arg2)
			{
				var descriptor = (BlockLiteral *) block;
				var del = (Action<NSData, NSError>) (descriptor->Target);
				if (del != null) {
					// Each handle is converted separately, so either argument can be absent on its
					// own.
					del (Runtime.GetNSObject<NSData> (arg1), Runtime.GetNSObject<NSError> (arg2));
				}
			}
			internal readonly static DActionArity2V1 Handler = Invoke;
		}
		[UnmanagedFunctionPointerAttribute (CallingConvention.Cdecl)]
		[UserDelegateType (typeof (Action<NSData, NSError>))]
		internal delegate void DActionArity2V1 (IntPtr block, IntPtr arg1, IntPtr arg2);
		internal sealed class NIDActionArity2V1 : TrampolineBlockBase {
			DActionArity2V1 invoker;
			[BindingImpl (BindingImplOptions.Optimizable)]
			public unsafe NIDActionArity2V1 (BlockLiteral* block) : base (block)
			{
				invoker = block->GetDelegateForBlock<DActionArity2V1> ();
			}
			[Preserve (Conditional = true)]
			[BindingImpl (BindingImplOptions.Optimizable)]
			public static unsafe Action<NSData, NSError> Create (IntPtr block)
			{
				if (block == IntPtr.Zero)
					return null;
				var del = TrampolineBlockBase.GetExistingManagedDelegate (block) as Action<NSData, NSError>;
				return del ?? new Action<NSData, NSError> (new NIDActionArity2V1 ((BlockLiteral *)block).Invoke);
			}
			[BindingImpl (BindingImplOptions.Optimizable)]
			void Invoke (NSData arg1, NSError arg2)
			{
				// Each null argument is mapped to IntPtr.Zero on its own.
				IntPtr arg1Ptr = arg1 == null ? IntPtr.Zero : arg1.Handle;
				IntPtr arg2Ptr = arg2 == null ? IntPtr.Zero : arg2.Handle;
				invoker (BlockPointer, arg1Ptr, arg2Ptr);
			}
		}
		/// <summary>
		/// Entry for an Action taking NSData, a UInt16 and NSError; the UInt16 sits between the two
		/// handles.
		/// </summary>
		internal static class SDActionArity3V0 {
			[MonoPInvokeCallback (typeof (DActionArity3V0))]
			static unsafe  void Invoke (IntPtr block, IntPtr arg1, UInt16 arg2, IntPtr arg3)
			{
				var descriptor = (BlockLiteral *) block;
				var del = (Action<NSData, UInt16, NSError>) (descriptor->Target);
				if (del != null) {
					// Only the first and third arguments are object handles to convert.
					del (Runtime.GetNSObject<NSData> (arg1), arg2, Runtime.GetNSObject<NSError> (arg3));
				}
			}
			internal readonly static DActionArity3V0 Handler = Invoke;
		}
		[UnmanagedFunctionPointerAttribute (CallingConvention.Cdecl)]
		[UserDelegateType (typeof (Action<NSData, UInt16, NSError>))]
		internal delegate void DActionArity3V0 (IntPtr block, IntPtr arg1, UInt16 arg2, IntPtr arg3);
		internal sealed class NIDActionArity3V0 : TrampolineBlockBase {
			DActionArity3V0 invoker;
			[BindingImpl (BindingImplOptions.Optimizable)]
			public unsafe NIDActionArity3V0 (BlockLiteral* block) : base (block)
			{
				invoker = block->GetDelegateForBlock<DActionArity3V0> ();
			}
			[Preserve (Conditional = true)]
			[BindingImpl (BindingImplOptions.Optimizable)]
			public static unsafe Action<NSData, UInt16, NSError> Create (IntPtr block)
			{
				if (block == IntPtr.Zero)
					return null;
				var del = TrampolineBlockBase.GetExistingManagedDelegate (block) as Action<NSData, UInt16, NSError>;
				// Same reuse-or-wrap rule, for the three-argument shape.
				return del ?? new Action<NSData, UInt16, NSError> (new NIDActionArity3V0 ((BlockLiteral *)block).Invoke);
			}
			[BindingImpl (BindingImplOptions.Optimizable)]
			void Invoke (NSData arg1, UInt16 arg2, NSError arg3)
			{
				IntPtr arg1Ptr = arg1 == null ? IntPtr.Zero : arg1.Handle;
				IntPtr arg3Ptr = arg3 == null ? IntPtr.Zero : arg3.Handle;
				// arg2 is a value and keeps its middle position in the native call.
				invoker (BlockPointer, arg1Ptr, arg2, arg3Ptr);
			}
		}
		/// <summary>
		/// Entry for a Func returning int; the block takes no arguments besides itself.
		/// </summary>
		internal static class SDFuncArity1V0 {
			[MonoPInvokeCallback (typeof (DFuncArity1V0))]
			static unsafe  int Invoke (IntPtr block)
			{
				var descriptor = (BlockLiteral *) block;
				var del = (Func<int>) (descriptor->Target);
				// The managed delegate's int result is returned straight to the native caller.
				return del ();
			}
			internal readonly static DFuncArity1V0 Handler = Invoke;
		}
		[UnmanagedFunctionPointerAttribute (CallingConvention.Cdecl)]
		[UserDelegateType (typeof (Func<int>))]
		internal delegate int DFuncArity1V0 (IntPtr block);
		internal sealed class NIDFuncArity1V0 : TrampolineBlockBase {
			DFuncArity1V0 invoker;
			[BindingImpl (BindingImplOptions.Optimizable)]
			public unsafe NIDFuncArity1V0 (BlockLiteral* block) : base (block)
			{
				invoker = block->GetDelegateForBlock<DFuncArity1V0> ();
			}
			[Preserve (Conditional = true)]
			[BindingImpl (BindingImplOptions.Optimizable)]
			public static unsafe Func<int> Create (IntPtr block)
			{
				if (block == IntPtr.Zero)
					return null;
				var del = TrampolineBlockBase.GetExistingManagedDelegate (block) as Func<int>;
				// Reuse a matching existing Func, or wrap the block in a new one.
				return del ?? new Func<int> (new NIDFuncArity1V0 ((BlockLiteral *)block).Invoke);
			}
			[BindingImpl (BindingImplOptions.Optimizable)]
			int Invoke ()
			{
				// The block's own function computes the int that is returned.
				return invoker (BlockPointer);
			}
		}
	}
}
