/*
 * Two-player mode on one shared board. The top half of the cells, in row order, is red and stored
 * as -2, and the rest is blue and stored as -1. A tap flips a cell's sign, so a blue tap becomes 1
 * and scores player 1, while a red tap becomes 2 and scores player 2. After each tap the grid is
 * rescanned. When either player has claimed half the cells, both players get a round bonus,
 * RoundFinished is raised, and after 500 ms a new board with a few swapped cells replaces the old
 * one. Three rounds make a game, and pause and stop only clear the tick flag.
 */
using BubblesGame.Mobile.Core.Helpers;
using BubblesGame.Mobile.Core.Resources;
using BubblesGame.Mobile.Core.Services.Interfaces;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BubblesGame.Mobile.Core.Games
{
     public class CoOpGame : BaseGame
    {
        List<PlayPointStates> _pointStateVariants = new List<PlayPointStates>
        {
            PlayPointStates.Bursted,
            PlayPointStates.Bursted2
        };
        List<Sounds> _pointFirstSoundVariants = new List<Sounds>
        {
            Sounds.Bursted
        };
        List<Sounds> _pointSecondSoundVariants = new List<Sounds>
        {
            Sounds.Bursted3
        };
        /// <summary>
        /// Separate running totals; ScoreResult reports them as Score and Score2.
        /// </summary>
        private int _scorePlayer1;
        private int _scorePlayer2;
        /// <summary>
        /// Counts of cells claimed by each player as of the last scan. OnTimerTick reads them for
        /// the finish-soon hint.
        /// </summary>
        private int _firstPlayed;
        private int _secondPlayed;
        public CoOpGame(ILocalizeService localizeService) : base(localizeService)
        {

        }

        public override int Id => 2;
        public override string Name => _localizeService.Translate(nameof(AppResources.GameCoOpName));
        public override string Description => _localizeService.Translate(nameof(AppResources.GameCoOpDescription));
        public override string Icon => "resource://BubblesGame.Mobile.Core.Resources.Images.co-op.svg";
        public override Color IconBackground => Color.FromHex("#7E39FB");
        public override Background DefaultSceneColor => Background.Green;

        public override ScoreResult Score
        {
            get
            {
                return new ScoreResult
                {
                    Score = _scorePlayer1,
                    Score2 = _scorePlayer2
                };
            }
        }

        /// <summary>
        /// async void, so the caller returns at the first await. The round change then completes on
        /// its own after the delay.
        /// </summary>
        public override async void PlayerPlay(int x, int y)
        {
            // Cells already claimed are ignored, so each cell scores once per board.
            if (_playground[x, y] == 1 || _playground[x, y] == 2)
            {
                return;
            }

            // Negating turns -1 into 1 for player 1 and -2 into 2 for player 2.
            _playground[x, y] = _playground[x, y] * -1;

            bool isFirstPlayer = _playground[x, y] == 1; //first
            bool isSecondPlayer = _playground[x, y] == 2; //second
            if (isFirstPlayer)
            {
                _scorePlayer1++;
            }
            if (isSecondPlayer)
            {
                _scorePlayer2++;
            }

            var frames = new PlaygroundUpdateArgs();
            frames.Points = new[]
            {
                new PlayPoint { X = x, Y = y, State = GetRandomItemFromList(_pointStateVariants) }
            };
            frames.ScoreResult = new ScoreResult { Score = _scorePlayer1, Score2 = _scorePlayer2 };
            frames.Vibration = Vibrations.Touch;
            // The sound tells the players apart: player 1 always gets the first list and player 2
            // the second.
            frames.Sound = GetRandomItemFromList(isFirstPlayer ? _pointFirstSoundVariants : _pointSecondSoundVariants);
            RunPlaygroundUpdate(frames);

            // _round is incremented before the bonus. Finishing round 1 therefore gives each
            // player 10 × 2 = 20, round 2 gives 30 and round 3 gives 40, and the game is over once
            // _round passes 3.
            if (IsRoundFinished())
            {
                _round++;
                _scorePlayer1 += 10 * _round;
                _scorePlayer2 += 10 * _round;

                var isGameOver = _round > 3;

                RunRoundFinished(new RoundFinishedArgs
                {
                    Round = _round,
                    ScoreResult = new ScoreResult { Score = _scorePlayer1, Score2 = _scorePlayer2 },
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
                    // Listeners receive RoundFinished before the new board arrives half a second
                    // later.
                    await Task.Delay(500);

                    var completelyNewFrame = GetNewPlaygroundMultiplayers(_h, _v, _round);
                    RunPlaygroundUpdate(new PlaygroundUpdateArgs
                    {
                        Points = completelyNewFrame,
                        ScoreResult = new ScoreResult { Score = _scorePlayer1, Score2 = _scorePlayer2 },
                    });
                }
            }
        }

        /// <summary>
        /// Recounts claimed cells from zero on every call. It returns true as soon as either count
        /// equals half the area by integer division, for example 24 on a 6 × 8 board. Because of
        /// that early return, the counts stay partial when the result is true.
        /// </summary>
        bool IsRoundFinished()
        {
            int allArea = _v * _h;
            int totalPoints = allArea / 2;
            _firstPlayed = 0;
            _secondPlayed = 0;
            for (int i = 0; i < _h; i++)
            {
                for (int j = 0; j < _v; j++)
                {
                    if (_playground[i, j] == 1)
                    {
                        _firstPlayed++;
                    }
                    else
                    if (_playground[i, j] == 2)
                    {
                        _secondPlayed++;
                    }
                    if (_firstPlayed == totalPoints || _secondPlayed == totalPoints)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public async override Task<AnimationFrame[]> LoadStartAnimationAsync(int h, int v)
        {
            return GetTurnoutAnimation(h, v, DefaultSceneColor, Background.Red);
        }

        /// <summary>
        /// Visits cells row by row, so point index = y·h + x. The first maxArea / 2 indices are red
        /// (-2) and the rest are blue (-1); on an odd area blue gets the extra cell, so 5 × 5 gives
        /// 12 red and 13 blue. It also zeroes both claim counts for the new board.
        /// </summary>
        protected PlayPoint[] GetNewPlaygroundMultiplayers(int h, int v, int round)
        {
            var maxArea = h * v;
            var playPointIndex = 0;
            _firstPlayed = 0;
            _secondPlayed = 0;
            var result = new PlayPoint[maxArea];
            int pointsPerBlock = maxArea / 2;
            for (int y = 0; y < v; y++)
            {
                for (int x = 0; x < h; x++)
                {
                    var isBlue = playPointIndex >= pointsPerBlock;
                    _playground[x, y] = isBlue ? -1 : -2;
                    result[playPointIndex] = new PlayPoint
                    {
                        X = x,
                        Y = y,
                        State = PlayPointStates.New,
                        Background = isBlue ? Background.Blue : Background.Red
                    };
                    playPointIndex++;
                }
            }

            // Round 1 swaps nothing. Next(1, 2) always gives exactly 1 swap in round 2, and
            // Next(3, 5) gives 3 or 4 swaps in round 3.
            var randomItemCount = 0;
            if (round == 2)
            {
                randomItemCount = _random.Next(1, 2);
            }
            if (round == 3)
            {
                randomItemCount = _random.Next(3, 5);
            }
            for (int i = 0; i < randomItemCount; i++)
            {
                // Each swap pairs red-half index r with r + pointsPerBlock and exchanges their
                // colours in both the points and the grid, so each colour keeps its count. On 6 ×
                // 8 with r = 5, cell (5, 0) turns blue and cell (5, 4) turns red. Drawing the same
                // r twice simply repeats the swap.
                var randomPoint = _random.Next(0, pointsPerBlock);
                result[randomPoint].Background = Background.Blue;
                result[randomPoint + pointsPerBlock].Background = Background.Red;
                _playground[result[randomPoint].X, result[randomPoint].Y] = -1;
                _playground[result[randomPoint + pointsPerBlock].X, result[randomPoint + pointsPerBlock].Y] = -2;
            }
            return result;
        }

        /// <summary>
        /// Resets both scores, the seconds and the round, then sends the full board, zero time and
        /// a fresh tick. If _isPlaying is still true, no second tick starts, and the running one
        /// continues counting from the reset zero.
        /// </summary>
        public override async Task StartNewGameAsync(int h, int v)
        {
            IsStarted = true;

            _h = h;
            _v = v;
            _playground = new int[h, v];
            _scorePlayer1 = 0;
            _scorePlayer2 = 0;
            _timerSeconds = 0;
            _round = 1;

            var completelyNewFrame = GetNewPlaygroundMultiplayers(_h, _v, _round);
            RunPlaygroundUpdate(new PlaygroundUpdateArgs
            {
                Points = completelyNewFrame,
                ScoreResult = new ScoreResult { Score = _scorePlayer1, Score2 = _scorePlayer2 },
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
            // The guard keeps a single tick running per play session and refuses to tick once the
            // game is stopped.
            if (_isPlaying == false && IsStarted)
            {
                StartTimer(TimeSpan.FromSeconds(1), OnTimerTick);
                _isPlaying = true;
            }
        }

        /// <summary>
        /// Only clears the flag. The running timer sees it on its next tick, where OnTimerTick
        /// returns false and ends it.
        /// </summary>
        private void StopTimer()
        {
            _isPlaying = false;
        }
        bool OnTimerTick()
        {
            if (_isPlaying)
            {
                _timerSeconds++;
                RunTimerUpdate(new TimerArgs
                {
                    TotalSeconds = _timerSeconds,
                    IsRoundFinishSoon = _firstPlayed + 5 > _h * _v / 2 || _secondPlayed + 5 > _h * _v / 2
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

        /// <summary>
        /// Both players receive the same reward, since the round bonus is shared as well.
        /// </summary>
        public override void AddRewardedScore(int additionalScore)
        {
            if (additionalScore > 0)
            {
                _scorePlayer1 += additionalScore;
                _scorePlayer2 += additionalScore;
                RunPlaygroundUpdate(new PlaygroundUpdateArgs
                {
                    ScoreResult = new ScoreResult { Score = _scorePlayer1, Score2 = _scorePlayer2 },
                    Sound = Sounds.Reward,
                    Toast = string.Format(_localizeService.Translate(nameof(AppResources.Game_NextRoundToastWithReward)), _round, additionalScore)
                });
            }
            else
            {
                RunPlaygroundUpdate(new PlaygroundUpdateArgs
                {
                    Toast = string.Format(_localizeService.Translate(nameof(AppResources.Game_NextRoundToast)), _round)
                });
            }
        }
    }
}
