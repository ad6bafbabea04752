/*
 * The page builds its view model once, in the constructor, and makes it the binding source. If the
 * loaded config names mock data, the view model is wired to a mock resource service; otherwise it
 * uses the default view model. Navigating in restores the announcement, alert and quest
 * collections from the frame's session state, asks the view model to load all hub sections, then
 * swaps fonts for cultures other than en-US. Navigating out writes the same three collections back
 * under the same keys. Click and tap handlers log an event, then navigate the frame to a detail
 * page or launch an external link.
 */
using PilotContracts.DataContracts;
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.Foundation;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Animation;
using Windows.UI.Xaml.Navigation;
using Windows.Graphics.Display;
using PilotsHubApp.Common;
using PilotsHubApp.DataModel;
using Windows.System;
using Windows.ApplicationModel.Resources;
using System.Globalization;
using PilotsHubApp.DataModel.ExternalDataSources;
using PilotsHubApp.DataModel.ExternalDataSources.Mocks;
using PilotsHubApp.ViewModel;
using PilotsHubApp.ViewModel.Announcements;
using PilotsHubApp.ViewModel.Quests;
using PilotsHubApp.ViewModel.Resources;

namespace PilotsHubApp
{
    /// <summary>
    /// A hub page that features a standard item collection and standard item detail view.
    /// </summary>
    public sealed partial class HubPage : Page
    {
        /// <summary>
        /// Created in the constructor. It receives this page's navigation events in OnNavigatedTo
        /// and OnNavigatedFrom.
        /// </summary>
        private readonly NavigationHelper _navigationHelper;
        private readonly ResourceLoader _resourceLoader = ResourceLoader.GetForCurrentView("Resources");
        /// <summary>
        /// Assigned on every constructor path, together with DataContext, so the handlers below can
        /// dereference it without a null check.
        /// </summary>
        private MainPageViewModel viewModel;

        /// <summary>
        /// Constructs a new instance of this page and initializes the xaml.
        /// </summary>
        public HubPage()
        {
            this.InitializeComponent(); // loads the xaml tree for the page

            // Any exception from loading the config or building the mock-backed view models lands
            // in the catch below. Either way the page ends up with a view model.
            try
            {
                // Start: This may be extra in other platforms
                var config = ApplicationModel.LoadConfig();
                // Only the emptiness of MockData is tested, not its content. A missing config or
                // an empty value selects the default view model.
                if (config != null && !string.IsNullOrEmpty(config.MockData))
                {
                    // The one service instance is shared by all four section view models, so they
                    // read from the same mock source.
                    var service = new ResourcePilotServiceMock();

                    // The chained assignment makes the field and DataContext the same object, so
                    // XAML bindings and code-behind handlers see the same state.
                    this.DataContext = this.viewModel = new MainPageViewModel(
                        new AnnouncementsHubViewModel(AnnouncementType.Announcement, service),
                        new AnnouncementsHubViewModel(AnnouncementType.Alert, service),
                        new QuestsHubViewModel(service),
                        new ResourcesHubViewModel(service)
                    );
                }
                else
                {
                    this.DataContext = this.viewModel = new MainPageViewModel();
                }
                // End
            }
            catch (Exception)
            {
                // This fallback matches the non-mock branch, so a failed config load behaves as if
                // no mock data were configured.
                this.DataContext = this.viewModel = new MainPageViewModel();
            }

            // Hub is only supported in Portrait orientation
            this._navigationHelper = new NavigationHelper(this); // object to assist with page navigation
            // The handler is attached right after the helper is built, before any navigation can
            // reach the page.
            this._navigationHelper.LoadState += this.NavigationHelper_LoadState;
            DisplayInformation.AutoRotationPreferences = DisplayOrientations.Portrait;         
        }

        /// <summary>
        /// Gets the <see cref="NavigationHelper"/> associated with this
        /// <see cref="Page"/>.
        /// </summary>
        public NavigationHelper NavigationHelper
        {
            get { return this._navigationHelper; }
        }

