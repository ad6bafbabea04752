// Stands in for the Windows Runtime: Windows.UI.Xaml.Media.
namespace Windows.UI.Xaml.Media
{
    public sealed class FontFamily
    {
        public FontFamily(string familyName)
        {
            Source = familyName;
        }

        public string Source { get; }
    }

    /// <summary>
    /// Empty in this stub, unlike the platform's Brush, which carries Opacity and transforms.
    /// </summary>
    public class Brush : DependencyObject
    {
    }

    public sealed class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }
    }
}
