/*
 * Single-player endless mode where tapped bubbles restore themselves. A tap marks the cell played,
 * adds a point and bursts it, and two seconds later a background task resets the cell and sends it
 * back as New. Rounds are driven by time rather than by the board: OnTimerTick counts seconds,
 * closes a round every 25 seconds with a conditional bonus and a new scene colour, and ends the
 * game when the seventh round begins. The board is never rebuilt between rounds; only the
 * background changes.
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
    public class EndlessRestoreGame : BaseGame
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
            Background.Green,
            Background.Red,
            Background.Yellow,
            Background.LightBlue,
            Background.Lime,
            Background.Orange,
            Background.Pink,
            Background.Turquoise,
            Background.Purple
        };
        /// <summary>
        /// The last scene colour used, starting at the default, so that each round change moves to
        /// a different colour.
        /// </summary>
        Background _previousSceneColor;

        public EndlessRestoreGame(ILocalizeService localizeService) : base(localizeService)
        {
            _previousSceneColor = DefaultSceneColor;
        }


        public override int Id => 1;
        public override string Name => _localizeService.Translate(nameof(AppResources.GameEndlessRestoreName));
        public override string Description => _localizeService.Translate(nameof(AppResources.GameEndlessRestoreDescription));
        public override string Icon => "resource://BubblesGame.Mobile.Core.Resources.Images.endless.svg";
        public override Color IconBackground => Color.FromHex("#FBBA39");
        public override Background DefaultSceneColor => Background.Turquoise;

        /// <summary>
        /// Tapping an already played cell does nothing until its restore has run.
        /// </summary>
        public override void PlayerPlay(int x, int y)
        {
            if(_playground[x,y] == PlayedPlayPointState)
            {
                return;
            }

            _playground[x,y] = PlayedPlayPointState;
            _score++;

            var frames = new PlaygroundUpdateArgs();
            frames.Points = new[]
            { 
                new PlayPoint { X = x, Y = y, State = GetRandomItemFromList(_pointStateVariants) }
            };
            frames.ScoreResult = new ScoreResult { Score = _score };
            frames.Vibration = Vibrations.Touch;
            frames.Sound = GetRandomItemFromList(_pointSoundVariants);
            RunPlaygroundUpdate(frames);
            // Captures the current grid array. A new game allocates a fresh array, so a pending
            // restore left from an earlier game sees a different reference and does nothing.
            var playground = _playground;
            Task.Run(async () =>
            {
                // The reset and its PlaygroundUpdate run on a thread-pool thread after 2 s, not on
                // the thread that called PlayerPlay.
                await Task.Delay(2000);
                if (playground != _playground)
                {
                    return;
                }
                _playground[x,y] = DefaultPlayPointState;
                var back = new PlaygroundUpdateArgs();
                back.Points = new[]
                {
                    new PlayPoint { X = x, Y = y, State = PlayPointStates.New }
                };
                RunPlaygroundUpdate(back);
            });
        }

        public async override Task<AnimationFrame[]> LoadStartAnimationAsync(int h, int v)
        {
            return GetExplosionAnimation(h, v, DefaultSceneColor, Background.Red);
        }

        /// <summary>
        /// Resets score, seconds and round and allocates a fresh grid, which also disarms restores
        /// still pending from a previous game. It then sends an all-New board and starts the tick.
        /// </summary>
        public override async Task StartNewGameAsync(int h, int v)
        {
            IsStarted = true;

            _h = h;
            _v = v;
            _playground = new int[h, v];
            _score = 0;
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
        /// Checked after the increment, so it fires at 25, 50, 75 seconds and so on, never at 0.
        /// </summary>
        bool IsRoundFinished() => _timerSeconds % 25 == 0;

        bool OnTimerTick()
        {
            if (!_isPlaying)
            {
                // Returning false ends the Xamarin timer after a pause or stop.
                return _isPlaying;
            }

            _timerSeconds++;
            RunTimerUpdate(new TimerArgs
            {
                TotalSeconds = _timerSeconds,
                IsRoundFinishSoon = _timerSeconds % 25 == 20
            });


            if (IsRoundFinished())
            {
                _round++;
                // _round reaches 7 at 150 seconds, after six 25-second rounds, and that ends the
                // game.
                var isGameOver = _round == 7;

                // The bonus is paid only when the score already exceeds it. At 25 s, _round
                // becomes 2, so a score of 30 rises to 50, while a score of 15 gets nothing.
                if (_score > 10 * _round)
                {
                    _score += 10 * _round;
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
                    // Redraws until the colour differs from the last one. The list holds several
                    // colours, so the loop ends.
                    var backgroundColor = GetRandomItemFromList(_sceneBgVariants);
                    while (backgroundColor == _previousSceneColor)
                    {
                        backgroundColor = GetRandomItemFromList(_sceneBgVariants);
                    }
                    _previousSceneColor = backgroundColor;
                    RunPlaygroundUpdate(new PlaygroundUpdateArgs
                    {
                        ScoreResult = new ScoreResult { Score = _score },
                        SceneBackground =  backgroundColor
                    });
                }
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
