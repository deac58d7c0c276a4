/*
 * Hosts the Xamarin.Forms application. On start it launches App Center with analytics and crash
 * reporting. Incoming app links are recorded in IAppSettings and followed at once when
 * MainViewModel reports it is loaded. Each resume schedules an interstitial ad. Services are
 * resolved from the MvvmCross container when each callback runs, so they must already be
 * registered by then.
 */
using System;
using System.Threading.Tasks;
using BubblesGame.Mobile.Core.Services.Interfaces;
using BubblesGame.Mobile.Core.Services.Interfaces.Ads;
using BubblesGame.Mobile.Core.ViewModels;
using BubblesGame.Mobile.Core.ViewModels.Navigation;
using MvvmCross;
using MvvmCross.Forms.Core;
using MvvmCross.Logging;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BubblesGame.Mobile.Core
{
    [XamlFilePath("FormsApp.xaml")]
    public partial class FormsApp : MvxFormsApplication
    {
        public FormsApp() => InitializeComponent();

        protected override async void OnAppLinkRequestReceived(Uri uri)
        {
            // The link is stored in every case; when the main view model is not loaded yet,
            // storing it is the only effect here.
            Mvx.IoCProvider.Resolve<IAppSettings>().LastDeepLink = uri.AbsoluteUri;

            if (MainViewModel.IsLoaded)
            {
                await Mvx.IoCProvider.Resolve<CommonNavigation>().NavigateToLastDeepLink();
            }

            base.OnAppLinkRequestReceived(uri);
        }

        protected override void OnStart()
        {
            base.OnStart();
            AppCenter.Start("uwp={uwp-app-secret};android={android-app-secret};ios={ios-app-secret};", typeof(Analytics), typeof(Crashes));
            AppCenter.LogLevel = LogLevel.Info;
        }

        protected override void OnResume()
        {
            base.OnResume();

            // Not awaited: ShowInterstitial is async void, so OnResume returns at once while the
            // delay and the ad run afterwards.
            ShowInterstitial();
        }

        public static async void ShowInterstitial()
        {
            var settings = Mvx.IoCProvider.Resolve<IAppSettings>();
            var log = Mvx.IoCProvider.Resolve<IMvxLog>();
            var adInterstitial = Mvx.IoCProvider.Resolve<IFullScreenAdManager>();

            if (settings.IsShowAds)
            {
                // Waits 5000 ms before showing. Only failures of the ad call itself are caught and
                // logged; they are not rethrown.
                await Task.Delay(5000);

                try
                {
                    await adInterstitial.ShowAdInterstitialAsync();
                }
                catch (Exception ex)
                {
                    log.ErrorException(ex.Message, ex);
                }
            }
        }
    }
}
