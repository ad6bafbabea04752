using System;
using PilotContracts.DataContracts;
using Windows.UI;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Media;

namespace PilotsHubApp.Helpers
{
    /// <summary>
    /// Gives the stripe beside an announcement the colour of its type: red for alerts, gold for
    /// featured announcements, grey for the others.
    /// </summary>
    public sealed class AnnouncementTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (!(value is AnnouncementType))
            {
                return new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));
            }

            switch ((AnnouncementType)value)
            {
                case AnnouncementType.Alert:
                    return new SolidColorBrush(Color.FromArgb(0xFF, 0xE8, 0x11, 0x23));
                case AnnouncementType.FeaturedAnnouncement:
                    return new SolidColorBrush(Color.FromArgb(0xFF, 0xC9, 0x9A, 0x2E));
                default:
                    return new SolidColorBrush(Color.FromArgb(0xFF, 0x76, 0x76, 0x76));
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
