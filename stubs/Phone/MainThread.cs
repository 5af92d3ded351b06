// Stands in for the phone platform: the main thread, one queue that the thread pumping it runs.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;

namespace Dortanex.Mobile.Phone
{
    public class MainThread : SynchronizationContext
    {
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private Thread thread;

        public bool IsInvokeRequired => Thread.CurrentThread != thread;

        public void BeginInvoke(Action action) => queue.Add(action);

        public override void Post(SendOrPostCallback callback, object state) => queue.Add(() => callback(state));

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>
        /// Makes the calling thread the main thread and runs the queue on it, calling afterEach
        /// after each action, until done holds or the timeout passes; says whether done held.
        /// </summary>
        public bool RunUntil(Func<bool> done, TimeSpan timeout, Action afterEach = null)
        {
            Enter();
            var clock = Stopwatch.StartNew();
            while (!done())
            {
                if (clock.Elapsed >= timeout)
                    return false;
                if (queue.TryTake(out var action, 100))
                {
                    action();
                    afterEach?.Invoke();
                }
            }
            return true;
        }

        /// <summary>
        /// Makes the calling thread the main thread, with this as its SynchronizationContext.
        /// </summary>
        public void Enter()
        {
            thread = Thread.CurrentThread;
            SetSynchronizationContext(this);
        }
    }
}
