/*
 * Opens the store's review page or the developer's other apps.
 */
namespace BubblesGame.Mobile.Core.Services.Interfaces
{
    public interface IAppStore
    {
        void OpenStoreReview();

        void OpenDeveloperOtherApps();
    }
}
