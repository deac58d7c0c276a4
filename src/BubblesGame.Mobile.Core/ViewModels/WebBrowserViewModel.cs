/*
 * Shows a web page in-app and closes with an optional result. Parameters arrive through Prepare
 * (typed) or InitFromBundle (string bundle), and both set the URL, the title, the allowed-URL
 * regex and the capture regexes. NavigatingCommand checks each navigation against the allowed
 * regex. A URL that does not match opens in the system browser, and the view model closes with
 * null. UrlChangedCommand runs the capture regexes over each new URL and closes with the captured
 * values at most once. IsBusy goes true on start and on each navigation, and false when
 * NavigatedCommand runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Acr.UserDialogs;
using BubblesGame.Mobile.Core.CustomControls;
using BubblesGame.Mobile.Core.Services.Interfaces;
using BubblesGame.Mobile.Core.ViewModels.Interfaces;
using BubblesGame.Mobile.Core.ViewModels.Navigation.ViewModelNavigation;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BubblesGame.Mobile.Core.ViewModels
{
    public class WebBrowserViewModel : BaseViewModel<WebBrowserViewModelParams, WebBrowserViewModelResult>, IBackButtonViewModel
    {
        public const string WebViewInAppProductIdIdInt = ".*inapp:productid=(?<id>\\d+).*$";
        public const string WebViewInAppExternalRedirectUrlStr = ".*inapp:externalredirect=(?<url>\\w+).*$";
        /// <summary>
        /// These are bundle keys read by InitFromBundle. Url and Title are required, while InAppUrl
        /// and InAppUrlSegment are optional, and the segment key carries a single regex.
        /// </summary>
        public const string UrlBundleKey = "Url";
        public const string TitleBundleKey = "Title";
        public const string InAppUrlStringBundleKey = "InAppUrl";
        public const string InAppUrlSegmentStringBundleKey = "InAppUrlSegment";

        private readonly IMvxNavigationService _navigationService;
        private readonly IUserDialogs _userDialogs;
        private readonly ILocalizeService _localizeService;
        private readonly IAppSettings _appSettings;
        private string _url;
        private string _title;
        private List<string> _inAppUrlSegments;

        private string _inAppUrl;
        /// <summary>
        /// Ensures Close with a result happens only once, even when several later URL changes also
        /// match.
        /// </summary>
        private bool _callOnceUrlChanged;

        /// <summary>
        /// Used as a regex with no leading anchor, so any URL that contains the backend address at
        /// any position matches.
        /// </summary>
        public string DefaultInAppUrl => $"{_appSettings.BackendApiUrl}.*$";

        public string Url
        {
            get => _url;
            set
            {
                // An ordinal comparison skips PropertyChanged when the value is unchanged.
                if (string.Equals(_url, value, StringComparison.Ordinal)) return;
                _url = value;
                RaisePropertyChanged(() => Url);
            }
        }

        public string Title
        {
            get => _title;
            set
            {
                if (string.Equals(_title, value, StringComparison.Ordinal)) return;
                _title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        public WebBrowserViewModel(IMvxNavigationService navigationService, ILocalizeService localizeService, IUserDialogs userDialogs, IAppSettings appSettings)
        {
            _navigationService = navigationService;
            _userDialogs = userDialogs;
            _localizeService = localizeService;
            _appSettings = appSettings;
        }

        #region Initialization

        public override void Start()
        {
            base.Start();
            // Stays busy until the first NavigatedCommand.
            IsBusy = true;
        }

        public override void Prepare(WebBrowserViewModelParams parameter)
        {
            Url = parameter.Url;
            Title = parameter.Title;
            // A null pattern keeps only backend pages inside the web view.
            _inAppUrl = parameter.InAppUrl ?? DefaultInAppUrl;
            // Null segments make GetInAppValues return nothing, so the view never closes on a URL
            // match.
            _inAppUrlSegments = parameter.InAppUrlSegments;
        }

        protected override void InitFromBundle(IMvxBundle parameters)
        {
            // An empty bundle leaves the state set by Prepare untouched.
            if (parameters.Data.Count > 0)
            {
                // The indexer throws if Url or Title is missing once any key is present.
                Url = parameters.Data[UrlBundleKey];
                Title = parameters.Data[TitleBundleKey];
                parameters.Data.TryGetValue(InAppUrlStringBundleKey, out var inAppUrl);
                _inAppUrl = inAppUrl ?? DefaultInAppUrl;
                parameters.Data.TryGetValue(InAppUrlSegmentStringBundleKey, out var inAppUrlSegment);
                // A single segment becomes a one-item list. An empty value leaves the existing
                // segments as they are.
                if (!string.IsNullOrEmpty(inAppUrlSegment))
                    _inAppUrlSegments = new List<string>() { inAppUrlSegment };
            }

            base.InitFromBundle(parameters);
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();

            // On Android 4.0 to 4.3 the page opens in the system browser, and the view closes at
            // once.
            if(Device.RuntimePlatform == "Android" && DeviceInfo.Version.Major == 4 && DeviceInfo.Version.Minor < 4)
            {
                Device.OpenUri(new Uri(Url));
                Close(null);
            }
        }

        #endregion

        #region Commands

        public ICommand NavigatingCommand => new MvxCommand<WebNavigatingEventArgs>(arg =>
        {
                IsBusy = true;
                // For example, with the default pattern a link to a page outside the backend opens
                // externally, and the view closes with a null result.
                if (!Regex.IsMatch(arg.Url, _inAppUrl))
                {
                    Device.OpenUri(new Uri(arg.Url));
                    Close(null);
                }
            
        });

        public ICommand NavigatedCommand => new MvxCommand(() =>
        {
            IsBusy = false;
        });

        public ICommand UrlChangedCommand => new MvxCommand<UrlChangedEventArgs>(arg =>
        {
            var inAppIds = GetInAppValues(arg.Url, _inAppUrlSegments);

            // The flag is checked after matching, so every URL change still runs the regexes.
            if (inAppIds.Values.Any() && !_callOnceUrlChanged)
            {
                _callOnceUrlChanged = true;
                Close(new WebBrowserViewModelResult { Values = inAppIds });
            }

        });

        /// <summary>
        /// Tries the patterns in list order and returns the captures of the first pattern that
        /// matches. Null or empty entries are skipped. No list, or no match, gives an empty
        /// dictionary.
        /// </summary>
        public Dictionary<string, string> GetInAppValues(string url, List<string> inAppUrlSegments)
        {
            if (inAppUrlSegments == null)
                return new Dictionary<string, string>();

            foreach (var inAppUrlSegment in inAppUrlSegments)
            {
                if (string.IsNullOrEmpty(inAppUrlSegment))
                    continue;

                var values = MatchNamedCaptures(inAppUrlSegment, url);

                if (values.Any())
                    return values;
            }

            return new Dictionary<string, string>();
        }

        /// <summary>
        /// Builds a new Regex on each call, so an invalid pattern throws here. GetGroupNames
        /// includes the whole-match group "0". For example, "id=(?&lt;id&gt;\d+)" on "a?id=42"
        /// gives {"0":"id=42","id":"42"}, so any successful match yields a non-empty dictionary,
        /// even for a pattern with no named groups. With no match, no group has captures and the
        /// result is empty.
        /// </summary>
        public static Dictionary<string, string> MatchNamedCaptures(string regex, string input)
        {
            var matchNamedCaptureToDic = new Regex(regex);
            var namedCaptureDictionary = new Dictionary<string, string>();
            var groups = matchNamedCaptureToDic.Match(input).Groups;
            foreach (string groupName in matchNamedCaptureToDic.GetGroupNames())
            {
                if (groups[groupName].Captures.Count > 0)
                    namedCaptureDictionary.Add(groupName, groups[groupName].Value);
            }
            return namedCaptureDictionary;
        }

        #endregion

        #region Implementation of IBackButtonViewModel

        /// <summary>
        /// Back press always closes with a null result, the same outcome as leaving for an external
        /// link.
        /// </summary>
        public bool OnBackButtonPressed()
        {
            Close(null);
            return true;
        }

        #endregion
    }
}
