/*
 * Plays each game mode through the running app and checks its scoring and its end, then the pause,
 * settings and like prompt shared by all modes. The helpers at the end read the rendered page:
 * Board cuts the rows under the "board WxH on Scene" header, Cells picks coordinates by each
 * cell's state and background characters, and Scores, Time and Scene read the title bar and
 * header. Burst fires a bubble's tap recognizers directly so a board can be cleared quickly, and
 * timerScale makes the game's timers fire sooner so whole games end in seconds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using BubblesGame.Mobile.Core.CustomControls;
using Xamarin.Forms;
using Xunit;

namespace BubblesGame.Tests
{
    // Each mode played through the running app to its game over, then the rules that every mode rests on.
    public class GameTests
    {
        // ---- the six modes ----

        [Fact]
        public void FreeScoreEndsOnTheSixthClearedBoardLessATenthOfTheSeconds()
        {
            using (var app = new TestApp(timerScale: 0.25))
            {
                Start(app, "Free Score");
                // The first round is drawn on LightBlue.
                Assert.Equal("LightBlue", Scene(app.Screen.Render()));
                for (var round = 1; round <= 6; round++)
                {
                    // Each round starts with a full board of 50 plain bubbles.
                    var cells = Cells(app.Screen.Render(), (state, background) => state == 'o');
                    Assert.Equal(50, cells.Count);
                    // All but the first are burst without waiting; the first goes through Run, so
                    // the page after the board clears is read.
                    foreach (var cell in cells.Skip(1))
                        Burst(app, cell);
                    app.Run($"bubble {cells[0].X} {cells[0].Y}");
                    if (round < 6)
                        app.WaitFor(p => Cells(p, (state, background) => state == 'o').Count == 50 && Scene(p) != "LightBlue");
                }

                var page = app.WaitFor(p => p.Contains("Game Over"));
                var time = Regex.Match(page, @"Time, s (\d\d):(\d\d)");
                var seconds = int.Parse(time.Groups[1].Value) * 60 + int.Parse(time.Groups[2].Value);
                // Six boards of 50 bubbles plus a bonus of 10 × (2+3+4+5+6+7) = 270, less a tenth
                // of the seconds rounded down: at 00:42 that is 300 + 270 − 4 = 566.
                Assert.Contains("Score " + (6 * 50 + 10 * (2 + 3 + 4 + 5 + 6 + 7) - seconds / 10) + "\n", page);
                // Five round sounds for six rounds: the sixth ends the game with GameOver.mp3
                // instead.
                Assert.Equal(5, Count(app.Printed, "[sound] RoundFinish.mp3"));
                Assert.Contains("[ad] rewarded", app.Printed);
                Assert.Contains("[toast] The next round will be on!", app.Printed);
                app.WaitFor(p => p.Contains("[sound] GameOver.mp3"));
                Assert.Contains("Choose the game", app.Run("tap Ok"));
            }
        }

        [Fact]
        public void EndlessRegenerateBringsBubblesBackAndEndsAfterSixRoundsOf25Seconds()
        {
            using (var app = new TestApp(timerScale: 0.06))
            {
                Start(app, "Endless Regenerate");
                Burst(app, (0, 0));
                Assert.Equal('*', Board(app.Screen.Render())[0][0]);
                // The burst bubble comes back as 'o' within the wait's limit.
                app.WaitFor(p => Board(p)[0][0] == 'o', 5);
                Burst(app, (0, 0));
                // A change of scene marks the next round; the rest of the game runs on without
                // taps.
                app.WaitFor(p => Scene(p) != "Turquoise");

                var page = app.WaitFor(p => p.Contains("Game Over"));
                Assert.Contains("Score 2\n", page);
                // The clock shows game time: 6 rounds × 25 s = 150 s, or 02:30, although at
                // timerScale 0.06 that is about 9 seconds of real time.
                Assert.Contains("Time, s 02:30", page);
                Assert.Equal(5, Count(app.Printed, "[sound] RoundFinish.mp3"));
                Assert.Equal(3, Count(app.Printed, "[ad] rewarded"));
                Assert.Equal(2, Count(app.Printed, "[vibrate] 150 ms"));
                // Sharing the result sends the final score of 2 in the text.
                app.Run("tap share");
                Assert.Contains("[share] Score | Wow! I got my Tap Battle score: 2", app.Printed);
                Assert.Contains("Choose the game", app.Run("tap Ok"));
            }
        }

        [Fact]
        public void CoOperativeGivesEachHalfItsPlayerForThreeRoundsAndNamesTheWinner()
        {
            using (var app = new TestApp(timerScale: 0.25))
            {
                Start(app, "Co-Operative");
                var blueStart = 0;
                var redStart = 0;
                for (var round = 1; round <= 3; round++)
                {
                    var page = app.Screen.Render();
                    // Half of the 50 cells have a red background each round.
                    Assert.Equal(25, Cells(page, (state, background) => background == 'R').Count);
                    // The red half on top; from round 2 traps swap a bubble of each half to the other player's colour.
                    Assert.Equal(round == 1, Cells(page, (state, background) => background == 'R').SequenceEqual(Cells(page, (state, background) => true).Take(25)));
                    // Blue-background cells are tapped first, then red ones, so blue gains its 25
                    // before red can.
                    var order = Cells(page, (state, background) => background == 'B').Concat(Cells(page, (state, background) => background == 'R'));
                    var score = Scores(page);
                    foreach (var cell in order)
                    {
                        var before = score;
                        Burst(app, cell);
                        score = Scores(app.Screen.Render());
                        // A tap scores for the player named by the cell's background character
                        // (index 3x+1): blue adds to the first score, red to the second.
                        Assert.Equal(Board(page)[cell.Y][3 * cell.X + 1] == 'B' ? new[] { before[0] + 1, before[1] } : new[] { before[0], before[1] + 1 }, score);
                        // Stops once either player has gained 25 this round, a half's worth, after
                        // which the round ends.
                        if (score[0] - blueStart == 25 || score[1] - redStart == 25)
                            break;
                    }
                    if (round == 1)
                        Assert.Equal(new[] { 25, 0 }, score);
                    // Each new round adds 10 × (round + 1) to both scores: after round 1 blue
                    // starts round 2 at 25 + 20 = 45 and red at 0 + 20 = 20.
                    blueStart = score[0] + 10 * (round + 1);
                    redStart = score[1] + 10 * (round + 1);
                    if (round < 3)
                        app.WaitFor(p => Cells(p, (state, background) => state == 'o').Count == 50 && Scores(p)[0] == blueStart);
                }

                var over = app.WaitFor(p => p.Contains("Game Over"));
                // Blue, always tapped first, must win, and the final score is blue's.
                Assert.Contains("Blue Player! Won", over);
                Assert.DoesNotContain("Red Player", over);
                Assert.Contains($"Score {blueStart}\n", over);
                Assert.Matches(@"Time, s \d\d:\d\d", over);
                // Two round sounds over three rounds; the third ends the game.
                Assert.Equal(2, Count(app.Printed, "[sound] RoundFinish.mp3"));
            }
        }

        [Fact]
        public void TimedRegenerateGivesABonusForBlueAndEndsWhenTheCountdownDoes()
        {
            using (var app = new TestApp(timerScale: 0.25))
            {
                Start(app, "Timed Regenerate");
                var page = app.Screen.Render();
                // A cell whose state is 'B' is a blue bubble; a plain one is 'o'.
                var blue = Cells(page, (state, background) => state == 'B').First();
                var plain = Cells(page, (state, background) => state == 'o').First();
                Burst(app, blue);
                page = app.Screen.Render();
                var bonus = Scores(page)[0];
                // Bursting blue gives a bonus that must lie between 2 and 10.
                Assert.InRange(bonus, 2, 10);
                // The burst blue bubble shows as 'b'.
                Assert.Equal('b', Board(page)[blue.Y][3 * blue.X]);
                Burst(app, plain);
                // A plain bubble adds exactly 1 on top of the bonus.
                Assert.Equal(bonus + 1, Scores(app.Screen.Render())[0]);
                // Both burst bubbles regenerate within the wait's limit.
                app.WaitFor(p => Board(p)[blue.Y][3 * blue.X] == 'o' && Board(p)[plain.Y][3 * plain.X] == 'o', 5);

                page = app.WaitFor(p => p.Contains("Game Over"));
                // No taps follow, so the final score is bonus + 1.
                Assert.Contains($"Score {bonus + 1}\n", page);
                Assert.Matches(@"Time, s \d\d:\d\d", page);
                Assert.Contains("Choose the game", app.Run("tap Ok"));
            }
        }

        [Fact]
        public void TurnBasedCountsRedPlusOneOthersMinusFiveAndAddsRedEachSecond()
        {
            using (var app = new TestApp(timerScale: 0.25))
            {
                Start(app, "Turn Based");
                var page = app.Screen.Render();
                var reds = Cells(page, (state, background) => state == 'R').Count;
                // One or two at the start, and up to two more each second since.
                Assert.InRange(reds, 1, 2 + 2 * (45 - Time(page)));
                var red = Cells(page, (state, background) => state == 'R').First();
                Burst(app, red);
                Assert.Equal(1, Scores(app.Screen.Render())[0]);
                // The plain cell is taken from the page read before the red burst.
                var plain = Cells(page, (state, background) => state == 'o').First();
                Burst(app, plain);
                page = app.Screen.Render();
                // A plain bubble costs 5: 1 − 5 = −4.
                Assert.Equal(-4, Scores(page)[0]);
                Assert.Equal('*', Board(page)[plain.Y][3 * plain.X]);
                // The burst cell is refilled and the reds have grown by more than two, so reds
                // keep being added over time.
                app.WaitFor(p => Board(p)[plain.Y][3 * plain.X] != '*' && Cells(p, (state, background) => state == 'R').Count > reds + 2, 5);

                page = app.WaitFor(p => p.Contains("Game Over"));
                // Nothing else is tapped, so the game ends at −4.
                Assert.Contains("Score -4\n", page);
                // Like asks for confirmation, and Yes opens the store's review page.
                app.Run("tap like");
                Assert.Contains("[confirm]", app.Printed);
                app.Run("yes");
                Assert.Contains("[store] review page", app.Printed);
            }
        }

        [Fact]
        public void HiddenScoreScoresOnlyABubbleThatWentOutAndEndsWhenAllAreBurst()
        {
            using (var app = new TestApp())
            {
                Start(app, "Hidden Score");
                // Waits for the first flash and keeps the cells it lit red.
                var flashed = Cells(app.WaitFor(p => Cells(p, (state, background) => state == 'R').Any()), (state, background) => state == 'R');
                var gone = flashed.First();
                // Waits until every flashed bubble has gone out to 'o'.
                app.WaitFor(p => flashed.All(c => Board(p)[c.Y][3 * c.X] == 'o'));
                var page = app.Run($"bubble {gone.X} {gone.Y}");
                // A bubble that flashed and went out scores 1.
                Assert.Equal(1, Scores(page)[0]);

                var red = Cells(app.WaitFor(p => Cells(p, (state, background) => state == 'R').Any()), (state, background) => state == 'R').First();
                page = app.Run($"bubble {red.X} {red.Y}");
                // Tapping a bubble while it is lit red costs 5 and shows a warning toast.
                Assert.Equal(1 - 5, Scores(page)[0]);
                Assert.Contains("[toast] Don't Touch", app.Printed);

                // What is left on the board, lit or not, in board order, so the last of them is
                // tapped last.
                var rest = Cells(page, (state, background) => state == 'o' || state == 'R');
                var last = rest.Last();
                foreach (var cell in rest.Take(rest.Count - 1))
                    Burst(app, cell);
                // The last bubble flashes once every flash that the taps started has chosen it.
                var sinceTaps = Stopwatch.StartNew();
                app.WaitFor(p => sinceTaps.ElapsedMilliseconds > 1100 && Board(p)[last.Y][3 * last.X] == 'R');
                var score = Scores(app.Screen.Render())[0];
                app.Run($"bubble {last.X} {last.Y}");
                page = app.WaitFor(p => p.Contains("Game Over"));
                // The last bubble is tapped while lit red, so it costs 5 and, with no bubbles
                // left, the game ends.
                Assert.Contains($"Score {score - 5}\n", page);
                Assert.Matches(@"Time, s \d\d:\d\d", page);
            }
        }

        // ---- what the modes rest on ----

        [Fact]
        public void LeavingTheGamePausesItAndComingBackResumesItAndFlashesTheHiddenOnesAgain()
        {
            using (var app = new TestApp())
            {
                Start(app, "Hidden Score");
                var flashed = Cells(app.WaitFor(p => Cells(p, (state, background) => state == 'R').Any()), (state, background) => state == 'R');
                app.WaitFor(p => flashed.All(c => Board(p)[c.Y][3 * c.X] == 'o'));
                // Waits until the clock shows at least 2 so a pause can be told apart from a
                // stopped clock.
                var time = Time(app.WaitFor(p => Time(p) >= 2));

                app.Run("menu", "tap Settings");
                var away = Stopwatch.StartNew();
                // Stays away for over three seconds.
                app.WaitFor(p => away.ElapsedMilliseconds > 3000);
                var page = app.Run("back");
                // The clock moved at most 2 seconds while the game was out of view, so it did not
                // run the whole time away.
                Assert.InRange(Time(page), time, time + 2);
                // On return the bubbles that flashed first are lit again.
                app.WaitFor(p => flashed.All(c => Board(p)[c.Y][3 * c.X] == 'R'));
                // The clock runs again after the return.
                app.WaitFor(p => Time(p) > Time(page));

                Assert.Contains("Choose the game", app.Run("tap Hidden Score"));
            }
        }

        [Fact]
        public void OkGoesHomeAndOnTheThirdGameAsksForALike()
        {
            using (var app = new TestApp(timerScale: 0.02))
            {
                for (var game = 1; game <= 3; game++)
                {
                    // Each game of Turn Based is played to its end without taps; timerScale 0.02
                    // keeps that short.
                    app.Run("tap Turn Based");
                    app.WaitFor(p => p.Contains("Game Over"));
                    Assert.Contains("Choose the game", app.Run("tap Ok"));
                    // Printed is cumulative, so the count stays 0 for games 1 and 2 and becomes 1
                    // on the third.
                    Assert.Equal(game == 3 ? 1 : 0, Count(app.Printed, "[confirm]"));
                }
                // Declining the like opens no store page.
                app.Run("no");
                Assert.DoesNotContain("[store]", app.Printed);
            }
        }

        [Fact]
        public void SettingsOffSilenceSoundVibrationToastsAndSceneChangesAndBackClosesTheGame()
        {
            using (var app = new TestApp())
            {
                // Turns all four settings off before starting a game.
                app.Run("menu", "tap Settings", "tap 1", "tap 2", "tap 3", "tap 4", "tap Ok");
                Start(app, "Free Score");
                var scene = Scene(app.Screen.Render());
                foreach (var cell in Cells(app.Screen.Render(), (state, background) => state == 'o'))
                    Burst(app, cell);
                // Waits for the board to refill after every bubble is burst, that is, the next
                // round.
                app.WaitFor(p => Cells(p, (state, background) => state == 'o').Count == 50);
                // With scene changes off, the next round stays on the same scene.
                Assert.Equal(scene, Scene(app.Screen.Render()));
                // Back from the game returns to the games list.
                Assert.Contains("Choose the game", app.Run("back"));
                // No sound, vibration or toast may have been printed over the whole game.
                foreach (var silenced in new[] { "[sound]", "[vibrate]", "[toast]" })
                    Assert.DoesNotContain(silenced, app.Printed);
            }
        }

        // ---- reading and playing the screen ----

        // Opens a mode from the games list and waits until its game has started (the score shows).
        private static void Start(TestApp app, string mode)
        {
            app.Run("tap " + mode);
            // Matches a score of 0, or 0 : 0 in the two-player mode, with optional carriage
            // return.
            app.WaitFor(p => Regex.IsMatch(p, @"\[2\] 0( : 0)?\r?\n"));
        }

        // Taps a bubble as `bubble X Y` does, without waiting for the page to settle: for a board full of taps.
        private static void Burst(TestApp app, (int X, int Y) cell)
        {
            // First throws if no bubble sits at the cell.
            var bubble = Descendants(app.Screen.PageInView()).OfType<BubbleView>().First(b => b.XOnScene == cell.X && b.YOnScene == cell.Y);
            // Copied first so a handler that changes the recognizers cannot disturb the loop.
            foreach (var tap in bubble.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                tap.SendTapped(bubble);
        }

        /// <summary>
        /// The element itself, then its logical children depth first.
        /// </summary>
        private static IEnumerable<Element> Descendants(Element element) =>
            new[] { element }.Concat(element.LogicalChildren.SelectMany(Descendants));

        // The board's rows as printed: a cell is three characters, its state then its background's initial.
        private static string[] Board(string page)
        {
            // The second number is the row count: "board 5x10" gives 10 rows, each 5 cells of
            // three characters wide.
            var header = Regex.Match(page, @"board \d+x(\d+) on \w+[^\n]*\n");
            // With no board in view there are no rows, so Cells finds none.
            if (!header.Success)
                return new string[0];
            return page.Substring(header.Index + header.Length).Split('\n').Take(int.Parse(header.Groups[1].Value))
                .Select(row => row.TrimEnd('\r').PadRight(15)).ToArray();
        }

        // The cells whose state and background pass, row by row.
        private static List<(int X, int Y)> Cells(string page, Func<char, char, bool> which)
        {
            var board = Board(page);
            var cells = new List<(int X, int Y)>();
            for (var y = 0; y < board.Length; y++)
                for (var x = 0; 3 * x < board[y].Length; x++)
                    if (board[y][3 * x] != ' ' && which(board[y][3 * x], board[y][3 * x + 1]))
                        cells.Add((x, y));
            return cells;
        }

        /// <summary>
        /// Gives an empty string when no board header is shown.
        /// </summary>
        private static string Scene(string page) => Regex.Match(page, @"board \d+x\d+ on (\w+)").Groups[1].Value;

        // The score (or the two scores, blue : red) in the title bar.
        private static int[] Scores(string page) =>
            Regex.Match(page, @"\[2\] (-?\d+)(?: : (-?\d+))?\r?\n").Groups.Cast<Group>().Skip(1).Where(g => g.Success).Select(g => int.Parse(g.Value)).ToArray();

        // The timer in the title bar, in seconds.
        private static int Time(string page)
        {
            // "[3] 01:05" gives 65; with no timer shown int.Parse throws.
            var time = Regex.Match(page, @"\[3\] (\d\d):(\d\d)");
            return int.Parse(time.Groups[1].Value) * 60 + int.Parse(time.Groups[2].Value);
        }

        /// <summary>
        /// The part is escaped so its brackets and dots match literally; matches do not overlap.
        /// </summary>
        private static int Count(string text, string part) => Regex.Matches(text, Regex.Escape(part)).Count;
    }
}
