/*
 * Turns a LoadingState into a bool for XAML bindings. The converter parameter names the state to
 * test, and an optional "Not" prefix inverts the result. A value that is not a LoadingState, a
 * parameter that is not a string, or an unknown name gives false, and a "Not" prefix does not
 * invert that false.
 */
namespace PilotsHubApp.Common
{
    using System;
    using PilotsHubApp.DataModel;
    using Windows.Foundation;
    using Windows.UI.Xaml.Data;

    public sealed class LoadingStateToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (!(value is LoadingState))
            {
                return false;
            }

            var parameterString = parameter as string;
            if (parameterString == null)
            {
                return false;
            }

            // The prefix check ignores case, but the switch below matches the rest of the name
            // case-sensitively. For example, "notLoading" strips to "Loading" and works, while
            // "NotloAding" reaches the default case and returns false.
            var notValue = parameterString.StartsWith("Not", StringComparison.OrdinalIgnoreCase);
            if (notValue)
            {
                parameterString = parameterString.Remove(0, 3);
            }

            var state = (LoadingState)value;
            switch (parameterString)
            {
                case "None":
                    return (state == LoadingState.None) ^ notValue;
                case "Loading":
                    return (state == LoadingState.Loading) ^ notValue;
                case "NoResults":
                    // Unlike the other cases, NoResults is always false while loading, even when
                    // inverted. So "NotNoResults" gives false for Loading and true for any state
                    // other than Loading or NoResults.
                    return state != LoadingState.Loading && ((state == LoadingState.NoResults) ^ notValue);
                case "Complete":
                    return (state == LoadingState.Complete) ^ notValue;
                case "Error":
                    return (state == LoadingState.Error) ^ notValue;
                case "Loaded":
                    return (state != LoadingState.None && state != LoadingState.Loading) ^ notValue;
                default:
                    return false;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
