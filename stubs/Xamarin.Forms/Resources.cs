// Stand-in for Xamarin.Forms: resource dictionaries, styles with their setters (implicit by TargetType, explicit
// by key), OnPlatform and data templates.
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms.Xaml;

namespace Xamarin.Forms
{
    /// <summary>
    /// Holds resources keyed by name or, for keyless styles, by the style's target type full name;
    /// Style.ApplyTo copies setter values onto elements.
    /// </summary>
    public class ResourceDictionary : Dictionary<string, object>
    {
        /// <summary>
        /// A duplicate key replaces the earlier value in this stub, whereas Forms'
        /// ResourceDictionary throws ArgumentException.
        /// </summary>
        public new void Add(string key, object value) => this[key] = value;

        public void Add(Style implicitStyle) => this[implicitStyle.TargetType.FullName] = implicitStyle;
    }

    [ContentProperty("Setters")]
    public sealed class Style
    {
        public Style(Type targetType) { TargetType = targetType; }

        public Type TargetType { get; }
        public IList<Setter> Setters { get; } = new List<Setter>();

        // Sets each setter's value on the target where the target has no value of its own.
        internal void ApplyTo(BindableObject target)
        {
            foreach (var setter in Setters)
                XamlLoader.SetMember(target, setter.Property, setter.Value, onlyIfUnset: true);
        }
    }

    public sealed class Setter
    {
        public string Property { get; set; }
        public object Value { get; set; }
    }

    [ContentProperty("Platforms")]
    public class OnPlatform<T> : IOnPlatform
    {
        public IList<On> Platforms { get; } = new List<On>();
        public T Default { get; set; }

        object IOnPlatform.Value => (T)this;

        public static implicit operator T(OnPlatform<T> onPlatform)
        {
            var on = onPlatform.Platforms.FirstOrDefault(p => p.Platform.Contains(Device.RuntimePlatform));
            return on == null ? onPlatform.Default : (T)XamlValues.Convert(on.Value, typeof(T));
        }
    }

    [ContentProperty("Value")]
    public sealed class On
    {
        public IList<string> Platform { get; set; } = new List<string>();
        public object Value { get; set; }
    }

    public class DataTemplate
    {
        private readonly Func<object> _loadTemplate;

        public DataTemplate(Func<object> loadTemplate) { _loadTemplate = loadTemplate; }

        public DataTemplate(Type type) : this(() => Activator.CreateInstance(type)) { }

        public object CreateContent() => _loadTemplate();
    }
}
