/*
 * Shows the result of a finished game, builds that result from the navigation parameter, and
 * offers commands to go home, share the score and open a store review. Prepare reads the
 * GameOverResultParam and works out the shown score, the winner flags and an mm:ss time. It also
 * keeps the sound to play and logs an analytics event. PostStart runs on first appearance and
 * plays that sound if the settings allow it. OkCommand counts played games in the app settings,
 * runs LikeCommand on the third and then navigates home, so both commands rely on the
 * IsAppReviewed setting.
 */
using Acr.UserDialogs;
using BubblesGame.Mobile.Core.Games;
using BubblesGame.Mobile.Core.Helpers;
using BubblesGame.Mobile.Core.Services.Interfaces;
using BubblesGame.Mobile.Core.ViewModels.Navigation;
using Microsoft.AppCenter.Analytics;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using BubblesGame.Mobile.Core.ViewModels.Navigation.ViewModelNavigation;

namespace BubblesGame.Mobile.Core.ViewModels
{
    public class GameOverViewModel : BaseViewModel<GameOverResultParam>
    {
        /// <summary>
        /// Both properties read straight through to the app settings and raise no change
        /// notification of their own.
        /// </summary>
        public bool IsShowAds => _appSettings.IsShowAds;
        public bool IsAppReviewed => _appSettings.IsAppReviewed;

        private bool _isMultiplayerMode;
        public bool IsMultiplayerMode
        {
            get => _isMultiplayerMode;
            set
            {
                if (_isMultiplayerMode == value)
                    return;

                _isMultiplayerMode = value;
                RaisePropertyChanged(() => IsMultiplayerMode);
            }
        }

        private int _score;
        public int Score
        {
            get => _score;
            set
            {
                if (_score == value)
                    return;

                _score = value;
                RaisePropertyChanged(() => Score);
            }
        }

        private string _gameTime;
        public string GameTime
        {
            get => _gameTime;
            set
            {
                if (string.Equals(_gameTime, value))
                    return;

                _gameTime = value;
                RaisePropertyChanged(() => GameTime);
            }
        }

        private string _gameName;
        public string GameName
        {
            get => _gameName;
            set
            {
                if (string.Equals(_gameName, value))
                    return;

                _gameName = value;
                RaisePropertyChanged(() => GameName);
            }
        }

        private bool _isBlueWon;
        public bool IsBlueWon
        {
            get => _isBlueWon;
            set
            {
                if (_isBlueWon == value)
                    return;

                _isBlueWon = value;
                RaisePropertyChanged(() => IsBlueWon);
            }
        }

        private bool _isRedWon;
        public bool IsRedWon
        {
            get => _isRedWon;
            set
            {
                if (_isRedWon == value)
                    return;

                _isRedWon = value;
                RaisePropertyChanged(() => IsRedWon);
            }
        }

        private readonly IMvxNavigationService _navigationService;

        private readonly IUserDialogs _userDialogs;
        private readonly ILocalizeService _localizeService;
        private readonly IAppManager _appManager;
        private readonly IMvxLog _mvxLog;
        private readonly IShare _share;

        private readonly IAppStore _appStore;
        private readonly IAppSettings _appSettings;

        private readonly ISimpleAudioPlayer _audioPlayer;

        //Games
        private Sounds _sound;


        public GameOverViewModel(IMvxNavigationService navigationService,
                                 ILocalizeService localizeService, IUserDialogs userDialogs,
                                 IAppManager appManager, IAppSettings appSettings,
                                 INotificationManager notificationManager, IMvxLog mvxLog,
                                 IAppStore appStore, IShare share,
                                 ISimpleAudioPlayer audioPlayer)
        {
            _navigationService = navigationService;

            _localizeService = localizeService;
            _userDialogs = userDialogs;
            _appSettings = appSettings;
            _appManager = appManager;
            _mvxLog = mvxLog;
            _share = share;

            _appStore = appStore;


            _audioPlayer = audioPlayer;
        }

        public override void PostStart()
        {
            base.PostStart();
            IsBusy = true;

            IsBusy = false;

            // _sound was set in Prepare, which the framework runs before the view appears. The
            // returned task is not awaited, so PostStart returns while playback may still be
            // starting.
            DoPlaySoundAsync(_sound);
        }

