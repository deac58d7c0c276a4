/*
 * Sizes an ad banner can take: Banner is 0, SmartBannerPortrait 1.
 */
namespace BubblesGame.Mobile.Core.CustomControls
{
    public enum AdSizes
    {
        Banner = 0,
        SmartBannerPortrait
    }
}
