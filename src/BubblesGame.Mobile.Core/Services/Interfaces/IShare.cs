/*
 * Hands a Xamarin.Essentials text share request to the platform.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace BubblesGame.Mobile.Core.Services.Interfaces
{
    public interface IShare
    {
        Task ShareRequestAsync(ShareTextRequest shareTextRequest);
    }
}
