/*
 * Base filter entry with a name and flags for whether it is chosen, shown, found in the current
 * drawing and stored to file. The flags raise change notifications for the window. Only Name and
 * IsEnabled are written to XML; the other flags are runtime state.
 */
using System.Diagnostics;
using System.Xml.Serialization;

namespace solnoriaDimByLine.models
{
    /// <summary>
    /// Фильтр
    /// </summary>
    public class FilterItem : ModPlusAPI.Mvvm.ObservableObject, IWindowData
    {
        /// <summary>
        /// Инициализирует новый экземпляр
        /// </summary>
        public FilterItem(string name)
        {
            // Items made by name start as present in the current drawing but not chosen.
            Name = name;
            IsVisible = true;
            IsEnabled = false;
            ExistsInCurrentDocument = true;
        }

        /// <summary>
        /// Инициализирует новый экземпляр
        /// </summary>
        public FilterItem()
        {
            // Items made without a name, as XmlSerializer creates them, start as saved and not
            // found in the drawing.
            IsSaved = true;
            IsVisible = true;
            ExistsInCurrentDocument = false;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _isVisible;

        [XmlIgnore]
        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                // Unlike the other flags, this setter raises a notification even when the value
                // does not change.
                _isVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Наименование
        /// </summary>
        public string Name { get; set; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _isEnabled;

        /// <summary>
        /// Признак, что выбрано для фильтрации
        /// </summary>
        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                if (_isEnabled == value)
                    return;

                // Choosing or clearing an item marks it to be written to file.
                _isEnabled = value;
                IsSaved = true;
                OnPropertyChanged();
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _isSaved;

        /// <summary>
        /// Признак записи в файл
        /// </summary>
        [XmlIgnore]
        public bool IsSaved
        {
            get => _isSaved;
            set
            {
                if (_isSaved == value)
                    return;

                _isSaved = value;
                OnPropertyChanged();
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _existsInCurrentDocument;

        /// <summary>
        /// Признак, что элемент найден в текущем документе
        /// </summary>
        [XmlIgnore]
        public bool ExistsInCurrentDocument
        {
            get => _existsInCurrentDocument;
            set
            {
                if (_existsInCurrentDocument == value)
                    return;

                _existsInCurrentDocument = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Создать полную копию объекта
        /// </summary>
        public virtual FilterItem Clone()
        {
            // The name constructor leaves IsSaved false and IsVisible true. Setting IsEnabled to
            // true then sets IsSaved, so the copy is marked saved only when it is enabled.
            // IsVisible is not copied.
            return new FilterItem(Name)
            {
                IsEnabled = IsEnabled,
                ExistsInCurrentDocument = ExistsInCurrentDocument
            };
        }
    }
}
