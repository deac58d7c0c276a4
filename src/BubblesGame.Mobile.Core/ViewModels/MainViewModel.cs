/*
 * Home screen for the game list. On start it loads all games from the game manager, follows any
 * pending deep link and republishes one app link per game. App links are refreshed no more often
 * than every 30 days. A one-time review prompt is shown on the ninth launch. Commands open a game
 * screen, which is passed the `IGame`, or show a game's description, and both record an analytics
 * event.
 */
using Acr.UserDialogs;
using BubblesGame.Mobile.Core.Games;
using BubblesGame.Mobile.Core.Helpers;
using BubblesGame.Mobile.Core.Services.Interfaces;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Logging;
using Microsoft.AppCenter.Analytics;
using System.Collections.Generic;
using Xamarin.Forms;
using System;

namespace BubblesGame.Mobile.Core.ViewModels
{
    public class MainViewModel : BaseViewModel
    {
        private readonly IMvxNavigationService _navigationService;

        /// <summary>
        /// Static, set once the first `PostStart` finishes, so other code can tell whether the home
        /// screen has loaded.
        /// </summary>
        public static bool IsLoaded { get; set; }

        private readonly IUserDialogs _userDialogs;

        private List<IGame> _games;

        private readonly ILocalizeService _localizeService;

        private readonly IAppManager _appManager;

        private readonly IMvxLog _mvxLog;

        private readonly IGameManager _gameManager;

        private readonly IAppStore _appStore;

        private readonly IAppSettings _appSettings;

        public List<IGame> Games
        {
            get => _games;

            set
            {

                if (Equals(_games, value))
                {
                    return;
                }

                _games = value;
                RaisePropertyChanged(() => Games);
            }
        }

        public bool IsShowAds => _appSettings.IsShowAds;

        public MainViewModel(
            IMvxNavigationService navigationService,
            ILocalizeService localizeService,
            IUserDialogs userDialogs,
            IAppManager appManager,
            IAppSettings appSettings,
            INotificationManager notificationManager,
            IMvxLog mvxLog,
            IGameManager gameManager,
            IAppStore appStore)
        {
            _navigationService = navigationService;
            _localizeService = localizeService;
            _userDialogs = userDialogs;
            _appSettings = appSettings;
            _appManager = appManager;
            _mvxLog = mvxLog;
            _gameManager = gameManager;
            _appStore = appStore;
        }

        public override async void PostStart()
        {
            // Async void, so the awaited deep-link navigation and the later steps run without the
            // caller waiting for them.
            base.PostStart();

            IsBusy = true;

            Games = _gameManager.GetAll();

            // A deep link stored before the screen was ready is followed here, after the game list
            // is loaded.
            await CommonNavigation.NavigateToLastDeepLink();

            PopulateDeepLinkSearch();

            IsLoaded = true;

            TryToReviewApp();

            IsBusy = false;
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();

            // `IsShowAds` is read from settings rather than stored here, so it is raised again to
            // pick up any change made while another screen was shown.
            RaisePropertyChanged(() => IsShowAds);
        }

        private async void TryToReviewApp()
        {
            // Counts `PostStart` calls. Because the check uses `==`, the prompt is considered only
            // on exactly the ninth one.
            _appSettings.AppLaunchedCount++;
            if (_appSettings.AppLaunchedCount == 9 && !_appSettings.IsAppReviewed)
            {
                // Android asks first and records a review only if confirmed. Other platforms open
                // the store review page straight away.
                if (Device.RuntimePlatform == Device.Android)
                {
                    var okButton = _localizeService.Translate("Master_Feedback");
                    var noButton = _localizeService.Translate("Cancel");

                    var confirmResult = await _userDialogs.ConfirmAsync(_localizeService.Translate("Welcome_DoYouLikeTheApp"), null, okButton, noButton);
                    if (confirmResult)
                    {
                        _appStore.OpenStoreReview();

                        _appSettings.IsAppReviewed = true;
                    }
                }
                else
                {
                    _appStore.OpenStoreReview();

                    _appSettings.IsAppReviewed = true;
                }

                // Tracked on the ninth launch whatever the answer was.
                Analytics.TrackEvent($"Like app from main over screen");
            }
        }

        private void PopulateDeepLinkSearch()
        {
            if (!_appManager.IsDeepLinksAvailable)
            {
                return;
            }

            // The stored date is the next allowed refresh, so nothing is done until 30 days after
            // the last successful run.
            if (_appSettings.LastestDeepLinksUpdate > DateTime.Now)
            {
                return;
            }

            try
            {
                // Links from the previous run are removed before they are registered again, so
                // games that are gone no longer stay listed.
                foreach (var v in _appSettings.DeepLinks)
                {
                    Xamarin.Forms.Application.Current.AppLinks.DeregisterLink(new Uri(v));
                }

                var deepLinks = new List<string>();

                foreach (var game in Games)
                {
                    // Uses the same id query that `GameSceneViewModel.Init` parses when the link
                    // is opened.
                    var deepLinkStr = $"{_appSettings.BackendApiUrl}?id={game.Id}";

                    var deepLink = new AppLinkEntry
                    {
                        Title = game.Name,
                        Description = game.Description,
                        AppLinkUri = new Uri(deepLinkStr, UriKind.RelativeOrAbsolute)
                    };

                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        deepLink.Thumbnail = ImageSource.FromFile("Icon-App-76x76.png");
                    }

                    deepLink.KeyValues.Add("contentType", "Bubbles Antistress Game");
                    deepLink.KeyValues.Add("appName", _appManager.AppName);
                    deepLink.KeyValues.Add("companyName", "Renrador");

                    Application.Current.AppLinks.RegisterLink(deepLink);
                    deepLinks.Add(deepLinkStr);
                }

                // Saved only after every game registers. If one fails, the catch leaves the old
                // list and date in place, so the next launch tries again.
                _appSettings.DeepLinks = deepLinks;
                _appSettings.LastestDeepLinksUpdate = DateTime.Now.AddDays(30);
            }
            catch (Exception ex)
            {
                _mvxLog.ErrorException("DeepLinksError", ex);
            }
        }

        public IMvxAsyncCommand<IGame> StartTheGameCommand => new MvxAsyncCommand<IGame>(async (args) =>
        {
            // Navigation is awaited before the event is recorded, so a failed navigation records
            // nothing.
            await _navigationService.Navigate<GameSceneViewModel, IGame>(args);
            Analytics.TrackEvent("Start game", new Dictionary<string, string>
                {
                    { "id", args.Id.ToString() },
                    {"name",args.Name }
                });
        });

        public IMvxAsyncCommand<IGame> ShowGameDescription => new MvxAsyncCommand<IGame>(async (args) =>
        {
            await _userDialogs.AlertAsync(args.Description);
            Analytics.TrackEvent("Read game description", new Dictionary<string, string>
                {
                    { "id", args.Id.ToString() },
                    {"name",args.Name }
                });
        });
    }
}
