// A plain stand-in for Apple's API: the ObjCRuntime pieces of Xamarin.Mac that the CryptoTokenKit binding
// fragment (004) and 003_macos name. There is no Objective-C runtime and there are no Apple frameworks here:
// no library opens, no constant is found, and no block carries a function or a delegate.
using System;
using Foundation;

namespace ObjCRuntime
{
    public enum BindingImplOptions
    {
        Optimizable,
    }

    public class BindingImplAttribute : Attribute
    {
        public BindingImplAttribute(BindingImplOptions options)
        {
            Options = options;
        }

        public BindingImplOptions Options { get; }
    }

    public class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type t)
        {
            DelegateType = t;
        }

        public Type DelegateType { get; }
    }

    public class UserDelegateTypeAttribute : Attribute
    {
        public UserDelegateTypeAttribute(Type userDelegateType)
        {
            UserDelegateType = userDelegateType;
        }

        public Type UserDelegateType { get; }
    }

    public static class Constants
    {
    }

    public class Selector
    {
        public Selector(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public static class Dlfcn
    {
        public static IntPtr dlopen(string path, int mode)
        {
            return IntPtr.Zero;
        }

        public static NSString GetStringConstant(IntPtr handle, string symbol)
        {
            return null;
        }
    }

    public static class Runtime
    {
        // The object whose Handle this is (the stand-in's handles are weak handles to the objects themselves).
        public static T GetNSObject<T>(IntPtr ptr) where T : NSObject
        {
            if (ptr == IntPtr.Zero)
            {
                return null;
            }
            return System.Runtime.InteropServices.GCHandle.FromIntPtr(ptr).Target as T;
        }
    }

    public struct BlockLiteral
    {
        public object Target => null;

        public T GetDelegateForBlock<T>() where T : Delegate
        {
            return null;
        }
    }

    public abstract class TrampolineBlockBase
    {
        protected unsafe TrampolineBlockBase(BlockLiteral* block)
        {
            BlockPointer = (IntPtr)block;
        }

        protected IntPtr BlockPointer { get; }

        protected static object GetExistingManagedDelegate(IntPtr block)
        {
            return null;
        }
    }
}
