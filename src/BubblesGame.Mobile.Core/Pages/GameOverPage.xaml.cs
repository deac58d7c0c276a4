/*
 * Declares a Xamarin.Forms page that MvvmCross presents modally, with its layout defined in XAML.
 */
using System.Diagnostics.CodeAnalysis;
using BubblesGame.Mobile.Core.Pages.Base;
using BubblesGame.Mobile.Core.ViewModels;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms;



namespace BubblesGame.Mobile.Core.Pages
{
	[MvxModalPresentation]
	public partial class GameOverPage : BackButtonBasePage
	{
		public GameOverPage()
		{
			// Builds the controls declared in the page's XAML, so they exist only after this call.
			this.InitializeComponent();
		}
	}
}
