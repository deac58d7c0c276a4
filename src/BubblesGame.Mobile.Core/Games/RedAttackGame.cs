/*
 * Runs a 45-second round in which red bubbles appear on a grid and must be tapped, while any other
 * tap costs points. StartNewGameAsync sizes and clears the int grid, seeds one or two red cells
 * and starts a one-second tick. Each OnTimerTick counts down, adds more red cells through
 * ShowRandomRedPlayPoints and ends the game at zero. PlayerPlay scores a tap, marks the cell
 * played and, a second later on a background task, turns it back into an empty bubble. State lives
 * in the inherited grid and counters, and every visible change goes out through
 * RunPlaygroundUpdate, RunTimerUpdate or RunRoundFinished.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BubblesGame.Mobile.Core.Helpers;
using BubblesGame.Mobile.Core.Services.Interfaces;
using Xamarin.Forms;

namespace BubblesGame.Mobile.Core.Games
{
    public class RedAttackGame : BaseGame
    {
        /// <summary>
        /// Marker kept in the int grid, alongside the cast PlayPointStates values, for a cell that
        /// is currently showing a red target.
        /// </summary>
        protected const int RedPlayPointState = -1;

        /// <summary>
        /// Two burst looks for a tap on a non-red cell, one picked at random per tap;
        /// _redPointStateVariants plays the same role for red cells.
        /// </summary>
        private readonly List<PlayPointStates> _pointStateVariants = new List<PlayPointStates>
        {
            PlayPointStates.Bursted, PlayPointStates.Bursted2
        };

        private readonly List<PlayPointStates> _redPointStateVariants = new List<PlayPointStates>
        {
            PlayPointStates.RedBursted, PlayPointStates.RedBursted2
        };

        /// <summary>
        /// Sounds picked at random for a correct red tap; a miss always uses BurstedIncorect.
        /// </summary>
        private readonly List<Sounds> _pointSoundVariants = new List<Sounds>
        {
            Sounds.Bursted, Sounds.Bursted2
        };

        private Background _previousSceneColor;

        public override int Id => 4;

        public override string Name => _localizeService.Translate("GameRedAttackName");

        public override string Description => _localizeService.Translate("GameRedAttackDescription");

        public override string Icon => "resource://BubblesGame.Mobile.Core.Resources.Images.red_attack.svg";

        public override Color IconBackground => Color.FromHex("#FB5A3A");

        public override Background DefaultSceneColor => Background.Green;

        public RedAttackGame(ILocalizeService localizeService) : base(localizeService)
        {
            _previousSceneColor = DefaultSceneColor;
        }

        /// <summary>
        /// Scores a tap at (x, y). A red cell gives +1 and any other unplayed cell gives -5, so the
        /// score can drop below zero (3 becomes -2). A cell already marked Played is ignored until
        /// its delayed reset runs.
        /// </summary>
        public override void PlayerPlay(int x, int y)
        {
            if (_playground[x, y] == (int)PlayPointStates.Played)
                return;

            bool isTarget = false;
            if (_playground[x, y] == RedPlayPointState)
            {
                _score++;
                isTarget = true;
            }
            else
            {
                _score -= 5;
            }

            // Marking the cell Played before the update blocks a second tap on it during the
            // one-second reset delay.
            _playground[x, y] = (int)PlayPointStates.Played;

            var args = new PlaygroundUpdateArgs
            {
                Points = new[]
                {
                    new PlayPoint
                    {
                        X = x,
                        Y = y,
                        State = GetRandomItemFromList(isTarget ? _redPointStateVariants : _pointStateVariants)
                    }
                },
                ScoreResult = new ScoreResult
                {
                    Score = _score
                },
                Vibration = isTarget ? Vibrations.PlayerRightChoice : Vibrations.PlayerMistake,
                Sound = isTarget ? GetRandomItemFromList(_pointSoundVariants) : Sounds.BurstedIncorect,
            };

            RunPlaygroundUpdate(args);

            // The grid reference is captured so the delayed reset can tell whether
            // StartNewGameAsync has since allocated a new array. If it has, the reset returns
            // instead of clearing a cell in the new game.
            var playground = _playground;
            Task.Run(async () =>
            {
                await Task.Delay(1000);
                if (playground != _playground)
                    return;

                // After the delay the cell returns to Empty and is redrawn as New. This runs on a
                // thread-pool task whether or not the game was paused or stopped in the meantime.
                _playground[x, y] = (int) PlayPointStates.Empty;

                var actionArgs = new PlaygroundUpdateArgs
                {
                    Points = new[]
                    {
                        new PlayPoint
                        {
                            X = x,
                            Y = y,
                            State = PlayPointStates.New
                        }
                    }
                };

                RunPlaygroundUpdate(actionArgs);
            });
        }

        /// <summary>
        /// The countdown has ended once _timerSeconds, lowered on each tick, reaches zero.
        /// </summary>
        private bool IsGameOver() => _timerSeconds <= 0;

        /// <summary>
        /// The start animation turns the scene from the default green to red, using frames returned
        /// directly by the base helper.
        /// </summary>
        public override async Task<AnimationFrame[]> LoadStartAnimationAsync(int h, int v)
        {
            return GetTurnoutAnimation(h, v, DefaultSceneColor, Background.Red);
        }

        /// <summary>
        /// Resets the grid and counters, shows a fresh board with red cells and starts the
        /// countdown at 45 seconds.
        /// </summary>
        public override async Task StartNewGameAsync(int h, int v)
        {
            IsStarted = true;

            _h = h;
            _v = v;

            _playground = new int[_h, _v];
            _score = 0;
            _timerSeconds = 45;
            _round = 1;

            var points = GetNewPlayground(_h, _v);

            // The loop bound is redrawn on every pass and Next(1, 3) yields 1 or 2, so the loop
            // runs once or twice. A repeated randomIndex can leave only one red cell.
            for (int i = 0; i < _random.Next(1, 3); i++)
            {
                var randomIndex = _random.Next(0, points.Length);
                points[randomIndex].State = PlayPointStates.RedNew;
                _playground[points[randomIndex].X, points[randomIndex].Y] = RedPlayPointState;
            }

            RunPlaygroundUpdate(new PlaygroundUpdateArgs
            {
                Points = points,
                ScoreResult = new ScoreResult
                {
                    Score = _score
                },
                Sound = Sounds.NewGame
            });
            RunTimerUpdate(new TimerArgs { TotalSeconds = _timerSeconds, });

            StartTimer();
        }

        /// <summary>
        /// Starts the one-second tick only when a game is started and no tick loop is already
        /// flagged as running, so resuming cannot stack a second loop.
        /// </summary>
        private void StartTimer()
        {
            if (_isPlaying)
                return;

            if (IsStarted)
            {
                StartTimer(new TimeSpan(0, 0, 1), OnTimerTick);
                _isPlaying = true;
            }
        }

        /// <summary>
        /// Only clears the flag. The next OnTimerTick sees it and returns false without counting
        /// down.
        /// </summary>
        private void StopTimer()
        {
            _isPlaying = false;
        }

        /// <summary>
        /// On each tick the clock drops by one, the warning turns on below 9 seconds, new red cells
        /// are added and the round finishes at zero. The return value tells whether play continues.
        /// </summary>
        private bool OnTimerTick()
        {
            if (!_isPlaying)
                return _isPlaying;

            _timerSeconds--;

            RunTimerUpdate(new TimerArgs
            {
                TotalSeconds = _timerSeconds, 
                IsRoundFinishSoon = _timerSeconds < 9
            });

            // Red cells are added even on the final tick, just before the round-finished update is
            // sent.
            ShowRandomRedPlayPoints();

            if (IsGameOver())
            {
                RunRoundFinished(new RoundFinishedArgs
                {
                    Round = _round,
                    ScoreResult = new ScoreResult { Score = _score },
                    TotalSeconds = _timerSeconds,
                    IsGameOver = true,
                    Sound = Sounds.GameOver,
                });

                StopGame();
            }

            return _isPlaying;
        }

        /// <summary>
        /// Turns one or two random unplayed cells red. A cell that is already red may be picked
        /// again, and red cells stay red until they are tapped.
        /// </summary>
        private void ShowRandomRedPlayPoints()
        {
            var count = _random.Next(1, 3);

            var points = new PlayPoint[count];
            for (var i = 0; i < count; i++)
            {
                var randomX = _random.Next(0, _h);
                var randomY = _random.Next(0, _v);

                // Keeps redrawing coordinates until it finds a cell that is not Played.
                while (_playground[randomX, randomY] == (int)PlayPointStates.Played)
                {
                    randomX = _random.Next(0, _h);
                    randomY = _random.Next(0, _v);
                }

                _playground[randomX, randomY] = RedPlayPointState;

                points[i] = new PlayPoint
                {
                    State = PlayPointStates.RedNew,
                    X = randomX,
                    Y = randomY
                };
            }

            RunPlaygroundUpdate(new PlaygroundUpdateArgs
            {
                Points = points
            });
        }

        /// <summary>
        /// Pausing keeps IsStarted set so ResumeGame can restart the timer, while StopGame clears
        /// it so that a later resume does nothing.
        /// </summary>
        public override void PauseGame()
        {
            if (!IsStarted)
                return;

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
                return;

            StartTimer();
        }
    }
}