        /// <summary>
        /// Populate page when the user navigates to it for the first time.
        /// </summary>
        private void NavigationHelper_LoadState(object sender, LoadStateEventArgs e)
        {
        
        }

        /// <summary>
        /// Preserves state associated with this page in case the application is suspended or the
        /// page is discarded from the navigation cache.  Values must conform to the serialization
        /// requirements of <see cref="SuspensionManager.SessionState"/>.
        /// </summary>
        /// <param name="e">Event data that provides an empty dictionary to be populated with
        /// serializable state.</param>
        private void NavigationHelper_SaveState(object sender, SaveStateEventArgs e)
        {
        }

        private void AnnouncementItem_Click(object sender, ItemClickEventArgs e)
        {
            // The clicked alert's Id is logged, and then the whole object is passed as the
            // navigation parameter to the detail page.
            PilotContracts.DataContracts.PilotAlert clickedAnnouncement = e.ClickedItem as PilotContracts.DataContracts.PilotAlert;
            TelemetryClient.Instance.LogAnnouncementClicked(clickedAnnouncement.Id);
            this.Frame.Navigate(typeof(AnnouncementDetailPage), clickedAnnouncement);
        }

        private void QuestItem_Click(object sender, ItemClickEventArgs e)
        {
            // The quest object itself becomes the parameter for QuestPage, after it is logged.
            PilotContracts.DataContracts.PilotQuest clickedQuest = e.ClickedItem as PilotContracts.DataContracts.PilotQuest;
            AppLogger.LogQuestSelectedEvent(clickedQuest);
            this.Frame.Navigate(typeof(QuestPage), clickedQuest);
        }

        /// <summary>
        /// Invoked when the page is about to be displayed in a Frame.
        /// </summary>
        /// <param name="e">Event data that describes how this page was reached.  The Parameter
        /// property is typically used to configure the page.</param>
        protected async override void OnNavigatedTo(NavigationEventArgs e)
        {
            // This is the dictionary for this page's frame that OnNavigatedFrom fills. Its keys
            // must match the ones written there.
            var sessionState = SuspensionManager.SessionStateForFrame(this.Frame);

            if (sessionState != null)
            {
                // Each key is restored on its own. If the stored value is not an
                // ObservableCollection of the expected type, the `as` cast assigns null to the
                // view model property.
                if (sessionState.ContainsKey("Announcements"))
                {
                    object announcements = null;
                    sessionState.TryGetValue("Announcements", out announcements);
                    this.viewModel.AnnouncementsHubViewModel.Announcements = announcements as System.Collections.ObjectModel.ObservableCollection<PilotContracts.DataContracts.PilotAlert>;
                }

                if (sessionState.ContainsKey("Alerts"))
                {
                    object alerts = null;
                    sessionState.TryGetValue("Alerts", out alerts);
                    // The "Alerts" key feeds the Announcements property of the alerts view model,
                    // mirroring how OnNavigatedFrom stores it.
                    this.viewModel.AlertsHubViewModel.Announcements = alerts as System.Collections.ObjectModel.ObservableCollection<PilotContracts.DataContracts.PilotAlert>;
                }

                if (sessionState.ContainsKey("Quests"))
                {
                    object quests = null;
                    sessionState.TryGetValue("Quests", out quests);
                    this.viewModel.QuestsHubViewModel.Quests = quests as System.Collections.ObjectModel.ObservableCollection<PilotContracts.DataContracts.PilotQuest>;
                }
            }

            // The helper is told about the navigation after the collections are restored and
            // before the awaited load begins.
            this._navigationHelper.OnNavigatedTo(e);

            // Awaiting hands control back to the UI thread's caller. Fonts are applied only once
            // the section load completes.
            await this.viewModel.LoadHubSectionsAsync();

            LoadInternationalFonts();
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
        	this._navigationHelper.OnNavigatedFrom(e);

            // The helper is notified first, and then the current collections are saved. A later
            // OnNavigatedTo can then restore them before LoadHubSectionsAsync runs.
            var sessionState = SuspensionManager.SessionStateForFrame(this.Frame);

            sessionState["Announcements"] = this.viewModel.AnnouncementsHubViewModel.Announcements;
            sessionState["Quests"] = this.viewModel.QuestsHubViewModel.Quests;
            sessionState["Alerts"] = this.viewModel.AlertsHubViewModel.Announcements;
        }

