// Stand-in for Xamarin.Forms: bindable properties, property-changed callbacks, the binding context that flows to
// children, and bindings (dotted paths, Source, Converter, ConverterParameter, TwoWay). A path the source lacks
// gives no value and no error, as in Forms.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Xamarin.Forms.Xaml;

namespace Xamarin.Forms
{
    public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }

    public sealed class BindableProperty
    {
        public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);

        public string PropertyName { get; private set; }
        public Type ReturnType { get; private set; }
        public Type DeclaringType { get; private set; }
        public object DefaultValue { get; private set; }
        public BindingMode DefaultBindingMode { get; private set; }
        internal BindingPropertyChangedDelegate PropertyChanged { get; private set; }

        /// <summary>
        /// validateValue is ignored, so no value is ever rejected; in Forms a validateValue that
        /// returns false makes SetValue throw ArgumentException.
        /// </summary>
        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, object validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null)
        {
            if (defaultValue == null && returnType.IsValueType)
                defaultValue = Activator.CreateInstance(returnType);
            return new BindableProperty
            {
                PropertyName = propertyName, ReturnType = returnType, DeclaringType = declaringType,
                DefaultValue = defaultValue, DefaultBindingMode = defaultBindingMode, PropertyChanged = propertyChanged
            };
        }

        public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, BindingPropertyChangedDelegate propertyChanged = null)
            => Create(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, null, propertyChanged);

        // Finds the property that a type (or its bases) declares as a static field named NameProperty.
        public static BindableProperty Find(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var field = t.GetField(name + "Property", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.DeclaredOnly);
                if (field != null && field.GetValue(null) is BindableProperty property)
                    return property;
            }
            return null;
        }
    }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public abstract class BindingBase
    {
        public BindingMode Mode { get; set; }
    }

    [ContentProperty("Path")]
    public sealed class Binding : BindingBase
    {
        public Binding() { }
        public Binding(string path) { Path = path; }
        public string Path { get; set; }
        public object Source { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
    }

    // One binding applied to one target property; it listens to every object along its path.
    internal sealed class BindingExpression
    {
        private readonly BindableObject _target;
        private readonly BindableProperty _property;
        private readonly Binding _binding;
        private readonly List<INotifyPropertyChanged> _listened = new List<INotifyPropertyChanged>();
        private object _leafOwner;
        private PropertyInfo _leaf;

        public BindingExpression(BindableObject target, BindableProperty property, Binding binding)
        {
            _target = target;
            _property = property;
            _binding = binding;
        }

        public bool IsTwoWay => (_binding.Mode == BindingMode.Default ? _property.DefaultBindingMode : _binding.Mode) == BindingMode.TwoWay;

        /// <summary>
        /// Every mode but TwoWay is treated as OneWay: a OneTime binding is applied again on each
        /// source change, and a OneWayToSource binding still sets the target, unlike Forms.
        /// </summary>
        public void Apply()
        {
            Unlisten();
            var current = _binding.Source ?? _target.BindingContext;
            _leafOwner = null;
            _leaf = null;
            var parts = string.IsNullOrEmpty(_binding.Path) || _binding.Path == "." ? new string[0] : _binding.Path.Split('.');
            foreach (var part in parts)
            {
                if (current == null)
                    return;
                Listen(current);
                var info = Reflect.Property(current.GetType(), part);
                if (info == null)
                    return;
                _leafOwner = current;
                _leaf = info;
                current = info.GetValue(current);
            }
            if (parts.Length == 0 && current == null && _binding.Source == null && _target.BindingContext == null)
                return;
            var value = current;
            if (_binding.Converter != null)
                value = _binding.Converter.Convert(value, _property.ReturnType, _binding.ConverterParameter, CultureInfo.CurrentUICulture);
            _target.SetValueFromBinding(_property, XamlValues.Convert(value, _property.ReturnType));
        }

        public void WriteBack(object value)
        {
            if (_leaf == null || !_leaf.CanWrite)
                return;
            if (_binding.Converter != null)
                value = _binding.Converter.ConvertBack(value, _leaf.PropertyType, _binding.ConverterParameter, CultureInfo.CurrentUICulture);
            _leaf.SetValue(_leafOwner, XamlValues.Convert(value, _leaf.PropertyType));
        }

        private void Listen(object source)
        {
            if (source is INotifyPropertyChanged notifier)
            {
                notifier.PropertyChanged += OnSourceChanged;
                _listened.Add(notifier);
            }
        }

        public void Unlisten()
        {
            foreach (var notifier in _listened)
                notifier.PropertyChanged -= OnSourceChanged;
            _listened.Clear();
        }

        // As in Forms, only a change of a property on the path (or of every property) applies the binding again.
        private void OnSourceChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.PropertyName) || Array.IndexOf((_binding.Path ?? "").Split('.'), e.PropertyName) >= 0)
                Apply();
        }
    }

    /// <summary>
    /// Unlike Forms, no PropertyChanging event is raised before a value changes.
    /// </summary>
    public abstract class BindableObject : INotifyPropertyChanged
    {
        public static readonly BindableProperty BindingContextProperty =
            BindableProperty.Create(nameof(BindingContext), typeof(object), typeof(BindableObject));

        private readonly Dictionary<BindableProperty, object> _values = new Dictionary<BindableProperty, object>();
        private readonly Dictionary<BindableProperty, BindingExpression> _bindings = new Dictionary<BindableProperty, BindingExpression>();
        private object _bindingContext;
        private bool _isBindingContextLocal;
        private bool _applyingBinding;

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler BindingContextChanged;

        public object BindingContext
        {
            get => _bindingContext;
            set
            {
                _isBindingContextLocal = true;
                ChangeBindingContext(value);
            }
        }

        public static void SetInheritedBindingContext(BindableObject bindable, object value)
        {
            if (!bindable._isBindingContextLocal)
                bindable.ChangeBindingContext(value);
        }

        private void ChangeBindingContext(object value)
        {
            if (ReferenceEquals(_bindingContext, value))
                return;
            _bindingContext = value;
            foreach (var binding in _bindings.Values.ToList())
                binding.Apply();
            OnBindingContextChanged();
            OnPropertyChanged(nameof(BindingContext));
        }

        protected virtual void OnBindingContextChanged() => BindingContextChanged?.Invoke(this, EventArgs.Empty);

        public object GetValue(BindableProperty property)
        {
            lock (_values)
            {
                return _values.TryGetValue(property, out var value) ? value : property.DefaultValue;
            }
        }

        public bool IsSet(BindableProperty property)
        {
            lock (_values)
            {
                return _values.ContainsKey(property);
            }
        }

        public void SetValue(BindableProperty property, object value)
        {
            SetValueCore(property, value);
            // The binding stays in place whatever its mode, so the next source change overwrites
            // the value set here; Forms removes a one-way binding when a value is set directly.
            if (!_applyingBinding && _bindings.TryGetValue(property, out var binding) && binding.IsTwoWay)
                binding.WriteBack(value);
        }

        internal void SetValueFromBinding(BindableProperty property, object value)
        {
            _applyingBinding = true;
            try
            {
                SetValueCore(property, value);
            }
            finally
            {
                _applyingBinding = false;
            }
        }

        private void SetValueCore(BindableProperty property, object value)
        {
            object old;
            lock (_values)
            {
                old = GetValue(property);
                _values[property] = value;
            }
            if (Equals(old, value))
                return;
            property.PropertyChanged?.Invoke(this, old, value);
            OnPropertyChanged(property.PropertyName);
        }

        public void SetBinding(BindableProperty targetProperty, BindingBase binding)
        {
            RemoveBinding(targetProperty);
            // Only a Binding is accepted: any other BindingBase, which Forms takes, throws
            // InvalidCastException at this cast.
            var expression = new BindingExpression(this, targetProperty, (Binding)binding);
            _bindings[targetProperty] = expression;
            expression.Apply();
        }

        public void RemoveBinding(BindableProperty property)
        {
            if (_bindings.TryGetValue(property, out var old))
            {
                old.Unlisten();
                _bindings.Remove(property);
            }
        }

        protected virtual void OnPropertyChanged(string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    internal static class Reflect
    {
        public static PropertyInfo Property(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var info = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (info != null)
                    return info;
            }
            return type.IsInterface
                ? type.GetInterfaces().Select(i => i.GetProperty(name)).FirstOrDefault(p => p != null)
                : null;
        }
    }
}
