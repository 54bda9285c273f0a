/*
 * Holds one specification row: its sheet number, its note and a name tracked against the name
 * first read from a drawing. The setters skip equal values and re-raise IsNameChanged so bindings
 * refresh. The flag is true only when the row has both an object id and a document. Both are
 * XML-ignored, so rows that are deserialized or added by hand never report a change.
 */
using System.Xml.Serialization;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using ModPlusAPI.Mvvm;

namespace mpTotals.Models
{
    /// <summary>
    /// Спецификация
    /// </summary>
    public class Specification : ObservableObject
    {
        private string _specificationName;
        private string _originalSpecificationName;

        /// <summary>
        /// Обозначение
        /// </summary>
        public string SheetNumber { get; set; }

        /// <summary>
        /// Наименование (начальное)
        /// </summary>
        public string OriginalSpecificationName
        {
            get => _originalSpecificationName;

            set
            {
                // Unlike the id and the document, the original name has no XmlIgnore, so it is
                // written and read back with the row.
                if (_originalSpecificationName == value)
                    return;
                _originalSpecificationName = value;
                OnPropertyChanged("OriginalSpecificationName");
                OnPropertyChanged("IsNameChanged");
            }
        }

        /// <summary>
        /// Наименование
        /// </summary>
        public string SpecificationName
        {
            get => _specificationName;

            set
            {
                if (_specificationName == value)
                    return;
                // Example: original Spec and new Spec 2 on a row with an id and a document make
                // IsNameChanged true.
                _specificationName = value;
                OnPropertyChanged("SpecificationName");
                OnPropertyChanged("IsNameChanged");
            }
        }

        /// <summary>
        /// Значение наименования изменилось
        /// </summary>
        public bool IsNameChanged => 
            ObjectId.HasValue && Document != null && SpecificationName != OriginalSpecificationName;

        /// <summary>
        /// Примечание
        /// </summary>
        public string SpecificationNote { get; set; }

        /// <summary>
        /// Идентификатор объекта
        /// </summary>
        [XmlIgnore]
        public ObjectId? ObjectId { get; set; }

        /// <summary>
        /// Чертеж
        /// </summary>
        [XmlIgnore]
        public Document Document { get; set; }
    }
}
