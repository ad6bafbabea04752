/*
 * Drives a page that shows the participation portal in a web view. The constructor clears the
 * error flags and starts loading the portal address from the application configuration, and the
 * page reports each navigation start and finish so the loading state and error flag follow the web
 * view. All backing fields are static and share one static lock, so every instance sees the same
 * address and error state, and building a new instance resets them.
 */
using System;
using System.Threading.Tasks;
using PilotsHubApp.DataModel;
using PilotsHubApp.ViewModel.Common;

namespace PilotsHubApp.ViewModel.Participation
{
    public class ParticipationPageViewModel : LoadingViewModel
    {
        public ParticipationPageViewModel()
        {
            WebViewError = false;
            // Because this flag is shared by all instances, clearing it here lets the next first
            // navigation decide the error again.
            _webviewInit = false;
            InitParticipationUri();
        }

        public void WebViewNavigationStarted()
        {
            State = LoadingState.Loading;
        }

        public void WebViewNavigationCompleted(bool success)
        {
            // Loading ends on every completion, whether or not the navigation succeeded.
            State = LoadingState.Complete;
            // Only the first navigation, the portal itself, decides the error.
            if (!_webviewInit)
            {
                WebViewError = !success;
                _webviewInit = true;
            }
        }

        public async Task InitParticipationUri()
        {
            ApplicationConfiguration config = await ApplicationModel.LoadConfigAsync();
            string participationAddress = config.ParticipationPortalAddress;
            // A null or empty configured address falls back to the built-in default.
            ParticipationUri = string.IsNullOrEmpty(participationAddress) ? _defaultParticipationUri : participationAddress;
        }

        private static string _defaultParticipationUri = "http://portal.example/pool/PilotReporting";

        public bool WebViewError
        {
            get
            {
                lock (_dataLock)
                {
                    return _webviewError;
                }
            }
            private set
            {
                lock (_dataLock)
                {
                    _webviewError = value;
                    NotifyPropertyChanged("WebViewError");
                }
            }
        }

        public string ParticipationUri
        {
            get
            {
                lock (_dataLock)
                {
                    return _participationUri;
                }
            }
            private set
            {
                lock (_dataLock)
                {
                    _participationUri = value;
                }
            }
        }

        private static readonly object _dataLock = new object();
        private static bool _webviewError;
        private static bool _webviewInit;
        private static string _participationUri;
    }
}
