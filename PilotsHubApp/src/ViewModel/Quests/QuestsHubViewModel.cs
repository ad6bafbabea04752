/*
 * Loads the current quest list from the pilot service into a static collection shared by every
 * instance. It reloads the list when the app resumes or the network status changes. The
 * parameterless constructor hooks the resume event and leaves the service to be built lazily from
 * loaded config; the other constructor takes a given service and hooks no resume event.
 * LoadQuestsAsync moves State through Loading to NoResults, Complete or Error.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using PilotsHubApp.Common;
using PilotsHubApp.DataModel;
using PilotsHubApp.DataModel.ExternalDataSources;
using PilotsHubApp.DataModel.ExternalDataSources.Concrete;
using PilotsHubApp.ViewModel.Common;
using PilotContracts.DataContracts;

namespace PilotsHubApp.ViewModel.Quests
{
    public class QuestsHubViewModel : LoadingViewModel
    {
        /// <summary>
        /// Static, so every instance, the mock included, reads and replaces the same list; the lock
        /// guards only the reference swap, not the collection's contents.
        /// </summary>
        private static ObservableCollection<PilotQuest> _quests = new ObservableCollection<PilotQuest>();
        private static readonly object _dataLock = new object();

        private EventHandler _onResumedHandler;
        private IPilotService _pilotService;

        public QuestsHubViewModel()
        {
            _onResumedHandler = OnResumedHandler;
            ApplicationModel.RegisterOnResumedHandler(_onResumedHandler);
        }

        public QuestsHubViewModel( IPilotService pilotService )
        {
            _pilotService = pilotService;
        }

        public ObservableCollection<PilotQuest> Quests
        {
            get
            {
                lock (_dataLock)
                {
                    return _quests;
                }
            }
            set
            {
                lock (_dataLock)
                {
                    _quests = value;
                }

                NotifyPropertyChanged();
            }
        }

        
        private void OnResumedHandler(object sender, EventArgs e)
        {
            LoadQuestsAsync( true );
        }

        public async Task LoadQuestsAsync( bool forceLoad )
        {
            if ( ApplicationModel.NetworkStatus != NetworkStatus.Connected )
            {
                AppLogger.LogInfo( "Not loading quests due to network status - {0}", NetworkStatus );

                return;
            }

            // Without forceLoad, an already filled list is kept; an empty list always triggers a
            // fetch.
            if ( Quests.Count != 0 && forceLoad == false )
            {
                return;
            }

            State = LoadingState.Loading;

            // The service is built on the first load from config; the field then keeps it for
            // later loads.
            if ( _pilotService == null )
            {
                var config = await ApplicationModel.LoadConfigAsync();
                _pilotService = new PilotService( config.ServiceEndpointIdentity );
            }

            try
            {
                // Clear empties the old collection for anything still bound to it before the
                // property is replaced with a new collection and raises its change notification.
                Quests.Clear();
                Quests = new ObservableCollection<PilotQuest>(
                    await _pilotService.GetCurrentQuestsAsync(ApplicationModel.NativeService.BuildLabString)
                    );

                if (Quests.Count == 0)
                {
                    State = LoadingState.NoResults;
                }
                else
                {
                    State = LoadingState.Complete;
                }
            }
            catch ( Exception e )
            {
                AppLogger.LogError( e.Message );
                State = LoadingState.Error;                       
            }
        }

        protected override void OnNetworkStatusChanged()
        {
            base.OnNetworkStatusChanged();

            LoadQuestsAsync( true );
        }
    }
}
