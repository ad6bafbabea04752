/*
 * Connects the app shell to the shared application model. Construction hands the app version and
 * the platform services to ApplicationModel.InitializeInternal; after that, the two methods only
 * forward network-status refreshes and resume notifications to that model.
 */
using System;
using System.Threading.Tasks;
using PilotsHubApp.DataModel;
using PilotsHubApp.ViewModel.Common;

namespace PilotsHubApp.ViewModel
{
    public class AppViewModel : LoadingViewModel
    {
        public AppViewModel( Version appVersion, IStorageService storageService, INetworkService networkService, INotificationService notificationService, INativeService nativeService, IUserIdentityService userIdentityService)
        {
            ApplicationModel.InitializeInternal( appVersion, storageService, networkService, notificationService, nativeService, userIdentityService );
        }
        
        public async Task RefreshNetworkStatusAsync()
        {
            await ApplicationModel.RefreshNetworkStatusAsync();
        }

        public void OnResumed()
        {
            ApplicationModel.OnResumed();
        }
    }
}
