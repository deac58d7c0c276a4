// Stand-in for Xamarin.Forms Device: the platform the host sets, the main thread (an action runs at once), real
// timers, and opening a URI (printed). The host also sets the screen size that shown pages are laid out at.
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

        public static void BeginInvokeOnMainThread(Action action) => action();

        public static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            var period = TimeSpan.FromTicks((long)(interval.Ticks * TimerScale));
            Timer timer = null;
            timer = new Timer(_ =>
            {
                bool again;
                try
                {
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
