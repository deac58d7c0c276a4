/*
 * Binding converter that looks up the translation of the key passed as ConverterParameter through
 * the registered ILocalizeService and puts the bound value into that text's {0} placeholder;
 * converting back is not supported.
 */
using System;
using System.Globalization;
using BubblesGame.Mobile.Core.Helpers;
using BubblesGame.Mobile.Core.Services.Interfaces;
using MvvmCross;
using Xamarin.Forms;

namespace BubblesGame.Mobile.Core.Converters
{
    public class TranslateFormatConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var localizeService = Mvx.IoCProvider.Resolve<ILocalizeService>();
            return string.Format(localizeService.Translate((string) parameter), value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
