/*
 * Runs one game screen. It binds a game object's playground, timer and round events to bindable
 * properties, sounds, vibration, toasts and background colour. `Prepare` receives the game, either
 * from navigation or from `Init` with a numeric id. The first size report from the view works out
 * the bubble grid, plays the start animation and starts the game. View appearance and
 * disappearance attach and detach the event handlers and resume or pause play. Two static fields
 * pace rewarded and interstitial ads across every instance of this screen.
 */
using System.Threading.Tasks;
using Acr.UserDialogs;
using BubblesGame.Mobile.Core.Games;
using BubblesGame.Mobile.Core.Repositories;
using BubblesGame.Mobile.Core.Services;
using BubblesGame.Mobile.Core.Services.Interfaces;
using BubblesGame.Mobile.Core.Services.Interfaces.Ads;
using BubblesGame.Mobile.Core.ViewModels.Interfaces;
using BubblesGame.Mobile.Core.ViewModels.Navigation;
using MvvmCross.Base;
using MvvmCross.Navigation;
using MvvmCross.Logging;
using BubblesGame.Mobile.Core.CustomControls;
using MvvmCross.Commands;
using System.Windows.Input;
using System;
using Xamarin.Forms;
using System.Linq;
using BubblesGame.Mobile.Core.Helpers;
using Nito.AsyncEx;
using ViewModelNavigation = BubblesGame.Mobile.Core.ViewModels.Navigation.ViewModelNavigation;

[assembly: MvvmCross.ViewModels.MvxNavigation(typeof(BubblesGame.Mobile.Core.ViewModels.GameSceneViewModel), @"^https://backend\.example/?\?id=(?<id>\d+)$")]

namespace BubblesGame.Mobile.Core.ViewModels
{
    public class GameSceneViewModel : BaseViewModel<IGame>, IBackButtonViewModel
    {
        private readonly ILocalizeService _localizeService;

        private readonly IMvxNavigationService _navigationService;

        private readonly IAppManager _appManager;

        private readonly IAppSettings _appSettings;

        private readonly IUserDialogs _userDialogs;

        private readonly IFeedbackRepository _feedbackRepository;

        private readonly IMvxLog _mvxLog;

        private readonly IFullScreenAdManager _fullScreenAdManager;

        private readonly IGameManager _gameManager;

        private readonly IMvxMainThreadAsyncDispatcher _mvxMainThreadAsyncDispatcher;

        private readonly Random _random = new Random();

        /// <summary>
        /// Serialises the size-allocated command so that only one call at a time can test and set
        /// `_runOnce`.
        /// </summary>
        private readonly AsyncLock _mutex = new AsyncLock();

        private readonly ISimpleAudioPlayer _audioPlayer;

        private readonly DrawerManager _drawerManager;

        private const int LaunchAdForEveryN = 3;

        /// <summary>
        /// Set by the first size allocation so that later size reports never start a second game.
        /// </summary>
        private bool _runOnce;

        /// <summary>
        /// True from the first game start until the first playground update arrives, which then
        /// hides the loading dialog.
        /// </summary>
        private bool _isInitialLoad;

        /// <summary>
        /// Limits the "watch ad" toast to one per screen instance.
        /// </summary>
        private bool _gameWatchAdRunOnce;

        /// <summary>
        /// Static, so it keeps flipping across rounds and across screen instances; the default
        /// `false` means the first finished round shows no rewarded ad.
        /// </summary>
        private static bool _isAdRewardedFirstTimePlay;

        /// <summary>
        /// Static count of game starts on all screen instances, used with `LaunchAdForEveryN` to
        /// pace interstitial ads.
        /// </summary>
        private static int _adLaunchCount;

        private IGame _game;

        private bool _isLiked;

        private BubblesDefenition _bubblesDefenition;

        private PlayPoint[] _updatePoints;

        private Color _sceneColor;

        private string _gameScore;

        private string _gameTime;

        public IGame Game
        {
            get => _game;

            set
            {
                if (Equals(_game, value))
                {
                    return;
                }

                _game = value;
                // The commands and title depend on the game, so bindings are told to read them
                // again when it changes.
                RaisePropertyChanged(() => Title);
                RaisePropertyChanged(() => PlaySceneClickedByCommand);
                RaisePropertyChanged(() => CloseCommand);
                RaisePropertyChanged(() => Game);
            }
        }

        public string Title => Game?.Name;

        public bool IsLiked
        {
            get => _isLiked;

            set
            {
                if (_isLiked == value)
                {
                    return;
                }

                _isLiked = value;
                RaisePropertyChanged(() => IsLiked);
            }
        }

        public bool IsShowAds => _appSettings.IsShowAds;

