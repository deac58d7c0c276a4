/*
 * Base for view models that take a parameter and hand a result back to the code that navigated to
 * them. Construction resolves CommonNavigation from the container. CommonNavigation and IsBusy
 * raise change notifications only when their value actually changes. Close completes the pending
 * navigation result, and PostStart runs the first time the view appears.
 */
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Acr.UserDialogs;
using BubblesGame.Mobile.Core.ViewModels.Navigation;
using MvvmCross.Commands;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace BubblesGame.Mobile.Core.ViewModels
{
    public abstract class BaseViewModel<TParameter, TResult> : MvxViewModel<TParameter, TResult>
        where TParameter : class
        where TResult : class
    {
        private CommonNavigation _commonNavigation;
        public CommonNavigation CommonNavigation
        {
            get => _commonNavigation;
            private set
            {
                if (Equals(_commonNavigation, value))
                {
                    return;
                }
                _commonNavigation = value;
                RaisePropertyChanged(() => CommonNavigation);
            }
        }

        public BaseViewModel() => CommonNavigation = Mvx.IoCProvider.Resolve<CommonNavigation>();

        public virtual Task Close(TResult result)
        {
            // The view is closed first; the result is then passed to CloseCompletionSource, whose
            // task the awaiting caller observes.
            Mvx.IoCProvider.Resolve<IMvxNavigationService>().Close(this);

            // With no completion source, an already finished task holding false is returned
            // instead.
            if (CloseCompletionSource is null)
            {
                return Task.FromResult(false);
            }

            // Guards SetResult, which throws if the task has already finished, so a second Close
            // just returns the existing task.
            if (!CloseCompletionSource.Task.IsCanceled && !CloseCompletionSource.Task.IsFaulted &&
                !CloseCompletionSource.Task.IsCompleted)
            {
                CloseCompletionSource.SetResult(result);
            }

            return CloseCompletionSource.Task;
        }

        private bool _isStarted = false;

        private bool _isBusy;
        public virtual bool IsBusy
        {
            get => _isBusy;
            set
            {
                if (_isBusy == value)
                {
                    return;
                }
                _isBusy = value;
                RaisePropertyChanged(() => IsBusy);
            }
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();

            if (!_isStarted)
            {
                PostStart();
            }
        }

        /// <summary>
        /// Overrides must call base so _isStarted is set; otherwise PostStart runs again on every
        /// ViewAppearing.
        /// </summary>
        public virtual void PostStart() => _isStarted = true;
    }
}
