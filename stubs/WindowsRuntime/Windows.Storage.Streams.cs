// Stands in for the Windows Runtime: Windows.Storage.Streams, over a memory stream.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Storage.Streams
{
    public interface IOutputStream : IDisposable
    {
    }

    public interface IRandomAccessStream : IDisposable
    {
        IOutputStream GetOutputStreamAt(ulong position);
    }

    public sealed class InMemoryRandomAccessStream : IRandomAccessStream
    {
        private readonly MemoryStream memory = new MemoryStream();

        public IOutputStream GetOutputStreamAt(ulong position)
        {
            return new MemoryOutputStream(memory, (long)position);
        }

        public void Dispose()
        {
            memory.Dispose();
        }

        internal byte[] ToArray()
        {
            return memory.ToArray();
        }
    }

    /// <summary>Writes into a memory stream from a position; disposing it leaves the memory stream open.</summary>
    internal sealed class MemoryOutputStream : IOutputStream
    {
        private readonly MemoryStream memory;
        private long position;

        public MemoryOutputStream(MemoryStream memory, long position)
        {
            this.memory = memory;
            this.position = position;
        }

        public void Write(byte[] bytes)
        {
            memory.Position = position;
            memory.Write(bytes, 0, bytes.Length);
            position = memory.Position;
        }

        public void Dispose()
        {
        }
    }

    /// <summary>Buffers what is written until StoreAsync writes it to the output stream on the thread pool.</summary>
    public sealed class DataWriter : IDisposable
    {
        private readonly IOutputStream stream;
        private readonly List<byte> buffer = new List<byte>();

        public DataWriter(IOutputStream outputStream)
        {
            stream = outputStream;
        }

        public void WriteBytes(byte[] value)
        {
            buffer.AddRange(value);
        }

        public IAsyncOperation<uint> StoreAsync()
        {
            var bytes = buffer.ToArray();
            buffer.Clear();
            // Only output streams from InMemoryRandomAccessStream receive the bytes. For any other
            // stream the bytes are dropped but still counted, whereas the Windows Runtime
            // DataWriter writes to any output stream.
            return new TaskOperation<uint>(Task.Run(() =>
            {
                (stream as MemoryOutputStream)?.Write(bytes);
                return (uint)bytes.Length;
            }));
        }

        public void Dispose()
        {
            stream?.Dispose();
        }
    }
}
