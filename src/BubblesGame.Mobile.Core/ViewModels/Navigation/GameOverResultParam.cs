/*
 * Plain data passed between view models: a game's id, name, score result, elapsed seconds and a
 * sound value.
 */
using BubblesGame.Mobile.Core.Games;

namespace BubblesGame.Mobile.Core.ViewModels.Navigation.ViewModelNavigation
{
    public class GameOverResultParam
    {
        public int GameId { get; set; } 
        public string GameName { get; set; }
        public ScoreResult ScoreResult { get; set; }
        public int TotalSeconds { get; set; }
        public Sounds Sound { get; set; }
    }
}