        private void AnnouncementHeader_Tapped(object sender, TappedRoutedEventArgs e)
        {
            TelemetryClient.Instance.LogAllAnnouncementsButtonClicked();

            // The load is started but not awaited, so the tap handler returns at once while the
            // reload continues.
            this.viewModel.AnnouncementsHubViewModel.LoadAnnouncementsAsync(true);
        }

        private void QuestsHeader_Tapped(object sender, TappedRoutedEventArgs e)
        {
            TelemetryClient.Instance.LogQuestsHeaderTapped();

            // Like the announcements header, this starts the quest load without waiting for it.
            this.viewModel.QuestsHubViewModel.LoadQuestsAsync(true);
        }

        private void AllAlerts_ButtonClick(object sender, RoutedEventArgs e)
        {
            // Alerts and announcements share one list page and differ only by the type passed in
            // the navigation parameters.
            NavigateToAnnouncementsPage(AnnouncementType.Alert);
        }

        private void Featured_ButtonClick(object sender, RoutedEventArgs e)
        {
            // The featured item goes to the same detail page that list clicks use.
            var featured = this.viewModel.AnnouncementsHubViewModel.Featured;
            this.Frame.Navigate(typeof(AnnouncementDetailPage), featured);
        }

        private void ResourceForums_ButtonClick(object sender, RoutedEventArgs e)
        {
            AppLogger.LogResourceClickedEvent("Forums");

            string forums = this.viewModel.ResourcesHubViewModel.ForumUrl;
            // A null, empty or whitespace URL skips the launch, but the click is still logged.
            if (!string.IsNullOrWhiteSpace(forums))
            {
                // The launch task is stored and dropped, so the handler neither waits for nor
                // reads the launch result.
                var ignore = Launcher.LaunchUriAsync(new Uri(forums));
            }
        }

        private void ResourceFeedback_ButtonClick(object sender, RoutedEventArgs e)
        {
            AppLogger.LogResourceClickedEvent("Feedback");
            // A constant scheme URI is used, so no blank check is needed here.
            var ignore = Launcher.LaunchUriAsync(new Uri("windows-feedback:"));
        }

        private void ResourceFAQ_ButtonClick(object sender, RoutedEventArgs e)
        {
            AppLogger.LogResourceClickedEvent("FAQ");

            string faq = this.viewModel.ResourcesHubViewModel.FaqUrl;
            if (!string.IsNullOrWhiteSpace(faq))
            {
                var ignore = Launcher.LaunchUriAsync(new Uri(faq));
            }
        }

        private void ResourceBlog_OnClick(object sender, RoutedEventArgs e)
        {
            AppLogger.LogResourceClickedEvent("Blog");
            LaunchResourceLink(this.viewModel.ResourcesHubViewModel.InsiderBlogLink);
        }

        private void ResourcePrivacy_OnClick(object sender, RoutedEventArgs e)
        {
            AppLogger.LogResourceClickedEvent("Privacy");
            LaunchResourceLink(this.viewModel.ResourcesHubViewModel.PrivacyStatementLink);
        }

        private void ResourceTerms_OnClick(object sender, RoutedEventArgs e)
        {
            AppLogger.LogResourceClickedEvent("Terms");
            LaunchResourceLink(this.viewModel.ResourcesHubViewModel.TermsOfUseLink);
        }