        public BubblesDefenition BubblesDefenition
        {
            get => _bubblesDefenition;

            set
            {
                if (Equals(_bubblesDefenition, value))
                {
                    return;
                }

                _bubblesDefenition = value;
                RaisePropertyChanged(() => BubblesDefenition);
            }
        }

        public PlayPoint[] UpdatePoints
        {
            get => _updatePoints;

            set
            {
                if (Equals(_updatePoints, value))
                {
                    return;
                }

                _updatePoints = value;
                RaisePropertyChanged(() => UpdatePoints);
            }
        }

        public Color SceneColor
        {
            get => _sceneColor;

            set
            {
                if (_sceneColor == value)
                {
                    return;
                }

                _sceneColor = value;
                RaisePropertyChanged(() => SceneColor);
            }
        }

        public string GameScore
        {
            get => _gameScore;

            set
            {
                if (string.Equals(_gameScore, value, StringComparison.Ordinal))
                {
                    return;
                }

                _gameScore = value;
                RaisePropertyChanged(() => GameScore);
            }
        }

        public string GameTime
        {
            get => _gameTime;

            set
            {
                if (string.Equals(_gameTime, value, StringComparison.Ordinal))
                {
                    return;
                }

                _gameTime = value;
                RaisePropertyChanged(() => GameTime);
            }
        }

        /// <summary>
        /// The count is raised before this is read, so with ads on the 3rd, 6th, 9th and later
        /// multiples of three game starts get an interstitial.
        /// </summary>
        public bool WillShowInterstitialAd => IsShowAds && _adLaunchCount % LaunchAdForEveryN == 0;

        /// <summary>
        /// Because the flag toggles after every finished round, with ads on a rewarded ad is
        /// offered every other round.
        /// </summary>
        public bool WillShowRewardedAd => IsShowAds && _isAdRewardedFirstTimePlay;

        public GameSceneViewModel(
            ILocalizeService localizeService,
            IMvxNavigationService navigationService,
            IAppManager appManager,
            IAppSettings appSettings,
            IUserDialogs userDialogs,
            IFeedbackRepository feedbackRepository,
            IFullScreenAdManager fullScreenAdManager,
            IMvxLog mvxLog,
            IGameManager gameManager,
            IMvxMainThreadAsyncDispatcher mvxMainThreadAsyncDispatcher,
            DrawerManager drawerManager,
            ISimpleAudioPlayer audioPlayer)
        {
            _localizeService = localizeService;
            _navigationService = navigationService;
            _appManager = appManager;
            _appSettings = appSettings;
            _userDialogs = userDialogs;
            _feedbackRepository = feedbackRepository;
            _mvxLog = mvxLog;
            _fullScreenAdManager = fullScreenAdManager;
            _gameManager = gameManager;
            _mvxMainThreadAsyncDispatcher = mvxMainThreadAsyncDispatcher;
            _drawerManager = drawerManager;
            _audioPlayer = audioPlayer;
        }

        /// <summary>
        /// Deep-link entry point. Anything that is blank, not an integer or not a known game id
        /// leaves `Game` null, and `PostStart` then closes the screen.
        /// </summary>
        public void Init(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                return;
            }

            if (int.TryParse(id, out int gameId))
            {
                var game = _gameManager.GetById(gameId);
                if (game != null)
                {
                    Prepare(game);
                    return;
                }
            }
        }

        /// <summary>
        /// Async void event handler. Any exception it lets through is not observed by the game that
        /// raised the event.
        /// </summary>
        private async void Game_RoundFinished(object sender, RoundFinishedArgs e)
        {
            // The round sound plays only when play goes on; the game-over screen gets the sound in
            // its parameters instead.
            if (!e.IsGameOver)
            {
                await DoPlaySoundAsync(e.Sound);
            }

            var score = 0;
            if (WillShowRewardedAd)
            {
                // Play is paused while the ad is on screen. A failed ad is logged, leaves the
                // score at 0 and still lets play resume.
                Game.PauseGame();
                try
                {
                    score = await _fullScreenAdManager.ShowAdRewardedAsync();
                }
                catch (Exception ex)
                {
                    _mvxLog.ErrorException(ex.Message, ex);
                }

                Game.ResumeGame();
            }

            // Toggled after every round, whether or not an ad ran, so the next round's decision
            // flips.
            _isAdRewardedFirstTimePlay = !_isAdRewardedFirstTimePlay;

            if (!IsShowAds)
            {
                // With ads off the player gets a random bonus instead, from 50 to 99 since the
                // upper bound is exclusive.
                score = _random.Next(50, 100);
            }

            // A running round always adds its score, even 0. At game over only a positive score is
            // added, which happens before `Game.Score` is read for the result screen.
            if (!e.IsGameOver || score > 0)
            {
                Game.AddRewardedScore(score);
            }

            if (e.IsGameOver)
            {
                await _navigationService.Navigate<GameOverViewModel, ViewModelNavigation.GameOverResultParam>(
                    new ViewModelNavigation.GameOverResultParam
                    {
                        ScoreResult = Game.Score,
                        TotalSeconds = e.TotalSeconds,
                        GameId = Game.Id,
                        GameName = Game.Name,
                        Sound = e.Sound
                    });
            }
        }

