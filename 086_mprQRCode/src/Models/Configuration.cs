/*
 * Holds the user's QR-code settings as a change-notifying model: each setter returns early when
 * the value is unchanged and otherwise raises OnPropertyChanged from the base class. The live
 * ParameterInfo selections are marked XmlIgnore, so XML serialization keeps only their names and
 * instance flags. The ParameterInfo setters copy those names and flags over whenever a non-null
 * parameter is chosen. Clone builds a new object from the persisted values and a cloned element
 * filter, leaving the live parameter selections unset in the copy.
 */
using System.Xml.Serialization;
using RenbeRia.Utils;
using ModPlusAPI.Models;

namespace mprQRCode.Models
{
    /// <summary>
    /// Конфигурация
    /// </summary>
    public class Configuration : BaseConfiguration, ModPlusAPI.Abstractions.ICloneable<Configuration>
    {
        /// <summary>
        /// Live selections exist only in memory; after deserialization they stay null until set
        /// again, while the name and flag fields keep what was saved.
        /// </summary>
        private ParameterInfo _imageParameter;
        private ParameterInfo _urlParameter;
        private string _imageParameterName;
        private string _urlParameterName;
        private bool _isInstanceImageParameter;
        private bool _isInstanceUrlParameter;
        /// <summary>
        /// Initial values hold for a fresh instance and stay in place when deserialized data omits
        /// the property.
        /// </summary>
        private int _pixelsPerModule = 10;
        private bool _skipExistingImages = true;
        private ElementApplyFilter _elementApplyFilter = new ElementApplyFilter();

        /// <summary>
        /// Фильтр элементов
        /// </summary>
        public ElementApplyFilter ElementApplyFilter
        {
            get => _elementApplyFilter;
            set
            {
                // Compares by reference, so assigning a different filter object with equal
                // contents still replaces it and raises a notification.
                if (ReferenceEquals(_elementApplyFilter, value))
                    return;

                _elementApplyFilter = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Выбранный параметр для записи изображения
        /// </summary>
        [XmlIgnore]
        public ParameterInfo ImageParameter
        {
            get => _imageParameter;
            set
            {
                // ParameterInfo declares no Equals override, so this is effectively a reference
                // check: re-selecting the same object changes nothing and raises nothing.
                if (Equals(_imageParameter, value))
                    return;

                _imageParameter = value;
                // Assigning null clears the selection but keeps ImageParameterName and
                // IsInstanceImageParameter, so the saved choice survives. A non-null value updates
                // both first, and each raises its own notification before this property's.
                if (value != null)
                {
                    ImageParameterName = value.Name;
                    IsInstanceImageParameter = value.IsInstanceParameter;
                }

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Имя параметра для записи изображений
        /// </summary>
        public string ImageParameterName
        {
            get => _imageParameterName;
            set
            {
                if (_imageParameterName == value)
                    return;

                _imageParameterName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Выбранный параметр для записи ссылки
        /// </summary>
        [XmlIgnore]
        public ParameterInfo UrlParameter
        {
            get => _urlParameter;
            set
            {
                if (Equals(_urlParameter, value))
                    return;

                _urlParameter = value;
                // Same rule as ImageParameter: null keeps the stored name and flag, while a
                // parameter overwrites both.
                if (value != null)
                {
                    UrlParameterName = value.Name;
                    IsInstanceUrlParameter = value.IsInstanceParameter;
                }
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Имя параметра для записи ссылки
        /// </summary>
        public string UrlParameterName
        {
            get => _urlParameterName;
            set
            {
                if (_urlParameterName == value)
                    return;

                _urlParameterName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Параметр для записи изображения - параметр экземпляра?
        /// </summary>
        public bool IsInstanceImageParameter
        {
            get => _isInstanceImageParameter;
            set
            {
                if (_isInstanceImageParameter == value)
                    return;

                _isInstanceImageParameter = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Параметр для записи ссылки - параметр экземпляра?
        /// </summary>
        public bool IsInstanceUrlParameter
        {
            get => _isInstanceUrlParameter;
            set
            {
                if (_isInstanceUrlParameter == value)
                    return;

                _isInstanceUrlParameter = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Размер модуля QR-кода в пикселях
        /// </summary>
        public int PixelsPerModule
        {
            get => _pixelsPerModule;
            set
            {
                if (_pixelsPerModule == value)
                    return;

                _pixelsPerModule = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Пропускать элементы с существующими изображениями вместо их перезаписи
        /// </summary>
        public bool SkipExistingImages
        {
            get => _skipExistingImages;
            set
            {
                if (_skipExistingImages == value)
                    return;

                _skipExistingImages = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Получить клон текущего объекта конфигурации
        /// </summary>
        public Configuration Clone()
        {
            // Only persisted values are copied, so ImageParameter and UrlParameter start null in
            // the clone. The filter goes through its own Clone rather than being shared by
            // reference, which requires ElementApplyFilter to be non-null here.
            return new Configuration
            {
                Name = Name, Description = Description,
                ImageParameterName = ImageParameterName,
                UrlParameterName = UrlParameterName,
                IsInstanceImageParameter = IsInstanceImageParameter,
                IsInstanceUrlParameter = IsInstanceUrlParameter,
                PixelsPerModule = PixelsPerModule,
                SkipExistingImages = SkipExistingImages,
                ElementApplyFilter = ElementApplyFilter.Clone()
            };
        }
    }
}
