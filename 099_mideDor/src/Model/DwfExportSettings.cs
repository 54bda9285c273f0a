/*
 * Holds the options for exporting sheets to DWF as bindable properties that raise change
 * notifications, so a settings view can bind to them directly. Each setter returns early when the
 * value is unchanged, so assigning the same value raises no event. UseStandardFormat and
 * DontUseStandardFormat are kept as exact opposites: setting either one writes the other's backing
 * field and announces both. Clone gives a separate settings copy for editing.
 */
using System;
using System.Xml.Serialization;
using ModPlusAPI.Abstractions;
using mideDor.Enum;
using ModPlusAPI.Mvvm;

namespace mideDor.Model
{
    /// <summary> Класс, описывающий настройки вывода dwf-файлов </summary>
#pragma warning disable CS0618
    public class DwfExportSettings : ObservableObject, ICloneable<DwfExportSettings>
#pragma warning restore CS0618
    {
        /// <summary>
        /// Areas are not exported by default, while object data and textures are.
        /// </summary>
        private bool _exportingAreas;
        private bool _exportObjectData = true;
        private bool _exportTexture = true;
        /// <summary>
        /// Starts true while _dontUseStandardFormat starts false, so a new instance already has the
        /// two flags opposite.
        /// </summary>
        private bool _useStandardFormat = true;
        /// <summary>Экспортировать области</summary>
        public bool ExportingAreas
        {
            get => _exportingAreas;
            set
            {
                if (value == _exportingAreas)
                    return;
                _exportingAreas = value;
                OnPropertyChanged();
            } 
        }

        /// <summary> Следует ли экспортировать данные объектов на видах </summary>
        public bool ExportObjectData
        {
            get => _exportObjectData; 
            set
            {
                if (value == _exportObjectData) 
                    return;
                _exportObjectData = value;
                OnPropertyChanged();
            }
        }

        /// <summary> Exports images instead of all data as vector data. </summary>
        public bool ExportTexture
        {
            get => _exportTexture; 
            set
            {
                if (value == _exportTexture) 
                    return;
                _exportTexture = value;
                OnPropertyChanged();
            }
        }

        /// <summary>Стандартный формат (вывод в dwf6 с настройками экспорта)</summary>
        public bool UseStandardFormat
        {
            get => _useStandardFormat; 
            set
            {
                if (_useStandardFormat == value) 
                    return;
                _useStandardFormat = value;
                OnPropertyChanged();
                // Writing the paired field directly, not through its property, keeps the two
                // setters from calling each other; the only extra work needed is the inverse flag
                // and its notification.
                _dontUseStandardFormat = !value;
                OnPropertyChanged(nameof(DontUseStandardFormat));
            }
        }

        private bool _dontUseStandardFormat;
        /// <summary>Не использовать стандартный формат (вывод с настройками представлений в проекте)</summary>
        [XmlIgnore]
        public bool DontUseStandardFormat
        {
            get => _dontUseStandardFormat;
            set
            {
                if (_dontUseStandardFormat == value) 
                    return;
                _dontUseStandardFormat = value;
                OnPropertyChanged();
                _useStandardFormat = !value;
                OnPropertyChanged(nameof(UseStandardFormat));
            }
        }

        private DwfImageQuality _imageQuality = DwfImageQuality.Low;
        /// <summary>Качество растровых изображений</summary>
        public DwfImageQuality ImageQuality
        {
            get => _imageQuality; 
            set
            {
                if (value == _imageQuality) 
                    return;
                _imageQuality = value;
                OnPropertyChanged();
            }
        }

        private bool _mergedViews;
        /// <summary>Совместить в один файл</summary>
        public bool MergedViews
        {
            get => _mergedViews; 
            set
            {
                if (value == _mergedViews) 
                    return;
                _mergedViews = value;
                OnPropertyChanged();
            }
        }

        private bool _stopOnError;
        
        /// <summary>Прерывать пакетный экспорт при возникновении ошибки</summary>
        public bool StopOnError
        {
            get => _stopOnError; 
            set
            {
                if (value == _stopOnError) 
                    return;
                _stopOnError = value;
                OnPropertyChanged();
            }
        }
        
        /// <inheritdoc />
        public DwfExportSettings Clone()
        {
            // MemberwiseClone copies every field value into a new object, so assigning the copy's
            // flags and quality leaves the original unchanged.
            return (DwfExportSettings)MemberwiseClone();
        }
    }
}
