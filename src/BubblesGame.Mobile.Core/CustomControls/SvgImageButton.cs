/*
 * A tappable frame that shows an SVG image, with an optional label beside it, and runs Command
 * with CommandParameter when tapped. The change callback of each bindable property copies the new
 * value onto the inner SvgCachedImage or Label, so the inner views get their values only from
 * these callbacks. The public setters return early on an equal value; otherwise they call SetValue
 * and then announce the property by name.
 */
using System;
using System.Windows.Input;
using FFImageLoading.Svg.Forms;
using FFImageLoading.Transformations;
using Xamarin.Forms;

namespace BubblesGame.Mobile.Core.CustomControls
{
    public class SvgImageButton : Frame
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(SvgImageButton), null, propertyChanged: OnTextChanged);

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(SvgImageButton), Color.Default, propertyChanged: OnTextColorChanged);

        /// <summary>
        /// Change callbacks run only when a value differs from the old one, so a button left at
        /// this -1 default never touches the label's font size. The image size defaults behave the
        /// same way.
        /// </summary>
        public static readonly BindableProperty FontSizeProperty =
            BindableProperty.Create(nameof(FontSize), typeof(double), typeof(SvgImageButton), -1d, propertyChanged: OnFontSizeChanged);

        /// <summary>
        /// While the tint stays at Color.Default, no transformation is added and the SVG keeps its
        /// own colours.
        /// </summary>
        public static readonly BindableProperty TintColorProperty =
            BindableProperty.Create(nameof(TintColor), typeof(Color), typeof(SvgImageButton), Color.Default, propertyChanged: OnTintColorChanged);

        public static readonly BindableProperty ImageSourceProperty =
            BindableProperty.Create(nameof(ImageSource), typeof(ImageSource), typeof(SvgImageButton), null, propertyChanged: OnImageSourceChanged);

        public static readonly BindableProperty ImageWidthRequestProperty =
            BindableProperty.Create(nameof(ImageWidthRequest), typeof(double), typeof(SvgImageButton), -1d, propertyChanged: OnImageWidthRequestChanged);

        public static readonly BindableProperty ImageHeightRequestProperty =
            BindableProperty.Create(nameof(ImageHeightRequest), typeof(double), typeof(SvgImageButton), -1d, propertyChanged: OnImageHeightRequestChanged);

        public static readonly BindableProperty ImageHorizontalOptionsProperty =
            BindableProperty.Create(nameof(ImageHorizontalOptions), typeof(LayoutOptions), typeof(SvgImageButton), LayoutOptions.Fill, propertyChanged: OnImageHorizontalOptionsChanged);

        /// <summary>
        /// No change callback: Command and CommandParameter are read only at tap time.
        /// </summary>
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(SvgImageButton), null);

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(SvgImageButton), null);

        /// <summary>
        /// Created in the constructor and never replaced; with _label it is the only content of the
        /// frame.
        /// </summary>
        private readonly SvgCachedImage _image;
        private readonly Label _label;

        public string Text
        {
            get => (string) GetValue(TextProperty);
            set
            {
                // Comparing first means reassigning the same text triggers neither OnTextChanged
                // nor a notification.
                if (Text == value)
                    return;

                SetValue(TextProperty, value);
                OnPropertyChanged(nameof(Text));
            }
        }

        public Color TextColor
        {
            get => (Color) GetValue(TextColorProperty);
            set
            {
                if (TextColor == value)
                    return;

                SetValue(TextColorProperty, value);
                OnPropertyChanged(nameof(TextColor));
            }
        }

        public double FontSize
        {
            get => (double) GetValue(FontSizeProperty);
            set
            {
                if (FontSize == value)
                    return;

                SetValue(FontSizeProperty, value);
                OnPropertyChanged(nameof(FontSize));
            }
        }

        public Color TintColor
        {
            get => (Color) GetValue(TintColorProperty);
            set
            {
                if (TintColor == value)
                    return;

                SetValue(TintColorProperty, value);
                OnPropertyChanged(nameof(TintColor));
            }
        }

        public ImageSource ImageSource
        {
            get => (ImageSource) GetValue(ImageSourceProperty);
            set
            {
                if (Equals(ImageSource, value))
                    return;

                SetValue(ImageSourceProperty, value);
                OnPropertyChanged(nameof(ImageSource));
            }
        }

        public double ImageWidthRequest
        {
            get => (double) GetValue(ImageWidthRequestProperty);
            set
            {
                if (ImageWidthRequest == value)
                    return;

                SetValue(ImageWidthRequestProperty, value);
                OnPropertyChanged(nameof(ImageWidthRequest));
            }
        }

        public double ImageHeightRequest
        {
            get => (double) GetValue(ImageHeightRequestProperty);
            set
            {
                if (ImageHeightRequest == value)
                    return;

                SetValue(ImageHeightRequestProperty, value);
                OnPropertyChanged(nameof(ImageHeightRequest));
            }
        }

        public LayoutOptions ImageHorizontalOptions
        {
            get => (LayoutOptions) GetValue(ImageHorizontalOptionsProperty);
            set
            {
                if (Equals(ImageHorizontalOptions, value))
                    return;

                SetValue(ImageHorizontalOptionsProperty, value);
                OnPropertyChanged(nameof(ImageHorizontalOptions));
            }
        }

        public ICommand Command
        {
            get => (ICommand) GetValue(CommandProperty);
            set
            {
                if (Equals(Command, value))
                    return;

                SetValue(CommandProperty, value);
                OnPropertyChanged(nameof(Command));
            }
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set
            {
                if (Equals(CommandParameter, value))
                    return;

                SetValue(CommandParameterProperty, value);
                OnPropertyChanged(nameof(CommandParameter));
            }
        }

        public SvgImageButton() : base()
        {
            _image = new SvgCachedImage();
            // Hidden until a non-empty text arrives, so a button with only an image reserves no
            // room for a label.
            _label = new Label
            {
                IsVisible = false
            };

            // The image comes first, so it sits to the left of the label.
            Content = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { _image, _label }
            };

            // A Frame has no Clicked event, so taps come through this recognizer. That recognizer
            // is also why Screen's IsTappable lists the button and Tap fires it with SendTapped.
            var tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += TapGesture_Tapped;
            GestureRecognizers.Add(tapGesture);
        }

        private void TapGesture_Tapped(object sender, EventArgs e)
        {
            // A tap with no bound command does nothing. The parameter is whatever is bound at the
            // moment of the tap.
            Command?.Execute(CommandParameter);
        }

        private static void OnTextChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var label = ((SvgImageButton) bindable)._label;
            label.Text = (string) newValue;
            // Null or empty text hides the label again, so clearing Text returns the button to
            // image only.
            label.IsVisible = !string.IsNullOrEmpty((string) newValue);
        }

        private static void OnTextColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((SvgImageButton) bindable)._label.TextColor = (Color) newValue;
        }

        private static void OnFontSizeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((SvgImageButton) bindable)._label.FontSize = (double) newValue;
        }

        private static void OnTintColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var image = ((SvgImageButton) bindable)._image;
            // Clearing first keeps a single tint transformation however often the colour changes.
            // The new colour replaces the old one, passed as a hex string with solid colour
            // enabled.
            image.Transformations.Clear();
            image.Transformations.Add(new TintTransformation
            {
                HexColor = ((Color) newValue).ToHex(),
                EnableSolidColor = true
            });
        }

        private static void OnImageSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((SvgImageButton) bindable)._image.Source = (ImageSource) newValue;
        }

        private static void OnImageWidthRequestChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((SvgImageButton) bindable)._image.WidthRequest = (double) newValue;
        }

        private static void OnImageHeightRequestChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((SvgImageButton) bindable)._image.HeightRequest = (double) newValue;
        }

        private static void OnImageHorizontalOptionsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((SvgImageButton) bindable)._image.HorizontalOptions = (LayoutOptions) newValue;
        }
    }
}