        private void Game_TimerUpdate(object sender, TimerArgs e)
        {
            // `TimeSpan.Minutes` drops whole hours, so 125 seconds shows as "02:05" and 3725
            // seconds as "02:05" too.
            var t = TimeSpan.FromSeconds(e.TotalSeconds);

            _mvxMainThreadAsyncDispatcher.ExecuteOnMainThreadAsync(() =>
                {
                    GameTime = string.Format("{0:D2}:{1:D2}", t.Minutes, t.Seconds);
                    return;
                }, true);

            // The toast is shown at most once, on the first tick near the end of a round that will
            // be followed by a rewarded ad.
            if (!_gameWatchAdRunOnce)
            {
                if (e.IsRoundFinishSoon && WillShowRewardedAd)
                {
                    _gameWatchAdRunOnce = true;
                    DoShowToast(_localizeService.Translate("Game_WatchAd"));
                }
            }
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();

            // The side drawer swipe is turned off while this screen is visible and turned back on
            // in `ViewDisappeared`.
            _drawerManager.IsGestureEnabled = false;
            if (Game != null)
            {
                // `Prepare` has already subscribed, so removing before adding keeps each handler
                // attached exactly once however often the view reappears.
                Game.PlaygroundUpdate -= Game_PlaygroundUpdate;
                Game.TimerUpdate -= Game_TimerUpdate;
                Game.RoundFinished -= Game_RoundFinished;
                Game.PlaygroundUpdate += Game_PlaygroundUpdate;
                Game.TimerUpdate += Game_TimerUpdate;
                Game.RoundFinished += Game_RoundFinished;
                Game.ResumeGame();
            }
        }

        public override void ViewDisappeared()
        {
            base.ViewDisappeared();

            _drawerManager.IsGestureEnabled = true;
            if (Game != null)
            {
                Game.PauseGame();
                Game.PlaygroundUpdate -= Game_PlaygroundUpdate;
                Game.TimerUpdate -= Game_TimerUpdate;
                Game.RoundFinished -= Game_RoundFinished;
            }
        }

        /// <summary>
        /// Raised by the game, possibly off the UI thread, so bindable properties are set through
        /// the main-thread dispatcher.
        /// </summary>
        private void Game_PlaygroundUpdate(object sender, PlaygroundUpdateArgs e)
        {
            if (_isInitialLoad)
            {
                _isInitialLoad = false;
                _userDialogs.HideLoading();
            }

            _mvxMainThreadAsyncDispatcher.ExecuteOnMainThreadAsync(() =>
                {
                    // A null or empty point set keeps the previous points on screen.
                    if (e.Points != null && e.Points.Any())
                    {
                        UpdatePoints = e.Points;
                    }

                    // Two scores show as "3 : 5", a single score as "3", and no score leaves the
                    // text unchanged.
                    if (e.ScoreResult?.Score != null && e.ScoreResult.Score2 != null)
                    {
                        GameScore = string.Format("{0} : {1}", e.ScoreResult.Score, e.ScoreResult.Score2);
                    }
                    else if (e.ScoreResult?.Score != null)
                    {
                        GameScore = e.ScoreResult.Score.ToString();
                    }

                    return;
                }, true);

            // Sound and vibration run without being awaited, so a slow player or vibrator does not
            // hold up later updates.
            _ = DoPlaySoundAsync(e.Sound);
            _ = DoVibrateAsync(e.Vibration);
            DoChangeSceneBackground(e.SceneBackground);
            DoShowToast(e.Toast);
        }

        private void DoShowToast(string toast)
        {
            // The user's toast setting overrides every toast, including the "watch ad" hint.
            if (!_appSettings.IsShowToastAllowed)
            {
                return;
            }

            if (!string.IsNullOrWhiteSpace(toast))
            {
                _userDialogs.Toast(toast);
            }
        }

        private void DoChangeSceneBackground(Background background)
        {
            if (!_appSettings.IsSceneChangingAllowed)
            {
                return;
            }

            if (background == Background.None)
            {
                return;
            }

            // `SceneColor` is bound to the view, so it is changed on the main thread.
            _mvxMainThreadAsyncDispatcher.ExecuteOnMainThreadAsync(() =>
                {
                    SceneColor = background.ToColor();
                    return;
                }, true);
        }

