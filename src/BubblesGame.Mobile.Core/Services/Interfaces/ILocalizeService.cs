/*
 * Gives the culture the UI should use, as a CultureInfo.
 */
using System.Globalization;

namespace BubblesGame.Mobile.Core.Services.Interfaces
{
    public interface ILocalizeService
    {
        CultureInfo CurrentUICultureInfo { get; }
    }
}
