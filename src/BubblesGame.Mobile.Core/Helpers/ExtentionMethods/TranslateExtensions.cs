/*
 * Localization helpers: one looks up a resource string in the service's current UI culture, and
 * the other maps a device locale to a supported culture code.
 */
using BubblesGame.Mobile.Core.Resources;
using BubblesGame.Mobile.Core.Services.Interfaces;
using System;
using System.Linq;

namespace BubblesGame.Mobile.Core.Helpers
{
    public static class TranslateExtensions
    {
        public static string Translate(this ILocalizeService localizeService, string str)
        {
            var result = AppResources.ResourceManager.GetString(str, localizeService.CurrentUICultureInfo);
            // Falls back to the key itself when the resource is missing or empty.
            return (string.IsNullOrEmpty(result)) ? str : result;
        }

        static readonly string[] RuLangRegion = { "RU", "UA", "BY", "KY", "KZ", "MD", "RO", "TJ", "UZ", "LV", "AZ", "AM", "GE", "TM", "EE", "LT" };

        public static string AdjustLocale(string locale, string defaultCulture)
        {
            locale = locale.ToUpper();
            defaultCulture = defaultCulture.ToUpper();

            var lang = locale.Substring(0, 2);
            // A region is read only from five-character forms such as "kk-KZ". The locale must
            // have at least two characters, or Substring throws.
            var region = locale.Length == 5 ? locale.Substring(3, 2) : null;

            if (lang == "RU")
            {
                locale = "RU-RU";
            }
            else if (lang == "UK")
            {
                locale = "UK-UA";
            }
            else if (lang != defaultCulture && RuLangRegion.Contains(region))
            {
                locale = "RU-RU";
            }
            else
            {
                locale = defaultCulture;
            }

            return locale.Replace("_", "-");
        }
    }
}