        public override void Prepare(GameOverResultParam parameter)
        {
            // A non-null second score is what marks a two-player game. In single-player mode
            // Score2 is null and only the first score is shown.
            IsMultiplayerMode = parameter.ScoreResult.Score2 != null;
            if (IsMultiplayerMode)
            {
                // Example: scores 5 and 7 take the else branch, show 7 and set IsRedWon. A tie
                // such as 4 and 4 also takes the else branch, shows 4 and leaves both winner flags
                // false.
                if (parameter.ScoreResult.Score.Value > parameter.ScoreResult.Score2.Value)
                {
                    Score = parameter.ScoreResult.Score.Value;
                    IsBlueWon = true;
                }
                else
                {
                    Score = parameter.ScoreResult.Score2.Value;
                    IsRedWon = parameter.ScoreResult.Score2.Value > parameter.ScoreResult.Score.Value;
                }
            }
            else
            {
                Score = parameter.ScoreResult.Score.Value;
            }

            // Only the minutes and seconds parts are shown, so hours are dropped. 125 seconds
            // gives 02:05, and 3725 seconds (1 h 2 min 5 s) also gives 02:05.
            var ts = TimeSpan.FromSeconds(parameter.TotalSeconds);
            GameTime = $"{ts.Minutes:D2}:{ts.Seconds:D2}";
            GameName = parameter.GameName;
            _sound = parameter.Sound;

            // In single-player games score2 is logged as null.
            Analytics.TrackEvent("Game finished", new Dictionary<string, string>
            {
                { "id", parameter.GameId.ToString() },
                { "name", parameter.GameName },
                { "score1", parameter.ScoreResult.Score.ToString() },
                { "score2", parameter.ScoreResult.Score2?.ToString() },
                { "totalSeconds", parameter.TotalSeconds.ToString() }
            });
        }

        public ICommand OkCommand => new MvxCommand(() =>
        {
            _appSettings.GamePlayedCount++;

            // The count is checked for equality, so the like prompt is offered only on the third
            // OK, unless the stored count is changed elsewhere.
            if (_appSettings.GamePlayedCount == 3)
            {
                // Execute starts the asynchronous LikeCommand without waiting for it, so the home
                // navigation below runs while the prompt may still be open.
                LikeCommand?.Execute(null);
            }

            CommonNavigation.GoHomeCommand?.Execute(null);
        });

        public ICommand ShareCommand => new MvxAsyncCommand(async () =>
        {
            // The translated share text is formatted with Score as its first argument and GameTime
            // as its second. A null BackendApiUrl becomes an empty link.
            await _share.ShareRequestAsync(new ShareTextRequest
            {
                Title = _localizeService.Translate("GameOver_ScoreShareTitle"),
                Subject = _localizeService.Translate("GameOver_ScoreShareSubject"),
                Text = string.Format(_localizeService.Translate("GameOver_ScoreShareText"), Score, GameTime),
                Uri = _appSettings.BackendApiUrl ?? ""
            });

            Analytics.TrackEvent("Share game score");
        });

        public ICommand LikeCommand => new MvxAsyncCommand(async () =>
        {
            // Once the app is marked reviewed, this command does nothing, so neither the store
            // review nor the analytics event is reached again.
            if (!_appSettings.IsAppReviewed)
            {
                // On Android the user is asked first, and the app is marked reviewed only after
                // confirming. A cancel leaves IsAppReviewed false so the question can come back.
                // Other platforms open the store review directly.
                if (Device.RuntimePlatform == Device.Android)
                {
                    var ok = _localizeService.Translate("Master_Feedback");
                    var no = _localizeService.Translate("Cancel");

                    var confirmResult = await _userDialogs.ConfirmAsync(_localizeService.Translate("Welcome_DoYouLikeTheApp"), okText: ok, cancelText: no);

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

                // This event is logged for every attempt made before the app is marked reviewed,
                // including one the user cancelled.
                Analytics.TrackEvent("Like app from game over screen");
            }
        });

        /// <summary>
        /// Returns without playing when the settings disallow sound or the game passed Sounds.None.
        /// Otherwise the file name is the enum member's name followed by .mp3.
        /// </summary>
        private async Task DoPlaySoundAsync(Sounds sound)
        {
            if (!_appSettings.IsSoundAllowed)
                return;

            if (sound == Sounds.None)
                return;

            // Playback is started on a thread-pool thread through Task.Run instead of on the
            // calling thread.
            await Task.Run(() =>
            {
                _audioPlayer.PlaySound($"{sound}.mp3", _mvxLog);
            });
        }
    }
}
