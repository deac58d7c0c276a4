/*
 * Lets a view model that implements IBackButtonViewModel decide what the back button does, and
 * returns its result, where true cancels the default back navigation. Any other view model gets
 * Forms' default handling.
 */
using BubblesGame.Mobile.Core.ViewModels.Interfaces;
using MvvmCross.Forms.Views;

namespace BubblesGame.Mobile.Core.Pages.Base
{
    public class BackButtonBasePage : MvxContentPage
    {
        protected override bool OnBackButtonPressed()
        {
            if (ViewModel is IBackButtonViewModel backButtonViewModel)
            {
                return backButtonViewModel.OnBackButtonPressed();
            }

            return base.OnBackButtonPressed();
        }
    }
}
