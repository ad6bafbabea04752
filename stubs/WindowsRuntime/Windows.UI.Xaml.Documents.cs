// Stands in for the Windows Runtime: Windows.UI.Xaml.Documents.
using Windows.UI.Xaml.Media;

namespace Windows.UI.Xaml.Documents
{
    public sealed class Run : DependencyObject
    {
        public string Text { get; set; }

        public FontFamily FontFamily { get; set; }
    }
}
