/*
 * One scene cell, holding its integer coordinates, the bubble state to show and its background.
 */
namespace BubblesGame.Mobile.Core.Games
{
    public struct PlayPoint
    {
        public int X { get; set; }

        public int Y { get; set; }

        public PlayPointStates State { get; set; }

        public Background Background { get; set; }
    }
}
