/*
 * Lets a view model handle the back button, returning a bool.
 */
namespace BubblesGame.Mobile.Core.ViewModels.Interfaces
{
    public interface IBackButtonViewModel
    {
        bool OnBackButtonPressed();
    }
}
