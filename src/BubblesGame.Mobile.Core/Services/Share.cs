/*
 * Passes clipboard and share-sheet requests to Xamarin.Essentials. The clipboard task is started
 * but not awaited, so callers never observe its completion or errors.
 */
using System.Threading.Tasks;
using BubblesGame.Mobile.Core.Services.Interfaces;
using Xamarin.Essentials;

namespace BubblesGame.Mobile.Core.Services
{
    public class Share: IShare
    {
        public void SetClipboardText(string text)
        {
            Clipboard.SetTextAsync(text);
        }

        public Task ShareRequestAsync(ShareTextRequest shareTextRequest)
        {
            return Xamarin.Essentials.Share.RequestAsync(shareTextRequest);
        }
    }
}
