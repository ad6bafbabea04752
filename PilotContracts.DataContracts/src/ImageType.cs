/*
 * Kinds of content image, numbered from zero, so Inline is the default value.
 */
namespace PilotContracts.DataContracts
{
    public enum ImageType
    {
        Inline = 0,
        Thumbnail = 1,
        Standard = 2,
    }
}
