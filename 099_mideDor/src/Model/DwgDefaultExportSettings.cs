/*
 * Holds the default DWG export options, exporting views as external references and the target file
 * format, as notifying properties for a settings view. Each setter skips unchanged values so no
 * event fires for them, and Clone yields a separate copy for editing.
 */
using ModPlusAPI.Abstractions;
using ModPlusAPI.Mvvm;
using mideDor.Enum;

namespace mideDor.Model
{
    /// <summary> Файл DWG. Настройки по умолчанию </summary>
#pragma warning disable CS0618
    public class DwgDefaultExportSettings : ObservableObject, ICloneable<DwgDefaultExportSettings>
#pragma warning restore CS0618
    {
        private bool _exportViewsAsExternalReferences;
        private DwgFileFormat _fileFormat = DwgFileFormat.A2018;
        
        /// <summary> Экспортировать виды как внешние ссылки </summary>
        public bool ExportViewsAsExternalReferences
        {
            get => _exportViewsAsExternalReferences;
            set
            {
                if (_exportViewsAsExternalReferences == value) 
                    return;
                _exportViewsAsExternalReferences = value;
                OnPropertyChanged();
            }
        }
        
        /// <summary> Тип формата файла </summary>
        public DwgFileFormat FileFormat
        {
            get => _fileFormat; 
            set
            {
                if (_fileFormat == value) 
                    return;
                _fileFormat = value;
                OnPropertyChanged();
            }
        }
        
        /// <inheritdoc />
        public DwgDefaultExportSettings Clone()
        {
            // MemberwiseClone copies both field values, so later assignments on the copy leave the
            // original untouched.
            return (DwgDefaultExportSettings)MemberwiseClone();
        }
    }
}
