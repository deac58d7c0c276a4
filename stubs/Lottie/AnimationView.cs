// Stand-in for Lottie.Forms: the animation view with the properties that the XAML sets; a tap runs ClickedCommand.
using System.Windows.Input;
using Xamarin.Forms;

namespace Lottie.Forms
{
    public class AnimationView : View
    {
        public static readonly BindableProperty ClickedCommandProperty = BindableProperty.Create(nameof(ClickedCommand), typeof(ICommand), typeof(AnimationView));

        public string Animation { get; set; }
        public bool Loop { get; set; }
        public bool AutoPlay { get; set; }
        public ICommand ClickedCommand { get => (ICommand)GetValue(ClickedCommandProperty); set => SetValue(ClickedCommandProperty, value); }

        public void Click()
        {
            if (ClickedCommand != null && ClickedCommand.CanExecute(null))
                ClickedCommand.Execute(null);
        }
    }
}
