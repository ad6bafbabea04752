using PilotsHubApp.Common;
using PilotsHubApp.DataModel;
using System;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Activation;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media.Animation;
using Windows.UI.Xaml.Navigation;

namespace PilotsHubApp
{
    /// <summary>
    /// Provides application-specific behavior to supplement the default Application class.
    /// </summary>
    public sealed partial class App : Application
    {
        private TransitionCollection transitions;
        private ViewModel.AppViewModel viewModel;

        /// <summary>
        /// Initializes the singleton application object.  This is the first line of authored code
        /// executed, and as such is the logical equivalent of main() or WinMain().
        /// </summary>
        public App()
        {
            // The logger is set up before anything else so that failures during
            // InitializeComponent or view model construction can still be logged and reported as
            // crashes.
            AppLogger.Initialize(new FileLogger(), TelemetryClient.Instance);
            this.UnhandledException += OnUnhandledException;
            this.InitializeComponent();

            var version = Windows.ApplicationModel.Package.Current.Id.Version;
            var systemVersion = new Version(version.Major, version.Minor, version.Build, version.Revision);

            this.viewModel = new ViewModel.AppViewModel(systemVersion,
                StorageService.Instance,
                NetworkService.Instance,
                NotificationService.Instance,
                NativeService.Instance,
                Common.UserIdentityService.Instance);

            this.Suspending += OnSuspending;
            this.Resuming += OnResuming;
        }

        /// <summary>
        /// Invoked when the application is launched normally by the end user.  Other entry points
        /// will be used when the application is launched to open a specific file, to display
        /// search results, and so forth.
        /// </summary>
        /// <param name="e">Details about the launch request and process.</param>
        protected override async void OnLaunched(LaunchActivatedEventArgs e)
        {
            Window.Current.Activate();

            TelemetryClient.Instance.LogStartLaunch();
            NetworkService.Instance.Initialize(Window.Current.Dispatcher);

            var rootFrame = Window.Current.Content as Frame;

            // Do not repeat app initialization when the Window already has content,
            // just ensure that the window is active
            if (rootFrame == null)
            {
                rootFrame = new Frame();
                // The frame must be registered with the suspension manager before RestoreAsync so
                // its navigation state is restored into it.
                SuspensionManager.RegisterFrame(rootFrame, "AppFrame");
                rootFrame.CacheSize = 1;

                if (e.PreviousExecutionState == ApplicationExecutionState.Terminated)
                {
                    // Restore the saved session state only when appropriate
                    try
                    {
                        // Restore runs only after the app was terminated by the system; after a
                        // user close or a first launch there is no session to bring back.
                        await SuspensionManager.RestoreAsync();
                    }
                    catch (SuspensionManagerException)
                    {
                        //Something went wrong restoring state.
                        //Assume there is no state and continue
                    }
                }

                await DataModel.ApplicationModel.UserIdentityService.Authenticate();
                bool isUserRegistered = await DataModel.ApplicationModel.UserIdentityService.HasAccessToContent();
                // Unregistered users land on the register page, so rootFrame.Content is no longer
                // null and the hub navigation below is skipped.
                if (!isUserRegistered && !rootFrame.Navigate(typeof(PleaseRegisterPage), e.Arguments))
                {
                    throw new Exception("Failed to navigate to please register page");
                }

                // Place the frame in the current Window
                Window.Current.Content = rootFrame;
            }

            // Set on every launch, including reactivation of an existing frame, so the flow
            // direction follows the current locale.
            rootFrame.FlowDirection = ApplicationLocale.Instance.ApplicationFlowDirection;

            if (rootFrame.Content == null)
            {
                // Removes the turnstile navigation for startup.
                if (rootFrame.ContentTransitions != null)
                {
                    // The existing transitions are copied so they can be put back after the first
                    // page appears; only the startup navigation skips the turnstile animation.
                    this.transitions = new TransitionCollection();
                    foreach (var c in rootFrame.ContentTransitions)
                    {
                        this.transitions.Add(c);
                    }
                }

                rootFrame.ContentTransitions = null;
                // This handler runs once, on the first completed navigation, then detaches itself.
                rootFrame.Navigated += this.RootFrame_FirstNavigated;

                if (!rootFrame.Navigate(typeof(HubPage), e.Arguments))
                {
                    throw new Exception("Failed to create initial page");
                }
            }

            // The task is not awaited, so the launch finishes and LogEndLaunch is recorded without
            // waiting for the network refresh; exceptions from it are not observed here.
            var activation = ActivateInternal();

            TelemetryClient.Instance.LogEndLaunch();
        }

        private async Task ActivateInternal()
        {
            await viewModel.RefreshNetworkStatusAsync();

            AppLogger.LogStartEvent();
        }

        private void RootFrame_FirstNavigated(object sender, NavigationEventArgs e)
        {
            var rootFrame = sender as Frame;

            // When the frame had no transitions of its own, a default navigation theme transition
            // is applied from now on.
            rootFrame.ContentTransitions = this.transitions ?? new TransitionCollection() { new NavigationThemeTransition() };
            rootFrame.Navigated -= this.RootFrame_FirstNavigated;
        }

        private void OnUnhandledException(object sender, Windows.UI.Xaml.UnhandledExceptionEventArgs e)
        {
            AppLogger.LogCrash(e.Exception);
            // The crash entry is flushed right away because the process may end before any later
            // flush.
            AppLogger.FlushMessages();

            // The handler detaches itself before rethrowing, so the new exception is not handled
            // and logged again.
            this.UnhandledException -= this.OnUnhandledException;
            throw new Exception(e.Message, e.Exception);
        }

        /// <summary>
        /// Invoked when application execution is being suspended.  Application state is saved
        /// without knowing whether the application will be terminated or resumed with the contents
        /// of memory still intact.
        /// </summary>
        /// <param name="sender">The source of the suspend request.</param>
        /// <param name="e">Details about the suspend request.</param>
        private void OnSuspending(object sender, SuspendingEventArgs e)
        {
            // The deferral keeps the app from being suspended until the log flush has finished.
            var deferral = e.SuspendingOperation.GetDeferral();
            AppLogger.LogInfo("Suspending application");
            AppLogger.FlushMessages();
            deferral.Complete();
        }

        /// <summary>
        /// Invoked when the application is resumed from a suspended state
        /// </summary>
        /// <param name="sender">The source of the resume request</param>
        private async void OnResuming(object sender, object e)
        {
            AppLogger.LogInfo("Resuming application");
            // The network may have changed while suspended, so its status is refreshed before the
            // view model is told of the resume.
            await viewModel.RefreshNetworkStatusAsync();
            viewModel.OnResumed();
        }
    }
}
