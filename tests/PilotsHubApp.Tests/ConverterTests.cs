/*
 * Calls the XAML value converters directly, with the arguments a binding would pass: a value, a
 * target type, a string parameter and a language. The cases cover the parameter forms, including a
 * "Not" prefix that inverts the named state, and values of the wrong enum type. They also cover
 * image strings that need a fallback asset and the brush chosen for each announcement type.
 */
using System.Linq;
using PilotContracts.DataContracts;
using PilotsHubApp.Common;
using PilotsHubApp.Converters;
using PilotsHubApp.DataModel;
using PilotsHubApp.Helpers;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Imaging;
using Xunit;

namespace PilotsHubApp.Tests
{
    /// <summary>
    /// The converters the pages bind their loading, network, visibility, image and stripe to.
    /// </summary>
    public class ConverterTests
    {
        /// <summary>
        /// The expected results include these cases: Error counts as "Loaded", Complete counts as
        /// "NotNoResults", and a NetworkStatus value gives false whatever the parameter.
        /// </summary>
        [Theory]
        [InlineData(LoadingState.Loading, "Loading", true)]
        [InlineData(LoadingState.Loading, "NotLoading", false)]
        [InlineData(LoadingState.Error, "Loaded", true)]
        [InlineData(LoadingState.Loading, "Loaded", false)]
        [InlineData(LoadingState.Complete, "NotNoResults", true)]
        [InlineData(LoadingState.Loading, "NotNoResults", false)]
        [InlineData(LoadingState.Complete, "NotComplet", false)]
        [InlineData(NetworkStatus.Connected, "NotComplete", false)]
        public void LoadingStateToBoolean(object value, string parameter, bool expected)
        {
            // Convert returns an object, so the comparison needs a boxed bool.
            Assert.Equal(expected, new LoadingStateToBooleanConverter().Convert(value, typeof(bool), parameter, "en-US"));
        }

        /// <summary>
        /// Follows the same pattern for NetworkStatus; a LoadingState value is expected to give
        /// false.
        /// </summary>
        [Theory]
        [InlineData(NetworkStatus.Connected, "Connected", true)]
        [InlineData(NetworkStatus.Disconnected, "NotConnected", true)]
        [InlineData(NetworkStatus.Unknown, "NotUnknown", false)]
        [InlineData(LoadingState.Complete, "NotConnected", false)]
        public void NetworkStatusToBoolean(object value, string parameter, bool expected)
        {
            Assert.Equal(expected, new NetworkStatusToBooleanConverter().Convert(value, typeof(bool), parameter, "en-US"));
        }

        /// <summary>
        /// With "Invert", the bool false gives Visible. The string "false" with "Invert" is
        /// expected to give Collapsed instead.
        /// </summary>
        [Theory]
        [InlineData(true, null, Visibility.Visible)]
        [InlineData(false, null, Visibility.Collapsed)]
        [InlineData(false, "Invert", Visibility.Visible)]
        [InlineData("false", "Invert", Visibility.Collapsed)]
        public void BooleanToVisibility(object value, string parameter, Visibility expected)
        {
            Assert.Equal(expected, new BooleanToVisibilityConverter().Convert(value, typeof(Visibility), parameter, "en-US"));
        }

        /// <summary>
        /// A blank string and an undecodable string are expected to fall back to the asset uris
        /// given. A decodable data string is expected to give an image with no UriSource.
        /// </summary>
        [Theory]
        [InlineData(" ", "ms-appx:///Assets/questfallback.png")]
        [InlineData("not an image!", "ms-appx:///Assets/questfallback.jpg")]
        [InlineData("iVBORw0KGgo=", null)]
        public void StringImage_FallsBackForBlankAndBadData(string value, string fallback)
        {
            // The cast requires every case to return a BitmapImage, including the fallbacks.
            var image = (BitmapImage)new StringImageConverter().Convert(value, typeof(object), null, "en-US");

            Assert.Equal(fallback, image.UriSource?.ToString());
        }

        [Fact]
        public void AnnouncementType_GivesEachTypeABrushOfItsOwnColour()
        {
            var converter = new AnnouncementTypeConverter();

            var colours = new[] { AnnouncementType.Alert, AnnouncementType.FeaturedAnnouncement, AnnouncementType.Announcement }
                .Select(type => ((SolidColorBrush)converter.Convert(type, typeof(Brush), null, "en-US")).Color)
                .ToArray();

            // Alpha 0xFF means each brush is fully opaque. Three distinct colours are required for
            // the three types.
            Assert.All(colours, colour => Assert.Equal(0xFF, colour.A));
            Assert.Equal(3, colours.Distinct().Count());
        }
    }
}
