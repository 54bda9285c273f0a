namespace ModPlusAPI
{
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Data;
    using System.Xml;
    using ModPlusStyle.Controls;

    /// <summary>
    /// Поставщики языка для XAML: <see cref="XmlDataProvider"/> в ресурсах окна или элемента, чьи
    /// привязки берут текст по ключу (<c>{Binding Source={StaticResource Lang}, XPath=h1}</c>)
    /// </summary>
    public static partial class Language
    {
        private static XmlDocument _providerDocument;
        private static string _providerFileName;

        /// <summary>
        /// Задать поставщику языка с ключом <paramref name="dataProviderKey"/> узел языка: "LangCommon" -
        /// общий узел, "LangApi" - узел API, "LangRevitDlls" - узел общих библиотек Revit, любой другой
        /// ключ - узел плагина, из которого вызван метод. Поставщик создается, если его нет в ресурсах
        /// </summary>
        /// <param name="resourceDictionary">Ресурсы окна или элемента</param>
        /// <param name="dataProviderKey">Ключ поставщика в ресурсах</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetLanguageProviderForResourceDictionary(this ResourceDictionary resourceDictionary, string dataProviderKey = "Lang")
        {
            SetProvider(resourceDictionary, dataProviderKey, Assembly.GetCallingAssembly());
        }

        /// <summary>
        /// Задать поставщика языка в ресурсах окна
        /// </summary>
        /// <param name="window">Окно</param>
        /// <param name="dataProviderKey">Ключ поставщика в ресурсах</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetLanguageProviderForWindow(Window window, string dataProviderKey = "Lang")
        {
            SetProvider(window.Resources, dataProviderKey, Assembly.GetCallingAssembly());
        }

        /// <summary>
        /// Задать поставщика языка в ресурсах окна ModPlus
        /// </summary>
        /// <param name="window">Окно</param>
        /// <param name="dataProviderKey">Ключ поставщика в ресурсах</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetLanguageProviderForModPlusWindow(ModPlusWindow window, string dataProviderKey = "Lang")
        {
            SetProvider(window.Resources, dataProviderKey, Assembly.GetCallingAssembly());
        }

        /// <summary>
        /// Lets the {Localization plugin:key} markup of the style library read the language file.
        /// </summary>
        internal static void AttachToMarkup()
        {
            ModPlusStyle.Services.LocalizationExtension.GetItem ??= FindItem;
        }

        internal static void SetProvider(ResourceDictionary resourceDictionary, string dataProviderKey, Assembly callingAssembly)
        {
            AttachToMarkup();
            var nodeName = dataProviderKey switch
            {
                "LangCommon" => CommonNodeName,
                "LangApi" => ApiNodeName,
                "LangRevitDlls" => "RevitDlls",
                _ => GetNodeName(callingAssembly)
            };

            if (!(resourceDictionary[dataProviderKey] is XmlDataProvider provider))
            {
                provider = new XmlDataProvider { IsAsynchronous = false };
                resourceDictionary[dataProviderKey] = provider;
            }

            provider.Document = GetProviderDocument();
            provider.XPath = "/*/" + XmlConvert.EncodeLocalName(nodeName);
        }

        /// <summary>
        /// A document without items stands in for a missing file, so bindings show nothing instead
        /// of failing.
        /// </summary>
        private static XmlDocument GetProviderDocument()
        {
            lock (SyncRoot)
            {
                var fileName = LanguageFileName;
                if (_providerDocument == null || _providerFileName != fileName)
                {
                    var document = new XmlDocument();
                    try
                    {
                        document.Load(fileName);
                    }
                    catch (System.Exception)
                    {
                        document.LoadXml("<ModPlus/>");
                    }

                    _providerDocument = document;
                    _providerFileName = fileName;
                }

                return _providerDocument;
            }
        }
    }
}
