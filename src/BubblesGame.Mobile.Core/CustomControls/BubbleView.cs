/*
 * A tappable cell of the play scene that shows a bubble image on a background color and reports
 * its own scene coordinates when tapped. The constructor puts a tap recognizer on the whole
 * layout. It also adds an image that ignores input, so taps on the picture still reach that
 * recognizer. The tap event copies XOnScene and YOnScene as they stand, so whoever places the cell
 * must set them first. The game redraws the cell through ChangeState and ChangeBackground, using a
 * PlayPoint's state and background.
 */
using BubblesGame.Mobile.Core.Games;
using Microsoft.AppCenter.Crashes;
using System;
using FFImageLoading.Forms;
using Xamarin.Forms;
using BubblesGame.Mobile.Core.Helpers;

namespace BubblesGame.Mobile.Core.CustomControls
{
    /// <summary>
    /// Scene coordinates of the tapped bubble, copied from its XOnScene and YOnScene at tap time.
    /// </summary>
    public class TappedBubbleArgs
    {
        public int X { get; set; }
        public int Y { get; set; }
    }

    public class BubbleView : StackLayout
    {
        public event EventHandler<TappedBubbleArgs> Tapped;

        private readonly Random _rnd;
        private readonly CachedImage _img;

        private int _xOnScene;
        public int XOnScene
        {
            get => _xOnScene;
            set
            {
                if (_xOnScene == value)
                    return;

                _xOnScene = value;
                OnPropertyChanged(nameof(XOnScene));
            }
        }
        private int _yOnScene;
        public int YOnScene
        {
            get => _yOnScene;
            set
            {
                if (_yOnScene == value)
                    return;

                _yOnScene = value;
                OnPropertyChanged(nameof(YOnScene));
            }
        }

        public BubbleView()
        {
            _rnd = new Random();

            var tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += TapGesture_Tapped;
            GestureRecognizers.Add(tapGesture);

            // InputTransparent lets taps pass through the image to the layout's gesture
            // recognizer.
            _img = new CachedImage
            {
                InputTransparent = true,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
            };
            Children.Add(_img);
        }

        private void TapGesture_Tapped(object sender, EventArgs e)
        {
            Tapped?.Invoke(this, new TappedBubbleArgs
            {
                X = XOnScene,
                Y = YOnScene
            });
        }

        public void ChangeState(PlayPointStates state)
        {
            // An empty state returns early and keeps the previous image instead of clearing it.
            if (state == PlayPointStates.Empty)
                return;

            // The file name is built from the enum member's name, giving bubble_ followed by that
            // name and .png.
            _img.Source = $"bubble_{state}.png";
        }

        public void ChangeBackground(Background background)
        {
            // None returns early and keeps the current color instead of resetting it.
            if (background == Background.None)
                return;

            BackgroundColor = background.ToColor();
        }
    }
}
