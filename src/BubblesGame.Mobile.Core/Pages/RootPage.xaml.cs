/*
 * Root master-detail page, shown by MvvmCross without a navigation wrapper, that forwards every
 * change in whether its drawer is open to a container-resolved DrawerManager.
 */
using BubblesGame.Mobile.Core.Services;
using MvvmCross;
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Forms.Views;
using MvvmCross.Presenters.Attributes;
using MvvmCross.ViewModels;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BubblesGame.Mobile.Core.Pages
{
	[XamlFilePath("Pages\\RootPage.xaml")]
	[MvxMasterDetailPagePresentation(MasterDetailPosition.Root, WrapInNavigationPage = false)]
	public partial class RootPage : MvxMasterDetailPage
	{
		private readonly DrawerManager drawerManager;

		public RootPage()
		{
			InitializeComponent();

			// Resolve throws if DrawerManager was never registered with the IoC container.
			drawerManager = Mvx.IoCProvider.Resolve<DrawerManager>();

			IsPresentedChanged += RootPage_IsPresentedChanged;
		}

		private void RootPage_IsPresentedChanged(object sender, EventArgs e)
		{
			// Passes the new IsPresented value, true while the drawer is shown.
			drawerManager.SetPresentedChanged(IsPresented);
		}
	}
}
