/*
 * Switch carrying a tint color that raises PropertyChanged only when the value changes. The
 * constructor seeds the color from the application's Primary resource, which must exist and be a
 * Color.
 */
using Xamarin.Forms;

namespace BubblesGame.Mobile.Core.CustomControls
{
    public class ColoredSwitch : Switch
    {
        private Color _tintColor;
        public Color TintColor
        {
            get => _tintColor;
            set
            {
                if (_tintColor == value)
                    return;

                _tintColor = value;
                OnPropertyChanged(nameof(TintColor));
            }
        }

        public ColoredSwitch() : base()
        {
            TintColor = (Color)Application.Current.Resources["Primary"];
        }
    }
}
