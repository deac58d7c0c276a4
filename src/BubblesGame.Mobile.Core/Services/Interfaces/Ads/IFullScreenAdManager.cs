/*
 * Shows full-screen ads; the rewarded kind yields an integer reward.
 */
using System.Threading.Tasks;

namespace BubblesGame.Mobile.Core.Services.Interfaces.Ads
{
    public interface IFullScreenAdManager
    {
        Task<int> ShowAdRewardedAsync();

        Task ShowAdInterstitialAsync();
    }
}
