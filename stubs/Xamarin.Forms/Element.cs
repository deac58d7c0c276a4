// Stand-in for Xamarin.Forms: the element tree (parents, logical children, resources, styles), visual elements
// with their plain layout (a child gets its parent's bounds, and OnSizeAllocated runs down the tree), views and
// gesture recognizers.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms.Xaml;

namespace Xamarin.Forms
{
    public abstract class Element : BindableObject
    {
        private readonly List<Element> _logicalChildren = new List<Element>();
        private Element _parent;

        public Element Parent
        {
            get => _parent;
            set
            {
                _parent = value;
                if (value != null)
                    SetInheritedBindingContext(this, value.BindingContext);
                OnPropertyChanged(nameof(Parent));
            }
        }

        public IReadOnlyList<Element> LogicalChildren
        {
            get
            {
                lock (_logicalChildren)
                {
                    return _logicalChildren.ToList();
                }
            }
        }

        protected internal void AddLogicalChild(Element child)
        {
            if (child == null)
                return;
            lock (_logicalChildren)
            {
                _logicalChildren.Add(child);
            }
            child.Parent = this;
        }

        protected internal void RemoveLogicalChild(Element child)
        {
            if (child == null)
                return;
            lock (_logicalChildren)
            {
                _logicalChildren.Remove(child);
            }
            if (child.Parent == this)
                child.Parent = null;
        }

        protected override void OnBindingContextChanged()
        {
            foreach (var child in LogicalChildren)
                SetInheritedBindingContext(child, BindingContext);
            base.OnBindingContextChanged();
        }

        public object FindResource(string key)
        {
            for (Element e = this; e != null; e = e.Parent)
            {
                var resources = (e as VisualElement)?.ResourcesOrNull ?? (e as Application)?.ResourcesOrNull;
                if (resources != null && resources.TryGetValue(key, out var value))
                    return value;
            }
            return Application.Current?.ResourcesOrNull != null && Application.Current.Resources.TryGetValue(key, out var found) ? found : null;
        }

        internal void SetContentChild<T>(ref T field, T value) where T : Element
        {
            RemoveLogicalChild(field);
            field = value;
            AddLogicalChild(value);
        }
    }

