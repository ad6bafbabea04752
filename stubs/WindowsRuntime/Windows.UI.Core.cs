// Stands in for the Windows Runtime: Windows.UI.Core, with the one UI thread the host runs the app on.
using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;

namespace Windows.UI.Core
{
    public delegate void DispatchedHandler();

    public enum CoreDispatcherPriority
    {
        Idle = -2,
        Low = -1,
        Normal = 0,
        High = 1,
    }

    /// <summary>
    /// Only Arrow and Hand exist here; the Windows enum has many more cursor types.
    /// </summary>
    public enum CoreCursorType
    {
        Arrow,
        Hand,
    }

    public sealed class CoreCursor
    {
        public CoreCursor(CoreCursorType type, uint id)
        {
            Type = type;
            Id = id;
        }

        public CoreCursorType Type { get; }

        public uint Id { get; }
    }

    public sealed class CoreWindow
    {
        internal CoreWindow()
        {
        }

        /// <summary>
        /// This value is only stored and no pointer changes shape, whereas on Windows setting it
        /// changes the cursor.
        /// </summary>
        public CoreCursor PointerCursor { get; set; }
    }

    public sealed class CoreDispatcher
    {
        private readonly UIThread thread;

        internal CoreDispatcher(UIThread thread)
        {
            this.thread = thread;
        }

        /// <summary>Runs the handler on the UI thread; the task completes after it ran.</summary>
        public Task RunAsync(CoreDispatcherPriority priority, DispatchedHandler agileCallback)
        {
            var ran = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            // The priority argument is ignored: every handler joins one first-in, first-out queue,
            // whereas the Windows dispatcher runs higher-priority work first and Idle work only
            // when nothing else is waiting.
            thread.Post(state =>
            {
                try
                {
                    agileCallback();
                }
                finally
                {
                    ran.TrySetResult(true);
                }
            }, null);
            return ran.Task;
        }
    }

    /// <summary>
    /// The UI thread: runs the work items of its queue one by one, with itself as the SynchronizationContext,
    /// and hands an exception that escapes a work item to the unhandled-exception callback.
    /// </summary>
    internal sealed class UIThread : SynchronizationContext
    {
        private readonly BlockingCollection<WorkItem> queue = new BlockingCollection<WorkItem>();
        private readonly Action<Exception> unhandled;
        private readonly Thread thread;

        public UIThread(Action<Exception> unhandled)
        {
            this.unhandled = unhandled;
            thread = new Thread(Run) { IsBackground = true, Name = "UI thread" };
            thread.Start();
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            queue.Add(new WorkItem(d, state, null));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == thread)
            {
                d(state);
                return;
            }
            Exception error = null;
            Invoke(() =>
            {
                try
                {
                    d(state);
                }
                catch (Exception e)
                {
                    error = e;
                }
            });
            if (error != null)
            {
                ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }

        /// <summary>Runs the action on the UI thread and waits until it ran (not its continuations).</summary>
        public void Invoke(Action action)
        {
            var done = new ManualResetEventSlim();
            queue.Add(new WorkItem(state => action(), null, done));
            done.Wait();
        }

        private void Run()
        {
            SetSynchronizationContext(this);
            foreach (var item in queue.GetConsumingEnumerable())
            {
                try
                {
                    item.Callback(item.State);
                }
                catch (Exception e)
                {
                    unhandled(e);
                }
                finally
                {
                    item.Done?.Set();
                }
            }
        }

        private sealed class WorkItem
        {
            public WorkItem(SendOrPostCallback callback, object state, ManualResetEventSlim done)
            {
                Callback = callback;
                State = state;
                Done = done;
            }

            public SendOrPostCallback Callback { get; }

            public object State { get; }

            public ManualResetEventSlim Done { get; }
        }
    }
}
