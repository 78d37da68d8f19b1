/*
 * Opens the CryptoTokenKit framework once and keeps its handle so native symbols can be looked up
 * in it.
 */
using System;

namespace ObjCRuntime {
	[BindingImpl (BindingImplOptions.Optimizable)]
	internal static class Libraries {
		public static class CryptoTokenKit {
		   /// <summary>
		   /// Set once by the static initializer when this class is first used; Constants passes it
		   /// to Dlfcn.GetStringConstant.
		   /// </summary>
		   public static readonly IntPtr Handle = Dlfcn.dlopen ("/System/Library/Frameworks/CryptoTokenKit.framework/CryptoTokenKit", 0);
		}
	}
}
