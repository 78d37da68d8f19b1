// A plain stand-in for Apple's API: Foundation's NSAppleEventManager and NSAppleEventDescriptor. No Apple
// events arrive here: the manager takes the handler and keeps nothing; a descriptor keeps a string and the
// parameter descriptors it is given, so that a caller can build the event it hands to a handler.
using System.Collections.Generic;
using ObjCRuntime;

namespace Foundation
{
    public enum AEEventClass : uint
    {
        Internet = 0x4755524C, // 'GURL'
    }

    public enum AEEventID : uint
    {
        GetUrl = 0x4755524C, // 'GURL'
    }

    public class NSAppleEventManager : NSObject
    {
        private static readonly NSAppleEventManager _sharedAppleEventManager = new NSAppleEventManager();

        public static NSAppleEventManager SharedAppleEventManager => _sharedAppleEventManager;

        public void SetEventHandler(NSObject handler, Selector handleEventSelector, AEEventClass eventClass, AEEventID eventID)
        {
        }
    }

    public class NSAppleEventDescriptor : NSObject
    {
        private readonly Dictionary<uint, NSAppleEventDescriptor> _params = new Dictionary<uint, NSAppleEventDescriptor>();

        public NSAppleEventDescriptor()
        {
        }

        public static NSAppleEventDescriptor DescriptorWithString(string value)
        {
            return new NSAppleEventDescriptor { StringValue = value };
        }

        public string StringValue { get; private set; }

        public void SetParamDescriptor(NSAppleEventDescriptor descriptor, uint keyword)
        {
            _params[keyword] = descriptor;
        }

        public NSAppleEventDescriptor ParamDescriptorForKeyword(uint keyword)
        {
            return _params.TryGetValue(keyword, out var descriptor) ? descriptor : null;
        }
    }
}
