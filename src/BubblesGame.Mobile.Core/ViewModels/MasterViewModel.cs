/*
 * Backs the side drawer menu, where each command starts one action: opening the ad-removal screen,
 * asking for a store rating or written feedback, sharing the app, opening the developer's other
 * apps, or toggling the notification subscription. Most commands get translated texts from the
 * localize service and show dialogs through the user-dialogs service, and several record an
 * Analytics event. The subscription state is stored in app settings. This view model keeps its own
 * bindable copy of it, which PostStart loads and SubscribeCommand refreshes after each toggle.
 */
using System;
using System.Windows.Input;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Acr.UserDialogs;
using Xamarin.Essentials;
using Xamarin.Forms;
using Microsoft.AppCenter.Analytics;
using BubblesGame.Mobile.Core.Services.Interfaces;
using BubblesGame.Mobile.Core.Services;
using BubblesGame.Mobile.Core.Repositories;
using BubblesGame.Mobile.Core.Model;
using BubblesGame.Mobile.Core.ViewModels.Navigation;
using BubblesGame.Mobile.Core.Helpers;

namespace BubblesGame.Mobile.Core.ViewModels
{
    public class MasterViewModel : BaseViewModel
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IAppSettings _settings;
        private readonly IUserDialogs _userDialogs;
        private readonly ILocalizeService _localizeService;
        private readonly IAppManager _appManager;
        private readonly IAppSettings _appSettings;
        private readonly DrawerManager _drawerManager;
        private readonly IAppStore _appStore;
        private readonly IFeedbackRepository _feedbackRepository;
        private readonly IShare _share;
        private readonly INotificationManager _notificationManager;
        /// <summary>
        /// Local copy of the subscription flag so the view can bind to it and get change
        /// notifications; app settings keeps the stored value.
        /// </summary>
        private bool _isSubscribed;
        public bool IsSubscribed
        {
            get { return _isSubscribed; }
            set
            {
                // Raises PropertyChanged only on a real change, so repeated assignments from
                // PostStart or SubscribeCommand cause no extra UI updates.
                if (_isSubscribed == value)
                    return;
                _isSubscribed = value;
                RaisePropertyChanged(nameof(IsSubscribed));
            }
        }
        /// <summary>
        /// Read straight from app settings on every get; this class raises no change notification
        /// for it.
        /// </summary>
        public bool IsShowAds => _appSettings.IsShowAds;

        public MasterViewModel(IMvxNavigationService navigationService, ILocalizeService localizeService,
            IUserDialogs userDialogs, IAppSettings settings, IAppManager appManager, IAppSettings appSettings,
            CommonNavigation commonNavigation, DrawerManager drawerManager, IAppStore appStore,
            IFeedbackRepository feedbackRepository, IShare share, INotificationManager notificationManager)
        {
            _navigationService = navigationService;
            _localizeService = localizeService;
            _userDialogs = userDialogs;
            _settings = settings;
            _appSettings = appSettings;
            _appManager = appManager;
            _drawerManager = drawerManager;
            _appStore = appStore;
            _feedbackRepository = feedbackRepository;
            _share = share;
            _notificationManager = notificationManager;

            // Hooks the drawer manager's open/closed event for the life of this view model.
            _drawerManager.IsPresentedChanged += _drawerManager_IsPresentedChanged;
        }

        public override void PostStart()
        {
            base.PostStart();
            // Loads the stored subscription flag once the view model has started, so the toggle
            // shows the saved state instead of the default false.
            IsSubscribed = _appSettings.IsSubscribed;
        }

        public ICommand RemoveAdsCommand
        {
            get
            {
                // Each get builds a new command instance; the lambda hides the drawer first and
                // only then awaits navigation to the Remove Ads page.
                return new MvxAsyncCommand(async () =>
                {
                    Analytics.TrackEvent("Go to Remove Ads screen");

                    _drawerManager.HideDrawer();

                    await _navigationService.Navigate<RemoveAdsViewModel>();
                });
            }
        }

