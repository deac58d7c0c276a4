/*
 * A grid that builds and updates the bubble board through its bindable properties. Setting
 * BubblesDefenition removes every child and lays out H by V new BubbleViews, one per cell, which
 * are kept in _bubbles by column and row. Setting UpdatePoints then changes the state and
 * background of the listed cells, so a definition must be in place before points arrive or they
 * are ignored. A tap on a bubble goes to ClickedByCommand as a ClickedPoint, and each size
 * allocation goes to SizeAllocatedCommand.
 */
using System.Windows.Input;
using BubblesGame.Mobile.Core.Games;
using Xamarin.Forms;

namespace BubblesGame.Mobile.Core.CustomControls
{
    public class PlayScene : Grid
    {
        public static readonly BindableProperty SizeAllocatedCommandProperty =
            BindableProperty.Create(nameof(SizeAllocatedCommand), typeof(ICommand), typeof(PlayScene));

        public static readonly BindableProperty BubblesDefenitionProperty =
            BindableProperty.Create(nameof(BubblesDefenition), typeof(BubblesDefenition), typeof(PlayScene), null,
                propertyChanged: OnBubblesDefenitionChanged);

        public static readonly BindableProperty ClickedByCommandProperty =
            BindableProperty.Create(nameof(ClickedByCommand), typeof(ICommand), typeof(PlayScene));

        public static readonly BindableProperty UpdatePointsProperty =
            BindableProperty.Create(nameof(UpdatePoints), typeof(PlayPoint[]), typeof(PlayScene), null,
                propertyChanged: OnUpdatePointsChanged);

        /// <summary>
        /// Indexed [x, y]. It is null until a definition is set, or after a null definition clears
        /// it, and while it is null point updates do nothing.
        /// </summary>
        private BubbleView[,] _bubbles;

        public ICommand SizeAllocatedCommand
        {
            get => (ICommand) GetValue(SizeAllocatedCommandProperty);
            set => SetValue(SizeAllocatedCommandProperty, value);
        }

        public BubblesDefenition BubblesDefenition
        {
            get => (BubblesDefenition) GetValue(BubblesDefenitionProperty);
            set => SetValue(BubblesDefenitionProperty, value);
        }

        public ICommand ClickedByCommand
        {
            get => (ICommand) GetValue(ClickedByCommandProperty);
            set => SetValue(ClickedByCommandProperty, value);
        }

        public PlayPoint[] UpdatePoints
        {
            get => (PlayPoint[]) GetValue(UpdatePointsProperty);
            set => SetValue(UpdatePointsProperty, value);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // The size is sent only when a command is bound; otherwise the allocation goes
            // unreported.
            SizeAllocatedCommand?.Execute(new PlaySceneSize
            {
                Width = width,
                Height = height
            });
        }

        private static void OnBubblesDefenitionChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var playScene = (PlayScene) bindable;
            var bubblesDefenition = (BubblesDefenition) newValue;

            // The old bubbles go first, so a null definition leaves an empty board.
            playScene.Children.Clear();
            playScene._bubbles = null;

            if (bubblesDefenition == null)
                return;

            // Example: H 3 and V 2 make six bubbles, and the one at (2, 1) sits in column 2, row
            // 1.
            var bubbles = new BubbleView[bubblesDefenition.H, bubblesDefenition.V];
            for (var x = 0; x < bubblesDefenition.H; x++)
            {
                for (var y = 0; y < bubblesDefenition.V; y++)
                {
                    var bubble = new BubbleView
                    {
                        XOnScene = x,
                        YOnScene = y,
                        WidthRequest = bubblesDefenition.Width,
                        HeightRequest = bubblesDefenition.Height
                    };
                    bubble.Tapped += playScene.Bubble_Tapped;

                    SetColumn(bubble, x);
                    SetRow(bubble, y);
                    playScene.Children.Add(bubble);
                    bubbles[x, y] = bubble;
                }
            }

            // Assigned only after every cell exists, so _bubbles is either null or complete.
            playScene._bubbles = bubbles;
        }

        private static void OnUpdatePointsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var bubbles = ((PlayScene) bindable)._bubbles;
            var points = (PlayPoint[]) newValue;

            // Points that arrive before a definition, or a null array, are dropped, not queued.
            if (bubbles == null || points == null)
                return;

            foreach (var point in points)
            {
                // Each point's X must be below H and its Y below V of the current definition. A
                // cell listed twice is updated in array order, so the last entry wins.
                var bubble = bubbles[point.X, point.Y];
                bubble.ChangeState(point.State);
                bubble.ChangeBackground(point.Background);
            }
        }

        private void Bubble_Tapped(object sender, TappedBubbleArgs e)
        {
            ClickedByCommand?.Execute(new ClickedPoint
            {
                X = e.X,
                Y = e.Y
            });
        }
    }
}
