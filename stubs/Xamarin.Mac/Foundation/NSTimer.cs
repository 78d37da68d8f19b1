// A plain stand-in for Apple's API: Foundation's NSTimer. There is no run loop here: a scheduled timer runs its
// block every interval on the main queue (DispatchQueue.MainQueue), until Invalidate is called.
using System;
using System.Threading;
using CoreFoundation;

namespace Foundation
{
    public class NSTimer : NSObject
    {
        private Timer _timer;
        private volatile bool _invalidated;

        private NSTimer()
        {
        }

        public static NSTimer CreateRepeatingScheduledTimer(TimeSpan interval, Action<NSTimer> block)
        {
            var nsTimer = new NSTimer();
            nsTimer._timer = new Timer(state => DispatchQueue.MainQueue.DispatchAsync(() =>
            {
                if (!nsTimer._invalidated)
                {
                    block(nsTimer);
                }
            }), null, interval, interval);
            return nsTimer;
        }

        public void Invalidate()
        {
            _invalidated = true;
            _timer?.Dispose();
        }
    }
}
