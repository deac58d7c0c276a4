/*
 * Startup view model that, once started, navigates first to the drawer menu page and then to the
 * main page.
 */
using System;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Acr.UserDialogs;
using BubblesGame.Mobile.Core.Model;
using BubblesGame.Mobile.Core.Services.Interfaces;
using BubblesGame.Mobile.Core.ViewModels.Navigation;

namespace BubblesGame.Mobile.Core.ViewModels
{
    public class RootViewModel : BaseViewModel
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IUserDialogs _userDialogs;
        private readonly ILocalizeService _localizeService;
        private readonly IAppManager _appManager;
        private readonly IAppSettings _appSettings;

        public RootViewModel(IMvxNavigationService navigationService, ILocalizeService localizeService,
            IUserDialogs userDialogs, IAppManager appManager, IAppSettings appSettings)
        {
            _navigationService = navigationService;
            _localizeService = localizeService;
            _userDialogs = userDialogs;
            _appSettings = appSettings;
            _appManager = appManager;
        }

        public override void PostStart()
        {
            base.PostStart();
            // MvxNotifyTask runs the async navigation from the synchronous PostStart and keeps any
            // exception on the task object instead of throwing it here. Main is opened only after
            // the Master navigation has completed.
            MvxNotifyTask.Create(async () =>
            {
                await _navigationService.Navigate<MasterViewModel>();
                await _navigationService.Navigate<MainViewModel>();
            });
        }
    }
}
