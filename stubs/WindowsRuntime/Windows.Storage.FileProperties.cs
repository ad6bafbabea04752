// Stands in for the Windows Runtime: Windows.Storage.FileProperties.
namespace Windows.Storage.FileProperties
{
    public sealed class BasicProperties
    {
        internal BasicProperties(ulong size)
        {
            Size = size;
        }

        /// <summary>The file's size in bytes.</summary>
        public ulong Size { get; }
    }
}
