// Stands in for the Windows Runtime: Windows.UI.Xaml.Media.Imaging (nothing is decoded or drawn).
using System;
using Windows.Storage.Streams;

namespace Windows.UI.Xaml.Media.Imaging
{
    public sealed class BitmapImage : DependencyObject
    {
        private byte[] source;

        public Uri UriSource { get; set; }

        /// <summary>Keeps the bytes of the stream.</summary>
        public void SetSource(IRandomAccessStream streamSource)
        {
            if (streamSource == null)
            {
                throw new ArgumentNullException(nameof(streamSource));
            }
            source = (streamSource as InMemoryRandomAccessStream)?.ToArray();
        }
    }
}
