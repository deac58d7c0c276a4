/*
 * Checks two custom controls by firing their hooks directly, without a screen: a tap on a
 * ClickableLabel or a Hyperlink must run OnClick with the control itself as the parameter, and
 * FastWebView must raise OnUrlChanged only when the reported URL differs from the one before.
 */
using System.Collections.Generic;
using System.Linq;
using BubblesGame.Mobile.Core.CustomControls;
using MvvmCross.Commands;
using Xamarin.Forms;
using Xunit;

namespace BubblesGame.Tests
{
    public class ControlTests
    {
        [Fact]
        public void ClickableLabelAndHyperlinkRunOnClickWithThemselvesOnATap()
        {
            using (new TestApp())
            {
                foreach (var label in new ClickableLabel[] { new ClickableLabel(), new Hyperlink() })
                {
                    var clicked = new List<object>();
                    label.OnClick = new MvxCommand<object>(clicked.Add);
                    // Single() also requires exactly one tap recognizer on each label, or it
                    // throws.
                    label.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(label);
                    Assert.Equal(new object[] { label }, clicked);
                }
            }
        }

        [Fact]
        public void FastWebViewRaisesOnUrlChangedOncePerNewUrl()
        {
            var webView = new FastWebView();
            var urls = new List<string>();
            webView.OnUrlChanged += (sender, e) => urls.Add(e.Url);
            foreach (var url in new[] { "https://a.example/", "https://a.example/", "https://b.example/", "https://a.example/" })
                webView.SendUrlChanged(url);
            // The repeated second URL is dropped, but going back to the first URL still counts as
            // a change.
            Assert.Equal(new[] { "https://a.example/", "https://b.example/", "https://a.example/" }, urls);
        }
    }
}
