/*
 * Drives the announcement pages. It fetches alerts from an IPilotService, keeps those matching the
 * chosen AnnouncementType in Announcements, and derives from them the first few items for the hub
 * and one Featured item. LoadAnnouncementsAsync runs on Initialize without forcing, and with
 * forcing when the app resumes or the network status changes. Each load clears the list, filters
 * the service result, then calls PopulatePageFromAnnouncements, which sets State to Complete,
 * NoResults or Error. Initialize also picks SelectedAnnouncement from navigation parameters, and
 * that selection decides whether AnnouncementsViewCommand can execute.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using PilotContracts.DataContracts;

using PilotsHubApp.ErrorHandling;
using PilotsHubApp.Common;
using PilotsHubApp.DataModel;
using PilotsHubApp.ViewModel.Common;
using PilotsHubApp.DataModel.ExternalDataSources;

namespace PilotsHubApp.ViewModel.Announcements
{
    public class AnnouncementsHubViewModel : LoadingViewModel
    {
        /// <summary>
        /// Taken by the accessors when they read or replace the backing fields of Announcements,
        /// HubAnnouncements and Featured, and when they read the list count.
        /// </summary>
        private object dataLock = new object();
        /// <summary>
        /// Kept in a field so that the delegate registered for app resume is this same instance.
        /// </summary>
        private EventHandler onResumedHandler;
        /// <summary>
        /// The filter for which alerts are kept. The value Announcement also keeps
        /// FeaturedAnnouncement items. InitializeFromType can change it.
        /// </summary>
        private AnnouncementType announcementType;
        private PilotAlert selectedAnnouncement;
        private RelayCommand announcementsViewCommand;

        /// <summary>
        /// Null unless set by the second constructor. LoadAnnouncementsAsync creates a concrete
        /// service from the config on first use, and the service is then reused for later loads.
        /// </summary>
        private PilotsHubApp.DataModel.ExternalDataSources.IPilotService _pilotService;

        /// <summary>
        /// default constructor
        /// </summary>
        public AnnouncementsHubViewModel(AnnouncementType sourceType)
        {
            this.announcementType = sourceType;
            onResumedHandler = new EventHandler(OnResumedHandler);
            // Every instance registers at construction, so each one reloads with forceLoad true
            // when the app resumes.
            DataModel.ApplicationModel.RegisterOnResumedHandler(onResumedHandler);

        }
        /// <summary>
        /// class with support to pass in a pilotservice (should be a PilotServiceMock)
        /// </summary>
        /// <param name="sourceType"></param>
        /// <param name="pilotService"></param>
        public AnnouncementsHubViewModel(AnnouncementType sourceType, PilotsHubApp.DataModel.ExternalDataSources.IPilotService pilotService):this(sourceType)
        {
            // Runs after the chained constructor, so the passed service is in place before any
            // load. Passing null leaves the lazy creation at load time in effect.
            _pilotService = pilotService;
        }

        /// <summary>
        /// Holds at most HubAnnouncementListMaxRows items taken from the start of Announcements;
        /// PopulatePageFromAnnouncements rebuilds it.
        /// </summary>
        private ObservableCollection<PilotAlert> hubAnnouncements = new ObservableCollection<PilotAlert>();

        public ObservableCollection<PilotAlert> HubAnnouncements
        {
            get
            {
                lock (dataLock)
                {
                    return this.hubAnnouncements;
                }
            }

            private set
            {
                lock (dataLock)
                {
                    this.hubAnnouncements = value;
                }
                this.NotifyPropertyChanged("HubAnnouncements");
            }
        }

        private ObservableCollection<PilotAlert> announcements = new ObservableCollection<PilotAlert>();

        /// <summary>
        /// Gets the announcements.
        /// </summary>
        /// <value>
        /// The announcements.
        /// </value>
        public ObservableCollection<PilotAlert> Announcements
        {
            get
            {
                lock (dataLock)
                {
                    return this.announcements;
                }
            }

            set
            {
                lock (dataLock)
                {
                    this.announcements = value;

                    // Replacing the whole list re-derives the hub items and Featured before the
                    // change is announced.
                    this.PopulatePageFromAnnouncements();
                }
                this.NotifyPropertyChanged("Announcements");

            }
        }

        /// <summary>
        /// With the value 5 and 12 loaded announcements, the hub shows the first 5.
        /// </summary>
        internal int HubAnnouncementListMaxRows = 5;

        /// <summary>
        /// Starts as an empty PilotAlert rather than null, so bindings to its members always have
        /// an object. It is reset to an empty alert at each repopulate.
        /// </summary>
        private PilotAlert featuredAnnouncement = new PilotAlert();
        public PilotAlert Featured
        {
            get
            {
                lock (dataLock)
                {
                    return this.featuredAnnouncement;
                }
            }
            private set
            {
                lock (dataLock)
                {
                    this.featuredAnnouncement = value;
                }
                this.NotifyPropertyChanged("Featured");
            }
        }

        public int NonFeaturedCount
        {
            get
            {
                lock (dataLock)
                {
                    // One item is counted as featured: 3 announcements give 2, and 1 or 0 give 0.
                    return this.Announcements.Count > 1 ? this.Announcements.Count - 1 : 0;
                }
                
            }

        }

        public bool ContainsAnnouncements
        {
            get
            {
                lock (dataLock)
                {
                    return this.Announcements.Count > 0;
                }
            }
        }
        private void OnResumedHandler(object sender, EventArgs e)
        {
            LoadAnnouncementsAsync(true);
        }

        /// <summary>
        /// Load announcements from the service.
        /// </summary>
        /// <param name="forceLoad">
        /// if set to <c>true</c> load data from the service API. Otherwise, load
        /// data only if no announcements are loaded yet.
        /// </param>
        public async System.Threading.Tasks.Task LoadAnnouncementsAsync(bool forceLoad)
        {
            // When not connected, nothing is fetched or cleared. The call only logs, and the list
            // and State keep their values.
            if (ApplicationModel.NetworkStatus == DataModel.NetworkStatus.Connected)
            {
                // A call that is not forced reloads only an empty list. Initialize on an already
                // loaded list therefore leaves it as it is.
                if (this.Announcements.Count == 0 || forceLoad)
                {
                    // Old items are removed before the fetch, so the view shows no stale items
                    // while State is Loading.
                    this.Announcements.Clear();
                    this.State = DataModel.LoadingState.Loading;
                    if (_pilotService == null)
                    {
                        // The service is created once, on the first load that has none; the
                        // endpoint identity comes from the loaded config.
                        var config = await ApplicationModel.LoadConfigAsync();
                        _pilotService = new DataModel.ExternalDataSources.Concrete.PilotService(config.ServiceEndpointIdentity);

                    }
                    try
                    {
                        var alerts = await _pilotService.GetAllAnnouncementsAsync(ApplicationModel.NativeService.BuildLabString);

                        var returnedCollection = new ObservableCollection<PilotAlert>(alerts);
                        // Create a filtered list based on the type selected.

                        foreach (var announcement in returnedCollection)
                        {
                            // With the filter Announcement, the three sample alerts leave two: the
                            // Announcement and the FeaturedAnnouncement. With the filter Alert,
                            // only the Alert is kept.
                            if (this.announcementType == announcement.Type
                                ||
                                (announcement.Type == AnnouncementType.FeaturedAnnouncement && this.announcementType == AnnouncementType.Announcement))
                            {
                                this.Announcements.Add(announcement);
                            }
                        }

                        // The items were added one by one with Add, which does not go through the
                        // setter, so the hub items, Featured and State must be derived here.
                        this.PopulatePageFromAnnouncements();
                    }
                    catch (Exception e)
                    {
                        AppLogger.LogError(e);
                        // The list keeps whatever was added before the exception.
                        this.State = DataModel.LoadingState.Error;
                    }

                }
            }
            else
            {
                AppLogger.LogInfo("Not loading announcements due to network status - {0}", this.NetworkStatus);
            }
        }

        /// <summary>
        /// Gets or sets the item tapped.
        /// </summary>
        /// <value>
        /// The item tapped.
        /// </value>
        public PilotAlert SelectedAnnouncement
        {
            get
            {
                return this.selectedAnnouncement;
            }
            set
            {
                this.selectedAnnouncement = value;
                this.NotifyPropertyChanged("SelectedAnnouncement");
            }
        }

        /// <summary>
        /// Rebuilds HubAnnouncements and Featured from Announcements, then sets State to Complete
        /// for a non-empty list and NoResults for an empty one.
        /// </summary>
        private void PopulatePageFromAnnouncements()
        {
            var foundFeatured = false;
            try
            {
                this.HubAnnouncements.Clear();
                this.Featured = new PilotAlert();

                // The loop does not stop at the first match, so the last FeaturedAnnouncement
                // wins. With two of them, Featured is the second. This happens only when the
                // filter is Announcement.
                foreach (var a in this.Announcements)
                {
                    if (a.Type == AnnouncementType.FeaturedAnnouncement
                        && announcementType == AnnouncementType.Announcement)
                    {
                        this.Featured = a;
                        foundFeatured = true;
                    }
                }
                // Take returns fewer items when the list is shorter, so an empty list gives an
                // empty hub.
                var hubItems = Announcements.Take(HubAnnouncementListMaxRows);
                foreach (var a in hubItems)
                {
                    this.HubAnnouncements.Add(a);
                }

                if (this.Announcements.Count > 0)
                {
                    if (!foundFeatured )
                    {
                        // Without a FeaturedAnnouncement, for example under the filter Alert, the
                        // first item in the list becomes Featured.
                        this.Featured = this.Announcements.FirstOrDefault();
                    }

                    this.State = DataModel.LoadingState.Complete;
                }
                else
                {
                    this.State = DataModel.LoadingState.NoResults;
                }

            }
            catch (Exception e)
            {
                AppLogger.LogError(e.Message);
                this.State = DataModel.LoadingState.Error;
            }
        }

        protected override void OnNetworkStatusChanged()
        {
            base.OnNetworkStatusChanged();
            // Each network change forces a reload after the base class has updated NetworkStatus.
            // A change to disconnected only logs.
            LoadAnnouncementsAsync(true);

        }

        /// <summary>
        /// An item parameter takes precedence over a type parameter. State is then set to Complete
        /// and a non-forced load follows; if that load runs, it sets State to Loading again.
        /// </summary>
        public async void Initialize(IDictionary<string, object> parameters)
        {

            this.State = DataModel.LoadingState.Loading;

            if (parameters != null)
            {
                if (parameters.ContainsKey(NavigationArgument.AnnouncementItem))
                {
                    var item = parameters[NavigationArgument.AnnouncementItem] as PilotAlert;
                    if (item != null)
                    {
                        InitializeFromItem(item);
                    }
                }
                else if(parameters.ContainsKey(NavigationArgument.AnnouncementType))
                {
                    // The cast requires the stored value to be an AnnouncementType; any other
                    // value throws InvalidCastException.
                    var type = (AnnouncementType)parameters[NavigationArgument.AnnouncementType];
                    
                    this.InitializeFromType(type );
                }
            }
            this.State = DataModel.LoadingState.Complete;
            await this.LoadAnnouncementsAsync(false);
        }

        private void InitializeFromItem(PilotAlert item)
        {
            foreach (var a in this.Announcements)
            {
                // Titles are matched with string CompareTo, which is culture-sensitive. The first
                // matching item is selected.
                if (a.Title.CompareTo(item.Title) == 0)
                {
                    this.SelectedAnnouncement = a;
                    break;
                }
            }

            // Without a match, the first item is selected if there is one. On an empty list the
            // previous selection stays.
            if (this.SelectedAnnouncement == null && this.Announcements.Count > 0)
            {
                this.SelectedAnnouncement = this.Announcements[0];
            }

            NotifyFlipViewCanExecuteChanged();

        }

        private void InitializeFromType(AnnouncementType type)
        {
            // The new filter does not refilter the current list. It takes effect at the next load
            // and in the command's can-execute check.
            this.announcementType = type;
            if (this.Announcements.Count > 0)
            {
                this.SelectedAnnouncement = this.Announcements[0];
            }
            NotifyFlipViewCanExecuteChanged();
        }

        /// <summary>
        /// Notifies for can execute changed to update the buttons
        /// </summary>
        private void NotifyFlipViewCanExecuteChanged()
        {
            // Raised after the selection may have changed, so bound buttons check CanExecute
            // again.
            this.AnnouncementsViewCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Gets the announcements flip command.
        /// </summary>
        /// <value>
        /// The announcements flip command.
        /// </value>
        public RelayCommand AnnouncementsViewCommand
        {
            get
            {
                // Created on first access. Execute reselects the first item under the current
                // filter. CanExecute is true only when the selection's Type equals the filter, so
                // a selected FeaturedAnnouncement under the filter Announcement disables the
                // command.
                return this.announcementsViewCommand ??
                    (this.announcementsViewCommand =
                        new RelayCommand(execute => this.InitializeFromType(this.announcementType),
                            canExecute => this.SelectedAnnouncement != null &&
                                          this.SelectedAnnouncement.Type == this.announcementType
                            )
                        );
            }
        }
    }
}
