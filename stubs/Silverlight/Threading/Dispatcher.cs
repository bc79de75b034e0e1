// Plain stand-in for the Silverlight runtime: the UI thread's dispatcher queue, its SynchronizationContext and timers.
using System.Collections.Generic;
using System.Threading;

namespace System.Windows.Threading
{
    public sealed class Dispatcher
    {
        private static readonly object StartLock = new object();
        private static Dispatcher main;

        private readonly object sync = new object();
        private readonly Queue<DispatcherOperation> queue = new Queue<DispatcherOperation>();
        private readonly Thread thread;
        private int pending;
        private bool stopped;

        /// <summary>
        /// Silverlight dispatches on the plug-in's UI thread, but this stub starts a dedicated
        /// background thread instead, which does not keep the process alive.
        /// </summary>
        private Dispatcher()
        {
            this.thread = new Thread(this.Loop);
            this.thread.IsBackground = true;
            this.thread.Name = "Silverlight UI thread";
            this.thread.Start();
        }

        // The one UI thread of this load context; started on first use.
        internal static Dispatcher Main
        {
            get
            {
                if (main == null)
                {
                    lock (StartLock)
                    {
                        if (main == null)
                            main = new Dispatcher();
                    }
                }
                return main;
            }
        }

        internal Thread Thread
        {
            get { return this.thread; }
        }

        public bool CheckAccess()
        {
            return Thread.CurrentThread == this.thread;
        }

        public DispatcherOperation BeginInvoke(Action a)
        {
            return this.BeginInvoke((Delegate)a, new object[0]);
        }

        public DispatcherOperation BeginInvoke(Delegate d, params object[] args)
        {
            if (d == null)
                throw new ArgumentNullException("d");
            return this.Enqueue(new DispatcherOperation(d, args, false));
        }

        // Queues a timer tick: ticks are not waited for by WaitIdle.
        internal DispatcherOperation BeginInvokeTick(Action a)
        {
            return this.Enqueue(new DispatcherOperation(a, null, true));
        }

        private DispatcherOperation Enqueue(DispatcherOperation op)
        {
            lock (this.sync)
            {
                // After Shutdown an operation is accepted but dropped: it never runs and pending
                // stays 0, so WaitIdle does not wait for it.
                if (this.stopped)
                    return op;
                this.queue.Enqueue(op);
                if (!op.IsTick)
                    this.pending++;
                Monitor.PulseAll(this.sync);
            }
            return op;
        }