        private async Task DoVibrateAsync(Vibrations vibration)
        {
            if (!_appSettings.IsVibarationAllowed)
            {
                return;
            }

            if (vibration == Vibrations.None)
            {
                return;
            }

            // Runs on a thread-pool thread, and any exception from the vibration call is logged
            // rather than passed back.
            await Task.Run(() =>
            {
                try
                {
                    switch (vibration)
                    {
                        case Vibrations.Touch:
                            _appManager.Vibrate(150D);
                            break;
                        case Vibrations.Long:
                            break;
                    }
                }
                catch (Exception e)
                {
                    _mvxLog.ErrorException(e.Message, e);
                }
            });
        }

        private async Task DoPlaySoundAsync(Sounds sound)
        {
            if (!_appSettings.IsSoundAllowed)
            {
                return;
            }

            if (sound == Sounds.None)
            {
                return;
            }

            await Task.Run(() =>
            {
                // The file name is the enum member's name plus ".mp3", so each `Sounds` value
                // needs a matching audio asset.
                _audioPlayer.PlaySound(string.Format("{0}.mp3", sound), _mvxLog);
            });
        }

        /// <summary>
        /// Subscribes the handlers at once so events are handled before the view first appears;
        /// `ViewAppearing` and `ViewDisappeared` then manage them.
        /// </summary>
        public override void Prepare(IGame game)
        {
            Game = game;
            Game.PlaygroundUpdate += Game_PlaygroundUpdate;
            Game.TimerUpdate += Game_TimerUpdate;
            Game.RoundFinished += Game_RoundFinished;
            // Applies the game's starting colour through the same gate as in-game changes, so it
            // is skipped when scene changes are turned off.
            DoChangeSceneBackground(Game.DefaultSceneColor);
        }

        public override void PostStart()
        {
            base.PostStart();

            IsBusy = true;

            // Reached when neither navigation nor a deep link supplied a valid game.
            if (Game == null)
            {
                Close();
                return;
            }

            IsBusy = false;
        }

        public ICommand PlaySceneSizeAllocatedCommand
        {
            get
            {
                // A new command is built on each read. Shared state lives in the fields, so the
                // mutex and `_runOnce` still guard across instances.
                return new MvxCommand<PlaySceneSize>(async args =>
                {
                    if (Game == null)
                    {
                        return;
                    }

                    using (await _mutex.LockAsync())
                    {
                        if (_runOnce)
                        {
                            return;
                        }

                        _runOnce = true;

                        _userDialogs.ShowLoading("");
                        _isInitialLoad = true;

                        // The grid uses fixed 63-unit cells and truncates, so a 380 by 700 scene
                        // gives 6 columns and 11 rows.
                        var h = (int)(args.Width / 63);
                        var v = (int)(args.Height / 63);

                        BubblesDefenition = new BubblesDefenition
                        {
                            H = h,
                            V = v,
                            Width = 63,
                            Height = 63,
                        };

                        // The start animation is loaded and played in full before the game starts,
                        // so taps are ignored until then.
                        var animationFrames = await Game.LoadStartAnimationAsync(h, v);
                        await Game.PlayAnimationAsync(animationFrames);

                        await Game.StartNewGameAsync(h, v);
                        _adLaunchCount++;
                        if (WillShowInterstitialAd)
                        {
                            // The ad waits a random 3 to 9 seconds after the start so that it
                            // comes during play, which is paused while it shows.
                            await Task.Delay(_random.Next(3000, 9000));
                            Game.PauseGame();
                            try
                            {
                                await _fullScreenAdManager.ShowAdInterstitialAsync();
                            }
                            catch (Exception ex)
                            {
                                _mvxLog.ErrorException(ex.Message, ex);
                            }

                            Game.ResumeGame();
                        }
                    }
                });
            }
        }

        public ICommand PlaySceneClickedByCommand
        {
            get
            {
                return new MvxCommand<ClickedPoint>(args =>
                {
                    // Taps during the start animation, or before the size is known, are dropped.
                    if (!Game.IsStarted)
                    {
                        return;
                    }

                    Game.PlayerPlay(args.X, args.Y);
                });
            }
        }

        public ICommand CloseCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    // Both close paths stop the game first. `StopGame` is called directly, not
                    // through `PauseGame`, and the handlers stay attached until `ViewDisappeared`.
                    Game?.StopGame();
                    Close();
                });
            }
        }

        public bool OnBackButtonPressed()
        {
            Game?.StopGame();
            Close();
            // Returning true tells the caller the back press has been handled here.
            return true;
        }
    }
}
