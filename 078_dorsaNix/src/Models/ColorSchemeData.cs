using System.Collections.Generic;
using Autodesk.Revit.DB;
using dorsaNix.Enums;

namespace dorsaNix.Models
{
    /// <summary>Класс описывающий параметры схемы цвета на основе значения параметра ключа</summary>
    public class ColorSchemeData
    {
        /// <summary>Gets or sets scheme name</summary>
        public string Name { get; set; }

        /// <summary>Gets or sets scheme title</summary>
        public string Title { get; set; }

        /// <summary>Gets or sets parameter name</summary>
        public ParameterKeyName ParameterKeyName { get; set; }

        /// <summary>Gets or sets storage type</summary>
        public StorageType StorageType { get; set; }

        /// <summary>Gets or sets entries</summary>
        public List<ColorSchemeEntryData> Entries { get; set; }
    }
}
