/*
 * Parameters for WebBrowserViewModel: page URL and title, a regex of URLs allowed to stay in-app,
 * and capture regexes.
 */
using System.Collections.Generic;

namespace BubblesGame.Mobile.Core.ViewModels.Navigation.ViewModelNavigation
{
    public class WebBrowserViewModelParams
    {
        public string Url { get; set; }
        public string Title { get; set; }
        public string InAppUrl { get; set; }
        public List<string> InAppUrlSegments { get; set; }
    }

   
}
