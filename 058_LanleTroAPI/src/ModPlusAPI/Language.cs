namespace ModPlusAPI
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Xml;
    using System.Xml.Linq;
    using Abstractions;

    /// <summary>
    /// Локализация. Файл языка - <c>Languages\{язык}.xml</c> в папке ModPlus; в нем узел на каждый
    /// плагин (по имени плагина), общий узел "Common" и узлы библиотек, а в узле - элементы по ключам:
    /// <c>&lt;ModPlus&gt;&lt;mpPlugin&gt;&lt;h1&gt;Текст&lt;/h1&gt;&lt;/mpPlugin&gt;&lt;/ModPlus&gt;</c>
    /// </summary>
    public static partial class Language
    {
        /// <summary>
        /// Язык по умолчанию, пока пользователь не выбрал другой
        /// </summary>
        public const string DefaultLanguageName = "ru-RU";

        /// <summary>
        /// Узел общих элементов языка
        /// </summary>
        public const string CommonNodeName = "Common";

        /// <summary>
        /// Узел элементов языка библиотеки API
        /// </summary>
        public const string ApiNodeName = "ModPlusAPI";

        /// <summary>
        /// Ключ локального имени плагина в узле плагина. У вложенных команд к нему добавляется номер
        /// команды: LocalName1, LocalName2...
        /// </summary>
        public const string LocalNameKey = "LocalName";

        /// <summary>
        /// Ключ краткого описания плагина в узле плагина (с номером - для вложенных команд)
        /// </summary>
        public const string ShortDescriptionKey = "ShortDescription";

        private const string LanguageSettingName = "CurrentLanguage";
        private static readonly object SyncRoot = new object();
        private static XElement _languageRoot;
        private static string _loadedFileName;
        private static DateTime _loadedWriteTime;

        /// <summary>
        /// Языки, для которых используется русскоязычный сайт
        /// </summary>
        public static List<string> RusWebLanguages { get; } = new List<string> { "ru-RU", "uk-UA", "be-BY", "kk-KZ", "uz-Latn-UZ" };

        /// <summary>
        /// Имя текущего языка (например, "ru-RU")
        /// </summary>
        public static string CurrentLanguageName
        {
            get
            {
                var name = UserConfigFile.GetValue(ApiNodeName, LanguageSettingName);
                return string.IsNullOrEmpty(name) ? DefaultLanguageName : name;
            }
        }

        /// <summary>
        /// Язык интерфейса: двухбуквенный код текущего языка ("ru", "en"...)
        /// </summary>
        public static string UiLang => CurrentLanguageName.Split('-')[0];

        /// <summary>
        /// Полный путь к файлу текущего языка
        /// </summary>
        public static string LanguageFileName => Path.Combine(Constants.LanguagesDirectory, CurrentLanguageName + ".xml");

        /// <summary>
        /// Сменить текущий язык
        /// </summary>
        /// <param name="languageName">Имя языка (имя файла языка без расширения)</param>
        public static void SetCurrentLanguage(string languageName)
        {
            UserConfigFile.SetValue(ApiNodeName, LanguageSettingName, languageName, true);
        }

        /// <summary>
        /// Текущий язык относится к языкам СНГ
        /// </summary>
        public static bool IsCIS() => RusWebLanguages.Contains(CurrentLanguageName);

        /// <summary>
        /// Языки, для которых есть файлы в папке языков
        /// </summary>
        public static List<LangItem> GetLanguagesByFiles()
        {
            return Directory.GetFiles(Constants.LanguagesDirectory, "*.xml")
                .Select(f => new LangItem(Path.GetFileNameWithoutExtension(f)))
                .OrderBy(l => l.Name, StringComparer.Ordinal)
                .ToList();
        }

        /// <summary>
        /// Элемент языка плагина, из которого вызван метод (узел - имя сборки плагина)
        /// </summary>
        /// <param name="key">Ключ элемента</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetItem(string key)
        {
            return GetItem(GetNodeName(Assembly.GetCallingAssembly()), key);
        }

        /// <summary>
        /// Элемент языка по имени узла (плагина) и ключу. Если файла, узла или ключа нет - пустая строка
        /// </summary>
        /// <param name="nodeName">Имя узла (обычно имя плагина)</param>
        /// <param name="key">Ключ элемента</param>
        public static string GetItem(string nodeName, string key)
        {
            return FindItem(nodeName, key) ?? string.Empty;
        }

        /// <summary>
        /// Общий элемент языка (узел "Common")
        /// </summary>
        /// <param name="key">Ключ элемента</param>
        public static string GetCommonItem(string key) => GetItem(CommonNodeName, key);

        /// <summary>
        /// Локальное имя плагина. Если его нет в файле языка - имя плагина
        /// </summary>
        /// <param name="plugin">Плагин</param>
        public static string GetPluginLocalName(IModPlusPluginGeneral plugin) => GetPluginLocalName(plugin.Name);

        /// <summary>
        /// Локальное имя плагина (или его вложенной команды). Если его нет в файле языка - имя плагина
        /// </summary>
        /// <param name="pluginName">Имя плагина</param>
        /// <param name="subPluginNumber">Номер вложенной команды, начиная с 1; 0 - сам плагин</param>
        public static string GetPluginLocalName(string pluginName, int subPluginNumber = 0)
        {
            var name = FindItem(pluginName, GetNumberedKey(LocalNameKey, subPluginNumber));
            return string.IsNullOrEmpty(name) ? pluginName : name;
        }

        /// <summary>
        /// Краткое описание плагина
        /// </summary>
        /// <param name="plugin">Плагин</param>
        public static string GetPluginShortDescription(IModPlusPluginGeneral plugin) => GetPluginShortDescription(plugin.Name);

        /// <summary>
        /// Краткое описание плагина (или его вложенной команды). Если его нет - пустая строка
        /// </summary>
        /// <param name="pluginName">Имя плагина</param>
        /// <param name="subPluginNumber">Номер вложенной команды, начиная с 1; 0 - сам плагин</param>
        public static string GetPluginShortDescription(string pluginName, int subPluginNumber = 0)
        {
            return GetItem(pluginName, GetNumberedKey(ShortDescriptionKey, subPluginNumber));
        }

        /// <summary>
        /// Локализованное имя свойства или команды геометрии элемента DrawingControl по ее английскому
        /// названию. Если перевода нет - само название
        /// </summary>
        /// <param name="propertyName">Английское название</param>
        public static string GetGeometryLocalizedProperty(string propertyName)
        {
            var key = DrawingControl.LanguageMap.GetKeyForProperty(propertyName);
            var item = string.IsNullOrEmpty(key) ? null : FindItem(ApiNodeName, key);
            return string.IsNullOrEmpty(item) ? propertyName : item;
        }

        /// <summary>
        /// Локальное имя группы меню (CUI) из узла "CuiGroups". Если его нет - исходное имя
        /// </summary>
        /// <param name="groupName">Имя группы</param>
        public static string TryGetCuiLocalGroupName(string groupName)
        {
            var item = string.IsNullOrEmpty(groupName) ? null : FindItem("CuiGroups", groupName);
            return string.IsNullOrEmpty(item) ? groupName : item;
        }

        /// <summary>
        /// Элемент языка или null, если его нет
        /// </summary>
        internal static string FindItem(string nodeName, string key)
        {
            if (string.IsNullOrEmpty(nodeName) || string.IsNullOrEmpty(key))
                return null;

            var root = GetLanguageRoot();
            return root?.Element(XmlConvert.EncodeLocalName(nodeName))?.Element(XmlConvert.EncodeLocalName(key))?.Value;
        }

        /// <summary>
        /// Имя узла языка для сборки: имя сборки плагина совпадает с именем плагина
        /// </summary>
        internal static string GetNodeName(Assembly assembly) => assembly.GetName().Name;

        /// <summary>
        /// The file is read once and again only after it has changed on disk or the language has
        /// been switched. A missing or unreadable file gives no items.
        /// </summary>
        private static XElement GetLanguageRoot()
        {
            lock (SyncRoot)
            {
                var fileName = LanguageFileName;
                var writeTime = File.Exists(fileName) ? File.GetLastWriteTimeUtc(fileName) : DateTime.MinValue;
                if (_loadedFileName != fileName || _loadedWriteTime != writeTime)
                {
                    _loadedFileName = fileName;
                    _loadedWriteTime = writeTime;
                    try
                    {
                        _languageRoot = File.Exists(fileName) ? XElement.Load(fileName) : null;
                    }
                    catch (XmlException)
                    {
                        _languageRoot = null;
                    }
                }

                return _languageRoot;
            }
        }

        private static string GetNumberedKey(string key, int number) => number > 0 ? key + number : key;

        /// <summary>
        /// Язык, для которого есть файл
        /// </summary>
        public class LangItem : Mvvm.ObservableObject
        {
            /// <summary>
            /// Создает элемент языка
            /// </summary>
            /// <param name="name">Имя языка</param>
            public LangItem(string name)
            {
                Name = name;
                UpdateDisplayName();
            }

            /// <summary>
            /// Имя языка (например, "ru-RU")
            /// </summary>
            public string Name { get; }

            /// <summary>
            /// Название языка на текущем языке: элемент узла API с ключом - именем языка. Если его нет -
            /// имя языка
            /// </summary>
            public string DisplayName { get; private set; }

            /// <summary>
            /// Перечитать название языка после смены текущего языка
            /// </summary>
            public void UpdateDisplayName()
            {
                var item = FindItem(ApiNodeName, Name);
                DisplayName = string.IsNullOrEmpty(item) ? Name : item;
                OnPropertyChanged(nameof(DisplayName));
            }

            /// <inheritdoc />
            public override string ToString() => Name;
        }
    }
}
