// Markup extension that reads an application resource by key (used by Views/StartPage.xaml).
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zalteno.Resources
{
    /// <summary>
    /// {customControls:ThemeResource Key} returns Application.Current.Resources[Key] once, when
    /// the XAML loads. A missing key (or no application yet) gives the target property's default
    /// value instead of throwing.
    /// </summary>
    [ContentProperty(nameof(Key))]
    public class ThemeResource : IMarkupExtension
    {
        public string Key { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Key != null
                && Application.Current != null
                && Application.Current.Resources.TryGetValue(Key, out var value))
                return value;

            var target = serviceProvider?.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;
            if (target?.TargetProperty is BindableProperty property)
                return property.DefaultValue;
            return null;
        }
    }
}
