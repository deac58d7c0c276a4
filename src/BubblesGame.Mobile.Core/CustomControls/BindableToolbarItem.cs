/*
 * Toolbar item with an extra IsVisible flag that can be bound two-way and defaults to true. Its
 * setter skips values equal to the current one and raises PropertyChanged only on a real change.
 */
using Xamarin.Forms;

namespace BubblesGame.Mobile.Core.CustomControls
{
    public class BindableToolbarItem : ToolbarItem
    {
        public static readonly BindableProperty IsVisibleProperty =
            BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(BindableToolbarItem), true, BindingMode.TwoWay);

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
