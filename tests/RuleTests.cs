using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;
using BubblesGame.Mobile.Core.Games;
using BubblesGame.Mobile.Core.Helpers;
using BubblesGame.Mobile.Core.Services.Interfaces;
using MvvmCross;
using MvvmCross.Forms.Core;
using Xunit;

namespace BubblesGame.Tests
{
    public class RuleTests
    {
        private sealed class Localize : ILocalizeService
        {
            public CultureInfo CurrentUICultureInfo => new CultureInfo("en-US");
        }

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
            Mvx.Reset();
            MvxFormsSetup.RegisterFramework();
            var calls = 0;
            Func<Task<int>> flaky = async () =>
            {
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
            await game.StartNewGameAsync(2, 1);

            game.PlayerPlay(0, 0);
            game.PlayerPlay(0, 0);
            Assert.Equal(1, updates[updates.Count - 1].ScoreResult.Score);
            Assert.Empty(rounds);

            game.PlayerPlay(1, 0);
            game.StopGame();
            Assert.Equal(2 + 10 * 2, rounds[0].ScoreResult.Score);
            Assert.Equal(2, rounds[0].Round);
            Assert.False(rounds[0].IsGameOver);
        }
    }
}
