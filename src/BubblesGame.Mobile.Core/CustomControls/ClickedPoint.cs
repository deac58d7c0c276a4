/*
 * Column X and row Y of a tapped bubble, passed to ClickedByCommand.
 */
namespace BubblesGame.Mobile.Core.CustomControls
{
    public class ClickedPoint
    {
        public int X { get; set; }

        public int Y { get; set; }
    }
}
