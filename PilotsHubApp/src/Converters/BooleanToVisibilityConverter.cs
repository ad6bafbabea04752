/*
 * Maps booleans to XAML Visibility and back, with an optional "Invert" parameter that reverses the
 * forward mapping.
 */
using System;

namespace PilotsHubApp.Converters
{
    public sealed class BooleanToVisibilityConverter : Windows.UI.Xaml.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            bool invert = parameter != null && parameter.ToString().Equals("Invert");
            // XOR applies the inversion: true with Invert gives Collapsed, false with Invert gives
            // Visible, and a non-bool value always gives Collapsed.
            return ((value is bool && (invert ^ (bool)value)) ? Windows.UI.Xaml.Visibility.Visible : Windows.UI.Xaml.Visibility.Collapsed);
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return (value is Windows.UI.Xaml.Visibility && (Windows.UI.Xaml.Visibility)value == Windows.UI.Xaml.Visibility.Visible);
        }
    }
}
