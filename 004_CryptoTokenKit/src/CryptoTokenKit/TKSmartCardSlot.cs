using System;
using Foundation;
using ObjCRuntime;
namespace CryptoTokenKit {
	// The binding class of the smart card slot; the trampolines of this fragment hand it to and from native blocks
	// (Runtime.GetNSObject<TKSmartCardSlot> and its Handle). Nothing else of it is bound here.
	[Register ("TKSmartCardSlot", true)]
	public class TKSmartCardSlot : NSObject {
		protected internal TKSmartCardSlot (IntPtr handle) : base (handle)
		{
		}
	}
}
