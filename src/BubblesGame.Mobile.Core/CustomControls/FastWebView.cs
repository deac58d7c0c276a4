/*
 * Web view that reports URL changes through OnUrlChanged. SendUrlChanged drops a URL equal to the
 * last one sent, so the same address twice in a row raises the event once. The first non-null URL
 * always raises it.
 */
using System;
using Xamarin.Forms;

namespace BubblesGame.Mobile.Core.CustomControls
{
    public class FastWebView : WebView
    {
        private string _previousUrl;

        public event System.EventHandler<UrlChangedEventArgs> OnUrlChanged;

        public void SendUrlChanged(string url)
        {
            if (_previousUrl != url)
            {
                _previousUrl = url;
                OnUrlChanged?.Invoke(this, new UrlChangedEventArgs
                {
                    Url = url
                });
            }
        }
    }

    public class UrlChangedEventArgs : System.EventArgs
    {
        public string Url { get; set; }
    }
}
