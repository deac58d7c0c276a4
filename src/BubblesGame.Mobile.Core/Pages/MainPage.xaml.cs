/*
 * Main page compiled from XAML, which MvvmCross presents as the detail area of a master-detail
 * layout; derives from BackButtonBasePage.
 */
using BubblesGame.Mobile.Core.Pages.Base;
using Xamarin.Forms.Xaml;

namespace BubblesGame.Mobile.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvvmCross.Forms.Presenters.Attributes.MvxMasterDetailPagePresentation(MvvmCross.Forms.Presenters.Attributes.MasterDetailPosition.Detail)]
    public partial class MainPage: BackButtonBasePage
    {
        public MainPage()
        {
            // Builds the controls declared in the XAML, so they exist before the page uses them.
            InitializeComponent();
        }
    }
}
