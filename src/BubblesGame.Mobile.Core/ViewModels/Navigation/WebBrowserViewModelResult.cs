/*
 * Result of WebBrowserViewModel: named captures taken from a visited URL.
 */
using System.Collections.Generic;

namespace BubblesGame.Mobile.Core.ViewModels.Navigation.ViewModelNavigation
{
    public class WebBrowserViewModelResult
    {
        public Dictionary<string, string> Values { get; set; }
    }
}
