/*
 * Provides two base view models that share the same members: one takes a navigation parameter of
 * reference type and the other takes none. Each resolves a CommonNavigation from the MvvmCross IoC
 * container when it is constructed. Each exposes an IsBusy flag that raises change notifications
 * and can close itself through the navigation service. Each runs PostStart on the first
 * ViewAppearing.
 */
using BubblesGame.Mobile.Core.ViewModels.Navigation;
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace BubblesGame.Mobile.Core.ViewModels
{
    public abstract class BaseViewModel<TParameter> : MvxViewModel<TParameter>
        where TParameter : class
    {
        public BaseViewModel()
        {
            // Resolution happens in the constructor, so CommonNavigation must be registered in the
            // container before any derived view model is created.
            CommonNavigation = Mvx.IoCProvider.Resolve<CommonNavigation>();
        }

        private CommonNavigation _commonNavigation;
        public CommonNavigation CommonNavigation
        {
            get => _commonNavigation;
            private set
            {
                // Returning early on an equal value stops bindings from being notified when
                // nothing changed.
                if (Equals(_commonNavigation, value))
                    return;

                _commonNavigation = value;
                RaisePropertyChanged(() => CommonNavigation);
            }
        }

        private bool _isBusy;
        public virtual bool IsBusy
        {
            get => _isBusy;
            set
            {
                if (_isBusy == value)
                    return;

                _isBusy = value;
                RaisePropertyChanged(() => IsBusy);
            }
        }

        private bool _isStarted;
        protected void Close()
        {
            // The navigation service is looked up from the container on each call rather than kept
            // in a field.
            Mvx.IoCProvider.Resolve<IMvxNavigationService>().Close(this);
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();
            // PostStart runs only while _isStarted is false. The flag is set inside the base
            // PostStart, so an override that skips base.PostStart runs again on every
            // ViewAppearing.
            if (!_isStarted)
            {
                PostStart();
            }
        }

        public virtual void PostStart()
        {
            _isStarted = true;
        }
    }

    public class BaseViewModel : MvxViewModel
    {
        public BaseViewModel()
        {
            CommonNavigation = Mvx.IoCProvider.Resolve<CommonNavigation>();
        }

        private CommonNavigation _commonNavigation;
        public CommonNavigation CommonNavigation
        {
            get => _commonNavigation;
            private set
            {
                if (Equals(_commonNavigation, value))
                    return;

                _commonNavigation = value;
                RaisePropertyChanged(() => CommonNavigation);
            }
        }

        private bool _isBusy;
        public virtual bool IsBusy
        {
            get => _isBusy;
            set
            {
                if (_isBusy == value)
                    return;

                _isBusy = value;
                RaisePropertyChanged(() => IsBusy);
            }
        }

        private bool _isStarted;
        public override void ViewAppearing()
        {
            base.ViewAppearing();
            // Same once-only guard as the generic class: it depends on overrides calling
            // base.PostStart to set _isStarted.
            if (!_isStarted)
            {
                PostStart();
            }
        }

        public virtual void PostStart()
        {
            _isStarted = true;
        }

        public void Close()
        {
            Mvx.IoCProvider.Resolve<IMvxNavigationService>().Close(this);
        }
    }
}
