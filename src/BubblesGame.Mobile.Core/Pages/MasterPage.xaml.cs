/*
 * Shown by MvvmCross as the master pane of a master-detail layout; the page adds only XAML setup
 * to its base page.
 */
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms;

using BubblesGame.Mobile.Core.Pages.Base;

namespace BubblesGame.Mobile.Core.Pages
{
    [MvxMasterDetailPagePresentation(MasterDetailPosition.Master)]
    public partial class MasterPage : BackButtonBasePage
    {
        #region Constructors

        public MasterPage()
        {
            // Builds the XAML-defined content, so named elements are usable only after this call.
            InitializeComponent();
        }

        #endregion
    }
}
