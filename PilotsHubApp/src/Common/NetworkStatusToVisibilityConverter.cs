/*
 * Maps a NetworkStatus to Visible or Collapsed through NetworkStatusToBooleanConverter with the
 * same parameter. For example, "NotConnected" shows an element only while the network is not
 * connected.
 */
namespace PilotsHubApp.Common
{
    using System;
    using Windows.UI.Xaml;
    using Windows.UI.Xaml.Data;

    internal class NetworkStatusToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            var b = new NetworkStatusToBooleanConverter();
            var isVisible = (bool)b.Convert(value, targetType, parameter, language);
            return isVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
