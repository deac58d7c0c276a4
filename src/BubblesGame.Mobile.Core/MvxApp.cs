/*
 * Sets up the MvvmCross container and the start screen. The constructor registers factory-based
 * services and a log. Initialize maps settings, game, sharing, feedback and localization
 * interfaces, then makes RootViewModel the first view model shown.
 */
using Acr.UserDialogs;
using BubblesGame.Mobile.Core.Repositories;
using BubblesGame.Mobile.Core.Services;
using BubblesGame.Mobile.Core.Services.Interfaces;
using BubblesGame.Mobile.Core.ViewModels;
using BubblesGame.Mobile.Core.ViewModels.Navigation;
using MvvmCross.Forms.Presenters;
using MvvmCross.Logging;
using MvvmCross.Plugin;
using MvvmCross.ViewModels;
using MvvmCross;
using Plugin.InAppBilling;
using Xamarin.Forms;

namespace BubblesGame.Mobile.Core
{
    public class MvxApp : MvxApplication
    {
        public MvxApp()
        {
            // A factory registration runs its lambda on every resolve, so CommonNavigation and
            // DrawerManager are built anew for each request.
            Mvx.IoCProvider.RegisterType(() => UserDialogs.Instance);
            Mvx.IoCProvider.RegisterType(() => Mvx.IoCProvider.IoCConstruct<CommonNavigation>());

            Mvx.IoCProvider.RegisterType(() => Mvx.IoCProvider.IoCConstruct<DrawerManager>());
            
            // Registers an IMvxLog tagged for MvxApp; FormsApp.ShowInterstitial resolves this log.
            Mvx.IoCProvider.RegisterType(() => Mvx.IoCProvider.Resolve<IMvxLogProvider>().GetLogFor<MvxApp>());
        }

        public override void Initialize()
        {
            Mvx.IoCProvider.RegisterType<IAppSettings, AppSettings>();
            // GameManager is the only singleton here: it is built on the first resolve and shared
            // afterwards, while the other mappings are transient.
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IGameManager, GameManager>();
            Mvx.IoCProvider.RegisterType<IShare, Share>();
            Mvx.IoCProvider.RegisterType<IFeedbackRepository, FeedbackRepository>();
            Mvx.IoCProvider.RegisterType<ILocalizeService, LocalizeService>();

            RegisterAppStart<RootViewModel>();
        }
    }
}
