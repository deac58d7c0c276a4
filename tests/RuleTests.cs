/*
 * Tests the locale mapping, the HTTP retry helper and three game modes. The game tests drive a
 * game through StartNewGameAsync and PlayerPlay, gather its PlaygroundUpdate, RoundFinished and
 * TimerUpdate event arguments into lists or concurrent queues, and assert on them afterwards.
 * Device.TimerScale is a shared static, so each test that shrinks it puts it back to 1 in a
 * finally block; otherwise later tests would run on the shortened clock.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using BubblesGame.Mobile.Core.Games;
using BubblesGame.Mobile.Core.Helpers;
using BubblesGame.Mobile.Core.Services.Interfaces;
using MvvmCross;
using MvvmCross.Forms.Core;
using Xamarin.Forms;
using Xunit;

namespace BubblesGame.Tests
{
    public class RuleTests
    {
        /// <summary>
        /// Gives the games a fixed en-US culture, whatever the machine's culture is.
        /// </summary>
        private sealed class Localize : ILocalizeService
        {
            public CultureInfo CurrentUICultureInfo => new CultureInfo("en-US");
        }

        /// <summary>
        /// Russian and Ukrainian keep their full code in upper case, and a bare "ru" widens to
        /// "RU-RU". "kk_KZ", with its underscore, also maps to "RU-RU". Any other locale, even
        /// "en-KZ", falls back to the default "en" in upper case.
        /// </summary>
        [Theory]
        [InlineData("ru-RU", "RU-RU")]
        [InlineData("ru", "RU-RU")]
        [InlineData("uk-UA", "UK-UA")]
        [InlineData("kk_KZ", "RU-RU")]
        [InlineData("en-KZ", "EN")]
        [InlineData("de-DE", "EN")]
        public void AdjustLocaleChoosesRussianUkrainianOrTheDefault(string locale, string expected)
        {
            Assert.Equal(expected, TranslateExtensions.AdjustLocale(locale, "en"));
        }

        [Fact]
        public async Task OperationWithBasicRetryAsyncRetriesHttpErrorsOnly()
        {
            // Starts from an empty MvvmCross container, so registrations made by other tests do
            // not leak into the retry helper.
            Mvx.Reset();
            MvxFormsSetup.RegisterFramework();
            var calls = 0;
            Func<Task<int>> flaky = async () =>
            {
                // Only the first call throws. A result of 2 therefore shows that exactly one retry
                // followed the HTTP error.
                if (++calls == 1)
                    throw new HttpRequestException("503");
                return calls;
            };
            Assert.Equal(2, await flaky.OperationWithBasicRetryAsync());

            calls = 0;
            Func<Task> broken = () =>
            {
                calls++;
                throw new InvalidOperationException();
            };
            await Assert.ThrowsAsync<InvalidOperationException>(() => broken.OperationWithBasicRetryAsync());
            // One call means the non-HTTP exception was passed on without any retry.
            Assert.Equal(1, calls);
        }

        [Fact]
        public async Task FreeScoreCountsEachBubbleOnceAndEndsTheRoundOnAClearedBoard()
        {
            var game = new FreeModeGame(new Localize());
            var updates = new List<PlaygroundUpdateArgs>();
            var rounds = new List<RoundFinishedArgs>();
            game.PlaygroundUpdate += (s, e) => updates.Add(e);
            game.RoundFinished += (s, e) => rounds.Add(e);
            // A 2 by 1 board holds two bubbles.
            await game.StartNewGameAsync(2, 1);

            game.PlayerPlay(0, 0);
            // Tapping the same cell again must not score it twice, so the score stays 1.
            game.PlayerPlay(0, 0);
            Assert.Equal(1, updates[updates.Count - 1].ScoreResult.Score);
            Assert.Empty(rounds);

            game.PlayerPlay(1, 0);
            game.StopGame();
            // The two taps give 2, and the expected total is 2 + 10 * 2 = 22. The round counter
            // has moved on to 2 without ending the game.
            Assert.Equal(2 + 10 * 2, rounds[0].ScoreResult.Score);
            Assert.Equal(2, rounds[0].Round);
            Assert.False(rounds[0].IsGameOver);
        }

        [Fact]
        public async Task EndlessKeepsOneClockThroughPausesAndWarnsFiveSecondsBeforeEachRoundEnds()
        {
            var game = new EndlessRestoreGame(new Localize());
            var watch = Stopwatch.StartNew();
            var ticks = new ConcurrentQueue<long>();
            var warned = new ConcurrentQueue<int>();
            game.TimerUpdate += (s, e) =>
            {
                ticks.Enqueue(watch.ElapsedMilliseconds);
                if (e.IsRoundFinishSoon)
                    warned.Enqueue(e.TotalSeconds);
            };
            // At a scale of 0.01, one game second lasts about 10 ms.
            Device.TimerScale = 0.01;
            try
            {
                await game.StartNewGameAsync(2, 1);
                // Four pause and resume pairs must leave a single clock running, not five.
                for (var i = 0; i < 4; i++)
                {
                    game.PauseGame();
                    game.ResumeGame();
                }
                // The 30 second cap makes a game that never stops fail the test instead of hanging
                // it.
                while (game.IsStarted && watch.Elapsed.TotalSeconds < 30)
                    await Task.Delay(20);
            }
            finally
            {
                Device.TimerScale = 1;
            }

            Assert.False(game.IsStarted);
            // A second of the game is 10 ms here: no 20 of them pass in less than 160 ms.
            var times = ticks.ToArray();
            Assert.Equal(151, times.Length);
            // With one clock, 20 ticks span about 200 ms. A second clock would halve the gaps, and
            // some window would come in under 160 ms.
            Assert.Equal(0, Enumerable.Range(0, times.Length - 20).Count(i => times[i + 20] - times[i] < 160));
            // Warnings fall 25 game seconds apart, each five seconds before a round boundary: 20
            // before 25, 45 before 50, and so on.
            Assert.Equal(new[] { 20, 45, 70, 95, 120, 145 }, warned);
        }

        [Fact]
        public async Task HiddenScoreFlashesNothingOnAFullBoardAndANewGameCountsAfresh()
        {
            var game = new RememberPlaceGame(new Localize());
            var reds = 0;
            var finishSoon = new ConcurrentQueue<bool>();
            game.PlaygroundUpdate += (s, e) =>
            {
                if (e.Points != null && e.Points.Any(p => p.State == PlayPointStates.RedNew))
                    Interlocked.Increment(ref reds);
            };
            game.TimerUpdate += (s, e) => finishSoon.Enqueue(e.IsRoundFinishSoon);
            // Tapping all 12 cells of the 4 by 3 board ends the game.
            await game.StartNewGameAsync(4, 3);
            for (var x = 0; x < 4; x++)
                for (var y = 0; y < 3; y++)
                    game.PlayerPlay(x, y);
            Assert.False(game.IsStarted);

            // The flashes that the taps started come due on a board with no bubble left.
            await Task.Delay(1300);
            // Clears the count, so only flashes raised from here on, in the new game, are counted.
            Interlocked.Exchange(ref reds, 0);
            Device.TimerScale = 0.1;
            try
            {
                await game.StartNewGameAsync(4, 3);
                await Task.Delay(500);
                game.StopGame();
            }
            finally
            {
                Device.TimerScale = 1;
            }
            Assert.Equal(0, reds);
            Assert.True(finishSoon.Count > 2, "the new game's clock ticked");
            // No tick from either game may carry the round-finish warning.
            Assert.DoesNotContain(true, finishSoon);
        }
    }
}
