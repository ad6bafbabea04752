/*
 * Hosts the participation portal in a WebView. The view model is created once in the constructor.
 * On each arrival the page logs the visit and informs NavigationHelper. It then waits for the view
 * model to work out the portal address and navigates the WebView there. The WebView's navigation
 * start and completion events are passed to the view model, completion with its success flag.
 */
using PilotsHubApp.Common;
using PilotsHubApp.DataModel;
using PilotsHubApp.ViewModel.Participation;
using System;
using Windows.ApplicationModel.Resources;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Navigation;

namespace PilotsHubApp
{
    /// <summary>
    /// The participation portal, in a web view.
    /// </summary>
    public sealed partial class ParticipationPage : Page
    {
        private ParticipationPageViewModel viewModel;

        private readonly NavigationHelper navigationHelper;
        private readonly ResourceLoader _resourceLoader = ResourceLoader.GetForCurrentView("Resources");

        public ParticipationPage()
        {
            this.InitializeComponent();

            viewModel = new ParticipationPageViewModel();
            this.DataContext = viewModel;

            // The header text comes from the "Resources" map and is read once, when the page is
            // built.
            ParticipationHead.Text = _resourceLoader.GetString("ParticipationHead/Text");

            this.navigationHelper = new NavigationHelper(this);
        }

        /// <summary>
        /// Nothing awaits this async void method, so the page is shown before the portal address is
        /// known and the WebView stays empty until the await finishes.
        /// </summary>
        protected override async void OnNavigatedTo(NavigationEventArgs e)
        {
            AppLogger.LogNavigationEvent("ParticipationPage");
            this.navigationHelper.OnNavigatedTo(e);

            // The portal's address is known once the configuration has loaded.
            await viewModel.InitParticipationUri();
            // The Uri constructor throws when ParticipationUri is null or is not an absolute
            // address.
            ParticipationView.Navigate(new Uri(viewModel.ParticipationUri));
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            this.navigationHelper.OnNavigatedFrom(e);
        }

        private void ParticipationView_NavigationStarting(WebView sender, WebViewNavigationStartingEventArgs args)
        {
            viewModel.WebViewNavigationStarted();
        }

        private void ParticipationView_NavigationCompleted(WebView sender, WebViewNavigationCompletedEventArgs args)
        {
            viewModel.WebViewNavigationCompleted(args.IsSuccess);
        }
    }
}
