/*
 * A horizontal stack layout that fills its parent's width and sits at the bottom end. It also
 * holds a scroll view flag that raises a change only when the flag flips.
 */
using Xamarin.Forms;

namespace BubblesGame.Mobile.Core.CustomControls
{
    public class BottomToolbar : StackLayout
    {
        private bool _inScrollView;
        public bool InScrollView
        {
            get => _inScrollView;
            set
            {
                if (_inScrollView == value)
                    return;

                _inScrollView = value;
                OnPropertyChanged(nameof(InScrollView));
            }
        }

        public BottomToolbar() : base()
        {
            Orientation = StackOrientation.Horizontal;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.End;
        }
    }
}
