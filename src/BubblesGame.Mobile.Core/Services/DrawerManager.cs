/*
 * Controls the drawer of the app's MasterDetailPage. Each call looks up
 * Application.Current.MainPage again, so a replaced main page is picked up. When the main page is
 * another type, the gesture getter returns false and the setter and HideDrawer do nothing.
 * IsPresentedChanged fires only when some code calls SetPresentedChanged, because the class does
 * not watch the page itself.
 */
using System;
using Xamarin.Forms;

namespace BubblesGame.Mobile.Core.Services
{
    public  class DrawerManager
    {
        public event EventHandler<bool> IsPresentedChanged;

        public bool IsGestureEnabled
        {
            get => GetMasterDetailPage()?.IsGestureEnabled ?? false;
            set
            {
                var masterDetailPage = GetMasterDetailPage();

                if (masterDetailPage == null)
                    return;

                masterDetailPage.IsGestureEnabled = value;
            }
        }

        public void SetPresentedChanged(bool isPresented)
        {
            IsPresentedChanged?.Invoke(this, isPresented);
        }

        public void HideDrawer()
        {
            var masterDetailPage = GetMasterDetailPage();

            if (masterDetailPage == null)
                return;

            masterDetailPage.IsPresented = false;
        }

        private MasterDetailPage GetMasterDetailPage()
        {
            if (Application.Current.MainPage is MasterDetailPage masterDetailPage)
                return masterDetailPage;

            return null;
        }

    }
}
