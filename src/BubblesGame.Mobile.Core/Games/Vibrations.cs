/*
 * Kinds of vibration to trigger; None (0) means none.
 */
namespace BubblesGame.Mobile.Core.Games
{
    public enum Vibrations
    {
        None = 0,
        Touch,
        Long,
        PlayerRightChoice,
        PlayerMistake
    }
}
