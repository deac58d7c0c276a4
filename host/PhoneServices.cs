// Stand-ins for the phone's services that the Android head registers: each prints what the phone would do.
using System;
using System.Threading.Tasks;
using BubblesGame.Mobile.Core.Services.Interfaces;
using BubblesGame.Mobile.Core.Services.Interfaces.Ads;
using MvvmCross.Logging;
using Xamarin.Essentials;
using Xamarin.Forms;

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

    // Shows no real ad, but an ad holds the screen for a moment, as on the phone: three timer periods (a test that
    // shortens the timers shortens it too). A rewarded ad earns 0.
    public class FullScreenAdManager : IFullScreenAdManager
    {
        private static Task Showing() => Task.Delay(TimeSpan.FromSeconds(3 * Device.TimerScale));

        public async Task<int> ShowAdRewardedAsync()
        {
            Console.WriteLine("[ad] rewarded ad shown, reward 0");
            await Showing();
            return 0;
        }

        public async Task ShowAdInterstitialAsync()
        {
            Console.WriteLine("[ad] interstitial shown");
            await Showing();
        }
    }

    public class SimpleAudioPlayer : ISimpleAudioPlayer
    {
        public void PlaySound(string fileName, IMvxLog mvxLog) => Console.WriteLine("[sound] " + fileName);
    }
}