        public ICommand GoToRatingCommand
        {
            get
            {
                return new MvxAsyncCommand(async () =>
                {
                    // On iOS the store review opens at once, skipping the like/dislike question
                    // asked on other platforms.
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        _appStore.OpenStoreReview();
                        return;
                    }

                    var txtYes = _localizeService.Translate("Yes");
                    var txtNo = _localizeService.Translate("No");

                    var txtOk = _localizeService.Translate("Ok");
                    var txtCancel = _localizeService.Translate("Cancel");

                    // Yes sends the user to the store review, while No asks for free text instead,
                    // so a dislike leads to in-app feedback rather than the store.
                    if (await _userDialogs.ConfirmAsync(_localizeService.Translate("Welcome_DoYouLikeTheApp"), null,
                        txtYes, txtNo))
                    {
                        _appStore.OpenStoreReview();
                    }
                    else
                    {
                        var result = await _userDialogs.PromptAsync(_localizeService.Translate("Welcome_WhatYouDidntLike"), null,
                            txtOk, txtCancel);

                        // Cancel drops the text; on OK the thank-you alert is shown without
                        // waiting for it to close, and the typed text, which may be empty, is
                        // saved as a Feedback record.
                        if (result.Ok)
                        {
                            var userText = result.Value;

                            _userDialogs.Alert(_localizeService.Translate("Welcome_ThankYouAboutFeedback"), null,
                                txtOk);

                            await _feedbackRepository.SaveFeedbackAsync(new Feedback { Text = userText });
                        }
                    }
                });
            }
        }

        public ICommand ShareCommand
        {
            get
            {
                return new MvxAsyncCommand(async () =>
                {
                    // The share sheet texts come from translations; the link is the backend API
                    // URL from settings, or an empty string when that is null.
                    await _share.ShareRequestAsync(new ShareTextRequest
                    {
                        Title = _localizeService.Translate("Master_ShareAppTitle"),
                        Subject = _localizeService.Translate("Master_ShareAppSubject"),
                        Text = _localizeService.Translate("Master_ShareAppDescription"),
                        Uri = _appSettings.BackendApiUrl ?? ""
                    });

                    // Recorded once the awaited share request has returned without throwing.
                    Analytics.TrackEvent("Share app");
                });
            }
        }

        public ICommand GetOthersAppCommand
        {
            get
            {
                // A plain synchronous command, since opening the developer page is not awaited.
                return new MvxCommand(() =>
                {
                    _appStore.OpenDeveloperOtherApps();
                });
            }
        }

        public ICommand SubscribeCommand
        {
            get
            {
                return new MvxAsyncCommand(async () =>
                {
                    var ok = _localizeService.Translate("Ok");

                    // The flag is toggled only when notification permission is granted; e.g. a
                    // stored true becomes false with no alert, while a stored false becomes true
                    // and shows the success alert and records the Analytics event.
                    if (await _notificationManager.RequestAuthorizationAsync())
                    {
                        _appSettings.IsSubscribed = !_appSettings.IsSubscribed;
                        IsSubscribed = _appSettings.IsSubscribed;

                        if (_appSettings.IsSubscribed)
                        {
                            var message = _localizeService.Translate("Master_SuccessfulSubscribe");
                            await _userDialogs.AlertAsync(message, null, ok);

                            Analytics.TrackEvent("Successful subscribe");
                        }
                    }
                    else
                    {
                        // Permission refused: the flag stays unchanged and the user is offered a
                        // shortcut to the system notification settings; Cancel does nothing.
                        var message = _localizeService.Translate("Master_ReSubscribeIOS");
                        var ios = _localizeService.Translate("Master_OpenSettings");
                        var cancel = _localizeService.Translate("Cancel");

                        if (await _userDialogs.ConfirmAsync(message, null, ios, cancel))
                        {
                            _notificationManager.OpenNotificationSettings();
                        }
                    }
                });
            }
        }

        void _drawerManager_IsPresentedChanged(object sender, bool e)
        {
        }
    }
}
