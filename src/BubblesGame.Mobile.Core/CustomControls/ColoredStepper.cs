/*
 * Stepper that carries tint and border colors as plain backed properties. Each setter ignores an
 * unchanged value and otherwise raises PropertyChanged, so observers can restyle the control.
 */
using Xamarin.Forms;

namespace BubblesGame.Mobile.Core.CustomControls
{
    public class ColoredStepper : Stepper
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

        private Color _borderColor;
        public Color BorderColor
        {
            get => _borderColor;
            set
            {
                if (_borderColor == value)
                    return;

                _borderColor = value;
                OnPropertyChanged(nameof(BorderColor));
            }
        }

        public ColoredStepper() : base()
        {
            // Requires Application.Current to hold a LightTextColor resource that is a Color.
            // BorderColor keeps its default until it is set.
            TintColor = (Color)Application.Current.Resources["LightTextColor"];
        }
    }
}
