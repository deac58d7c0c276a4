/*
 * Stores the app's settings in the Xamarin.Essentials Preferences key-value store. Each property
 * reads its key on every get, returns a default when the key is missing, and writes straight back
 * on set, so the instance caches nothing. Two properties need the injected services. DeepLinks
 * keeps a JSON list in its own shared container "DeepLinks.json" through the MvvmCross converter.
 * LastestDeepLinksUpdate keeps a timestamp as an invariant-culture string, and the logger records
 * its parse failures.
 */
using BubblesGame.Mobile.Core.Services.Interfaces;
using MvvmCross.Base;
using MvvmCross.Logging;
using Serilog;
using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Essentials;

namespace BubblesGame.Mobile.Core.Services
{
    public class AppSettings : IAppSettings
    {
        /// <summary>
        /// This format has no fractional seconds, offset or kind. A value of 12:30:45.678 is stored
        /// as "…T12:30:45" and is read back without the milliseconds, as DateTimeKind.Unspecified.
        /// </summary>
        private const string DateTimeFormat = "yyyy-MM-ddTHH:mm:ss";

        /// <summary>
        /// These strings are the stored key names. Renaming one makes existing installs lose the
        /// saved value and fall back to the getter's default.
        /// </summary>
        private const string DeepLinksKey = "DeepLinksKey";
        private const string LastestDeepLinksUpdateKey = "LastestDeepLinksUpdateVer2Key";
        private const string LastDeepLinkKey = "LastDeepLinkKey";
        private const string IsSubscribedKey = "IsSubscribedKey";
        private const string IsTermsApprovedKey = "IsTermsApprovedKey";     
        private const string IsShowAdsKey = "IsShowAdsKey";
        private const string IsAppReviewedKey = "IsAppReviewedKey";
        private const string IsVibarationAllowedKey = "IsVibarationAllowedKey";
        private const string IsSoundAllowedKey = "IsSoundAllowedKey";
        private const string IsSceneChangingAllowedKey = "IsSceneChangingAllowedKey";
        private const string IsShowToastAllowedKey = "IsShowToastAllowedKey";
        private const string GamePlayedCountKey = "GamePlayedCountKey";
        private const string AppLaunchedCountKey = "AppLaunchedCountKey";

        private readonly IMvxJsonConverter _mvxJsonConverter;
        private readonly IMvxLog _mvxTrace;

        /// <summary>
        /// These two values are fixed and are never written to Preferences.
        /// </summary>
        public string DefaultCountryCode => "UA";
        public string DefaultCulture => "en";

        public string LastDeepLink
        {
            // Returns null until a link is stored.
            get => Preferences.Get(LastDeepLinkKey, null);
            set => Preferences.Set(LastDeepLinkKey, value);
        }

        public List<string> DeepLinks
        {
            get
            {
                // The third argument picks a separate shared container, so these keys do not mix
                // with the default store.
                var json = Preferences.Get(DeepLinksKey, null, "DeepLinks.json");
                // A missing or empty value gives a new empty list, and nothing is written back.
                if (string.IsNullOrEmpty(json))
                    return new List<string>();
                return _mvxJsonConverter.DeserializeObject<List<string>>(json);
            }
            // The getter deserializes a fresh list each time, so adding to a list obtained from it
            // is not saved until the whole list is assigned back.
            set => Preferences.Set(DeepLinksKey, _mvxJsonConverter.SerializeObject(value), "DeepLinks.json");
        }


        public DateTime LastestDeepLinksUpdate
        {
            get
            {
                string dtStr = "";
                try
                {
                    // A missing key yields DateTime.MinValue formatted the same way, which parses
                    // back to DateTime.MinValue.
                    DateTime dt = DateTime.MinValue;
                    var dtMinStr = dt.ToString(DateTimeFormat, DateTimeFormatInfo.InvariantInfo);
                    dtStr = Preferences.Get(LastestDeepLinksUpdateKey, dtMinStr);
                    dt = DateTime.ParseExact(dtStr, DateTimeFormat, DateTimeFormatInfo.InvariantInfo);
                    return dt;
                }
                catch (Exception ex)
                {
                    // A stored string that does not fit the format is logged with its raw text,
                    // and the getter falls back to DateTime.MinValue.
                    _mvxTrace.ErrorException($"AppSettings {ex.Message} val: {dtStr}", ex);
                    return DateTime.MinValue;
                }
            }
            set => Preferences.Set(LastestDeepLinksUpdateKey, value.ToString(DateTimeFormat, DateTimeFormatInfo.InvariantInfo));
        }

        /// <summary>
        /// This is the base address without a trailing slash. The shown callers append "/" and a
        /// path to it, or use it as the start of a regex.
        /// </summary>
        public string BackendApiUrl => "https://backend.example";

        public bool IsSubscribed
        {
            get => Preferences.Get(IsSubscribedKey, false);
            set => Preferences.Set(IsSubscribedKey, value);
        }

        public bool IsShowAds
        {
            // Ads, vibration, sound, scene changing and toasts default to true, so they are on
            // until something stores false. Subscription, terms and review flags default to false.
            get => Preferences.Get(IsShowAdsKey, true);
            set => Preferences.Set(IsShowAdsKey, value);
        }

        public bool IsTermsApproved
        {
            get => Preferences.Get(IsTermsApprovedKey, false);
            set => Preferences.Set(IsTermsApprovedKey, value);
        }

        public bool IsVibarationAllowed
        {
            get => Preferences.Get(IsVibarationAllowedKey, true);
            set => Preferences.Set(IsVibarationAllowedKey, value);
        }

        public bool IsSoundAllowed
        {
            get => Preferences.Get(IsSoundAllowedKey, true);
            set => Preferences.Set(IsSoundAllowedKey, value);
        }

        public bool IsSceneChangingAllowed
        {
            get => Preferences.Get(IsSceneChangingAllowedKey, true);
            set => Preferences.Set(IsSceneChangingAllowedKey, value);
        }

        public bool IsShowToastAllowed
        {
            get => Preferences.Get(IsShowToastAllowedKey, true);
            set => Preferences.Set(IsShowToastAllowedKey, value);
        }
        public bool IsAppReviewed
        {
            get => Preferences.Get(IsAppReviewedKey, false);
            set => Preferences.Set(IsAppReviewedKey, value);
        }

        public int GamePlayedCount
        {
            // Counters start at 0. Incrementing one is a separate get and set, not a single atomic
            // step.
            get => Preferences.Get(GamePlayedCountKey, 0);
            set => Preferences.Set(GamePlayedCountKey, value);
        }

        public int AppLaunchedCount
        {
            get => Preferences.Get(AppLaunchedCountKey, 0);
            set => Preferences.Set(AppLaunchedCountKey, value);
        }

        public AppSettings(IMvxJsonConverter mvxJsonConverter, IMvxLog mvxTrace)
        {
            _mvxJsonConverter = mvxJsonConverter;
            _mvxTrace = mvxTrace;
        }
    }
}
