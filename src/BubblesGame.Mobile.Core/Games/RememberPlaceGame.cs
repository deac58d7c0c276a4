/*
 * Runs a memory round. One or two cells flash red for a second and then look like ordinary
 * bubbles, and the player scores by tapping those faded cells afterwards. The grid stores negative
 * markers for faded cells and for cells showing red now, alongside the cast PlayPointStates
 * values. StartNewGameAsync clears the board, starts a clock that counts up and triggers the first
 * flash. Each tap in PlayerPlay is scored and marks its cell Played, then either ends the game
 * once every cell is Played or triggers the next flash. ResumeGame shows all faded cells red again
 * after a pause.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BubblesGame.Mobile.Core.Helpers;
using BubblesGame.Mobile.Core.Services.Interfaces;
using Xamarin.Forms;

namespace BubblesGame.Mobile.Core.Games
{
    public class RememberPlaceGame : BaseGame
    {
        /// <summary>
        /// Grid markers: -1 for a cell that flashed red and has faded, which is the one to tap, and
        /// -2 for a cell showing red right now, which must not be tapped.
        /// </summary>
        protected const int SnuffedOutPointState = -1;
        protected const int RedPlayPointState = -2;

        /// <summary>
        /// Burst looks: plain ones for misses on ordinary cells, blue ones for correct taps and red
        /// ones for taps on a cell that is still red.
        /// </summary>
        private readonly List<PlayPointStates> _pointStateVariants = new List<PlayPointStates>
        {
            PlayPointStates.Bursted, PlayPointStates.Bursted2
        };

        private readonly List<PlayPointStates> _bluePointStateVariants = new List<PlayPointStates>
        {
            PlayPointStates.BlueBursted, PlayPointStates.BlueBursted2
        };

        private readonly List<PlayPointStates> _redPointStateVariants = new List<PlayPointStates>
        {
            PlayPointStates.RedBursted, PlayPointStates.RedBursted2
        };

        private readonly List<Sounds> _pointSoundVariants = new List<Sounds>
        {
            Sounds.Bursted, Sounds.Bursted2
        };

        /// <summary>
        /// Counts scored taps. Played cells never revert in this game, so this equals the number of
        /// Played cells, and it drives the end-of-game warning.
        /// </summary>
        private int _playedCount;
        private Background _previousSceneColor;

        public override int Id => 5;

        public override string Name => _localizeService.Translate("GameRememberPlaceName");

        public override string Description => _localizeService.Translate("GameRememberPlaceDescription");

        public override string Icon => "resource://BubblesGame.Mobile.Core.Resources.Images.remember-place.svg";

        public override Color IconBackground => Color.FromHex("#FB3974");

        public override Background DefaultSceneColor => Background.Yellow;

        public RememberPlaceGame(ILocalizeService localizeService) : base(localizeService)
        {
            _previousSceneColor = DefaultSceneColor;
        }

        /// <summary>
        /// Scores a tap. A faded cell gives +1 and any other unplayed cell gives -5; a tap on a
        /// cell that is still red also shows a warning toast. Played cells are ignored.
        /// </summary>
        public override void PlayerPlay(int x, int y)
        {
            if (_playground[x, y] == (int) PlayPointStates.Played)
                return;

            _playedCount++;

            var isTarget = false;
            var isWrong = false;
            if (_playground[x, y] == SnuffedOutPointState)
            {
                _score++;
                isTarget = true;
            }
            else
            {
                _score -= 5;

                if (_playground[x, y] == RedPlayPointState)
                {
                    // isWrong is set only in this branch, so it is never true at the same time as
                    // isTarget.
                    isWrong = true;
                }
            }

            _playground[x, y] = (int) PlayPointStates.Played;

            // The defaults describe a plain miss: the incorrect sound, a random plain burst and no
            // toast. For example, tapping a red cell keeps the incorrect sound but switches to a
            // red burst and adds the toast.
            var sound = Sounds.BurstedIncorect;
            var state = GetRandomItemFromList(_pointStateVariants);
            if (isTarget && !isWrong)
            {
                sound = GetRandomItemFromList(_pointSoundVariants);
                state = GetRandomItemFromList(_bluePointStateVariants);
            }
            else if (isWrong)
            {
                state = GetRandomItemFromList(_redPointStateVariants);
            }

            var args = new PlaygroundUpdateArgs
            {
                Points = new[]
                {
                    new PlayPoint
                    {
                        X = x,
                        Y = y,
                        State = state
                    }
                },
                ScoreResult = new ScoreResult
                {
                    Score = _score
                },
                Vibration = isTarget ? Vibrations.PlayerRightChoice : Vibrations.PlayerMistake,
                Sound = sound,
                Toast = isWrong ? _localizeService.Translate("GameRememberPlace_DontTouchRed") : string.Empty
            };

            RunPlaygroundUpdate(args);

            // The game ends only when every cell is Played. Otherwise each tap queues another
            // flash, so flashes started by quick taps can overlap.
            if (IsGameOver())
            {
                RunRoundFinished(new RoundFinishedArgs
                {
                    Round = _round,
                    ScoreResult = new ScoreResult {Score = _score},
                    TotalSeconds = _timerSeconds,
                    IsGameOver = true,
                    Sound = Sounds.GameOver
                });
                StopGame();
            }
            else
            {
                ShowRandomRedPlayPoints();
            }
        }

        /// <summary>
        /// Scans the whole grid and stops at the first cell that is not Played. On a 5 by 6 grid it
        /// is true only after all 30 cells have been tapped.
        /// </summary>
        private bool IsGameOver()
        {
            for (int i = 0; i < _h; i++)
            {
                for (int j = 0; j < _v; j++)
                {
                    if (_playground[i, j] != (int) PlayPointStates.Played) return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The start animation explodes from the default yellow scene to red.
        /// </summary>
        public override async Task<AnimationFrame[]> LoadStartAnimationAsync(int h, int v)
        {
            return GetExplosionAnimation(h, v, DefaultSceneColor, Background.Red);
        }

        /// <summary>
        /// Resets the grid, score, tap count and round, and sets the clock to zero because it
        /// counts up. It then shows a fresh board, starts the tick and queues the first flash.
        /// </summary>
        public override async Task StartNewGameAsync(int h, int v)
        {
            IsStarted = true;

            _h = h;
            _v = v;

            _playground = new int[_h, _v];
            _score = 0;
            _playedCount = 0;
            _timerSeconds = 0;
            _round = 1;

            var points = GetNewPlayground(_h, _v);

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

            ShowRandomRedPlayPoints();
        }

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

        private void StopTimer()
        {
            _isPlaying = false;
        }

        /// <summary>
        /// Counts play time upward; the game never ends here. IsRoundFinishSoon turns on once fewer
        /// than 10 cells remain unplayed: on 5 by 6, 21 played gives 31 &gt; 30.
        /// </summary>
        private bool OnTimerTick()
        {
            if (!_isPlaying)
                return _isPlaying;

            _timerSeconds++;

            RunTimerUpdate(new TimerArgs
            {
                TotalSeconds = _timerSeconds,
                IsRoundFinishSoon = _playedCount + 10 > _h * _v
            });

            return _isPlaying;
        }

        /// <summary>
        /// Runs on a background task. It waits a second, gives up if the board is finished, and
        /// picks one or two unplayed cells, possibly the same one twice. DoRed shows them red, and
        /// a second later DoSnuffOut fades them.
        /// </summary>
        private void ShowRandomRedPlayPoints()
        {
            Task.Run(async () =>
            {
                await Task.Delay(1000);
                if (IsGameOver())
                    return;

                var count = _random.Next(1, 3);

                var coordinates = new Tuple<int, int>[count];
                for (var i = 0; i < count; i++)
                {
                    var randomX = _random.Next(0, _h);
                    var randomY = _random.Next(0, _v);

                    // Skips only Played cells, so a cell that is already red or faded can be
                    // picked again.
                    while (_playground[randomX, randomY] == (int) PlayPointStates.Played)
                    {
                        randomX = _random.Next(0, _h);
                        randomY = _random.Next(0, _v);
                    }

                    coordinates[i] = new Tuple<int, int>(randomX, randomY);
                }
                
                DoRed(coordinates);
                await Task.Delay(1000);
                DoSnuffOut(coordinates);
            });
        }

        /// <summary>
        /// Marks each coordinate as red now in the grid, replacing any faded marker, and sends
        /// RedNew so the cell is drawn red.
        /// </summary>
        private void DoRed(Tuple<int,int>[] coordinates)
        {
            var points = new PlayPoint[coordinates.Length];
            for (int i = 0; i < coordinates.Length; i++)
            {
                var item = coordinates[i];

                _playground[item.Item1, item.Item2] = RedPlayPointState;

                points[i] = new PlayPoint
                {
                    State = PlayPointStates.RedNew,
                    X = item.Item1,
                    Y = item.Item2
                };
            }

            RunPlaygroundUpdate(new PlaygroundUpdateArgs
            {
                Points = points
            });
        }

        /// <summary>
        /// Turns each coordinate that is still unplayed into a faded target, drawn as an ordinary
        /// New bubble. A cell tapped during its red second keeps its Played state, and its slot in
        /// the update array is left unset.
        /// </summary>
        private void DoSnuffOut(Tuple<int, int>[] coordinates)
        {
            var points = new PlayPoint[coordinates.Length];
            for (int i = 0; i < coordinates.Length; i++)
            {
                var item = coordinates[i];

                if (_playground[item.Item1, item.Item2] != (int) PlayPointStates.Played)
                {
                    _playground[item.Item1, item.Item2] = SnuffedOutPointState;
                    points[i] = new PlayPoint
                    {
                        State = PlayPointStates.New,
                        X = item.Item1,
                        Y = item.Item2
                    };
                }
            }

            RunPlaygroundUpdate(new PlaygroundUpdateArgs
            {
                Points = points
            });
        }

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

        /// <summary>
        /// Resuming restarts the clock and, through ShowPreviousBubbles, shows every faded cell red
        /// again before fading it back.
        /// </summary>
        public override void ResumeGame()
        {
            if (!IsStarted)
                return;

            StartTimer();

            ShowPreviousBubbles();
        }

        /// <summary>
        /// Collects all faded cells, waits half a second, shows them red for one second and then
        /// fades them again. During that second a tap on one of them counts as a red-cell mistake.
        /// </summary>
        private async void ShowPreviousBubbles()
        {
            var coordinates = new List<Tuple<int,int>>();
            for (int i = 0; i < _h; i++)
            {
                for (int j = 0; j < _v; j++)
                {
                    if (_playground[i, j] == SnuffedOutPointState)
                    {
                        coordinates.Add(new Tuple<int, int>(i, j));
                    }
                }
            }

            var coordArray = coordinates.ToArray();

            await Task.Delay(500);
            DoRed(coordArray);
            await Task.Delay(1000);
            DoSnuffOut(coordArray);
        }
    }
}
