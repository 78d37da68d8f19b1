/*
 * Exposes the CryptoTokenKit error-domain string, reading the native constant on first access and
 * caching it afterwards.
 */
using ObjCRuntime;
using Foundation;
namespace CryptoTokenKit {
	public static class Constants {
		static NSString _TKErrorDomain;
		[Field ("TKErrorDomain", "/System/Library/Frameworks/CryptoTokenKit.framework/CryptoTokenKit")]
		public static NSString TKErrorDomain {
			get {
				// The lookup repeats on later reads only while the cached value is still null.
				if (_TKErrorDomain == null)
					_TKErrorDomain = Dlfcn.GetStringConstant (Libraries.CryptoTokenKit.Handle, "TKErrorDomain");
				return _TKErrorDomain;
			}
		}
	}
}
