/*
 * A Frame subclass that adds nothing; its constructor only calls Frame's.
 */
using Xamarin.Forms;

namespace BubblesGame.Mobile.Core.CustomControls
{
    public class TransparentFrame : Frame
    {
        public TransparentFrame() : base()
        {
        }
    }
}
