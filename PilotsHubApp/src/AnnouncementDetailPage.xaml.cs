/*
 * Shows one PilotAlert that arrives as the navigation parameter. The page logs the selection and
 * builds an AnnouncementsHubViewModel for the alert's type. It fills the view model's list from
 * the frame's session state, then initializes the view model with the item. Title and HTML
 * description are then taken from the view model's SelectedAnnouncement. NavigationHelper is told
 * of every arrival and departure, whether or not the parameter was a PilotAlert.
 */
using PilotContracts.DataContracts;
using PilotsHubApp.Common;
using PilotsHubApp.DataModel;
using PilotsHubApp.DependencyProperties;
using PilotsHubApp.ViewModel.Announcements;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Navigation;

namespace PilotsHubApp
{
    /// <summary>
    /// One announcement or alert: its title, and its description as HTML.
    /// </summary>
    public sealed partial class AnnouncementDetailPage : Page
    {
        private AnnouncementsHubViewModel viewModel;

        private readonly NavigationHelper navigationHelper;

        public AnnouncementDetailPage()
        {
            this.InitializeComponent();

            this.navigationHelper = new NavigationHelper(this);
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // A null parameter or one of any other type skips everything below, so the page gets
            // no view model or DataContext and only the navigation helper is notified.
            var item = e.Parameter as PilotAlert;
            if (item != null)
            {
                AppLogger.LogAnnouncementSelectedEvent(item);

                viewModel = new AnnouncementsHubViewModel(item.Type);
                this.DataContext = viewModel;

                // The hub saved its lists in the frame's session state, alerts apart from
                // announcements.
                var pageState = SuspensionManager.SessionStateForFrame(this.Frame);
                object data;
                // An item of type Alert reads the "Alerts" entry and every other type reads
                // "Announcements". A missing key, or a value that is not an
                // ObservableCollection<PilotAlert>, leaves Announcements as the constructor set
                // it.
                if (pageState.TryGetValue(item.Type == AnnouncementType.Alert ? "Alerts" : "Announcements", out data)
                    && data is ObservableCollection<PilotAlert>)
                {
                    viewModel.Announcements = (ObservableCollection<PilotAlert>)data;
                }

                // The saved list is assigned before this call. The item goes in under
                // NavigationArgument.AnnouncementItem.
                viewModel.Initialize(new Dictionary<string, object>()
                {
                    { NavigationArgument.AnnouncementItem, item }
                });

                // When SelectedAnnouncement is null after Initialize, the title and description
                // controls are left untouched.
                if (viewModel.SelectedAnnouncement != null)
                {
                    AnnouncementTitle.Text = viewModel.SelectedAnnouncement.Title ?? string.Empty;
                    WebViewStringDependency.SetHtmlString(AnnouncementDescription, viewModel.SelectedAnnouncement.Description);
                }
            }

            // Called last, after the view model and DataContext are in place, and on every path
            // through this method.
            this.navigationHelper.OnNavigatedTo(e);
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            this.navigationHelper.OnNavigatedFrom(e);
        }
    }
}
