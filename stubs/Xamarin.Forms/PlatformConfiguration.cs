// Stand-in for Xamarin.Forms platform-specifics: the iOS picker update mode that ColoredPicker sets (kept, not used).
namespace Xamarin.Forms
{
    public interface IConfigPlatform { }

    /// <summary>
    /// Unlike Xamarin.Forms, where this interface declares On&lt;T&gt;() to reach a platform
    /// configuration, this stub declares no members.
    /// </summary>
    public interface IElementConfiguration<TElement> where TElement : Element { }

    public interface IPlatformElementConfiguration<out TPlatform, out TElement> where TPlatform : IConfigPlatform where TElement : Element
    {
        TElement Element { get; }
    }

    internal sealed class PlatformElementConfiguration<TPlatform, TElement> : IPlatformElementConfiguration<TPlatform, TElement>
        where TPlatform : IConfigPlatform where TElement : Element
    {
        public PlatformElementConfiguration(TElement element) { Element = element; }
        public TElement Element { get; }
    }
}

namespace Xamarin.Forms.PlatformConfiguration
{
    public sealed class iOS : IConfigPlatform { }
}

namespace Xamarin.Forms.PlatformConfiguration.iOSSpecific
{
    public enum UpdateMode { Immediately, WhenFinished }

    public static class Picker
    {
        public static readonly BindableProperty UpdateModeProperty =
            BindableProperty.CreateAttached("UpdateMode", typeof(UpdateMode), typeof(Picker), UpdateMode.Immediately);

        public static IPlatformElementConfiguration<iOS, Xamarin.Forms.Picker> SetUpdateMode(
            this IPlatformElementConfiguration<iOS, Xamarin.Forms.Picker> config, UpdateMode value)
        {
            config.Element.SetValue(UpdateModeProperty, value);
            return config;
        }
    }
}
