/*
 * Single-player mode where each board must be cleared. A tap marks a cell played and scores a
 * point. Once no cell remains at the default state, the round ends with a bonus, a 500 ms pause, a
 * fresh board and a new scene colour. Six cleared boards end the game, and a time penalty is
 * applied to the final score. OnTimerTick counts the elapsed seconds for that penalty and raises
 * the finish-soon hint from _playedCount, which resets with each board.
 */
using BubblesGame.Mobile.Core.Helpers;
using BubblesGame.Mobile.Core.Resources;
using BubblesGame.Mobile.Core.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BubblesGame.Mobile.Core.Games
{
    public class FreeModeGame : BaseGame
    {
        List<PlayPointStates> _pointStateVariants = new List<PlayPointStates>
        {
            PlayPointStates.Bursted,
            PlayPointStates.Bursted2
        };
        List<Sounds> _pointSoundVariants = new List<Sounds>
        {
            Sounds.Bursted,
            Sounds.Bursted2
        };
        List<Background> _sceneBgVariants = new List<Background>
        {
            Background.Blue,
            Background.Green,
            Background.Red,
            Background.Yellow,
            Background.Lime,
            Background.Orange,
            Background.Pink,
            Background.Turquoise,
            Background.Purple
        };
        Background _previousSceneColor;
        /// <summary>
        /// Cells tapped on the current board only. Unlike _score, it returns to zero at each round
        /// change.
        /// </summary>
        int _playedCount;

        public FreeModeGame(ILocalizeService localizeService) : base(localizeService)
        {
            _previousSceneColor = DefaultSceneColor;
        }


        public override int Id => 0;
        public override string Name => _localizeService.Translate(nameof(AppResources.GameFreeModeName));
        public override string Description => _localizeService.Translate(nameof(AppResources.GameFreeModeDescription));
        public override string Icon => "resource://BubblesGame.Mobile.Core.Resources.Images.free_mode.svg";
        public override Color IconBackground => Color.FromHex("#E036F0");
        public override Background DefaultSceneColor => Background.LightBlue;

        /// <summary>
        /// async void, so the caller returns at the delay. The new board then follows half a second
        /// after RoundFinished.
        /// </summary>
        public override async void PlayerPlay(int x, int y)
        {
            if (_playground[x, y] == PlayedPlayPointState)
            {
                return;
            }

            _playground[x, y] = PlayedPlayPointState;
            _score++;
            _playedCount++;

            var frames = new PlaygroundUpdateArgs();
            frames.Points = new[]
            {
                new PlayPoint { X = x, Y = y, State = GetRandomItemFromList(_pointStateVariants) }
            };
            frames.ScoreResult = new ScoreResult { Score = _score };
            frames.Vibration = Vibrations.Touch;
            frames.Sound = GetRandomItemFromList(_pointSoundVariants);
            RunPlaygroundUpdate(frames);

            // The round is checked after every scoring tap, so the tap that clears the board also
            // closes the round.
            if (IsRoundFinished())
            {
                _playedCount = 0;
                _round++;
                var isGameOver = _round == 7;
                // The bonus uses the incremented round: clearing board 1 gives +20, and clearing
                // board 6 gives +70.
                _score += 10 * _round;
                if (isGameOver)
                {
                    // Integer division drops the remainder, so 95 seconds costs 9 points and 9
                    // seconds costs nothing.
                    _score = _score - (_timerSeconds / 10);
                }

                RunRoundFinished(new RoundFinishedArgs
                {
                    Round = _round,
                    ScoreResult = new ScoreResult { Score = _score },
                    TotalSeconds = _timerSeconds,
                    IsGameOver = isGameOver,
                    Sound = isGameOver ? Sounds.GameOver : Sounds.RoundFinish
                });

                if (isGameOver)
                {
                    StopGame();
                }
                else
                {
                    await Task.Delay(500);

                    var completelyNewFrame = GetNewPlayground(_h, _v);
                    var backgroundColor = GetRandomItemFromList(_sceneBgVariants);
                    while (backgroundColor == _previousSceneColor)
                    {
                        backgroundColor = GetRandomItemFromList(_sceneBgVariants);
                    }
                    _previousSceneColor = backgroundColor;
                    RunPlaygroundUpdate(new PlaygroundUpdateArgs
                    {
                        Points = completelyNewFrame,
                        ScoreResult = new ScoreResult { Score = _score },
                        SceneBackground = backgroundColor
                    });
                }
            }
        }

        /// <summary>
        /// Returns false at the first untapped cell and true only when every cell of the _h × _v
        /// board has been played.
        /// </summary>
        bool IsRoundFinished()
        {
            for (int i = 0; i < _h; i++)
            {
                for (int j = 0; j < _v; j++)
                {
                    if (_playground[i, j] == DefaultPlayPointState)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public async override Task<AnimationFrame[]> LoadStartAnimationAsync(int h, int v)
        {
            return GetTurnoutAnimation(h, v, DefaultSceneColor, Background.Red);
        }

        /// <summary>
        /// Resets score, board count, seconds and round, allocates a fresh grid, and then sends an
        /// all-New board with zero time before starting the tick.
        /// </summary>
        public override async Task StartNewGameAsync(int h, int v)
        {
            IsStarted = true;

            _h = h;
            _v = v;
            _playground = new int[h, v];
            _score = 0;
            _playedCount = 0;
            _timerSeconds = 0;
            _round = 1;

            var completelyNewFrame = GetNewPlayground(_h, _v);
            RunPlaygroundUpdate(new PlaygroundUpdateArgs
            {
                Points = completelyNewFrame,
                ScoreResult = new ScoreResult { Score = _score },
                Sound = Sounds.NewGame
            });
            RunTimerUpdate(new TimerArgs
            {
                TotalSeconds = 0
            });

            StartTimer();
        }

        private void StartTimer()
        {
            if (_isPlaying == false && IsStarted)
            {
                StartTimer(TimeSpan.FromSeconds(1), OnTimerTick);
                _isPlaying = true;
            }
        }

        private void StopTimer()
        {
            _isPlaying = false;
        }
        /// <summary>
        /// Runs once a second until _isPlaying is cleared, and returns false to stop the Xamarin
        /// timer.
        /// </summary>
        bool OnTimerTick()
        {
            if (_isPlaying)
            {
                _timerSeconds++;
                RunTimerUpdate(new TimerArgs
                {
                    TotalSeconds = _timerSeconds,
                    IsRoundFinishSoon = ((_playedCount + 10) > (_h * _v))
                });
            }
            return _isPlaying;
        }

        public override void PauseGame()
        {
            if (!IsStarted)
            {
                return;
            }
            StopTimer();
        }

        /// <summary>
        /// Clearing IsStarted makes later pause and resume calls do nothing until a new game
        /// starts.
        /// </summary>
        public override void StopGame()
        {
            IsStarted = false;
            StopTimer();
        }

        public override void ResumeGame()
        {
            if (!IsStarted)
            {
                return;
            }
            StartTimer();
        }
    }
}
