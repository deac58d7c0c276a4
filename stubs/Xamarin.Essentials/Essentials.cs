// Stand-in for Xamarin.Essentials DeviceInfo (answers what the host sets), Browser, Share, Clipboard and
// Vibration (each prints what it would do).
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum DeviceIdiom { Unknown, Phone, Tablet, Desktop, TV, Watch }

    public static class DeviceInfo
    {
        /// <summary>
        /// Settable here and Unknown until the host sets it; the real DeviceInfo reads the idiom
        /// from the device and has no setter.
        /// </summary>
        public static DeviceIdiom Idiom { get; set; } = DeviceIdiom.Unknown;

        public static Version Version { get; set; } = new Version(0, 0);
    }

    public enum BrowserLaunchMode { SystemPreferred, External }

    public static class Browser
    {
        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            Console.Out.WriteLine("[browser] " + uri);
            return Task.CompletedTask;
        }
    }

    public class ShareTextRequest
    {
        public string Title { get; set; }
        public string Subject { get; set; }
        public string Text { get; set; }
        public string Uri { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareTextRequest request)
        {
            Console.Out.WriteLine("[share] " + request.Title + " | " + request.Text + " | " + request.Uri);
            return Task.CompletedTask;
        }
    }

    public static class Clipboard
    {
        public static Task SetTextAsync(string text)
        {
            Console.Out.WriteLine("[clipboard] " + text);
            return Task.CompletedTask;
        }
    }

    public static class Vibration
    {
        public static void Vibrate(double duration)
        {
            Console.Out.WriteLine("[vibrate] " + duration.ToString(CultureInfo.InvariantCulture) + " ms");
        }
    }
}
