/*
 * Plays a sound by file name; callers also pass an IMvxLog.
 */
using MvvmCross.Logging;

namespace BubblesGame.Mobile.Core.Services.Interfaces
{
    public interface ISimpleAudioPlayer
    {
        void PlaySound(string fileName, IMvxLog mvxLog);
    }
}
