/*
 * Board layout: H columns by V rows of bubbles, each Width by Height.
 */
namespace BubblesGame.Mobile.Core.CustomControls
{
    public class BubblesDefenition
    {
        public int H { get; set; }

        public int V { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }
    }
}
