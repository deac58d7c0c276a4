/*
 * Builds the UI culture by passing the system's current UI culture name and the settings' default
 * culture through TranslateExtensions.AdjustLocale.
 */
using System.Globalization;
using BubblesGame.Mobile.Core.Helpers;
using BubblesGame.Mobile.Core.Services.Interfaces;

namespace BubblesGame.Mobile.Core.Services
{
    public class LocalizeService : ILocalizeService
    {
        private readonly IAppSettings _appSettings;

        public LocalizeService(IAppSettings appSettings)
        {
            _appSettings = appSettings;
        }

        /// <summary>
        /// A new CultureInfo is built on every read, so changes show at once.
        /// </summary>
        public CultureInfo CurrentUICultureInfo => new CultureInfo(TranslateExtensions.AdjustLocale(CultureInfo.CurrentUICulture.Name, _appSettings.DefaultCulture));
    }
}
