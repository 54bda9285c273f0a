/*
 * Observable base for filter entries shown in the UI. The name constructor describes an item found
 * in the current document: visible, disabled and present. The parameterless constructor, which
 * XmlSerializer needs, starts an item as saved, visible and absent from the document. Only Name
 * and IsEnabled are serialized. The other flags are runtime state that raise change notifications.
 * Changing IsEnabled also marks the item saved.
 */
namespace mpDimByLine.models
{
    using System.Xml.Serialization;
    using ModPlusAPI;
    using ModPlusAPI.Mvvm;

    /// <summary>
    /// Элемент для фильтрации
    /// </summary>
    public class FilterItem : ObservableObject, IWindowData
    {
        /// <summary>Инициализирует новый экземпляр класса FilterItem</summary>
        public FilterItem(string name)
        {
            Name = name;
            IsVisible = true;
            IsEnabled = false;
            ExistsInCurrentDocument = true;
        }

        /// <summary>Элемент для фильтрации</summary>
        public FilterItem()
        {
            // IsSaved is set here but not in the name constructor, so deserialized items start
            // saved and items built from the document do not.
            IsSaved = true;
            IsVisible = true;
            ExistsInCurrentDocument = false;
        }

        private bool _isVisible;

        /// <summary>Видимость элемента ун опке фильтра</summary>
        [XmlIgnore]
        public bool IsVisible
        {
            // This setter notifies even when the value is unchanged, unlike the other flags.
            get => _isVisible;
            set
            {
                _isVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>Имя</summary>
        public string Name { get; set; }

        private bool _isEnabled;

        /// <summary>Признак что цвет включен</summary>
        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                if (_isEnabled == value)
                {
                    return;
                }

                _isEnabled = value;
                // Toggling the filter marks the item saved, so any change to IsEnabled leaves
                // IsSaved true.
                IsSaved = true;
                OnPropertyChanged();
            }
        }

        private bool _isSaved;

        /// <summary>Сохранено ли?</summary>
        [XmlIgnore]
        public bool IsSaved
        {
            get => _isSaved;
            set
            {
                if (_isSaved == value)
                {
                    return;
                }

                _isSaved = value;
                OnPropertyChanged();
            }
        }

        private bool _existsInCurrentDocument;

        /// <summary>Есть в текущем документе</summary>
        [XmlIgnore]
        public bool ExistsInCurrentDocument
        {
            get => _existsInCurrentDocument;
            set
            {
                if (_existsInCurrentDocument == value)
                {
                    return;
                }

                _existsInCurrentDocument = value;
                OnPropertyChanged();
            }
        }

        /// <summary>Create copy of FilterItem (new instance, not reference)</summary>
        /// <returns>Clone of FilterItem</returns>
        public virtual FilterItem Clone()
        {
            // The clone's IsSaved follows IsEnabled: when IsEnabled is true, the setter sets
            // IsSaved to true, and when it is false, IsSaved stays false.
            return new FilterItem(Name) { IsEnabled = IsEnabled, ExistsInCurrentDocument = ExistsInCurrentDocument };
        }
    }
}
