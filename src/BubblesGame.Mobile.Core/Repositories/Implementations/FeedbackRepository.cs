/*
 * Reports recipe likes, dislikes and free-text feedback as App Center analytics events. Each
 * method builds a string dictionary of event properties and tracks it at once. None of the methods
 * awaits anything, so the tasks they return complete synchronously.
 */
using System.Threading.Tasks;
using MvvmCross.Base;
using MvvmCross.Logging;
using Microsoft.AppCenter.Analytics;
using System.Collections.Generic;
using BubblesGame.Mobile.Core.Model;

namespace BubblesGame.Mobile.Core.Repositories
{
    public class FeedbackRepository : IFeedbackRepository
    {
        private readonly IMvxJsonConverter _mvxJsonConverter;
        private readonly IMvxLog _mvxTrace;

        public FeedbackRepository(IMvxJsonConverter mvxJsonConverter, IMvxLog mvxTrace)
        {
            _mvxJsonConverter = mvxJsonConverter;
            _mvxTrace = mvxTrace;
        }

        public async Task DislikeRecipe(int recipeId, string feedback)
        {
            Analytics.TrackEvent("Dislike", new Dictionary<string, string> {
                { "recipe_id", recipeId.ToString() },
                { "feedback", $"#{recipeId} {feedback}" }
            });
        }

        public async Task LikeRecipe(int recipeId)
        {
            Analytics.TrackEvent("Like", new Dictionary<string, string> {
                { "recipe_id", recipeId.ToString() }
            });
        }

        public async Task SaveFeedbackAsync(Feedback feedback)
        {
            // A null feedback object throws here before any event is sent.
            Analytics.TrackEvent("Feedback", new Dictionary<string, string> {
                { "feedback", feedback.Text }
            });
        }
    }
}
