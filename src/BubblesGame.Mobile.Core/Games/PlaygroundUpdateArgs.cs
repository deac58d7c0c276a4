/*
 * Data for one play scene update: points, score, sound, vibration, scene background and a toast
 * string.
 */
namespace BubblesGame.Mobile.Core.Games
{
    public class PlaygroundUpdateArgs
    {
        public PlayPoint[] Points { get; set; }

        public ScoreResult ScoreResult { get; set; }

        public Sounds Sound { get; set; }

        public Vibrations Vibration { get; set; }

        public Background SceneBackground { get; set; }

        public string Toast { get; set; }
    }
}
