/*
 * Classifies media items; Unknown is zero, the default for unset fields.
 */
namespace FenbeZa.ServiceModels.Media
{
    public enum MediaType
    {
        Unknown = 0,
        Audio = 1,
        Video = 2
    }
}
