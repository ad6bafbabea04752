/*
 * Shows a list of either announcements or alerts and opens a detail page for the one the user
 * clicks. The constructor creates the view model, makes it the page's binding source and hooks the
 * NavigationHelper state events. On navigation, the page reads the announcement type from the
 * parameter dictionary, sets the heading to match, and restores any collection cached in the
 * frame's session state. Only after that does it initialize the view model. The LoadState handler
 * also calls Initialize with the navigation parameter.
 */
using PilotContracts.DataContracts;
using PilotsHubApp.Common;
using PilotsHubApp.DataModel;
using PilotsHubApp.ViewModel.Announcements;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using Windows.ApplicationModel.Resources;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;

namespace PilotsHubApp
{
    public sealed partial class AnnouncementsPage : Page
    {
        /// <summary>
        /// Created once per page instance with the Announcement type; a type chosen on navigation
        /// reaches it only through the parameters passed to Initialize.
        /// </summary>
        private AnnouncementsHubViewModel viewModel;
        
        private readonly NavigationHelper navigationHelper;
        private readonly ResourceLoader _resourceLoader = ResourceLoader.GetForCurrentView("Resources");

        public AnnouncementsPage()
        {
            this.InitializeComponent();

            // Setting DataContext here lets the XAML bindings resolve against this view model from
            // the first layout pass.
            viewModel = new AnnouncementsHubViewModel(PilotContracts.DataContracts.AnnouncementType.Announcement);
            this.DataContext = viewModel;

            this.navigationHelper = new NavigationHelper(this);
            this.navigationHelper.LoadState += this.NavigationHelper_LoadState;
            this.navigationHelper.SaveState += this.NavigationHelper_SaveState;
        }

        private void NavigationHelper_SaveState(object sender, SaveStateEventArgs e)
        {
        }

        private void NavigationHelper_LoadState(object sender, PilotsHubApp.Common.LoadStateEventArgs e)
        {
            // A parameter that is not a string-keyed dictionary reaches Initialize as null.
            viewModel.Initialize(e.NavigationParameter as IDictionary<string, Object>);
        }
        
        private void AnnouncementItem_Click(Object sender, ItemClickEventArgs e)
        {
            // Clicked items that are not PilotAlert instances are ignored.
            PilotAlert ann = e.ClickedItem as PilotAlert;
            
            if (ann != null)
            {
                TelemetryClient.Instance.LogAnnouncementClicked(ann.Id);
                // The clicked alert object itself is the navigation parameter for the detail page.
                this.Frame.Navigate(typeof(AnnouncementDetailPage), ann);
            }
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // Stays Announcement when there is no parameter, the parameter is not a dictionary, or
            // the dictionary lacks the type key.
            PilotContracts.DataContracts.AnnouncementType annType = PilotContracts.DataContracts.AnnouncementType.Announcement;
            IDictionary<string, Object> parameters = null;

            if (e.Parameter != null)
            {
                parameters = e.Parameter as IDictionary<string, Object>;

                if (parameters != null && parameters.ContainsKey(NavigationArgument.AnnouncementType))
                {
                    // Unboxing requires the stored value to be exactly this enum type; any other
                    // boxed type throws InvalidCastException.
                    annType = (PilotContracts.DataContracts.AnnouncementType)parameters[NavigationArgument.AnnouncementType];
                }
            }
            
            // Alerts and announcements are cached under separate keys, so each mode restores only
            // its own list.
            var pageState = SuspensionManager.SessionStateForFrame(this.Frame);
            if (pageState != null)
            {
                if (annType == PilotContracts.DataContracts.AnnouncementType.Alert)
                {
                    AppLogger.LogNavigationEvent("AlertsPage");
                    AnnouncementsHead.Text = _resourceLoader.GetString("AlertsHead/Text"); 
                    if (pageState.ContainsKey("Alerts"))
                    {
                        Object data = null;
                        pageState.TryGetValue("Alerts", out data);
                        // A stored value of any other type sets Announcements to null.
                        viewModel.Announcements = data as ObservableCollection<PilotAlert>;
                    }
                }
                else
                {
                    AppLogger.LogNavigationEvent("AnnouncementsPage");
                    AnnouncementsHead.Text = _resourceLoader.GetString("AnnouncementsHead/Text");                
                    if (pageState.ContainsKey("Announcements"))
                    {
                        Object data = null;
                        pageState.TryGetValue("Announcements", out data);
                        viewModel.Announcements = data as ObservableCollection<PilotAlert>;
                    }
                }
            }
            // Runs after the restore so Initialize sees any cached collection already on the view
            // model.
            viewModel.Initialize(parameters);

            this.LoadInternationalFonts();
            // Forwarded last, after the heading text and data have been set.
            this.navigationHelper.OnNavigatedTo(e);
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            this.navigationHelper.OnNavigatedFrom(e);
        }

        /// <summary>
        /// Only the exact culture name "en-US" keeps the XAML font; "en-GB", for example, switches
        /// to the locale's title font.
        /// </summary>
        private void LoadInternationalFonts()
        {
            // for non english locals set different font familya
            if (CultureInfo.CurrentUICulture.Name != "en-US")
            {
                string fontFamilyUri = ApplicationLocale.Instance.PrimaryLanguageFontGroup.UITitleFont.FontFamily;
                this.AnnouncementsHead.FontFamily = new FontFamily(fontFamilyUri);
            }
        } 
    }
}
