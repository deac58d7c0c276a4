/*
 * Empty is 0 and Played is 1, then New, Bursted and Bursted2 in plain, Red and Blue sets.
 */
namespace BubblesGame.Mobile.Core.Games
{
    public enum PlayPointStates
    {
        Empty = 0,
        Played = 1,
        New,
        Bursted,
        Bursted2,
        RedNew,
        RedBursted,
        RedBursted2,
        BlueNew,
        BlueBursted,
        BlueBursted2
    }
}
