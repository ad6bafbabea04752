/*
 * Converts a NetworkStatus to a bool for XAML bindings. The parameter "Connected" or
 * "Disconnected" tests for that status, and a leading "Not", in any letter case, inverts the test.
 */
namespace PilotsHubApp.Common
{
    using System;
    using PilotsHubApp.DataModel;
    using Windows.UI.Xaml.Data;

    public class NetworkStatusToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (!(value is NetworkStatus))
            {
                return false;
            }

            var parameterString = parameter as string;
            if (parameterString == null)
            {
                return false;
            }

            var notValue = parameterString.StartsWith("Not", StringComparison.OrdinalIgnoreCase);
            if (notValue)
            {
                parameterString = parameterString.Remove(0, 3);
            }

            var state = (NetworkStatus)value;
            switch (parameterString)
            {
                case "Disconnected":
                    return (state == NetworkStatus.Disconnected) ^ notValue;
                case "Connected":
                    return (state == NetworkStatus.Connected) ^ notValue;
            }

            // This line is reached for any other name, including a case mismatch such as
            // "connected". Like a value that is not a NetworkStatus or a parameter that is not a
            // string, it gives false, and no "Not" prefix inverts that.
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
