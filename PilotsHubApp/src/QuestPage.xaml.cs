/*
 * Shows one quest through QuestPageViewModel. The constructor sets the view model as DataContext
 * and takes the submit button's label from resources. It also subscribes the view model's
 * LoadState handler to NavigationHelper's LoadState event, so restoring the page's state is left
 * to the view model.
 */
using PilotsHubApp.Common;
using PilotsHubApp.DataModel;
using PilotsHubApp.ViewModel.Quests;
using Windows.ApplicationModel.Resources;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Navigation;

namespace PilotsHubApp
{
    /// <summary>
    /// One quest, with the button that submits it as completed.
    /// </summary>
    public sealed partial class QuestPage : Page
    {
        private QuestPageViewModel viewModel;

        private readonly NavigationHelper navigationHelper;
        private readonly ResourceLoader _resourceLoader = ResourceLoader.GetForCurrentView("Resources");

        public QuestPage()
        {
            this.InitializeComponent();

            viewModel = new QuestPageViewModel();
            this.DataContext = viewModel;

            SubmitQuestButton.Content = _resourceLoader.GetString("SubmitQuestButton/Content");

            this.navigationHelper = new NavigationHelper(this);
            // Subscribed in the constructor, before any navigation can reach the helper.
            this.navigationHelper.LoadState += viewModel.LoadState;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // The visit is logged before the helper handles the navigation.
            AppLogger.LogNavigationEvent("QuestPage");
            this.navigationHelper.OnNavigatedTo(e);
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            this.navigationHelper.OnNavigatedFrom(e);
        }
    }
}
