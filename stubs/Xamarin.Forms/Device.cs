// Stand-in for Xamarin.Forms Device: the platform the host sets, the main thread (an action runs at once, one at a
// time, as on the phone's one UI thread), real timers (their callbacks run as on the main thread), and opening a URI
// (printed). The host also sets the screen size that shown pages are laid out at.
using System;
using System.Threading;

namespace Xamarin.Forms
{
    public static class Device
    {
        public const string iOS = "iOS";
        public const string Android = "Android";
        public const string UWP = "UWP";

        public static string RuntimePlatform { get; set; } = Android;

        public static Size ScreenSize { get; set; } = new Size(360, 640);

        // A test may shorten every timer's period: the period is multiplied by this.
        public static double TimerScale { get; set; } = 1;

        private static readonly object MainThread = new object();

        public static void BeginInvokeOnMainThread(Action action)
        {
            lock (MainThread)
                action();
        }

        public static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            var period = TimeSpan.FromTicks((long)(interval.Ticks * TimerScale));
            Timer timer = null;
            timer = new Timer(_ =>
            {
                bool again;
                try
                {
                    lock (MainThread)
                        again = callback();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("[timer] " + ex);
                    again = false;
                }
                if (again)
                    timer.Change(period, Timeout.InfiniteTimeSpan);
                else
                    timer.Dispose();
            });
            timer.Change(period, Timeout.InfiniteTimeSpan);
        }

        public static void OpenUri(Uri uri) => Console.WriteLine("[browser] " + uri);
    }
}
