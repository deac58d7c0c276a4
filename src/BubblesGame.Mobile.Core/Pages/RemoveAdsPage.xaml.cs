/*
 * Code-behind for a page that MvvmCross presents in the detail area of a master-detail layout,
 * with its XAML compiled at build time.
 */
using MvvmCross.Forms.Presenters.Attributes;
using BubblesGame.Mobile.Core.Pages.Base;
using Xamarin.Forms.Xaml;

namespace BubblesGame.Mobile.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxMasterDetailPagePresentation(MasterDetailPosition.Detail)]
    public partial class RemoveAdsPage : BackButtonBasePage
    {
        public RemoveAdsPage()
        {
            // Builds the page's controls from its compiled XAML, so the constructor must run it
            // before any named element is used.
            InitializeComponent();
        }
    }
}
