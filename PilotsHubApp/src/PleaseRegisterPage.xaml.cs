using PilotsHubApp.Common;
using PilotsHubApp.DataModel;
using System;
using Windows.ApplicationModel.Resources;
using Windows.System;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace PilotsHubApp
{
    /// <summary>
    /// Shown instead of the hub to a user the service does not know as a registered pilot.
    /// </summary>
    public sealed partial class PleaseRegisterPage : Page
    {
        private readonly ResourceLoader _resourceLoader = ResourceLoader.GetForCurrentView("Resources");

        public PleaseRegisterPage()
        {
            this.InitializeComponent();

            PleaseRegisterHead.Text = _resourceLoader.GetString("PleaseRegisterHead/Text");
            PleaseRegisterText.Text = _resourceLoader.GetString("PleaseRegisterText/Text");
            SignUpLink.Text = _resourceLoader.GetString("SignUpLink/Text");
        }

        private void SignUp_ButtonClick(object sender, RoutedEventArgs e)
        {
            TelemetryClient.Instance.LogSignupButtonClicked();

            // The link comes with the user's settings, so without them there is nothing to open.
            var settings = ApplicationModel.UserIdentityService.UserSettings;
            if (settings != null && !string.IsNullOrWhiteSpace(settings.RegistrationLink))
            {
                var ignore = Launcher.LaunchUriAsync(new Uri(settings.RegistrationLink));
            }
        }
    }
}
