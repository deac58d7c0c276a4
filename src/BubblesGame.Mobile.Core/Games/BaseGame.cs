/*
 * Shared engine for the bubble-grid game modes. Each subclass keeps an int grid indexed [x, y]
 * with _h columns and _v rows. It raises PlaygroundUpdate, TimerUpdate and RoundFinished through
 * the protected Run* helpers, and it drives a once-per-second tick through StartTimer. A
 * subclass's StartNewGameAsync must allocate _playground before GetNewPlayground runs, because
 * that helper writes into the grid. The animation builders return AnimationFrame arrays, and
 * PlayAnimationAsync replays them by raising one PlaygroundUpdate per frame and then waiting that
 * frame's TimeRate in milliseconds.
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
    public abstract class BaseGame : IGame
    {
        /// <summary>
        /// Cell value for an untapped bubble; GetNewPlayground writes it into every cell.
        /// </summary>
        protected const int DefaultPlayPointState = 0;
        /// <summary>
        /// Cell value for a tapped bubble in the single-player modes.
        /// </summary>
        protected const int PlayedPlayPointState = 1;
        protected readonly Random _random = new Random();
        protected readonly ILocalizeService _localizeService;

        /// <summary>
        /// Game board indexed [x, y], with x in 0.._h-1 and y in 0.._v-1. It stays null until a
        /// subclass allocates it at game start.
        /// </summary>
        protected int[,] _playground;
        protected int _v;
        protected int _h;
        protected int _round = 1;
        protected int _score;
        protected int _timerSeconds;
        protected bool _isPlaying;
        /// <summary>
        /// Generation counter for timers started through StartTimer. Only the timer whose captured
        /// id still matches this value keeps running.
        /// </summary>
        private int _timerId;

        public bool IsStarted { get; protected set; }
        public event EventHandler<PlaygroundUpdateArgs> PlaygroundUpdate;
        public event EventHandler<TimerArgs> TimerUpdate;
        public event EventHandler<RoundFinishedArgs> RoundFinished;

        public abstract int Id { get; }
        public abstract string Name { get; }
        public abstract string Description { get; }
        public abstract string Icon { get; }
        public abstract Color IconBackground { get; }
        public abstract Background DefaultSceneColor { get; }

        public BaseGame(ILocalizeService localizeService) => _localizeService = localizeService;

        public virtual ScoreResult Score => new ScoreResult
        {
            Score = _score
        };

        /// <summary>
        /// A positive reward raises the score and shows the reward toast, formatted with the
        /// current round and the amount. Zero or a negative value leaves the score unchanged and
        /// shows only the round toast.
        /// </summary>
        public virtual void AddRewardedScore(int additionalScore)
        {
            if (additionalScore > 0)
            {
                _score += additionalScore;
                RunPlaygroundUpdate(new PlaygroundUpdateArgs
                {
                    ScoreResult = new ScoreResult { Score = _score },
                    Sound = Sounds.Reward,
                    Toast = string.Format(_localizeService.Translate(nameof(AppResources.Game_NextRoundToastWithReward)), _round, additionalScore)
                });
            } else
            {
                RunPlaygroundUpdate(new PlaygroundUpdateArgs
                {
                    Toast = string.Format(_localizeService.Translate(nameof(AppResources.Game_NextRoundToast)), _round)
                });
            }
        }

        public abstract void PlayerPlay(int x, int y);
        public abstract Task StartNewGameAsync(int h, int v);
        public abstract void PauseGame();
        public abstract void ResumeGame();
        public abstract void StopGame();

        protected void RunPlaygroundUpdate(PlaygroundUpdateArgs playgroundUpdateArgs) => PlaygroundUpdate?.Invoke(this, playgroundUpdateArgs);
        protected void RunTimerUpdate(TimerArgs timerArgs) => TimerUpdate?.Invoke(this, timerArgs);
        protected void RunRoundFinished(RoundFinishedArgs roundFinishedArgs) => RoundFinished?.Invoke(this, roundFinishedArgs);

        /// <summary>
        /// Draws a uniform index in [0, Count). For an empty list Next(0, 0) gives 0, and the
        /// lookup then fails.
        /// </summary>
        protected T GetRandomItemFromList<T>(IList<T> list)
        {
            var index = _random.Next(0, list.Count);
            return list[index];
        }

        /// <summary>
        /// Resets every cell of _playground to DefaultPlayPointState and returns h × v transparent
        /// New points. Columns form the outer loop, so point index = x·v + y; for example, with v =
        /// 8, cell (2, 3) is at index 19. The grid must already be at least h × v.
        /// </summary>
        protected PlayPoint[] GetNewPlayground(int h, int v)
        {
            var playPointIndex = 0;
            var result = new PlayPoint[h * v];
            for (int x = 0; x < h; x++)
            {
                for (int y = 0; y < v; y++)
                {
                    _playground[x, y] = DefaultPlayPointState;
                    result[playPointIndex] = new PlayPoint
                    {
                        X = x,
                        Y = y,
                        State = PlayPointStates.New,
                        Background = Background.Transparent
                    };
                    playPointIndex++;
                }
            }
            return result;
        }

        protected void StartTimer(TimeSpan timeSpan, Func<bool> func)
        {
            // Each call takes a new id, which makes every earlier timer stale.
            var timerId = ++_timerId;
            Device.BeginInvokeOnMainThread(() =>
            {
                // The callback returns false, and Xamarin then stops repeating it, once a later
                // StartTimer call has moved _timerId on or once func returns false. The && skips
                // func entirely for a stale timer, so a pause followed by a quick resume never
                // leaves two ticks counting.
                Device.StartTimer(timeSpan, () => timerId == _timerId && func());
            });
        }

        /// <summary>
        /// Awaits the frames one after another. The total length is the sum of all TimeRate values.
        /// </summary>
        public async Task PlayAnimationAsync(AnimationFrame[] frames)
        {
            foreach (var frame in frames)
            {
                if (frame.Points != null && frame.Points.Length > 0)
                {
                    RunPlaygroundUpdate(new PlaygroundUpdateArgs
                    {
                        Points = frame.Points
                    });
                }

                // A frame with no points still waits, so it acts as a pause.
                await Task.Delay(frame.TimeRate);
            }
        }

        public abstract Task<AnimationFrame[]> LoadStartAnimationAsync(int h, int v);

        /// <summary>
        /// Builds v + 2 frames. A selected row sweeps down from the top, clearing the row behind
        /// it, while a burst row sweeps up from the bottom and leaves New cells behind. For v = 4
        /// the frames are: a 120 ms pause; top row selected and bottom row burst at 100 ms; then
        /// three frames at 95, 90 and 85 ms; and a final 80 ms frame that clears row 3 and resets
        /// row 0 to New.
        /// </summary>
        public virtual AnimationFrame[] GetTurnoutAnimation(int h, int v, Background clearBackground, Background selectedBackground)
        {
            int timeRate = 120;
            AnimationFrame[] result = new AnimationFrame[v + 2];

            int lastSequence = result.Length - 1;

            for (var i = 0; i < result.Length - 1; i++)
            {
                // The first frame carries no points and only delays the start.
                if (i == 0)
                {
                    result[i].Points = null;

                    result[i].TimeRate = timeRate;
                }
                else if (i == 1)
                {
                    // The first row frame has h selected points in row 0 followed by h burst
                    // points in row v - 1.
                    result[i].Points = new PlayPoint[h * 2];

                    for (var j = 0; j < h; j++)
                    {
                        result[i].Points[j] = new PlayPoint
                        {
                            X = j,
                            Y = 0,
                            Background = selectedBackground
                        };

                        result[i].Points[j + h] = new PlayPoint
                        {
                            X = j,
                            Y = v - 1,
                            State = PlayPointStates.Bursted
                        };
                    }

                    timeRate = timeRate - 20;
                    result[i].TimeRate = timeRate;
                }
                else
                {
                    // Each middle frame holds four rows of h points: select row i-1, clear row
                    // i-2, burst row v-i and reset row v-i+1 to New. The burst row thus meets the
                    // selected row halfway down the board.
                    result[i].Points = new PlayPoint[h * 4];

                    for (var j = 0; j < h; j++)
                    {
                        result[i].Points[j] = new PlayPoint
                        {
                            X = j,
                            Y = i - 1,
                            Background = selectedBackground
                        };
                        result[i].Points[j + h] = new PlayPoint
                        {
                            X = j,
                            Y = i - 2,
                            Background = clearBackground
                        };
                        result[i].Points[j + h * 2] = new PlayPoint
                        {
                            X = j,
                            Y = v - i,
                            State = PlayPointStates.Bursted
                        };
                        result[i].Points[j + h * 3] = new PlayPoint
                        {
                            X = j,
                            Y = v - (i - 1),
                            State = PlayPointStates.New
                        };
                    }

                    timeRate = timeRate - 5;
                    result[i].TimeRate = timeRate;
                }
            }

            // The last frame clears the bottom row that the sweep selected last and resets the top
            // row, the first one burst.
            result[lastSequence].Points = new PlayPoint[h * 2];
            for (var j = 0; j < h; j++)
            {
                result[lastSequence].Points[j] = new PlayPoint
                {
                    X = j,
                    Y = v - 1,
                    Background = clearBackground
                };
                result[lastSequence].Points[j + h] = new PlayPoint
                {
                    X = j,
                    Y = 0,
                    State = PlayPointStates.New
                };
            }

            timeRate = timeRate - 5;
            result[lastSequence].TimeRate = timeRate;

            return result;
        }

        /// <summary>
        /// Builds 16 frames of random bursts across the board, with each point given a random state
        /// and colour from the lists below.
        /// </summary>
        public virtual AnimationFrame[] GetExplosionAnimation(int h, int v, Background clearBackground, Background selectedBackground)
        {
            var explosionStates = new List<PlayPointStates>
            {
                PlayPointStates.Bursted,
                PlayPointStates.Bursted2,
                PlayPointStates.New,
                PlayPointStates.RedBursted,
                PlayPointStates.RedBursted2,
                PlayPointStates.BlueBursted,
                 PlayPointStates.BlueBursted2,
                PlayPointStates.BlueNew,
            };
            var explosionBackgrounds = new List<Background>
            {
                Background.Blue,
                Background.Green,
                Background.Red,
                Background.Yellow,
                Background.LightBlue,
                Background.Lime,
                Background.Orange,
                Background.Pink,
                Background.Turquoise,
                Background.Purple,
            };

            int maxCountArea = h * v;

            var timeRate = 80;
            // Frame 0 is an 80 ms pause, and frames 1 to 14 are filled by the loop. The loop stops
            // before the last index, so frame 15 keeps default values: no points and a TimeRate of
            // 0.
            AnimationFrame[] result = new AnimationFrame[16];
            result[0].Points = null;
            result[0].TimeRate = timeRate;

            for (var i = 1; i < result.Length - 1; i++)
            {
                // Between 1 and h·v - 1 points per frame. Positions are drawn independently, so
                // the same cell can appear more than once in a frame.
                var randomItemCount = _random.Next(1, maxCountArea);
                result[i].Points = new PlayPoint[randomItemCount];
                result[i].TimeRate = timeRate;
                for (var j = 0; j < result[i].Points.Length; j++)
                {
                    result[i].Points[j].State = GetRandomItemFromList(explosionStates);
                    result[i].Points[j].Background = GetRandomItemFromList(explosionBackgrounds);
                    result[i].Points[j].X = _random.Next(0, h);
                    result[i].Points[j].Y = _random.Next(0, v);
                }
                // Frame 1 waits 80 ms, frame 2 waits 77 ms, and so on down to 41 ms for frame 14.
                timeRate = timeRate - 3;
            }

            return result;
        }
    }
}
