/*
 * A model holding a single text value, the thing IFeedbackRepository saves.
 */
namespace BubblesGame.Mobile.Core.Model
{
    public class Feedback
    {
        public string Text { get; set; }
    }
}
