/*
 * Phone services for the core: app name, deep-link support, opening a URL in a browser, and
 * vibrating for a duration.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace BubblesGame.Mobile.Core.Services.Interfaces
{
    public interface IAppManager
    {
        bool IsDeepLinksAvailable { get; }

        string AppName { get; }

        Task OpenBrowserAsync(string url, BrowserLaunchMode launchMode);

        void Vibrate(double duration);
    }
}
