/*
 * One animation step, holding the points to draw and an integer time rate.
 */
namespace BubblesGame.Mobile.Core.Games
{
    public struct AnimationFrame
    {
        public PlayPoint[] Points { get; set; }

        public int TimeRate { get; set; }
    }
}
