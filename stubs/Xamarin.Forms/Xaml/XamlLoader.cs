// Stand-in for the Xamarin.Forms XAML loader: InitializeComponent() loads the embedded XAML whose x:Class is the
// page. It handles value conversion, property elements, attached properties, content properties, {Binding},
// {StaticResource}, {x:Reference}, any IMarkupExtension, ResourceDictionary, Style and Setter, OnPlatform and
// DataTemplate. x:DataType is ignored.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Xamarin.Forms
{
    /// <summary>
    /// Builds an object tree from the embedded XAML whose x:Class matches the calling type, filling
    /// the given root by reflection. Fill walks attributes, property elements and content children,
    /// creating each child through Create and recursing into it. Along the way it keeps a stack of
    /// ancestors for StaticResource lookup and a name table for x:Reference. Text values and bound
    /// values pass through XamlValues.Convert to reach each property's type. Once the tree is
    /// filled, keyless styles are applied to the visual elements created during the load.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; }
    }
}

namespace Xamarin.Forms.Xaml
{
    public enum XamlCompilationOptions { Skip = 1, Compile = 2 }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly | AttributeTargets.Module)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        public XamlCompilationAttribute(XamlCompilationOptions options) { XamlCompilationOptions = options; }
        public XamlCompilationOptions XamlCompilationOptions { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class XamlFilePathAttribute : Attribute
    {
        public XamlFilePathAttribute(string filePath = "") { FilePath = filePath; }
        public string FilePath { get; }
    }

    public interface IMarkupExtension
    {
        object ProvideValue(IServiceProvider serviceProvider);
    }

    public class XamlParseException : Exception
    {
        public XamlParseException(string message) : base(message) { }
    }

    public static class Extensions
    {
        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            XamlLoader.Load(view, callingType);
            return view;
        }
    }

    internal interface IOnPlatform
    {
        object Value { get; }
    }

    internal sealed class XamlLoader
    {
        private const string XNs = "http://schemas.microsoft.com/winfx/2009/xaml";
        private const string FormsNs = "http://xamarin.com/schemas/2014/forms";
        private static readonly ConcurrentDictionary<string, XElement> Documents = new ConcurrentDictionary<string, XElement>();
        private static readonly ConcurrentDictionary<string, Type> Types = new ConcurrentDictionary<string, Type>();

        private readonly Dictionary<string, object> _names;
        private readonly List<object> _ancestors;
        private readonly List<VisualElement> _created = new List<VisualElement>();

        private XamlLoader(Dictionary<string, object> names, IEnumerable<object> ancestors)
        {
            _names = names;
            _ancestors = ancestors.ToList();
        }

        public static void Load(object root, Type callingType)
        {
            var loader = new XamlLoader(new Dictionary<string, object>(), Enumerable.Empty<object>());
            loader.Fill(root, FindXaml(callingType));
            // Implicit styles are applied once, after the whole tree is built, whereas Forms
            // applies them as elements join the tree and reapplies them when resources change.
            loader.ApplyImplicitStyles();
        }

        private static XElement FindXaml(Type type)
        {
            var assembly = type.Assembly;
            // The XAML is found by scanning every embedded .xaml resource for a matching x:Class,
            // unlike Forms, which locates it through the assembly's XamlResourceId attributes.
            foreach (var name in assembly.GetManifestResourceNames().Where(n => n.EndsWith(".xaml")))
            {
                var root = Documents.GetOrAdd(assembly.FullName + "/" + name, _ =>
                {
                    using (var stream = assembly.GetManifestResourceStream(name))
                        return XDocument.Load(stream).Root;
                });
                if ((string)root.Attribute(XName.Get("Class", XNs)) == type.FullName)
                    return root;
            }
            throw new XamlParseException("No embedded XAML for " + type.FullName);
        }

        private void ApplyImplicitStyles()
        {
            foreach (var element in _created)
            {
                if (element.FindResource(element.GetType().FullName) is Style style)
                    style.ApplyTo(element);
            }
        }

        private object Create(XElement element)
        {
            var type = ResolveType(element.Name, element, (string)element.Attribute(XName.Get("TypeArguments", XNs)));
            if (type == typeof(DataTemplate))
            {
                var ancestors = _ancestors.ToList();
                var content = element.Elements().Single();
                return new DataTemplate(() =>
                {
                    // Template content shares the page's name table here, so an x:Name inside a
                    // template overwrites an entry of the same name on the page, whereas Forms
                    // gives templated content its own name scope.
                    var loader = new XamlLoader(_names, ancestors);
                    var view = loader.Create(content);
                    loader.ApplyImplicitStyles();
                    return view;
                });
            }
            if (!element.HasElements && !string.IsNullOrWhiteSpace(element.Value) && (type.IsValueType || type == typeof(string)))
                return XamlValues.Convert(element.Value.Trim(), type);
            var instance = type == typeof(Style)
                ? new Style(ResolveTypeName((string)element.Attribute("TargetType"), element))
                : Activator.CreateInstance(type);
            Fill(instance, element);
            if (instance is VisualElement visual)
                _created.Add(visual);
            return instance is IOnPlatform onPlatform ? onPlatform.Value : instance;
        }

        private void Fill(object target, XElement element)
        {
            var name = (string)element.Attribute(XName.Get("Name", XNs));
            if (name != null)
                _names[name] = target;
            _ancestors.Add(target);
            foreach (var attribute in element.Attributes())
            {
                // Every x: attribute is skipped, including x:Arguments and x:FactoryMethod, so
                // objects are always built with a parameterless constructor, unlike Forms, which
                // honours both.
                if (attribute.IsNamespaceDeclaration || attribute.Name.Namespace == XNs || (target is Style && attribute.Name.LocalName == "TargetType"))
                    continue;
                var value = ProvideValue(attribute.Value, element);
                var dot = attribute.Name.LocalName.IndexOf('.');
                if (dot > 0)
                    SetAttached(target, ResolveTypeName(attribute.Name.LocalName.Substring(0, dot), element), attribute.Name.LocalName.Substring(dot + 1), value);
                else
                    SetMember(target, attribute.Name.LocalName, value);
            }
            var content = new List<object>();
            foreach (var child in element.Elements())
            {
                var dot = child.Name.LocalName.IndexOf('.');
                if (dot > 0)
                {
                    var owner = ResolveType(XName.Get(child.Name.LocalName.Substring(0, dot), child.Name.NamespaceName), child, null);
                    var items = child.HasElements ? child.Elements().Select(Create).ToList() : new List<object> { child.Value };
                    Assign(target, owner, child.Name.LocalName.Substring(dot + 1), items);
                }
                else if (target is ResourceDictionary resources)
                {
                    var key = (string)child.Attribute(XName.Get("Key", XNs));
                    var resource = Create(child);
                    if (key != null)
                        resources.Add(key, resource);
                    else
                        resources.Add((Style)resource);
                }
                else
                {
                    content.Add(Create(child));
                }
            }
            if (!element.HasElements && !string.IsNullOrWhiteSpace(element.Value))
                content.Add(element.Value.Trim());
            if (content.Count > 0)
            {
                var property = target.GetType().GetCustomAttributes(typeof(ContentPropertyAttribute), true).Cast<ContentPropertyAttribute>().FirstOrDefault()
                    ?? throw new XamlParseException(target.GetType() + " has no content property");
                Assign(target, null, property.Name, content);
            }
            _ancestors.RemoveAt(_ancestors.Count - 1);
        }

        private void Assign(object target, Type owner, string name, List<object> items)
        {
            if (owner != null && !owner.IsInstanceOfType(target))
            {
                SetAttached(target, owner, name, items.Single());
                return;
            }
            var property = Reflect.Property(target.GetType(), name) ?? throw new XamlParseException($"No property {name} on {target.GetType()}");
            if (items.Count == 1 && property.CanWrite && (items[0] is Binding || !(property.GetValue(target) is IList) || property.PropertyType.IsInstanceOfType(items[0])))
            {
                SetMember(target, name, items[0]);
                return;
            }
            var list = (IList)property.GetValue(target);
            foreach (var item in items)
                list.Add(item);
        }

        internal static void SetMember(object target, string name, object value, bool onlyIfUnset = false)
        {
            var bindable = target as BindableObject;
            var bindableProperty = bindable == null ? null : BindableProperty.Find(target.GetType(), name);
            if (value is Binding binding)
            {
                bindable.SetBinding(bindableProperty ?? throw new XamlParseException($"No bindable property {name} on {target.GetType()}"), binding);
                return;
            }
            if (onlyIfUnset && bindableProperty != null && bindable.IsSet(bindableProperty))
                return;
            var property = Reflect.Property(target.GetType(), name) ?? throw new XamlParseException($"No property {name} on {target.GetType()}");
            if (property.CanWrite)
            {
                property.SetValue(target, XamlValues.Convert(value, property.PropertyType));
                return;
            }
            var list = (IList)property.GetValue(target);
            foreach (var item in value is IEnumerable items && !(value is string) ? items.Cast<object>() : new[] { value })
                list.Add(item);
        }

        private static void SetAttached(object target, Type owner, string name, object value)
        {
            var property = BindableProperty.Find(owner, name) ?? throw new XamlParseException($"No attached property {owner.Name}.{name}");
            if (value is Binding binding)
                ((BindableObject)target).SetBinding(property, binding);
            else
                ((BindableObject)target).SetValue(property, XamlValues.Convert(value, property.ReturnType));
        }

        private object ProvideValue(string text, XElement context)
        {
            if (text.StartsWith("{}"))
                return text.Substring(2);
            if (!text.StartsWith("{"))
                return text;
            var position = 0;
            return ParseMarkup(text, ref position, context);
        }

        private object ParseMarkup(string text, ref int i, XElement context)
        {
            i++;
            var start = i;
            while (text[i] != ' ' && text[i] != '}')
                i++;
            var name = text.Substring(start, i - start);
            var positional = new List<object>();
            var named = new List<KeyValuePair<string, object>>();
            while (true)
            {
                while (text[i] == ' ' || text[i] == ',')
                    i++;
                if (text[i] == '}')
                {
                    i++;
                    break;
                }
                var token = ReadToken(text, ref i, context);
                if (text[i] == '=')
                {
                    i++;
                    named.Add(new KeyValuePair<string, object>(((string)token).Trim(), ReadToken(text, ref i, context)));
                }
                else
                {
                    positional.Add(token);
                }
            }
            return BuildMarkup(name, positional, named, context);
        }

        private object ReadToken(string text, ref int i, XElement context)
        {
            while (text[i] == ' ')
                i++;
            if (text[i] == '{')
                return ParseMarkup(text, ref i, context);
            var start = i;
            while (text[i] != ',' && text[i] != '}' && text[i] != '=')
                i++;
            return text.Substring(start, i - start).Trim();
        }

        private object BuildMarkup(string name, List<object> positional, List<KeyValuePair<string, object>> named, XElement context)
        {
            object Arg(string key) => named.Where(n => n.Key == key).Select(n => n.Value).FirstOrDefault() ?? positional.FirstOrDefault();
            switch (name)
            {
                case "StaticResource":
                    return FindStaticResource((string)Arg("Key"));
                case "x:Reference":
                    return _names.TryGetValue((string)Arg("Name"), out var named0) ? named0 : throw new XamlParseException("No element named " + Arg("Name"));
                case "Binding":
                    var binding = new Binding((string)Arg("Path"));
                    foreach (var pair in named.Where(n => n.Key != "Path"))
                        SetMember(binding, pair.Key, pair.Value);
                    return binding;
            }
            var colon = name.IndexOf(':');
            var xmlName = colon < 0
                ? XName.Get(name, context.GetDefaultNamespace().NamespaceName)
                : XName.Get(name.Substring(colon + 1), context.GetNamespaceOfPrefix(name.Substring(0, colon)).NamespaceName);
            var type = TryResolveType(xmlName.NamespaceName, xmlName.LocalName + "Extension") ?? ResolveType(xmlName, context, null);
            var extension = Activator.CreateInstance(type);
            if (positional.Count > 0)
            {
                var content = type.GetCustomAttributes(typeof(ContentPropertyAttribute), true).Cast<ContentPropertyAttribute>().Single();
                SetMember(extension, content.Name, positional[0]);
            }
            foreach (var pair in named)
                SetMember(extension, pair.Key, pair.Value);
            // Markup extensions receive a null service provider here, whereas Forms passes one
            // that supplies the target object, the target property and the root object.
            return ((IMarkupExtension)extension).ProvideValue(null);
        }

        private object FindStaticResource(string key)
        {
            for (var i = _ancestors.Count - 1; i >= 0; i--)
            {
                var resources = _ancestors[i] as ResourceDictionary ?? (_ancestors[i] as VisualElement)?.ResourcesOrNull ?? (_ancestors[i] as Application)?.ResourcesOrNull;
                if (resources != null && resources.TryGetValue(key, out var value))
                    return value;
            }
            var found = Application.Current?.FindResource(key);
            return found ?? throw new XamlParseException("No resource " + key);
        }

        private static Type ResolveTypeName(string name, XElement context)
        {
            var colon = name.IndexOf(':');
            return ResolveType(colon < 0
                ? XName.Get(name, context.GetDefaultNamespace().NamespaceName)
                : XName.Get(name.Substring(colon + 1), context.GetNamespaceOfPrefix(name.Substring(0, colon)).NamespaceName), context, null);
        }

        private static Type ResolveType(XName name, XElement context, string typeArguments)
        {
            var type = TryResolveType(name.NamespaceName, typeArguments == null ? name.LocalName : name.LocalName + "`1")
                ?? throw new XamlParseException("Unknown type " + name);
            return typeArguments == null ? type : type.MakeGenericType(ResolveTypeName(typeArguments, context));
        }

        private static Type TryResolveType(string namespaceName, string localName)
        {
            // Any assembly= part of a clr-namespace is dropped, and the type is looked up in every
            // loaded assembly, whereas Forms loads the named assembly.
            var ns = namespaceName == FormsNs || namespaceName == "" ? "Xamarin.Forms" : namespaceName.Substring("clr-namespace:".Length).Split(';')[0];
            var fullName = ns + "." + localName;
            return Types.GetOrAdd(fullName, n => AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(n)).FirstOrDefault(t => t != null));
        }
    }

    // Converts XAML text and bound values to a property's type, as Forms' type converters do.
    internal static class XamlValues
    {
        public static object Convert(object value, Type target)
        {
            var type = Nullable.GetUnderlyingType(target) ?? target;
            if (value == null)
                return target.IsValueType && Nullable.GetUnderlyingType(target) == null ? Activator.CreateInstance(target) : null;
            if (type.IsInstanceOfType(value))
                return value;
            if (value is IOnPlatform onPlatform)
                return Convert(onPlatform.Value, target);
            if (type == typeof(string))
                return System.Convert.ToString(value, CultureInfo.CurrentCulture);
            if (value is string text)
                return FromString(text.Trim(), type);
            var implicitOperator = FindImplicit(value.GetType(), type);
            if (implicitOperator != null)
                return implicitOperator.Invoke(null, new[] { value });
            return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        private static object FromString(string text, Type type)
        {
            if (type.IsEnum)
                return Enum.Parse(type, text, true);
            if (type == typeof(double))
                return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var number)
                    ? number
                    : FontSizes.Of((NamedSize)Enum.Parse(typeof(NamedSize), text, true));
            if (type == typeof(Color))
                return Color.Parse(text);
            if (type == typeof(Thickness))
                return Thickness.Parse(text);
            if (type == typeof(GridLength))
                return GridLength.Parse(text);
            if (type == typeof(LayoutOptions))
                return typeof(LayoutOptions).GetField(text).GetValue(null);
            if (type == typeof(Uri))
                return new Uri(text, UriKind.RelativeOrAbsolute);
            if (type.IsAssignableFrom(typeof(List<string>)))
                return text.Split(',').Select(s => s.Trim()).ToList();
            var implicitOperator = FindImplicit(typeof(string), type);
            if (implicitOperator != null)
                return implicitOperator.Invoke(null, new object[] { text });
            return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        private static MethodInfo FindImplicit(Type from, Type to)
        {
            for (var t = to; t != null; t = t.BaseType)
            {
                var method = t.GetMethods(BindingFlags.Public | BindingFlags.Static)
                    .FirstOrDefault(m => m.Name == "op_Implicit" && to.IsAssignableFrom(m.ReturnType) && m.GetParameters()[0].ParameterType.IsAssignableFrom(from));
                if (method != null)
                    return method;
            }
            return null;
        }
    }
}
