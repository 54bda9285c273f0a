namespace ModPlusAPI.Services
{
    using System;
    using System.Collections.Concurrent;
    using System.IO;
    using System.Xml;
    using System.Xml.Linq;
    using System.Xml.Serialization;
    using Exceptions;

    /// <summary>
    /// Настройки плагина в XML файле: по умолчанию файл <c>{имя плагина}.xml</c> в папке данных
    /// пользователя. Каждое значение хранится элементом с именем ключа под корнем файла
    /// (<see cref="XmlSerializer"/>, корневой элемент значения - ключ)
    /// </summary>
    public class UserSettingsService
    {
        private const string RootName = "Settings";

        private static readonly ConcurrentDictionary<(Type, string), XmlSerializer> Serializers =
            new ConcurrentDictionary<(Type, string), XmlSerializer>();

        private static readonly object SyncRoot = new object();

        /// <summary>
        /// Создает сервис настроек плагина
        /// </summary>
        /// <param name="pluginName">Имя плагина</param>
        public UserSettingsService(string pluginName)
        {
            PluginName = pluginName;
        }

        /// <summary>
        /// Создает сервис настроек, файл которых лежит в подпапке папки данных пользователя
        /// </summary>
        /// <param name="pluginName">Имя плагина (имя файла настроек)</param>
        /// <param name="subDirectory">Подпапка папки данных пользователя</param>
        public UserSettingsService(string pluginName, string subDirectory)
            : this(pluginName)
        {
            SubDirectory = subDirectory;
        }

        /// <summary>
        /// Имя плагина
        /// </summary>
        public string PluginName { get; }

        /// <summary>
        /// Подпапка папки данных пользователя, в которой лежит файл настроек (null - сама папка)
        /// </summary>
        public string SubDirectory { get; }

        /// <summary>
        /// Файл настроек плагина в папке данных пользователя
        /// </summary>
        public string FileName => Path.Combine(Constants.UserDataDirectory, SubDirectory ?? string.Empty, PluginName + ".xml");

        /// <summary>
        /// Значение из файла настроек плагина. Если его нет - новый экземпляр типа (для типов с
        /// конструктором без параметров) или значение по умолчанию
        /// </summary>
        /// <param name="key">Ключ. По умолчанию - имя типа</param>
        public T Get<T>(string key = null) => GetFromFile<T>(FileName, key);

        /// <summary>
        /// Записать значение в файл настроек плагина
        /// </summary>
        /// <param name="value">Значение</param>
        /// <param name="key">Ключ. По умолчанию - имя типа</param>
        public void Set<T>(T value, string key = null) => SetToFile(FileName, value, key);

        /// <summary>
        /// Значение из указанного файла. Если файла или ключа нет - как в <see cref="Get{T}"/>
        /// </summary>
        /// <param name="fileName">Полный путь к файлу</param>
        /// <param name="key">Ключ. По умолчанию - имя типа</param>
        public T GetFromFile<T>(string fileName, string key = null)
        {
            return TryGetFromFile<T>(fileName, key, out var value) ? value : CreateDefault<T>();
        }

        /// <summary>
        /// Попытка прочитать значение из указанного файла
        /// </summary>
        /// <param name="fileName">Полный путь к файлу</param>
        /// <param name="key">Ключ. По умолчанию - имя типа</param>
        /// <param name="value">Прочитанное значение</param>
        /// <returns>False, если файла или значения с таким ключом в нем нет</returns>
        /// <exception cref="UserException">Файл не является файлом настроек или значение не читается</exception>
        public bool TryGetFromFile<T>(string fileName, string key, out T value)
        {
            value = default;
            var element = Load(fileName)?.Element(GetElementName<T>(key));
            if (element == null)
                return false;

            try
            {
                using (var reader = element.CreateReader())
                {
                    value = (T)GetSerializer<T>(element.Name.LocalName).Deserialize(reader);
                    return true;
                }
            }
            catch (InvalidOperationException exception)
            {
                throw new UserException($"{fileName}: {exception.InnerException?.Message ?? exception.Message}");
            }
        }

        /// <summary>
        /// Записать значение в указанный файл. Другие значения файла сохраняются
        /// </summary>
        /// <param name="fileName">Полный путь к файлу</param>
        /// <param name="value">Значение</param>
        /// <param name="key">Ключ. По умолчанию - имя типа</param>
        public void SetToFile<T>(string fileName, T value, string key = null)
        {
            lock (SyncRoot)
            {
                var root = Load(fileName) ?? new XElement(RootName);
                var elementName = GetElementName<T>(key);
                root.Element(elementName)?.Remove();

                var document = new XDocument();
                using (var writer = document.CreateWriter())
                {
                    var namespaces = new XmlSerializerNamespaces();
                    namespaces.Add(string.Empty, string.Empty);
                    GetSerializer<T>(elementName).Serialize(writer, value, namespaces);
                }

                root.Add(document.Root);
                var directory = Path.GetDirectoryName(fileName);
                if (!string.IsNullOrEmpty(directory))
                    Directory.CreateDirectory(directory);
                root.Save(fileName);
            }
        }

        private static XElement Load(string fileName)
        {
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
                return null;

            try
            {
                lock (SyncRoot)
                {
                    return XElement.Load(fileName);
                }
            }
            catch (XmlException exception)
            {
                throw new UserException($"{fileName}: {exception.Message}");
            }
        }

        private static string GetElementName<T>(string key) =>
            XmlConvert.EncodeLocalName(string.IsNullOrEmpty(key) ? typeof(T).Name : key);

        /// <summary>
        /// Serializers with a root override are cached: each new one builds a new assembly.
        /// </summary>
        private static XmlSerializer GetSerializer<T>(string elementName) =>
            Serializers.GetOrAdd((typeof(T), elementName), k => new XmlSerializer(k.Item1, new XmlRootAttribute(k.Item2)));

        private static T CreateDefault<T>()
        {
            var type = typeof(T);
            if (type.IsValueType || type == typeof(string) || type.IsAbstract || type.GetConstructor(Type.EmptyTypes) == null)
                return default;
            return (T)Activator.CreateInstance(type);
        }
    }
}
