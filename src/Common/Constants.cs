/*
 * Holds the media URL template matching the controller's route prefix.
 */
namespace PELSALIA.ImageVault.Common
{
    public class Constants
    {
        public const string MediaUrlBase = "/nisapi/{APIVersion}/imagevault/{siteId}/";
    }
}
