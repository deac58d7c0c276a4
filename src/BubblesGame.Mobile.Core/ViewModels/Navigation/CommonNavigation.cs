/*
 * Supplies drawer-menu commands and deep-link handling shared by view models. Every command first
 * hides the drawer, then opens a browser, navigates to a view model, or pops to the root page.
 * Each command property builds a new MvxAsyncCommand on every get, so two bindings get two
 * distinct instances. NavigateToLastDeepLink consumes the stored LastDeepLink exactly once,
 * whether or not navigation succeeds.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using BubblesGame.Mobile.Core.Helpers;
using BubblesGame.Mobile.Core.Services;
using BubblesGame.Mobile.Core.Services.Interfaces;
using BubblesGame.Mobile.Core.ViewModels.Navigation.ViewModelNavigation;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Xamarin.Essentials;

namespace BubblesGame.Mobile.Core.ViewModels.Navigation
{
    public class CommonNavigation
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly ILocalizeService _localizeService;
        private readonly IAppSettings _appSettings;
        private readonly IAppManager _appManager;
        private readonly Acr.UserDialogs.IUserDialogs _userDialogs;
        private readonly DrawerManager _drawerManager;

        public CommonNavigation(IMvxNavigationService navigationService, ILocalizeService localizeService, 
            IAppSettings appSettings, IAppManager appManager, Acr.UserDialogs.IUserDialogs userDialogs, DrawerManager drawerManager)
        {
            _navigationService = navigationService;
            _localizeService = localizeService;
            _appSettings = appSettings;
            _appManager = appManager;
            _userDialogs = userDialogs;
            _drawerManager = drawerManager;
        }

        public ICommand OpenUrlCommand => new MvxAsyncCommand<string>(async url =>
        {
            _drawerManager.HideDrawer();
            await _appManager.OpenBrowserAsync(url, BrowserLaunchMode.SystemPreferred);
        });

        public ICommand OpenPrivacyPolicyCommand => new MvxAsyncCommand(async () =>
        {
            _drawerManager.HideDrawer();
            // The path uses the UI culture's two-letter language. For example, culture uk-UA gives
            // BackendApiUrl + "/uk/privacy_policy.html".
            var uri = $"{_appSettings.BackendApiUrl}/{_localizeService.CurrentUICultureInfo.TwoLetterISOLanguageName}/privacy_policy.html";
            var title = _localizeService.Translate("Master_PrivacyPolicy");
            await _navigationService.Navigate<WebBrowserViewModel, WebBrowserViewModelParams>(new WebBrowserViewModelParams
            { Url = uri, Title = title });

            // The event is sent only after Navigate completes without throwing.
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Read privacy policy");
        });

        public ICommand SettingsCommand => new MvxAsyncCommand(async () =>
        {
            _drawerManager.HideDrawer();
            await _navigationService.Navigate<SettingsViewModel>();
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Go to Settings");
        });

        public ICommand GoHomeCommand => new MvxAsyncCommand(async () =>
        {
            _drawerManager.HideDrawer();
            // Pops the navigation stack back to its root page instead of pushing a new page.
            await _navigationService.ChangePresentation(new MvvmCross.Presenters.Hints.MvxPopToRootPresentationHint(true));
        });

   
        /// <summary>
        /// If there is any deeplink url, Go to the URL.
        /// </summary>
        public async Task NavigateToLastDeepLink()
        {
            // A null or empty link does nothing and sends no analytics event.
            if (!string.IsNullOrEmpty(_appSettings.LastDeepLink))
            {
                try
                {
                    var uri = _appSettings.LastDeepLink;

                    // Links the MvvmCross router can resolve open in-app, and anything else goes
                    // to the system browser.
                    if (await _navigationService.CanNavigate(uri))
                        await _navigationService.Navigate(uri);
                    else
                        //Open in browser
                        await _appManager.OpenBrowserAsync(uri, BrowserLaunchMode.SystemPreferred);
                }
                finally
                {
                    // The link is cleared even if navigation throws, so a failing link is not
                    // retried on the next call. The exception still propagates, and the analytics
                    // event below is then skipped.
                    _appSettings.LastDeepLink = null;
                }

                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Navigated by DeepLink");
            }
        }
    }
}
