namespace mprExportToExcel;

using System.Collections.ObjectModel;
using System.Windows.Input;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Services;
using ModPlusStyle.Controls.Dialogs;
using mprExportToExcel.Enum;
using mprExportToExcel.Model;
using mprExportToExcel.UI;

/// <summary>
/// Context of the main window: the schedules of the active document, their search and check, the sets of schedules
/// and the export settings (both kept in the user's settings of the plugin) and the export
/// </summary>
public class MainContext : ObservableObject
{
    private readonly MainWindow _window;
    private readonly UIApplication _uiApplication;
    private readonly UserSettingsService _userSettingsService = new UserSettingsService(ModPlusConnector.Instance.Name);
    private string _searchText;

    /// <summary>
    /// Initializes a new instance of the <see cref="MainContext"/> class.
    /// </summary>
    /// <param name="window">Main window</param>
    /// <param name="uiApplication">Revit</param>
    public MainContext(MainWindow window, UIApplication uiApplication)
    {
        _window = window;
        _uiApplication = uiApplication;
        var doc = uiApplication.ActiveUIDocument.Document;
        Schedules = new ObservableCollection<ScheduleWrapper>(new FilteredElementCollector(doc)
            .OfClass(typeof(ViewSchedule))
            .Cast<ViewSchedule>()
            .Where(s => !s.IsTemplate && !s.IsTitleblockRevisionSchedule && !s.IsInternalKeynoteSchedule)
            .Select(s => new ScheduleWrapper(s))
            .OrderBy(s => s.Name));
        foreach (var schedule in Schedules)
            schedule.PropertyChanged += (_, e) => OnPropertyChanged(nameof(CanExport));

        SetStorage = _userSettingsService.Get<SetStorage>();
        SetStorage.MainWindow = window;
        SetStorage.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(Model.SetStorage.CurrentSet))
                ApplyCurrentSet();
        };
        SettingsStorage = _userSettingsService.Get<SettingsStorage>();
        SettingsStorage.MainWindow = window;
        SettingsStorage.SelectedSettings = SettingsStorage.AllSettings.FirstOrDefault(s => s.Id == SettingsStorage.SelectedSettingsId)
                                           ?? SettingsStorage.AllSettings.FirstOrDefault();
        SettingsStorage.CheckCanExportEvent += (_, _) => OnPropertyChanged(nameof(CanExport));
    }

    /// <summary>
    /// Schedules of the document by name
    /// </summary>
    public ObservableCollection<ScheduleWrapper> Schedules { get; }

    /// <summary>
    /// Sets of schedules
    /// </summary>
    public SetStorage SetStorage { get; }

    /// <summary>
    /// Export settings
    /// </summary>
    public SettingsStorage SettingsStorage { get; }

    /// <summary>
    /// Search: the schedules whose names hold the text are shown
    /// </summary>
    public string SearchText
    {
        get => _searchText;
        set
        {
            if (_searchText == value)
                return;
            _searchText = value;
            OnPropertyChanged(nameof(SearchText));
            var upper = value?.Trim().ToUpper();
            foreach (var schedule in Schedules)
                schedule.IsVisible = string.IsNullOrEmpty(upper) || schedule.NameUpper.Contains(upper);
        }
    }

    /// <summary>
    /// Export is possible: settings with an existing folder (and a file name for one file) and a checked schedule
    /// </summary>
    public bool CanExport =>
        SettingsStorage.SelectedSettings is { } settings &&
        Directory.Exists(settings.ExportPath) &&
        (settings.IsSeparate || !string.IsNullOrWhiteSpace(settings.FileName)) &&
        Schedules.Any(s => s.IsChecked);

    /// <summary>
    /// Check (true) or uncheck (false) the shown schedules
    /// </summary>
    public ICommand CheckVisibleCommand => new RelayCommand<bool>(isChecked =>
    {
        foreach (var schedule in Schedules.Where(s => s.IsVisible))
            schedule.IsChecked = isChecked;
    });

    /// <summary>
    /// Save the checked schedules as a new set
    /// </summary>
    public ICommand SaveAsNewSetCommand => new RelayCommand(() => SetStorage.SaveAsNewSet(CheckedNames()));

    /// <summary>
    /// Put the checked schedules into the current set
    /// </summary>
    public ICommand UpdateCurrentSetCommand => new RelayCommand(() => SetStorage.SetScheduleNames(CheckedNames()), _ => SetStorage.CurrentSet != null);

    /// <summary>
    /// Export the checked schedules
    /// </summary>
    public ICommand ExportCommand => new RelayCommand(() => SafeExecute.Execute(() =>
    {
        var options = new ExportOptions(Schedules.Where(s => s.IsChecked).ToList(), SettingsStorage.SelectedSettings);
        var files = new ScheduleExportService(_uiApplication.ActiveUIDocument.Document).Export(options, AskWhenFileExists);
        if (files.Count > 0)
            _window.ShowNotification(Language.GetCommonItem("saved"));
    }), _ => CanExport);

    /// <summary>
    /// Keep the sets and settings (when the window closes)
    /// </summary>
    public void Save()
    {
        _userSettingsService.Set(SetStorage);
        _userSettingsService.Set(SettingsStorage);
    }

    private IEnumerable<string> CheckedNames() => Schedules.Where(s => s.IsChecked).Select(s => s.Name).ToList();

    private void ApplyCurrentSet()
    {
        if (SetStorage.CurrentSet == null)
            return;
        foreach (var schedule in Schedules)
            schedule.IsChecked = SetStorage.CurrentSet.ScheduleNames.Contains(schedule.Name);
    }

    private ReturnValue AskWhenFileExists(FileInfo fileInfo)
    {
        // "Rewrite" overwrites the file, "add" writes beside it under a free name, closing the dialog stops
        var result = DialogManager.ShowMessageAsync(
            _window,
            fileInfo.FullName,
            null,
            MessageDialogStyle.AffirmativeAndNegative,
            new MetroDialogSettings
            {
                AffirmativeButtonText = "Rewrite",
                NegativeButtonText = "Add"
            }).Result;
        return result switch
        {
            MessageDialogResult.Affirmative => ReturnValue.Rewrite,
            MessageDialogResult.Negative => ReturnValue.Add,
            _ => ReturnValue.Abort
        };
    }
}
