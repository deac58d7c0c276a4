using Xamarin.Forms;

namespace BubblesGame.Mobile.Core.CustomControls
{
    public class BindableToolbarItem : ToolbarItem
    {
        public static readonly BindableProperty IsVisibleProperty =
            BindableProperty.Create(nameof(BindableToolbarItem), typeof(bool), typeof(ToolbarItem), true, BindingMode.TwoWay);

        public bool IsVisible
        {
            get => (bool) GetValue(IsVisibleProperty);
            set
            {
                if (IsVisible == value)
                    return;

                SetValue(IsVisibleProperty, value);
                OnPropertyChanged(nameof(IsVisible));
            }
        }

        public BindableToolbarItem() : base()
        {

        }
    }
}
