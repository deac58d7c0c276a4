/*
 * App settings: the default culture and backend API URL are read-only, while deep-link data,
 * subscription and ad flags, vibration, sound, scene-change and toast switches, review state, and
 * play and launch counters can also be written.
 */
using System;
using System.Collections.Generic;

namespace BubblesGame.Mobile.Core.Services.Interfaces
{
    public interface IAppSettings
    {
        string DefaultCulture { get; }

        string LastDeepLink { get; set; }

        List<string> DeepLinks { get; set; }

        DateTime LastestDeepLinksUpdate { get; set; }

        string BackendApiUrl { get; }

        bool IsSubscribed { get; set; }

        bool IsShowAds { get; set; }

        bool IsVibarationAllowed { get; set; }

        bool IsSoundAllowed { get; set; }

        bool IsSceneChangingAllowed { get; set; }

        bool IsShowToastAllowed { get; set; }

        bool IsAppReviewed { get; set; }

        int GamePlayedCount { get; set; }

        int AppLaunchedCount { get; set; }
    }
}
