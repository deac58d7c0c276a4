// Stand-ins for the phone's services that the Android head registers: each prints what the phone would do.
using System;
using System.Threading.Tasks;
using BubblesGame.Mobile.Core.Services.Interfaces;
using BubblesGame.Mobile.Core.Services.Interfaces.Ads;
using MvvmCross.Logging;
using Xamarin.Essentials;

namespace BubblesGame.Host
{
    public class AppManager : IAppManager
    {
        public string AppName => "Tap Battle";

        public bool IsDeepLinksAvailable => true;

        public Task OpenBrowserAsync(string url, BrowserLaunchMode launchMode) => Browser.OpenAsync(url, launchMode);

        public void Vibrate(double duration) => Vibration.Vibrate(duration);
    }

    public class AppStore : IAppStore
    {
        public void OpenStoreReview() => Console.WriteLine("[store] review page of Tap Battle");

        public void OpenDeveloperOtherApps() => Console.WriteLine("[store] other apps of the developer");
    }

    // Grants notification permission.
    public class NotificationManager : INotificationManager
    {
        public Task<bool> RequestAuthorizationAsync()
        {
            Console.WriteLine("[notifications] permission granted");
            return Task.FromResult(true);
        }

        public void OpenNotificationSettings() => Console.WriteLine("[notifications] settings opened");
    }

    // Shows no real ad: a rewarded ad earns 0.
    public class FullScreenAdManager : IFullScreenAdManager
    {
        public Task<int> ShowAdRewardedAsync()
        {
            Console.WriteLine("[ad] rewarded ad shown, reward 0");
            return Task.FromResult(0);
        }

        public Task ShowAdInterstitialAsync()
        {
            Console.WriteLine("[ad] interstitial shown");
            return Task.CompletedTask;
        }
    }

    public class SimpleAudioPlayer : ISimpleAudioPlayer
    {
        public void PlaySound(string fileName, IMvxLog mvxLog) => Console.WriteLine("[sound] " + fileName);
    }
}
