/*
 * A plain Xamarin.Forms view that only holds an ad size. It raises a property change only when the
 * size actually changes.
 */
using Xamarin.Forms;

namespace BubblesGame.Mobile.Core.CustomControls
{
    public class AdBanner : View
    {
        private AdSizes _size;
        public AdSizes Size
        {
            get => _size;
            set
            {
                if (_size == value)
                    return;

                _size = value;
                OnPropertyChanged(nameof(Size));
            }
        }
        public AdBanner() : base()
        {
        }
    }
}
