/*
 * Tests what the announcement hub view models take from a shared list, which item they feature and
 * how many rows they show, and how the service embeds image data in descriptions. Only the first
 * test loads through a mock service, and it needs the configuration and network refresh that the
 * AppState base provides; the others pass a null service and assign Announcements directly, so
 * they run with no configuration, network or load call. Items are told apart only by their Id.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using PilotContracts.DataContracts;
using PilotsHubApp.DataModel;
using PilotsHubApp.DataModel.ExternalDataSources.Concrete;
using PilotsHubApp.DataModel.Mocks;
using PilotsHubApp.ViewModel;
using PilotsHubApp.ViewModel.Announcements;
using PilotsHubApp.ViewModel.Quests;
using PilotsHubApp.ViewModel.Resources;
using Xunit;

namespace PilotsHubApp.Tests
{
    /// <summary>
    /// Which announcements a hub list takes, which one it features and how many rows it shows,
    /// and the images embedded in descriptions.
    /// </summary>
    public class AnnouncementRulesTests : AppState
    {
        /// <summary>
        /// Builds an alert whose title joins its type and id; the assertions compare only the Id.
        /// </summary>
        private static PilotAlert Item(int id, AnnouncementType type)
        {
            return new PilotAlert { Id = id, Title = type + " " + id, Type = type };
        }

        [Fact]
        public async Task HubSections_TheAnnouncementsTakePlainAndFeaturedTheAlertsOnlyAlerts()
        {
            // Pins the status to Connected in the configuration; Initialize has to run before the
            // refresh so the model reads it.
            WriteConfiguration(NetworkStatus.Connected);
            Initialize();
            await ApplicationModel.RefreshNetworkStatusAsync();
            var items = new[] { Item(1, AnnouncementType.Alert), Item(2, AnnouncementType.Announcement), Item(3, AnnouncementType.FeaturedAnnouncement), Item(4, AnnouncementType.Alert) };
            // The mock returns no quests, these four items and empty settings, and both hub view
            // models share it and so the same list.
            var service = new PilotServiceMock(() => new PilotQuest[0], () => items, () => new UserSettings());
            // Each view model is given the type it filters the shared list by.
            var announcements = new AnnouncementsHubViewModel(AnnouncementType.Announcement, service);
            var alerts = new AnnouncementsHubViewModel(AnnouncementType.Alert, service);
            var hub = new MainPageViewModel(announcements, alerts, new QuestsHubViewModel(service), new ResourcesHubViewModel(service));

            await hub.LoadHubSectionsAsync();

            // The Announcement view is expected to take plain and featured items (2 and 3) in
            // source order, and the Alert view only the two alerts (1 and 4).
            Assert.Equal(new[] { 2, 3 }, announcements.Announcements.Select(a => a.Id));
            Assert.Equal(new[] { 1, 4 }, alerts.Announcements.Select(a => a.Id));
        }

        [Fact]
        public void Featured_IsTheLastFeaturedElseTheFirst()
        {
            // A null service is enough because these view models are never asked to load.
            var withFeatured = new AnnouncementsHubViewModel(AnnouncementType.Announcement, null);
            var withoutFeatured = new AnnouncementsHubViewModel(AnnouncementType.Announcement, null);

            withFeatured.Announcements = new ObservableCollection<PilotAlert> { Item(1, AnnouncementType.Announcement), Item(2, AnnouncementType.FeaturedAnnouncement), Item(3, AnnouncementType.FeaturedAnnouncement), Item(4, AnnouncementType.Announcement) };
            withoutFeatured.Announcements = new ObservableCollection<PilotAlert> { Item(5, AnnouncementType.Announcement), Item(6, AnnouncementType.Announcement) };

            // Items 2 and 3 are both featured and the last of them, 3, wins; with no featured item
            // the first item, 5, is taken.
            Assert.Equal(3, withFeatured.Featured.Id);
            Assert.Equal(5, withoutFeatured.Featured.Id);
        }

        [Fact]
        public void HubAnnouncements_AreTheFirstFive()
        {
            var viewModel = new AnnouncementsHubViewModel(AnnouncementType.Announcement, null);

            // Seven items, ids 1 to 7, assigned in that order.
            viewModel.Announcements = new ObservableCollection<PilotAlert>(Enumerable.Range(1, 7).Select(i => Item(i, AnnouncementType.Announcement)));

            // Only the first five are expected, in order, and the assignment alone is expected to
            // set State to Complete, with no load call.
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, viewModel.HubAnnouncements.Select(a => a.Id));
            Assert.Equal(LoadingState.Complete, viewModel.State);
        }

        [Fact]
        public void ReplaceHyperlinksWithImages_EmbedsEachImageWithDataInEveryPlaceItsNameIsUsed()
        {
            // shot1 is used twice, once as an img src and once as an a href, and shot2 has only
            // whitespace as its data.
            var content = new PilotAlert
            {
                Description = "<img src=\"shot1\"/><img src=\"shot2\"/><a href=\"shot1\">big</a>",
                ContentImages = new List<ContentImage>
                {
                    new ContentImage { Name = "shot1", ImageData = "iVBORw0KGgo=" },
                    new ContentImage { Name = "shot2", ImageData = " " },
                },
            };

            new PilotService().ReplaceHyperlinksWithImages(content);

            // Both uses of shot1 become a data URI made of the prefix data:image/png;base64, and
            // its data, while shot2 stays as it was because its data is blank.
            Assert.Equal("<img src=\"data:image/png;base64,iVBORw0KGgo=\"/><img src=\"shot2\"/><a href=\"data:image/png;base64,iVBORw0KGgo=\">big</a>", content.Description);
        }

        [Fact]
        public void ReplaceHyperlinksWithImages_LeavesBlankDescriptionsAndContentWithoutImagesAlone()
        {
            // The null description still comes with images, and the text that names shot1 comes
            // with no ContentImages at all.
            var images = new List<ContentImage> { new ContentImage { Name = "shot1", ImageData = "iVBORw0KGgo=" } };
            var blank = new PilotAlert { Description = null, ContentImages = images };
            var noImages = new PilotAlert { Description = "see shot1" };

            new PilotService().ReplaceHyperlinksWithImages(blank);
            new PilotService().ReplaceHyperlinksWithImages(noImages);

            Assert.Null(blank.Description);
            // The image name alone is not replaced when the item has no image list.
            Assert.Equal("see shot1", noImages.Description);
        }
    }
}
