/*
 * Exposes the user's game preferences (vibration, sound, scene changing and toasts) as bindable
 * toggles for the settings page, plus a read-only ad flag. None of the toggles has a backing
 * field: each reads and writes app settings directly, so a change is stored as soon as the binding
 * sets it. OK and the hardware back button both just close the page.
 */
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Acr.UserDialogs;
using Microsoft.AppCenter.Analytics;
using BubblesGame.Mobile.Core.Model;
using BubblesGame.Mobile.Core.Services.Interfaces;
using BubblesGame.Mobile.Core.ViewModels.Interfaces;

namespace BubblesGame.Mobile.Core.ViewModels
{
    public class SettingsViewModel : BaseViewModel, IBackButtonViewModel
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IUserDialogs _userDialogs;
        private readonly ILocalizeService _localizeService;
        private readonly IAppManager _appManager;
        private readonly IMvxLog _mvxLog;
        private readonly IAppSettings _appSettings;

        /// <summary>
        /// Read-only here; it is changed elsewhere, for example by RemoveAdsViewModel.
        /// </summary>
        public bool IsShowAds => _appSettings.IsShowAds;

        public bool IsVibarationAllowed
        {
            get => _appSettings.IsVibarationAllowed;
            set
            {
                // The comparison reads the stored value, so setting the same value again writes
                // nothing and raises no notification; the three toggles below follow the same
                // pattern.
                if (IsVibarationAllowed == value)
                    return;

                _appSettings.IsVibarationAllowed = value;

                RaisePropertyChanged(nameof(IsVibarationAllowed));
            }
        }

        public bool IsSoundAllowed
        {
            get => _appSettings.IsSoundAllowed;
            set
            {
                if (IsSoundAllowed == value)
                    return;

                _appSettings.IsSoundAllowed = value;

                RaisePropertyChanged(nameof(IsSoundAllowed));
            }
        }

        public bool IsSceneChangingAllowed
        {
            get => _appSettings.IsSceneChangingAllowed;
            set
            {
                if (IsSceneChangingAllowed == value)
                    return;

                _appSettings.IsSceneChangingAllowed = value;

                RaisePropertyChanged(nameof(IsSceneChangingAllowed));
            }
        }

        public bool IsShowToastAllowed
        {
            get => _appSettings.IsShowToastAllowed;
            set
            {
                if (IsShowToastAllowed == value)
                    return;

                _appSettings.IsShowToastAllowed = value;

                RaisePropertyChanged(nameof(IsShowToastAllowed));
            }
        }

        public SettingsViewModel(IMvxNavigationService navigationService, ILocalizeService localizeService,
            IUserDialogs userDialogs, IAppManager appManager,
            IAppSettings appSettings, INotificationManager notificationManager,
            IMvxLog mvxLog)
        {
            _navigationService = navigationService;
            _localizeService = localizeService;
            _userDialogs = userDialogs;
            _appSettings = appSettings;
            _appManager = appManager;
            _mvxLog = mvxLog;
        }

        public override async void PostStart()
        {
            base.PostStart();
            IsBusy = true;

            IsBusy = false;
        }

        public bool OnBackButtonPressed()
        {
            // Back closes the page and returns true, doing the same as OkCommand.
            Close();
            return true;
        }

        public IMvxCommand OkCommand
        {
            get
            {
                // Nothing is saved on close, because each toggle has already written its value to
                // app settings.
                return new MvxCommand(() =>
                {
                    Close();
                });
            }
        }
    }
}
