/*
 * Declares delegate signatures for load-state and save-state events, and string keys naming
 * announcement navigation arguments.
 */
namespace PilotsHubApp.Common
{
    public delegate void LoadStateEventHandler(object sender, LoadStateEventArgs e);

    public static class NavigationArgument
    {
        public const string AnnouncementItem = "AnnouncementItem";
        public const string AnnouncementType = "AnnouncementType";
    }

    public delegate void SaveStateEventHandler(object sender, SaveStateEventArgs e);
}