    public abstract class VisualElement : Element
    {
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(VisualElement), Color.Default);
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create(nameof(WidthRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create(nameof(HeightRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty InputTransparentProperty = BindableProperty.Create(nameof(InputTransparent), typeof(bool), typeof(VisualElement), false);
        /// <summary>
        /// Only the new style is applied: the old style is not unapplied first, as Forms does when
        /// a style is replaced.
        /// </summary>
        public static readonly BindableProperty StyleProperty = BindableProperty.Create(nameof(Style), typeof(Style), typeof(VisualElement), null,
            propertyChanged: (b, o, n) => ((Style)n)?.ApplyTo(b));

        private ResourceDictionary _resources;

        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public double WidthRequest { get => (double)GetValue(WidthRequestProperty); set => SetValue(WidthRequestProperty, value); }
        public double HeightRequest { get => (double)GetValue(HeightRequestProperty); set => SetValue(HeightRequestProperty, value); }
        public bool InputTransparent { get => (bool)GetValue(InputTransparentProperty); set => SetValue(InputTransparentProperty, value); }
        public Style Style { get => (Style)GetValue(StyleProperty); set => SetValue(StyleProperty, value); }

        public ResourceDictionary Resources
        {
            get => _resources ?? (_resources = new ResourceDictionary());
            set => _resources = value;
        }

        internal ResourceDictionary ResourcesOrNull => _resources;

        /// <summary>
        /// Private set with no change notification; in Forms Width, Height, X and Y are bindable
        /// properties that raise PropertyChanged, and SizeChanged follows a resize.
        /// </summary>
        public Rectangle Bounds { get; private set; }
        public double Width => Bounds.Width;
        public double Height => Bounds.Height;

        // Plain layout: the element takes the bounds it is given and hands them to its children.
        public void Layout(Rectangle bounds)
        {
            var resized = bounds.Width != Bounds.Width || bounds.Height != Bounds.Height;
            Bounds = bounds;
            if (resized)
                OnSizeAllocated(bounds.Width, bounds.Height);
            // Each child gets the full bounds: Margin, WidthRequest, HeightRequest, layout options
            // and IsVisible, which Forms layouts honor, are ignored.
            foreach (var child in LayoutChildren())
                child.Layout(bounds);
        }

        internal virtual IEnumerable<VisualElement> LayoutChildren() => LogicalChildren.OfType<VisualElement>();

        protected virtual void OnSizeAllocated(double width, double height)
        {
        }
    }

    public class View : VisualElement
    {
        public static readonly BindableProperty MarginProperty = BindableProperty.Create(nameof(Margin), typeof(Thickness), typeof(View));
        public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create(nameof(HorizontalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create(nameof(VerticalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);

        public View()
        {
            var recognizers = new ObservableCollection<IGestureRecognizer>();
            recognizers.CollectionChanged += (s, e) => TrackChildren(e);
            GestureRecognizers = recognizers;
        }

        public Thickness Margin { get => (Thickness)GetValue(MarginProperty); set => SetValue(MarginProperty, value); }
        public LayoutOptions HorizontalOptions { get => (LayoutOptions)GetValue(HorizontalOptionsProperty); set => SetValue(HorizontalOptionsProperty, value); }
        public LayoutOptions VerticalOptions { get => (LayoutOptions)GetValue(VerticalOptionsProperty); set => SetValue(VerticalOptionsProperty, value); }
        public IList<IGestureRecognizer> GestureRecognizers { get; }

        internal void TrackChildren(NotifyCollectionChangedEventArgs e)
        {
            foreach (var old in e.OldItems?.OfType<Element>() ?? Enumerable.Empty<Element>())
                RemoveLogicalChild(old);
            foreach (var added in e.NewItems?.OfType<Element>() ?? Enumerable.Empty<Element>())
                AddLogicalChild(added);
        }
    }

    public interface IGestureRecognizer
    {
    }

    public class GestureRecognizer : Element, IGestureRecognizer
    {
    }

    public sealed class TapGestureRecognizer : GestureRecognizer
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(TapGestureRecognizer));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(TapGestureRecognizer));

        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        /// <summary>
        /// Only stored: each SendTapped call counts as a completed gesture, while on the platform
        /// the set number of taps must occur.
        /// </summary>
        public int NumberOfTapsRequired { get; set; } = 1;
        public event EventHandler Tapped;

        // What the platform does when the user taps the view that holds this recognizer.
        public void SendTapped(View sender)
        {
            if (Command != null && Command.CanExecute(CommandParameter))
                Command.Execute(CommandParameter);
            Tapped?.Invoke(sender, new TappedEventArgs(CommandParameter));
        }
    }

    public class TappedEventArgs : EventArgs
    {
        public TappedEventArgs(object parameter) { Parameter = parameter; }
        public object Parameter { get; }
    }

    public class Effect
    {
    }

    public class RoutingEffect : Effect
    {
        /// <summary>
        /// The id is only stored: no platform effect is resolved by it, unlike Forms, where it
        /// picks the registered effect.
        /// </summary>
        protected RoutingEffect(string effectId) { ResolveId = effectId; }
        public string ResolveId { get; }
    }

    public static class CompressedLayout
    {
        public static readonly BindableProperty IsHeadlessProperty = BindableProperty.CreateAttached("IsHeadless", typeof(bool), typeof(CompressedLayout), false);
        public static bool GetIsHeadless(BindableObject bindable) => (bool)bindable.GetValue(IsHeadlessProperty);
        public static void SetIsHeadless(BindableObject bindable, bool value) => bindable.SetValue(IsHeadlessProperty, value);
    }
}
