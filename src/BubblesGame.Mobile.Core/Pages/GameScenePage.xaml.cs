/*
 * Code-behind for a build-time-compiled XAML page that the MvvmCross presenter shows in the detail
 * pane of a master-detail layout.
 */
using BubblesGame.Mobile.Core.Pages.Base;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms.Xaml;

namespace BubblesGame.Mobile.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxMasterDetailPagePresentation(MasterDetailPosition.Detail)]
    public partial class GameScenePage : BackButtonBasePage
    {
        public GameScenePage()
        {
            // Builds the page's elements from its compiled XAML, so they exist before anything
            // uses them.
            InitializeComponent();
        }
    }
}
