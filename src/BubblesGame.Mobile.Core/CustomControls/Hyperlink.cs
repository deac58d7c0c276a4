/*
 * Clickable label styled as a link, with the HyperlinkTextColor resource and an underline, that
 * keeps its tap command.
 */
using MvvmCross.Commands;
using Xamarin.Forms;

namespace BubblesGame.Mobile.Core.CustomControls
{
    public class Hyperlink : ClickableLabel
    {
        public Hyperlink() : base()
        {
            TextColor = (Color)Application.Current.Resources["HyperlinkTextColor"];
            TextDecorations = TextDecorations.Underline;
        }
    }
}