        /// <summary>
        /// This is used by the blog, privacy and terms handlers. The forums and FAQ handlers repeat
        /// the same check inline.
        /// </summary>
        private void LaunchResourceLink(string link)
        {
            // A link the settings leave blank launches nothing.
            if (!string.IsNullOrWhiteSpace(link))
            {
                var ignore = Launcher.LaunchUriAsync(new Uri(link));
            }
        }

        private void Participation_ButtonClick(object sender, RoutedEventArgs e)
        {
            // The command runs with a null parameter, and then the frame moves to the
            // participation page with no navigation parameter.
            this.viewModel.RateTheBuildCommand.Execute(null);
            this.Frame.Navigate(typeof(ParticipationPage));
        }

        private void AllAnnouncements_ButtonClick(object sender, RoutedEventArgs e)
        {
            NavigateToAnnouncementsPage(AnnouncementType.Announcement);
        }

        private void NavigateToAnnouncementsPage(AnnouncementType announcementType)
        {
            // The target page reads the announcement type under the
            // NavigationArgument.AnnouncementType key. For example, AllAlerts passes Alert and
            // AllAnnouncements passes Announcement.
            var parameters = new Dictionary<string, object>()
            {
                { NavigationArgument.AnnouncementType, announcementType }
            };
            this.Frame.Navigate(typeof(AnnouncementsPage), parameters);
        }

        #region Fonts

        private void LoadInternationalFonts()
        {
            // This is an exact name match. Only "en-US" keeps the fonts set in XAML, and any other
            // name, such as "en-GB" or "fr-FR", gets the locale font group.
            if (CultureInfo.CurrentUICulture.Name != "en-US")
            {
                // Titles, headers, buttons and links get the UI title font. Descriptive text and
                // the error messages get the UI text font.
                string fontFamilyUI = ApplicationLocale.Instance.PrimaryLanguageFontGroup.UITitleFont.FontFamily;
                string fontFamilyText = ApplicationLocale.Instance.PrimaryLanguageFontGroup.UITextFont.FontFamily;

                this.PageTitle.FontFamily = new FontFamily(fontFamilyUI);
                this.MoreAlerts.FontFamily = new FontFamily(fontFamilyUI);
                this.FeaturedAnnouncementTitle.FontFamily = new FontFamily(fontFamilyUI);
                this.FeaturedAnnouncementDescription.FontFamily = new FontFamily(fontFamilyText);
                this.StatsHead.FontFamily = new FontFamily(fontFamilyUI);
                this.RateBuildHead.FontFamily = new FontFamily(fontFamilyUI);
                this.QuestsHead.FontFamily = new FontFamily(fontFamilyUI);
                this.QuestsText.FontFamily = new FontFamily(fontFamilyText);
                this.ResourcesHead.FontFamily = new FontFamily(fontFamilyUI);
                this.ResourceForums.FontFamily = new FontFamily(fontFamilyUI);
                this.InsiderProgram.FontFamily = new FontFamily(fontFamilyUI);
                this.ResourceFAQ.FontFamily = new FontFamily(fontFamilyUI);
                this.ResourceSubmit.FontFamily = new FontFamily(fontFamilyUI);
                this.PrivacyLink.FontFamily = new FontFamily(fontFamilyUI);
                this.TermsUseLink.FontFamily = new FontFamily(fontFamilyUI);
                this.FeaturedAnnouncementDetailButton.FontFamily = new FontFamily(fontFamilyUI);
                this.AnnouncementsHead.FontFamily = new FontFamily(fontFamilyUI);
                this.SeeAll.FontFamily = new FontFamily(fontFamilyText);
                this.AnnouncementNoResultsError.FontFamily = new FontFamily(fontFamilyText);
                this.AnnouncementNetworkError.FontFamily = new FontFamily(fontFamilyText);
            }
        }

        #endregion
    }
}
