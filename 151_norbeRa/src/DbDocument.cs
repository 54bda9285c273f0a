namespace norbeRa
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using ModPlusAPI;

    /// <summary>
    /// Документ базы данных (стандарт) с таблицей элементов. Файл документа:
    /// &lt;Document Id="1" DocumentType="ГОСТ" DocumentNumber="8509-93" DocumentName="..." Symbols="b;t"&gt;
    /// &lt;Item Prop1="50x5" Prop2="5"/&gt;...&lt;/Document&gt;; свойство PropN элемента - значение N-го символа
    /// </summary>
    public class DbDocument
    {
        /// <summary>
        /// Каталог базы данных изделий: в нем папка каждого раздела с файлами документов
        /// </summary>
        public static string DataBaseDirectory => Path.Combine(Constants.CurrentDirectory, "Data");

        /// <summary>
        /// Идентификатор документа в разделе
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Имя раздела базы данных
        /// </summary>
        public string DataBaseName { get; set; }

        /// <summary>
        /// Тип документа (ГОСТ, СТО, ТУ...)
        /// </summary>
        public string DocumentType { get; set; }

        /// <summary>
        /// Номер документа
        /// </summary>
        public string DocumentNumber { get; set; }

        /// <summary>
        /// Название документа
        /// </summary>
        public string DocumentName { get; set; }

        /// <summary>
        /// Обозначения свойств элементов, по порядку свойств Prop1, Prop2...
        /// </summary>
        public List<string> Symbols { get; set; } = new List<string>();

        /// <summary>
        /// Количество свойств элементов
        /// </summary>
        public int SymbolCount => Symbols.Count;

        /// <summary>
        /// Таблица элементов: элементы Item со свойствами Prop1...PropN
        /// </summary>
        public XElement Items { get; set; }

        /// <summary>
        /// Документы раздела из файлов его папки, по порядку имен файлов; без папки - пустой список
        /// </summary>
        /// <param name="dataBaseName">Имя раздела</param>
        public static List<DbDocument> LoadAll(string dataBaseName)
        {
            var directory = Path.Combine(DataBaseDirectory, dataBaseName);
            if (!Directory.Exists(directory))
                return new List<DbDocument>();
            return Directory.GetFiles(directory, "*.xml")
                .OrderBy(f => f, System.StringComparer.Ordinal)
                .Select(f => FromXml(XElement.Load(f), dataBaseName))
                .ToList();
        }

        /// <summary>
        /// Документ из элемента XML
        /// </summary>
        public static DbDocument FromXml(XElement element, string dataBaseName)
        {
            return new DbDocument
            {
                Id = int.TryParse(element.Attribute("Id")?.Value, out var id) ? id : 0,
                DataBaseName = dataBaseName,
                DocumentType = element.Attribute("DocumentType")?.Value ?? string.Empty,
                DocumentNumber = element.Attribute("DocumentNumber")?.Value ?? string.Empty,
                DocumentName = element.Attribute("DocumentName")?.Value ?? string.Empty,
                Symbols = (element.Attribute("Symbols")?.Value ?? string.Empty)
                    .Split(new[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries).ToList(),
                Items = element
            };
        }
    }
}
