/*
 * One named export configuration: target folder, file name and prefix, whether schedules go to
 * separate files, and the header/footer and format flags. Every setter returns early when the
 * value is unchanged and otherwise raises PropertyChanged with the property name. SettingsStorage
 * listens to those notifications.
 */
namespace mprExportToExcel.Model;

using ModPlusAPI.Mvvm;

/// <summary>
/// Настройки экспорта
/// </summary>
public class GeneralSettings : ObservableObject
{
    private string _exportPath = string.Empty;
    private bool _isSeparate;
    private string _fileName = string.Empty;
    private string _fileNamePrefix = string.Empty;
    private bool _includeHeaderAndFooter;
    private bool _saveFormat;
    /// <summary>
    /// Has no initializer, so Name is null until it is set.
    /// </summary>
    private string _name;

    public GeneralSettings()
    {
        // A fresh Guid for each instance; the public setter lets a stored value replace it.
        // SettingsStorage copies it into SelectedSettingsId when this instance is selected.
        Id = Guid.NewGuid();
    }

    public Guid Id { get; set; }

    public string Name
    {
        get => _name;
        set
        {
            // Skipping equal values keeps PropertyChanged from firing on repeated assignments;
            // strings here are compared by value.
            if (_name == value)
                return;
            _name = value;
            OnPropertyChanged(nameof(Name));
        }
    }

    /// <summary>
    /// Путь экспорта
    /// </summary>
    public string ExportPath
    {
        get => _exportPath;
        set
        {
            // A change here raises SettingsStorage.CheckCanExportEvent, as changes to IsSeparate
            // and FileName do; the other properties do not.
            if (_exportPath == value)
                return;
            _exportPath = value;
            OnPropertyChanged(nameof(ExportPath));
        }
    }

    /// <summary>
    /// Создавать отдельные файлы для спецификаций или объединить в один файл.
    /// </summary>
    public bool IsSeparate
    {
        get => _isSeparate;
        set
        {
            if (_isSeparate == value)
                return;
            _isSeparate = value;
            OnPropertyChanged(nameof(IsSeparate));
        }
    }

    /// <summary>
    /// Имя файла
    /// </summary>
    public string FileName
    {
        get => _fileName;
        set
        {
            if (_fileName == value)
                return;
            _fileName = value;
            OnPropertyChanged(nameof(FileName));
        }
    }

    /// <summary>
    /// Префикс имени файла
    /// </summary>
    public string FileNamePrefix
    {
        get => _fileNamePrefix;
        set
        {
            if (_fileNamePrefix == value)
                return;
            _fileNamePrefix = value;
            OnPropertyChanged(nameof(FileNamePrefix));
        }
    }
    
    /// <summary>
    /// Gets or sets a value indicating whether include header and footer in export.
    /// </summary>
    public bool IncludeHeaderAndFooter
    {
        get => _includeHeaderAndFooter;
        set
        {
            if (_includeHeaderAndFooter == value) return;
            _includeHeaderAndFooter = value;
            OnPropertyChanged(nameof(IncludeHeaderAndFooter));
        }
    }

    /// <summary>
    /// Сохранить формат
    /// </summary>
    public bool SaveFormat
    {
        get => _saveFormat;
        set
        {
            if (_saveFormat == value) return;
            _saveFormat = value;
            OnPropertyChanged(nameof(SaveFormat));
        }
    }
}
