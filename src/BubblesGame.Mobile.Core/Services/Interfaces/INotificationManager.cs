/*
 * Asks for notification permission, returning the answer as a bool, and opens notification
 * settings.
 */
using System.Threading.Tasks;

namespace BubblesGame.Mobile.Core.Services.Interfaces
{
    public interface INotificationManager
    {
        Task<bool> RequestAuthorizationAsync();

        void OpenNotificationSettings();
    }
}
