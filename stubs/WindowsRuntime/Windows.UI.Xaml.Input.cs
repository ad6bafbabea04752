// Stands in for the Windows Runtime: Windows.UI.Xaml.Input.
namespace Windows.UI.Xaml.Input
{
    public delegate void TappedEventHandler(object sender, TappedRoutedEventArgs e);

    public delegate void PointerEventHandler(object sender, PointerRoutedEventArgs e);

    public sealed class TappedRoutedEventArgs : RoutedEventArgs
    {
    }

    /// <summary>
    /// Carries no pointer data, unlike Windows.
    /// </summary>
    public sealed class PointerRoutedEventArgs : RoutedEventArgs
    {
        internal PointerRoutedEventArgs()
        {
        }
    }
}
