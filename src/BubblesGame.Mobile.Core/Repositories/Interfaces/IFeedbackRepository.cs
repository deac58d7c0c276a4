/*
 * Contract for saving a Feedback asynchronously.
 */
using System.Threading.Tasks;
using BubblesGame.Mobile.Core.Model;

namespace BubblesGame.Mobile.Core.Repositories
{
    public interface IFeedbackRepository
    {
        Task SaveFeedbackAsync(Feedback feedback);
    }
}
