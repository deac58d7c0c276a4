using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Acr.UserDialogs;
using BubblesGame.Host;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BubblesGame.Tests
{
    // Starts the app as the console head does, with fresh preferences, and reads what it prints.
    public sealed class TestApp : IDisposable
    {
        private readonly StringWriter _printed = new StringWriter();
        private readonly TextWriter _console = Console.Out;

        // A test blocks a pool thread while it watches the screen: enough threads keep the app's own work from waiting.
        static TestApp() => ThreadPool.SetMinThreads(16, 16);

        public TestApp(double timerScale = 1, Action<string> beforeStart = null, Uri appLink = null)
        {
            // A unique directory for each instance gives every app fresh preferences.
            var preferences = Path.Combine(Path.GetTempPath(), "bubbles-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(preferences);
            Environment.SetEnvironmentVariable("BUBBLES_PREFERENCES_DIR", preferences);
            // Runs after the directory exists and before the app starts, so a test can seed
            // preferences.
            beforeStart?.Invoke(preferences);
            UserDialogs.Reset();
            // Set before start so the app's first timers already use the scale.
            Device.TimerScale = timerScale;
            // The app prints from other threads while the test reads, so writes are synchronized.
            Console.SetOut(TextWriter.Synchronized(_printed));
            Screen = new Screen(Setup.Start(appLink));
            Page = Screen.Settle();
        }

        public Screen Screen { get; }

        public string Page { get; private set; }

        public string Printed => _printed.ToString();

        public string Run(params string[] lines)
        {
            foreach (var line in lines)
                Page = Screen.Run(line);
            return Page;
        }

        // Shows the page again until it (or what was printed) satisfies the condition.
        public string WaitFor(Func<string, bool> condition, int seconds = 20)
        {
            var watch = Stopwatch.StartNew();
            // What was printed is appended, so a condition can match console output too.
            while (!condition(Page = Screen.Render() + Printed))
            {
                Assert.True(watch.Elapsed.TotalSeconds < seconds, "timed out; page:\n" + Page);
                Thread.Sleep(50);
            }
            return Page;
        }

        public void Dispose()
        {
            // Timer scale and console output are process-wide; tests run one at a time and each
            // restores them here.
            Device.TimerScale = 1;
            Console.SetOut(_console);
        }
    }
}
