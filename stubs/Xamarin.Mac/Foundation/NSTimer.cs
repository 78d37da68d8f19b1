// A plain stand-in for Apple's API: Foundation's NSTimer. There is no run loop here: a scheduled timer is
// never fired, and Invalidate has nothing to stop.
using System;

namespace Foundation
{
    public class NSTimer : NSObject
    {
        private NSTimer()
        {
        }

        public static NSTimer CreateRepeatingScheduledTimer(TimeSpan interval, Action<NSTimer> block)
        {
            return new NSTimer();
        }

        public void Invalidate()
        {
        }
    }
}
