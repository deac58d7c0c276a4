/*
 * Turns a Background value into a Xamarin.Forms Color: Transparent gives Color.Transparent, each
 * named colour gives a fixed #RRGGBB value, and None or any number outside the enum gives
 * Color.Default.
 */
using BubblesGame.Mobile.Core.Games;
using Xamarin.Forms;

namespace BubblesGame.Mobile.Core.Helpers
{
    public static class BackgroundExtensions
    {
        public static Color ToColor(this Background background)
        {
            switch (background)
            {
                case Background.Transparent:
                    return Color.Transparent;
                case Background.Blue:
                    // A six-digit hex has full alpha, so #0000FF is red 0, green 0, blue 255.
                    return Color.FromHex("#0000FF");
                case Background.Green:
                    return Color.FromHex("#008000");
                case Background.Red:
                    return Color.FromHex("#FF0000");
                case Background.Yellow:
                    return Color.FromHex("#FFFF00");
                case Background.LightBlue:
                    return Color.FromHex("#ADD8E6");
                case Background.Lime:
                    return Color.FromHex("#00FF00");
                case Background.Orange:
                    return Color.FromHex("#FFA500");
                case Background.Pink:
                    return Color.FromHex("#FFC0CB");
                case Background.Turquoise:
                    return Color.FromHex("#40E0D0");
                case Background.Purple:
                    return Color.FromHex("#800080");
                // A cast integer with no named member, such as (Background)12, also lands here and
                // gives Color.Default instead of throwing.
                case Background.None:
                default:
                    return Color.Default;
            }
        }
    }
}
