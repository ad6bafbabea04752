/*
 * A hyperlink button that shows a hand cursor on the app's core window while the pointer is over
 * it, and sets the arrow cursor again when the pointer leaves or the button loses focus.
 */
namespace PilotsHubApp.Common
{
    using Windows.UI.Core;
    using Windows.UI.Xaml;
    using Windows.UI.Xaml.Controls;
    using Windows.UI.Xaml.Input;
    
    public class HandHyperlinkButton : HyperlinkButton
    {
        public HandHyperlinkButton()
        {
            this.PointerEntered += this.HandHyperlinkButton_PointerEntered;
            this.PointerExited += this.HandHyperlinkButton_PointerExited;
            this.LostFocus += this.HandHyperlinkButton_LostFocus;
        }

        /// <summary>
        /// Losing focus also restores the arrow cursor, even if the pointer is still over the
        /// button at that moment.
        /// </summary>
        private void HandHyperlinkButton_LostFocus(object sender, RoutedEventArgs e)
        {
            Window.Current.CoreWindow.PointerCursor = new CoreCursor(CoreCursorType.Arrow, 1);
        }

        private void HandHyperlinkButton_PointerEntered(object sender, PointerRoutedEventArgs e)
        {
            Window.Current.CoreWindow.PointerCursor = new CoreCursor(CoreCursorType.Hand, 1);
        }

        private void HandHyperlinkButton_PointerExited(object sender, PointerRoutedEventArgs e)
        {
            Window.Current.CoreWindow.PointerCursor = new CoreCursor(CoreCursorType.Arrow, 1);
        }
    }
}
