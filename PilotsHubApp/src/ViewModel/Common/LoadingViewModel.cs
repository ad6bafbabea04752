using System;
using PilotsHubApp.DataModel;
using PilotsHubApp.ErrorHandling;

namespace PilotsHubApp.ViewModel.Common
{
    /// <summary>
    /// Simple class to drive a UI with data loading.
    /// </summary>
    public class LoadingViewModel : ViewModelBase
    {
        public LoadingViewModel()
        {

            // The initial status is read once here; after that it changes only through the
            // registered handler.
            this.NetworkStatus = ApplicationModel.NetworkStatus;
            networkStatusChangedHandler = new EventHandler(this.NetworkStatusChangedHandler);
            // The handler is registered with the application model and never removed in this
            // class; the model holds it weakly, so it keeps no instance alive.
            ApplicationModel.RegisterNetworkStatusChangedHandler(networkStatusChangedHandler);

        }


        private string errorMessage;

        /// <summary>
        /// Gets the error message.
        /// </summary>
        /// <value>
        /// The error message.
        /// </value>
        public string ErrorMessage
        {
            get { return this.errorMessage; }
            protected set
            {
                this.errorMessage = value;
                this.NotifyPropertyChanged("ErrorMessage");
            }
        }

        private DataModel.NetworkStatus networkStatus;

        /// <summary>
        /// Gets the network status.
        /// </summary>
        /// <value>
        /// The network status.
        /// </value>
        public DataModel.NetworkStatus NetworkStatus
        {
            get { return this.networkStatus; }
            private set {
                this.networkStatus = value;
                this.NotifyPropertyChanged("NetworkStatus");
                
            }
        }

        private EventHandler networkStatusChangedHandler;


        private LoadingState state;

        /// <summary>
        /// Gets the state.
        /// </summary>
        /// <value>
        /// The state.
        /// </value>
        public LoadingState State
        {
            get { return this.state; }
            protected set
            {
                this.state = value;

                // Entering Loading clears any earlier error, so a stale message never shows during
                // a reload.
                if (state == LoadingState.Loading)
                {
                    this.ErrorMessage = null;
                }

                this.NotifyPropertyChanged("State");

            }
        }

        /// <summary>
        /// The stored status is refreshed before the hook runs, so overrides see the new value.
        /// </summary>
        private void NetworkStatusChangedHandler(object sender, EventArgs e)
        {

            //rebind networkstate in local and child objects
            this.NetworkStatus = ApplicationModel.NetworkStatus;
            //call OnNetworkStatusChanged(); for any child class overrides
            this.OnNetworkStatusChanged();
        }

        /// <summary>
        /// Derived classes override this hook to react to connectivity changes; the base does
        /// nothing.
        /// </summary>
        protected virtual void OnNetworkStatusChanged()
        {
           
        }

    }
}
