/*
 * Contract for a game: it exposes read-only display details, its start state and score, and events
 * for playground, timer and round-end updates. It takes moves as x and y, starts through
 * StartNewGameAsync with h and v, pauses, resumes and stops, and adds rewarded points to the
 * score.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BubblesGame.Mobile.Core.Games
{
    public interface IGame
    {
        int Id { get; }

        string Name { get; }

        string Description { get; }

        string Icon { get; }

        Color IconBackground { get; }

        Background DefaultSceneColor { get; }

        bool IsStarted { get; }

        ScoreResult Score { get; }

        event EventHandler<PlaygroundUpdateArgs> PlaygroundUpdate;

        event EventHandler<TimerArgs> TimerUpdate;

        event EventHandler<RoundFinishedArgs> RoundFinished;

        void AddRewardedScore(int additionalScore);

        void PlayerPlay(int x, int y);

        Task StartNewGameAsync(int h, int v);

        void PauseGame();

        void ResumeGame();

        void StopGame();

        Task PlayAnimationAsync(AnimationFrame[] frames);

        Task<AnimationFrame[]> LoadStartAnimationAsync(int h, int v);
    }
}
