/*
 * A Xamarin.Forms picker that carries a border color and raises a change only when the color
 * differs.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace BubblesGame.Mobile.Core.CustomControls
{
    public class ColoredPicker : Xamarin.Forms.Picker
    {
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

        public ColoredPicker()
        {
            // On iOS, WhenFinished commits the selection when the picker closes rather than on
            // every wheel scroll.
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Picker.SetUpdateMode(this.On<iOS>(), UpdateMode.WhenFinished);
        }
    }
}
