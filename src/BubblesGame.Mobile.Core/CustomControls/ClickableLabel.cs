/*
 * Label that runs a bindable command when tapped. The constructor attaches a tap gesture whose
 * MvxCommand calls OnTap, and OnTap executes whatever command is bound to OnClick, passing the
 * label itself as the parameter.
 */
using System.Windows.Input;
using MvvmCross.Commands;
using Xamarin.Forms;

namespace BubblesGame.Mobile.Core.CustomControls
{
    public class ClickableLabel : Label
    {
        public static BindableProperty OnClickProperty = BindableProperty.Create(nameof(OnClick), typeof(ICommand), typeof(ClickableLabel), null, BindingMode.TwoWay);

        public ICommand OnClick
        {
            get => (ICommand) GetValue(OnClickProperty);
            set
            {
                if (Equals(OnClick, value))
                    return;

                SetValue(OnClickProperty, value);
                OnPropertyChanged(nameof(OnClick));
            }
        }

        public ClickableLabel() : base()
        {
            var command = new MvxCommand(OnTap);
            var tap = new TapGestureRecognizer {Command = command};

            GestureRecognizers.Add(tap);
        }

        /// <summary>
        /// If no command is bound, the tap does nothing.
        /// </summary>
        private void OnTap()
        {
            OnClick?.Execute(this);
        }
    }
}
