/*
 * Timer data giving total seconds and whether the round will finish soon.
 */
namespace BubblesGame.Mobile.Core.Games
{
    public class TimerArgs
    {
        public int TotalSeconds { get; set; }
        public bool IsRoundFinishSoon { get; set; }
    }
}
