namespace ModPlusAPI
{
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Markup;
    using Abstractions;
    using ModPlusStyle.Controls;

    /// <summary>
    /// Inside a window or another WPF element the name <c>Language</c> means the element's own
    /// <see cref="FrameworkElement.Language"/>: these forms let <c>Language.GetItem("h1")</c> and the
    /// other calls written there reach <see cref="Language"/> all the same
    /// </summary>
    public static class LanguageElementExtensions
    {
        /// <inheritdoc cref="Language.GetItem(string)"/>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetItem(this XmlLanguage elementLanguage, string key)
            => Language.GetItem(Language.GetNodeName(Assembly.GetCallingAssembly()), key);

        /// <inheritdoc cref="Language.GetItem(string, string)"/>
        public static string GetItem(this XmlLanguage elementLanguage, string nodeName, string key)
            => Language.GetItem(nodeName, key);

        /// <inheritdoc cref="Language.GetCommonItem"/>
        public static string GetCommonItem(this XmlLanguage elementLanguage, string key) => Language.GetCommonItem(key);

        /// <inheritdoc cref="Language.GetPluginLocalName(IModPlusPluginGeneral)"/>
        public static string GetPluginLocalName(this XmlLanguage elementLanguage, IModPlusPluginGeneral plugin)
            => Language.GetPluginLocalName(plugin);

        /// <inheritdoc cref="Language.GetPluginLocalName(string, int)"/>
        public static string GetPluginLocalName(this XmlLanguage elementLanguage, string pluginName, int subPluginNumber = 0)
            => Language.GetPluginLocalName(pluginName, subPluginNumber);

        /// <inheritdoc cref="Language.GetPluginShortDescription(IModPlusPluginGeneral)"/>
        public static string GetPluginShortDescription(this XmlLanguage elementLanguage, IModPlusPluginGeneral plugin)
            => Language.GetPluginShortDescription(plugin);

        /// <inheritdoc cref="Language.GetGeometryLocalizedProperty"/>
        public static string GetGeometryLocalizedProperty(this XmlLanguage elementLanguage, string propertyName)
            => Language.GetGeometryLocalizedProperty(propertyName);

        /// <inheritdoc cref="Language.SetLanguageProviderForResourceDictionary"/>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetLanguageProviderForResourceDictionary(
            this XmlLanguage elementLanguage, ResourceDictionary resourceDictionary, string dataProviderKey = "Lang")
            => Language.SetProvider(resourceDictionary, dataProviderKey, Assembly.GetCallingAssembly());

        /// <inheritdoc cref="Language.SetLanguageProviderForWindow"/>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetLanguageProviderForWindow(this XmlLanguage elementLanguage, Window window, string dataProviderKey = "Lang")
            => Language.SetProvider(window.Resources, dataProviderKey, Assembly.GetCallingAssembly());

        /// <inheritdoc cref="Language.SetLanguageProviderForModPlusWindow"/>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetLanguageProviderForModPlusWindow(this XmlLanguage elementLanguage, ModPlusWindow window, string dataProviderKey = "Lang")
            => Language.SetProvider(window.Resources, dataProviderKey, Assembly.GetCallingAssembly());
    }
}
