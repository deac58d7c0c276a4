// Plays the Android head: sets the platform facts, registers the framework and the phone's services, creates
// MvxApp and FormsApp, starts FormsApp and runs the app start.
using System;
using System.Globalization;
using BubblesGame.Mobile.Core;
using BubblesGame.Mobile.Core.Services.Interfaces;
using BubblesGame.Mobile.Core.Services.Interfaces.Ads;
using MvvmCross;
using MvvmCross.Forms.Core;
using MvvmCross.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BubblesGame.Host
{
    public static class Setup
    {
        public static FormsApp Start()
        {
            Device.RuntimePlatform = Device.Android;
            Device.ScreenSize = new Size(360, 640);
            DeviceInfo.Idiom = DeviceIdiom.Phone;
            DeviceInfo.Version = new Version(9, 0);
            var culture = CultureInfo.CurrentUICulture.Name == "" ? new CultureInfo("en-US") : CultureInfo.CurrentUICulture;
            CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.CurrentUICulture = culture;

            Mvx.Reset();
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
            Mvx.IoCProvider.Resolve<IMvxAppStart>().Start();
            return formsApp;
        }
    }
}
