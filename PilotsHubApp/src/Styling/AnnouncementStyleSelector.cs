/*
 * Returns a fresh ListViewItem style with no setters for every item, whatever the item or its
 * container.
 */
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Data;

namespace PilotsHubApp.Styling
{
    class AnnouncementStyleSelector : StyleSelector
    {
        protected override Style SelectStyleCore(object item, DependencyObject container)
        {
            return new Style( typeof( ListViewItem ) );
        }
    }
}
