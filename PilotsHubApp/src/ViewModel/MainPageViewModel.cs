/*
 * Composes the main hub page from four section view models (announcements, alerts, quests and
 * resources), either injected or built by default. LoadHubSectionsAsync starts every section's
 * load in parallel, but only when the page sees a connected network. It then waits for all of them
 * before marking the page complete. A rate-the-build command sends a telemetry event.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PilotsHubApp.Common;
using PilotsHubApp.DataModel;
using PilotsHubApp.ViewModel.Announcements;
using PilotsHubApp.ViewModel.Common;
using PilotsHubApp.ViewModel.Quests;
using PilotsHubApp.ViewModel.Resources;
using PilotContracts.DataContracts;

namespace PilotsHubApp.ViewModel
{
    public class MainPageViewModel : LoadingViewModel
    {
        /// <summary>
        /// Builds the four section view models with their default constructors, in the order the
        /// constructor below takes them.
        /// </summary>
        public MainPageViewModel () : this( new AnnouncementsHubViewModel (AnnouncementType.Announcement), new AnnouncementsHubViewModel (AnnouncementType.Alert), new QuestsHubViewModel (), new ResourcesHubViewModel ())
        {}

        /// <summary>
        /// Alerts and announcements share one type, and the default constructor tells them apart
        /// only by AnnouncementType, so swapping the first two arguments swaps the two sections.
        /// </summary>
        public MainPageViewModel(AnnouncementsHubViewModel avm, AnnouncementsHubViewModel alertVm, QuestsHubViewModel qvm, ResourcesHubViewModel rvm )
        {
            AlertsHubViewModel = alertVm;
            AnnouncementsHubViewModel = avm;
            QuestsHubViewModel = qvm;
            ResourcesHubViewModel = rvm;
        }

        public AnnouncementsHubViewModel AnnouncementsHubViewModel { get; private set; }

        public AnnouncementsHubViewModel AlertsHubViewModel { get; private set; }

        public QuestsHubViewModel QuestsHubViewModel { get; private set; }

        public ResourcesHubViewModel ResourcesHubViewModel { get; private set; }

        public async Task LoadHubSectionsAsync()
        {
            AppLogger.LogInfo( "Loading hub sections based on network status - {0}", NetworkStatus );

            State = LoadingState.Loading;

            var loadTasks = new List<Task>();

            // When not connected, the list stays empty; Task.WhenAll over an empty list completes
            // at once, so State goes straight from Loading to Complete.
            if ( NetworkStatus == NetworkStatus.Connected )
            {
                // forceLoad false lets a section keep data it already holds; quests, for example,
                // return early when their list is non-empty.
                loadTasks.Add( AnnouncementsHubViewModel.LoadAnnouncementsAsync( forceLoad: false ) );
                loadTasks.Add( AlertsHubViewModel.LoadAnnouncementsAsync( forceLoad: false ) );
                loadTasks.Add( QuestsHubViewModel.LoadQuestsAsync( forceLoad: false ) );
                loadTasks.Add( ResourcesHubViewModel.LoadResourcesAsync() );
            }

            await Task.WhenAll( loadTasks );
            State = LoadingState.Complete;
        }

        public RelayCommand RateTheBuildCommand
        {
            get
            {
                // Each read builds a new command, and the command ignores its parameter.
                return new RelayCommand( param => RateTheBuild() );
            }
        }
        private void RateTheBuild()
        {
            TelemetryClient.Instance.LogRateTheBuild();
        }
    }
}
