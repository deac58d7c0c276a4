/*
 * Two nullable scores, either of which may be left without a value.
 */
namespace BubblesGame.Mobile.Core.Games
{
    public class ScoreResult
    {
        public int? Score { get; set; }
        public int? Score2 { get; set; }
    }
}
