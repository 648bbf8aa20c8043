// Stand-in for WPFLocalizeExtension: the default assembly holding the string resources and the
// attached Localize.Uid that sets a ContentControl's content to the resource of that key.
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Controls;

[assembly: System.Windows.Markup.XmlnsDefinition("http://wpflocalizeextension.codeplex.com/schemas/winfx/xaml/presentation", "WPFLocalizeExtension.Engine")]

namespace WPFLocalizeExtension.Providers
{
    public class ResxLocalizationProvider
    {
        public static string DefaultAssembly { get; private set; }
        public static string DefaultDictionary { get; set; } = "Strings";

        /// <summary>
        /// Ignores obj and keeps one static value for every element, whereas in the library
        /// DefaultAssembly is an attached property set on, and read from, the element itself.
        /// </summary>
        public static void SetDefaultAssembly(DependencyObject obj, string value) { DefaultAssembly = value; }

        /// <summary>Looks the key up in "{assembly}.Properties.{dictionary}"; null where missing.</summary>
        public static string GetString(string key)
        {
            if (DefaultAssembly == null || key == null) return null;
            var resources = new ResourceManager(DefaultAssembly + ".Properties." + DefaultDictionary, Assembly.Load(DefaultAssembly));
            try { return resources.GetString(key, CultureInfo.CurrentUICulture); }
            catch (MissingManifestResourceException) { return null; }
        }
    }
}

namespace WPFLocalizeExtension.Engine
{
    public static class Localize
    {
        public static readonly DependencyProperty UidProperty = DependencyProperty.RegisterAttached("Uid", typeof(string), typeof(Localize), new PropertyMetadata(null, uidChanged));

        public static void SetUid(DependencyObject obj, string value) { obj.SetValue(UidProperty, value); }

        private static void uidChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            string text = Providers.ResxLocalizationProvider.GetString((string)e.NewValue);
            if (text != null && d is ContentControl control) control.Content = text;
        }
    }
}