        // Runs the action on the UI thread and waits for it; rethrows what it threw.
        internal void Invoke(Action action)
        {
            if (this.CheckAccess())
            {
                action();
                return;
            }
            Exception failure = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                this.BeginInvoke(new Action(delegate
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        failure = e;
                    }
                    finally
                    {
                        done.Set();
                    }
                }));
                // Silverlight's Dispatcher offers only BeginInvoke. This synchronous wait polls
                // every 100 ms because Shutdown clears the queued action, so done would never be
                // set; the caller gets InvalidOperationException instead.
                while (!done.Wait(100))
                {
                    lock (this.sync)
                    {
                        if (this.stopped)
                            throw new InvalidOperationException("The UI thread has stopped.");
                    }
                }
            }
            if (failure != null)
                Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(failure).Throw();
        }

        // Waits until the queue is empty and nothing runs; on the UI thread, runs the queue inline.
        internal bool WaitIdle(int timeoutMs)
        {
            if (this.CheckAccess())
            {
                DispatcherOperation op;
                while ((op = this.TryDequeue()) != null)
                    this.Execute(op);
                return true;
            }
            DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            lock (this.sync)
            {
                while (this.pending > 0)
                {
                    TimeSpan left = end - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero || this.stopped)
                        return this.pending == 0;
                    Monitor.Wait(this.sync, left);
                }
            }
            return true;
        }

        internal void Shutdown()
        {
            lock (this.sync)
            {
                this.stopped = true;
                this.queue.Clear();
                this.pending = 0;
                Monitor.PulseAll(this.sync);
            }
        }

        private DispatcherOperation TryDequeue()
        {
            lock (this.sync)
            {
                return this.queue.Count > 0 ? this.queue.Dequeue() : null;
            }
        }

        private void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(this));
            while (true)
            {
                DispatcherOperation op;
                lock (this.sync)
                {
                    while (this.queue.Count == 0 && !this.stopped)
                        Monitor.Wait(this.sync);
                    if (this.stopped)
                        return;
                    op = this.queue.Dequeue();
                }
                this.Execute(op);
            }
        }

        private void Execute(DispatcherOperation op)
        {
            try
            {
                op.Run();
            }
            catch (Exception e)
            {
                Application.ReportUnhandled(e);
            }
            finally
            {
                if (!op.IsTick)
                {
                    lock (this.sync)
                    {
                        if (this.pending > 0)
                            this.pending--;
                        Monitor.PulseAll(this.sync);
                    }
                }
            }
        }
    }

    public sealed class DispatcherOperation
    {
        private readonly Delegate method;
        private readonly object[] args;

        internal DispatcherOperation(Delegate method, object[] args, bool isTick)
        {
            this.method = method;
            this.args = args ?? new object[0];
            this.IsTick = isTick;
        }

        internal bool IsTick { get; private set; }

        internal void Run()
        {
            Action action = this.method as Action;
            if (action != null)
            {
                action();
                return;
            }
            try
            {
                this.method.DynamicInvoke(this.args);
            }
            catch (Reflection.TargetInvocationException e)
            {
                Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }
    }

    // Posts continuations (WebClient completions, awaits) to the UI queue.
    internal sealed class DispatcherSynchronizationContext : SynchronizationContext
    {
        private readonly Dispatcher dispatcher;

        public DispatcherSynchronizationContext(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            this.dispatcher.BeginInvoke(new Action(delegate { d(state); }));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            this.dispatcher.Invoke(delegate { d(state); });
        }

        public override SynchronizationContext CreateCopy()
        {
            return new DispatcherSynchronizationContext(this.dispatcher);
        }
    }

    public class DispatcherTimer
    {
        private Timer timer;
        private TimeSpan interval;
        private int generation;

        public DispatcherTimer()
        {
        }

        public event EventHandler Tick;

        public TimeSpan Interval
        {
            get { return this.interval; }
            set
            {
                this.interval = value;
                if (this.IsEnabled)
                {
                    this.Stop();
                    this.Start();
                }
            }
        }

        public bool IsEnabled { get; private set; }

        public void Start()
        {
            if (this.IsEnabled)
                return;
            this.IsEnabled = true;
            int myGeneration = ++this.generation;
            Dispatcher dispatcher = Dispatcher.Main;
            // The period is fixed at Start, rounded up and clamped to at least 1 ms, so 16.2 ms
            // gives a 17 ms timer, while due keeps the exact interval.
            long ms = Math.Max(1L, (long)Math.Ceiling(this.interval.TotalMilliseconds));
            TimeSpan period = this.interval;
            DateTime due = DateTime.UtcNow + period;
            int queued = 0;
            this.timer = new Timer(delegate
            {
                // A tick never comes before its interval on the clock the program reads (DateTime.Now):
                // Threading.Timer keeps its own coarser clock and may fire a few milliseconds early.
                TimeSpan left;
                while ((left = due - DateTime.UtcNow) > TimeSpan.Zero)
                    Thread.Sleep((int)Math.Ceiling(left.TotalMilliseconds));
                due = DateTime.UtcNow + period;
                // One tick at a time in the queue: a slow UI thread skips ticks instead of piling them up.
                if (Interlocked.CompareExchange(ref queued, 1, 0) != 0)
                    return;
                dispatcher.BeginInvokeTick(delegate
                {
                    queued = 0;
                    // Stop and each restart change generation, so a tick queued before them raises
                    // nothing.
                    if (this.IsEnabled && this.generation == myGeneration && this.Tick != null)
                        this.Tick(this, EventArgs.Empty);
                });
            }, null, ms, ms);
        }

        public void Stop()
        {
            this.IsEnabled = false;
            this.generation++;
            if (this.timer != null)
            {
                this.timer.Dispose();
                this.timer = null;
            }
        }
    }
}
