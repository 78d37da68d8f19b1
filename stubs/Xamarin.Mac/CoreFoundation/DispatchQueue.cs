// A plain stand-in for Apple's API: CoreFoundation's DispatchQueue (Grand Central Dispatch). The main queue
// runs its actions one at a time, in the order they were queued. There is no main thread here: the thread
// that queues an action while no action is running runs it, and every action queued meanwhile, before it
// returns; an action queued while another runs (from inside it, or from another thread) waits its turn.
using System;
using System.Collections.Generic;

namespace CoreFoundation
{
    public class DispatchQueue
    {
        private static readonly DispatchQueue _mainQueue = new DispatchQueue();
        private readonly Queue<Action> _actions = new Queue<Action>();
        private bool _running;

        private DispatchQueue()
        {
        }

        public static DispatchQueue MainQueue => _mainQueue;

        public void DispatchAsync(Action action)
        {
            lock (_actions)
            {
                _actions.Enqueue(action);
                if (_running)
                {
                    return;
                }
                _running = true;
            }
            while (true)
            {
                Action next;
                lock (_actions)
                {
                    if (_actions.Count == 0)
                    {
                        _running = false;
                        return;
                    }
                    next = _actions.Dequeue();
                }
                try
                {
                    next();
                }
                catch
                {
                    // The actions still queued run with the next one that is queued.
                    lock (_actions)
                    {
                        _running = false;
                    }
                    throw;
                }
            }
        }
    }
}
