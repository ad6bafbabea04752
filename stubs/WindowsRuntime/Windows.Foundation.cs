// Stands in for the Windows Runtime: Windows.Foundation.
namespace Windows.Foundation
{
    /// <summary>An asynchronous operation; the stand-in's operations have always finished.</summary>
    public interface IAsyncOperation<TResult>
    {
        TResult GetResults();
    }

    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

    internal sealed class CompletedOperation<TResult> : IAsyncOperation<TResult>
    {
        private readonly TResult result;

        public CompletedOperation(TResult result)
        {
            this.result = result;
        }

        public TResult GetResults()
        {
            return result;
        }
    }
}
