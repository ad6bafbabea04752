/*
 * Checks in-process how SuspensionManager and NavigationHelper serve a page. Every page in a
 * registered frame sees one session dictionary, restoring with nothing saved throws, and LoadState
 * gets the navigation parameter on both forward and back navigation. ProbePage records what its
 * NavigationHelper hands to LoadState, and the tests read that through its properties.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PilotsHubApp.Common;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Navigation;
using Xunit;

namespace PilotsHubApp.Tests
{
    /// <summary>
    /// The session state a frame's pages share, restoring without saved state, and the navigation
    /// parameter reaching LoadState.
    /// </summary>
    public class NavigationRulesTests : AppState
    {
        [Fact]
        public void SessionState_IsOneDictionaryPerFrameSharedByItsPages()
        {
            var appFrame = new Frame();
            var otherFrame = new Frame();
            // Registering the frames under different keys gives each frame its own session state.
            SuspensionManager.RegisterFrame(appFrame, "AppFrame");
            SuspensionManager.RegisterFrame(otherFrame, "OtherFrame");

            appFrame.Navigate(typeof(ProbePage), "hub");
            var hub = (ProbePage)appFrame.Content;
            appFrame.Navigate(typeof(ProbePage), "detail");
            var detail = (ProbePage)appFrame.Content;
            otherFrame.Navigate(typeof(ProbePage), "other");
            var other = (ProbePage)otherFrame.Content;

            // The write goes through the hub page. The same instance must be seen from the detail
            // page and from the manager, while the other frame's dictionary lacks the key.
            hub.SessionState["Announcement"] = "saved by the hub";
            Assert.Same(hub.SessionState, detail.SessionState);
            Assert.Same(hub.SessionState, SuspensionManager.SessionStateForFrame(appFrame));
            Assert.NotSame(hub.SessionState, other.SessionState);
            Assert.False(other.SessionState.ContainsKey("Announcement"));
        }

        [Fact]
        public async Task Restore_WithoutSavedStateThrows()
        {
            // The frame is registered but nothing has been saved, so RestoreAsync is expected to
            // throw SuspensionManagerException.
            SuspensionManager.RegisterFrame(new Frame(), "AppFrame");

            await Assert.ThrowsAsync<SuspensionManagerException>(() => SuspensionManager.RestoreAsync());
        }

        [Fact]
        public void LoadState_GetsTheNavigationParameterGoingForwardAndBack()
        {
            var frame = new Frame();

            // Each expected list holds one entry, so the page shown after GoBack has had LoadState
            // exactly once.
            frame.Navigate(typeof(ProbePage), 1);
            var first = (ProbePage)frame.Content;
            frame.Navigate(typeof(ProbePage), 2);
            var second = (ProbePage)frame.Content;
            frame.GoBack();
            var back = (ProbePage)frame.Content;

            Assert.Equal(new object[] { 1 }, first.Parameters);
            Assert.Equal(new object[] { 2 }, second.Parameters);
            Assert.Equal(new object[] { 1 }, back.Parameters);
        }
    }

    /// <summary>A page that wires NavigationHelper as the app's pages do and keeps what LoadState gave it.</summary>
    public sealed class ProbePage : Page
    {
        private readonly NavigationHelper navigationHelper;

        public ProbePage()
        {
            Parameters = new List<object>();
            navigationHelper = new NavigationHelper(this);
            // Records each parameter and takes the frame's session dictionary. This relies on
            // Frame being set by the time LoadState runs.
            navigationHelper.LoadState += (sender, e) =>
            {
                Parameters.Add(e.NavigationParameter);
                SessionState = SuspensionManager.SessionStateForFrame(Frame);
            };
        }

        public List<object> Parameters { get; private set; }

        public Dictionary<string, object> SessionState { get; private set; }

        /// <summary>
        /// Forwarding both navigation events is what makes the helper raise LoadState.
        /// </summary>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            navigationHelper.OnNavigatedTo(e);
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            navigationHelper.OnNavigatedFrom(e);
        }
    }
}
