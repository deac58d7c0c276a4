/*
 * Code-behind of a detail page whose content is a FastWebView: it forwards the view's navigating,
 * navigated and URL-change events to the matching WebBrowserViewModel commands.
 */
using BubblesGame.Mobile.Core.CustomControls;
using BubblesGame.Mobile.Core.Pages.Base;
using BubblesGame.Mobile.Core.ViewModels;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms.Xaml;

namespace BubblesGame.Mobile.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxMasterDetailPagePresentation(MasterDetailPosition.Detail)]
    public partial class WebBrowserPage : BackButtonBasePage
    {
        public WebBrowserPage()
        {
            InitializeComponent();

            var webView = (FastWebView)Content;
            // The view model is read at each event, so one bound after construction still gets
            // them; with none, the event is dropped.
            webView.Navigating += (sender, e) => (ViewModel as WebBrowserViewModel)?.NavigatingCommand.Execute(e);
            webView.Navigated += (sender, e) => (ViewModel as WebBrowserViewModel)?.NavigatedCommand.Execute(null);
            webView.OnUrlChanged += (sender, e) => (ViewModel as WebBrowserViewModel)?.UrlChangedCommand.Execute(e);
        }
    }
}
