/*
 * Lets XAML look up a localized string by key. It uses the UI culture resolved when the extension
 * is created.
 */
using System;
using System.Globalization;
using BubblesGame.Mobile.Core.Resources;
using BubblesGame.Mobile.Core.Services.Interfaces;
using MvvmCross;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace BubblesGame.Mobile.Core.Resources
{
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        private readonly CultureInfo _cultureInfo;

        public TranslateExtension()
        {
            // The culture is read once per instance, so the localize service must be registered
            // before XAML loads.
            _cultureInfo = Mvx.IoCProvider.Resolve<ILocalizeService>().CurrentUICultureInfo;
        }

        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
                return null;

            var translation = AppResources.ResourceManager.GetString(Text, _cultureInfo);
            if (translation == null)
            {
                // An unknown key shows the key itself instead of blank text.
                return Text;
            }
            return translation;
        }
    }
}
