/*
 * Maps a LoadingState to Visible or Collapsed by passing the same value and parameter to
 * LoadingStateToBooleanConverter, so anything that converter turns into false becomes Collapsed.
 */
namespace PilotsHubApp.Common
{
    using System;
    using Windows.UI.Xaml;
    using Windows.UI.Xaml.Data;

    public sealed class LoadingStateToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            var b = new LoadingStateToBooleanConverter();
            var isVisible = (bool)b.Convert(value, targetType, parameter, language);
            return isVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
