// Stands in for the Windows Runtime: Windows.Foundation, and the AsTask bridge of System.
using System;
using System.Threading.Tasks;

namespace Windows.Foundation
{
    /// <summary>An asynchronous operation; GetResults fails until it has finished, as on the platform.</summary>
    public interface IAsyncOperation<TResult>
    {
        TResult GetResults();
    }

    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

    internal sealed class TaskOperation<TResult> : IAsyncOperation<TResult>
    {
        public TaskOperation(Task<TResult> task)
        {
            Task = task;
        }

        internal Task<TResult> Task { get; }

        public TResult GetResults()
        {
            if (!Task.IsCompleted)
            {
                throw new InvalidOperationException("A method was called at an unexpected time.");
            }
            return Task.GetAwaiter().GetResult();
        }
    }
}

namespace System
{
    public static class WindowsRuntimeSystemExtensions
    {
        public static Task<TResult> AsTask<TResult>(this global::Windows.Foundation.IAsyncOperation<TResult> source)
        {
            return ((global::Windows.Foundation.TaskOperation<TResult>)source).Task;
        }
    }
}
