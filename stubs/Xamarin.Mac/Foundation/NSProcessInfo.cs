// A plain stand-in for Apple's API: Foundation's NSProcessInfo, answered from the machine the program runs on.
using System;

namespace Foundation
{
    public class NSProcessInfo : NSObject
    {
        private static readonly NSProcessInfo _processInfo = new NSProcessInfo();

        public static NSProcessInfo ProcessInfo => _processInfo;

        public string HostName => Environment.MachineName;

        public nint OperatingSystem => (nint)(int)Environment.OSVersion.Platform;

        public string OperatingSystemVersionString => Environment.OSVersion.VersionString;

        public NSOperatingSystemVersion OperatingSystemVersion => new NSOperatingSystemVersion { Major = Environment.OSVersion.Version.Major };
    }

    public struct NSOperatingSystemVersion
    {
        public nint Major;
    }
}
