/*
 * Choices for a scene background: None is 0, Transparent 1, and ten colours follow as 2 through 11
 * in declared order.
 */
namespace BubblesGame.Mobile.Core.Games
{
    public enum Background
    {
        None = 0,
        Transparent,
        Blue,
        Green,
        Red,
        Yellow,
        LightBlue,
        Lime,
        Orange,
        Pink,
        Turquoise,
        Purple
    }
}
