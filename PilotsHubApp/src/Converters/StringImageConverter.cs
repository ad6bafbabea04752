/*
 * Turns a base64 image string from a binding into a BitmapImage. Blank input or any failure while
 * decoding yields a bundled fallback asset instead, so Convert always returns an image object.
 * Only the forward direction is supported.
 */
using PilotsHubApp.Common;
using System;
using Windows.Storage.Streams;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Media.Imaging;

namespace PilotsHubApp.Converters
{
    public class StringImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            var base64Image = value as string;
            var result = new BitmapImage();

            if (string.IsNullOrWhiteSpace(base64Image))
            {
                result.UriSource = new Uri("ms-appx:///Assets/questfallback.png");
            }
            else
            {
                try
                {
                    // Malformed base64 makes FromBase64String throw, which the catch below turns
                    // into the fallback image.
                    byte[] bytes = System.Convert.FromBase64String(base64Image);

                    // The bytes are copied into an in-memory stream because SetSource takes a
                    // random-access stream, not a byte array.
                    using (var ms = new InMemoryRandomAccessStream())
                    {
                        using (var writer = new DataWriter(ms.GetOutputStreamAt(0)))
                        {
                            writer.WriteBytes(bytes);
                            // The write is waited for before SetSource, so the bitmap reads a fully
                            // populated stream starting from position 0.
                            writer.StoreAsync().AsTask().Wait();
                        }

                        result.SetSource(ms);
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from decoding, writing or SetSource is reported as an error
                    // event and replaced by the fallback image, rather than reaching the binding.
                    TelemetryClient.Instance.LogError(ex);
                    result.UriSource = new Uri("ms-appx:///Assets/questfallback.jpg");
                }
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotSupportedException();
        }
    }
}
