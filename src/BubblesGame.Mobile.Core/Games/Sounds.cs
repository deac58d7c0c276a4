/*
 * Sound cues a game can request; None (0) means no sound.
 */
namespace BubblesGame.Mobile.Core.Games
{
    public enum Sounds
    {
        None = 0,
        NewGame,
        Bursted,
        Bursted2,
        Bursted3,
        BurstedIncorect,
        RoundFinish,
        GameOver,
        Reward
    }
}
