/*
 * Fetches the user's settings from the pilot service and exposes their links and an internal flag
 * as bindable properties, refetching on app resume and on network status changes. All backing
 * fields are static, so every instance shares one set of values, while each instance raises its
 * own change notifications. Both constructors hook the resume event, because the service-taking
 * one chains to the parameterless one.
 */
using System;
using System.Threading.Tasks;
using PilotsHubApp.DataModel;
using PilotsHubApp.DataModel.ExternalDataSources;
using PilotsHubApp.DataModel.ExternalDataSources.Concrete;
using PilotsHubApp.ViewModel.Common;
using PilotContracts.DataContracts;

namespace PilotsHubApp.ViewModel.Resources
{
    public class ResourcesHubViewModel : LoadingViewModel
    {
        /// <summary>
        /// Static: assigning settings on one instance changes what every instance returns, though
        /// only the assigning instance notifies its bindings.
        /// </summary>
        private static UserSettings _userSettings;        
        private static readonly object _dataLock = new object();

        private static string _faqUrl;
        private static string _forumUrl;
        private static string _registrationUrl;
        private static string _privacyStatementLink;
        private static string _termsOfUseLink;
        private static string _insiderBlogLink;
        private static bool _isInternal;

        private EventHandler _onResumedHandler;
        private IPilotService _pilotService;

        /// <summary>
        /// IsInternal starts false here; because its field is static, building a new instance
        /// resets the flag for all instances until settings arrive again.
        /// </summary>
        public ResourcesHubViewModel()
        {
            _onResumedHandler = OnResumedHandler;
            ApplicationModel.RegisterOnResumedHandler(_onResumedHandler);

            IsInternal = false;
        }

        public ResourcesHubViewModel( IPilotService pilotService) : this ()
        {
            _pilotService = pilotService;
        }

        public UserSettings UserSettings
        {
            get
            {
                lock( _dataLock )
                {
                    return _userSettings;
                }
            }

            // The value must not be null, since each derived property reads from it. For example,
            // settings with IsExternal false make IsInternal true. Every derived setter runs
            // inside the lock and raises its notification there.
            internal set
            {
                lock( _dataLock )
                {
                    _userSettings = value;

                    ForumUrl        = value.ForumLink;
                    FaqUrl          = value.FaqLink;
                    RegistrationUrl = value.RegistrationLink;
                    IsInternal      = !value.IsExternal;
                    TermsOfUseLink  = value.TermsOfUseLink;
                    InsiderBlogLink = value.InsiderBlogLink;
                    PrivacyStatementLink = value.PrivacyStatementLink;
                }
            }
        }

        public string InsiderBlogLink
        {
            get
            {
                return ResourcesHubViewModel._insiderBlogLink;
            }

            private set
            {
                ResourcesHubViewModel._insiderBlogLink = value;

                NotifyPropertyChanged();
            }
        }

        public string TermsOfUseLink
        {
            get
            {
                return ResourcesHubViewModel._termsOfUseLink;
            }

            private set
            {
                ResourcesHubViewModel._termsOfUseLink = value;

                NotifyPropertyChanged();
            }
        }

        public string PrivacyStatementLink
        {
            get
            {
                return ResourcesHubViewModel._privacyStatementLink;
            }

            private set
            {
                ResourcesHubViewModel._privacyStatementLink = value;

                NotifyPropertyChanged();
            }
        }

        public string ForumUrl
        {
            get
            {
                return ResourcesHubViewModel._forumUrl;
            }
            private set
            {
                ResourcesHubViewModel._forumUrl = value;

                NotifyPropertyChanged();
            }
        }

        public string FaqUrl
        {
            get
            {
                return ResourcesHubViewModel._faqUrl;
            }
            private set
            {
                ResourcesHubViewModel._faqUrl = value;

                NotifyPropertyChanged();
            }
        }

        public string RegistrationUrl
        {
            get
            {
                return ResourcesHubViewModel._registrationUrl;
            }
            private set
            {
                ResourcesHubViewModel._registrationUrl = value;

                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Backed by a static field like the links, so this flag is also shared across instances.
        /// </summary>
        public bool IsInternal
        {
            get
            {
                return _isInternal;
            }
            private set
            {
                _isInternal = value;

                NotifyPropertyChanged();
            }
        }

        private void OnResumedHandler(object sender, EventArgs e)
        {
            LoadResourcesAsync();
        }

        /// <summary>
        /// Unlike LoadQuestsAsync, there is no forceLoad check, so each call refetches while
        /// connected. The service is created lazily inside the try, so a failed config load lands
        /// in the catch and sets Error.
        /// </summary>
        public async Task LoadResourcesAsync()
        {
            if ( ApplicationModel.NetworkStatus != NetworkStatus.Connected )
            {
                AppLogger.LogInfo( "Not loading resources due to network status - {0}", NetworkStatus );

                return;
            }

            State = LoadingState.Loading;

            try
            {
                if ( _pilotService == null )
                {
                    var config = await ApplicationModel.LoadConfigAsync();
                    _pilotService = new PilotService( config.ServiceEndpointIdentity );
                }

                // The setter fans the result out to the link properties before State becomes
                // Complete; a null result would throw in the setter and be reported as Error.
                UserSettings = await _pilotService.GetUserSettingsAsync();
                State = LoadingState.Complete;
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

            // Refetches on every status change; the load itself returns early unless the new
            // status is connected.
            LoadResourcesAsync();
        }
    }
}
