// Plays the Android head: sets the platform facts, registers the framework and the phone's services, creates
// MvxApp and FormsApp, starts FormsApp, hands it the app link the app was opened by (if any) and runs the app start.
using System;
using System.Globalization;
using BubblesGame.Mobile.Core;
using BubblesGame.Mobile.Core.Services.Interfaces;
using BubblesGame.Mobile.Core.Services.Interfaces.Ads;
using BubblesGame.Mobile.Core.ViewModels;
using MvvmCross;
using MvvmCross.Forms.Core;
using MvvmCross.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BubblesGame.Host
{
    public static class Setup
    {
        public static FormsApp Start(Uri appLink = null)
        {
            Device.RuntimePlatform = Device.Android;
            Device.ScreenSize = new Size(360, 640);
            DeviceInfo.Idiom = DeviceIdiom.Phone;
            DeviceInfo.Version = new Version(9, 0);
            var culture = CultureInfo.CurrentUICulture.Name == "" ? new CultureInfo("en-US") : CultureInfo.CurrentUICulture;
            CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.CurrentUICulture = culture;

            Mvx.Reset();
            MainViewModel.IsLoaded = false;
            MvxFormsSetup.RegisterFramework();
            Mvx.IoCProvider.RegisterSingleton<IAppManager>(new AppManager());
            Mvx.IoCProvider.RegisterSingleton<IAppStore>(new AppStore());
            Mvx.IoCProvider.RegisterSingleton<INotificationManager>(new NotificationManager());
            Mvx.IoCProvider.RegisterSingleton<IFullScreenAdManager>(new FullScreenAdManager());
            Mvx.IoCProvider.RegisterSingleton<ISimpleAudioPlayer>(new SimpleAudioPlayer());

            var mvxApp = new MvxApp();
            mvxApp.Initialize();

            var formsApp = new FormsApp();
            formsApp.SendStart();
            // As Forms' LoadApplication does, a launch by an app link hands the link over before the app start.
            if (appLink != null)
                formsApp.SendOnAppLinkRequestReceived(appLink);
            Mvx.IoCProvider.Resolve<IMvxAppStart>().Start();
            return formsApp;
        }
    }
}
