/*
 * Data for a finished round: score, round number, total seconds, game over flag and sound.
 */
namespace BubblesGame.Mobile.Core.Games
{
    public class RoundFinishedArgs
    {
        public ScoreResult ScoreResult { get; set; }
        public int Round { get; set; }
        public int TotalSeconds { get; set; }
        public bool IsGameOver { get; set; }
        public Sounds Sound { get; set; }
    }
}
