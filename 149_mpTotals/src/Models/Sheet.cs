/*
 * Holds one sheet row for the totals lists and tracks its number and name against the values first
 * read from a drawing, so that edits can be flagged. Each setter skips equal values and also
 * raises the derived change flags, which keeps bindings in step. A change is reported only for
 * rows tied to an object id and a document. Those two and the originals are XML-ignored, so rows
 * loaded from XML or added by hand report no change.
 */
using System.Xml.Serialization;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using ModPlusAPI.Mvvm;

namespace mpTotals.Models
{
    /// <summary>
    /// Лист
    /// </summary>
    public class Sheet : ObservableObject
    {
        private string _sheetNumber;
        private string _sheetName;
        private string _originalSheetNumber;
        private string _originalSheetName;

        /// <summary>
        /// Обозначение (начальное)
        /// </summary>
        [XmlIgnore]
        public string OriginalSheetNumber
        {
            get => _originalSheetNumber;

            set
            {
                // Equal values return early, so no notifications fire. A new value also re-raises
                // IsChangedSheetNumber and IsAnyChange, which depend on it.
                if (_originalSheetNumber == value)
                    return;
                _originalSheetNumber = value;
                OnPropertyChanged("OriginalSheetNumber");
                OnPropertyChanged("IsChangedSheetNumber");
                OnPropertyChanged("IsAnyChange");
            }
        }

        /// <summary>
        /// Обозначение
        /// </summary>
        public string SheetNumber
        {
            get => _sheetNumber;

            set
            {
                if (_sheetNumber == value)
                    return;
                // Example: with original A-1, ObjectId and Document set, typing A-2 makes
                // IsChangedSheetNumber and IsAnyChange true; typing A-1 back makes both false
                // again.
                _sheetNumber = value;
                OnPropertyChanged("SheetNumber");
                OnPropertyChanged("IsChangedSheetNumber");
                OnPropertyChanged("IsAnyChange");
            }
        }

        /// <summary>
        /// Значение обозначения изменилось
        /// </summary>
        public bool IsChangedSheetNumber => 
            ObjectId.HasValue && Document != null && OriginalSheetNumber != SheetNumber;

        /// <summary>
        /// Наименование (начальное)
        /// </summary>
        [XmlIgnore]
        public string OriginalSheetName
        {
            get => _originalSheetName;

            set
            {
                // Same pattern as the number: this pair feeds IsChangedSheetName, and both pairs
                // feed IsAnyChange.
                if (_originalSheetName == value)
                    return;
                _originalSheetName = value;
                OnPropertyChanged("OriginalSheetName");
                OnPropertyChanged("IsChangedSheetName");
                OnPropertyChanged("IsAnyChange");
            }
        }

        /// <summary>
        /// Наименование
        /// </summary>
        public string SheetName
        {
            get => _sheetName;

            set
            {
                if (_sheetName == value)
                    return;
                // The comparison with the original is exact, so a difference only in case or
                // spaces still counts as a change.
                _sheetName = value;
                OnPropertyChanged("SheetName");
                OnPropertyChanged("IsChangedSheetName");
                OnPropertyChanged("IsAnyChange");
            }
        }

        /// <summary>
        /// Значение наименования изменилось
        /// </summary>
        public bool IsChangedSheetName => 
            ObjectId.HasValue && Document != null && OriginalSheetName != SheetName;

        /// <summary>
        /// Указывает, произошли ли найденные изменения
        /// </summary>
        public bool IsAnyChange => IsChangedSheetNumber || IsChangedSheetName;
        
        /// <summary>
        /// Примечание
        /// </summary>
        public string SheetNote { get; set; }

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
