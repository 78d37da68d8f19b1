// A plain stand-in for Apple's API: Foundation's NSObject and the small Foundation classes that only pass
// through (NSObjectFlag, NSCoder, NSNotification, NSError). No Objective-C object stands behind them.
using System;
using System.Runtime.InteropServices;

namespace Foundation
{
    public class NSObject : IDisposable
    {
        private GCHandle _handle;

        public NSObject()
        {
        }

        // There is no native object here: the handle that is passed in is not kept.
        protected NSObject(IntPtr handle)
        {
        }

        protected NSObject(NSObjectFlag x)
        {
        }

        // The handle of a stand-in object is a weak handle to the object itself, so that
        // ObjCRuntime.Runtime.GetNSObject finds the object again from it.
        public IntPtr Handle
        {
            get
            {
                lock (this)
                {
                    if (!_handle.IsAllocated)
                    {
                        _handle = GCHandle.Alloc(this, GCHandleType.Weak);
                    }
                    return GCHandle.ToIntPtr(_handle);
                }
            }
        }

        public void InvokeOnMainThread(Action action)
        {
            action();
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            lock (this)
            {
                if (_handle.IsAllocated)
                {
                    _handle.Free();
                }
            }
        }
    }

    public class NSObjectFlag
    {
    }

    public class NSCoder : NSObject
    {
    }

    public class NSNotification : NSObject
    {
    }

    public class NSError : NSObject
    {
    }
}
