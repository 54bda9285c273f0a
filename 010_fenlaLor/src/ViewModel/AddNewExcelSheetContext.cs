/*
 * Runs a dialog that picks an Excel workbook, a worksheet and a cell range, and decides whether
 * the table goes into a new drafting view, legend or schedule, or into an existing view. The
 * constructor reads the active Revit document to collect existing view names, the selectable
 * existing views (minus those in usedViews) and whether any legend can be duplicated. Setters the
 * user touches call Validate, which rebuilds Errors; the accept button is enabled only while
 * Errors is empty. SelectFileCommand creates the ExcelReader that SelectedSheetName later asks for
 * print areas and the used range. AcceptCommand sets Result and closes the window; callers then
 * read GetImportRange.
 */
namespace fenlaLor.ViewModel;

using Model.ExcelToView;
using Services;
using Enums;
using globalRevit = global::RenbeRia;
using RenbeRia;
using ModPlusAPI;
using ModPlusAPI.IO;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Windows;
using Autodesk.Revit.DB;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using MessageBox = ModPlusAPI.Windows.MessageBox;

/// <summary>
/// Контекст для окна добавления нового листа Excel
/// </summary>
public class AddNewExcelSheetContext : ObservableObject
{
    /// <summary>
    /// Checks only the shape of a cell or range: one to three letters plus one to seven digits,
    /// optionally a colon and a second such address, e.g. "A1" or "b2:AA100"; IsValidRange then
    /// checks Excel limits.
    /// </summary>
    private static readonly Regex RangeRegex = new(
        @"^([A-Za-z]{1,3}\d{1,7})(:[A-Za-z]{1,3}\d{1,7})?$",
        RegexOptions.Compiled);

    /// <summary>
    /// True when the document holds at least one legend that can be duplicated; set once in the
    /// constructor, and Validate refuses a new legend when it is false.
    /// </summary>
    private readonly bool _hasCopyableLegend;
    /// <summary>
    /// ImportRange has no backing field; it is read from and written to this user config store,
    /// with UsedArea as the default.
    /// </summary>
    private readonly UserConfigFileUtils _userConfigFileUtils;
    private string _errors;
    /// <summary>
    /// 0 means create a new view; any other value is treated as inserting into an existing view by
    /// the visibility property, AcceptCommand and Validate.
    /// </summary>
    private int _createOrUseExistView;
    private string _selectedSheetName;
    private string _selectedPrintArea;
    private string _customRange;
    /// <summary>
    /// Used range of the selected sheet, captured when the sheet is chosen; user edits to
    /// CustomRange do not change it, so GetImportRange still returns the sheet's real used range in
    /// UsedArea mode.
    /// </summary>
    private string _usedArea;
    private NewView _newView;
    private ExistView _existView;
    /// <summary>
    /// Stays null until a file is chosen, and GetExcelReader may also return null.
    /// </summary>
    private ExcelReader _excelReader;
    /// <summary>
    /// Names of every non-type view of each kind in the document, templates included; Validate
    /// compares new view names against them case-insensitively.
    /// </summary>
    private List<string> _existDraftingViewNames;
    private List<string> _existLegendNames;
    private List<string> _existScheduleNames;

    /// <summary>
    /// Инициализация нового экземпляра <see cref="AddNewExcelSheetContext"/>
    /// </summary>
    /// <param name="usedViews">Список уже использованных видов</param>
    /// <param name="isForReplaceSource">Является ли контекст используемым для замены исходного файла</param>
    public AddNewExcelSheetContext(List<ExistView> usedViews, bool isForReplaceSource)
    {
        _userConfigFileUtils = new UserConfigFileUtils(ModPlusConnector.Instance);
        IsForReplaceSource = isForReplaceSource;
        SheetNames = new ObservableCollection<string>();
        PrintAreas = new ObservableCollection<string>();
        _existDraftingViewNames = new List<string>();
        _existLegendNames = new List<string>();
        _existScheduleNames = new List<string>();
        // Fills the three name lists that Validate uses to detect a new view name that already
        // exists.
        FillExistViewNames();

        NewViews =
        [
            new NewView(AvailableViewType.DraftingView),
            new NewView(AvailableViewType.Legend),
            new NewView(AvailableViewType.Schedule)
        ];
        // Assigning through the property subscribes to the view's PropertyChanged and runs
        // Validate, so Errors is filled from the start, e.g. with the missing file message.
        NewView = NewViews.First();

        // Sorted by type display name, then by name with OrdinalStringComparer; views already
        // present in usedViews are left out.
        ExistViews = GetAllowableExistViews(usedViews)
            .OrderBy(v => v.ViewTypeDisplayName)
            .ThenBy(v => v.Name, new OrdinalStringComparer())
            .ToList();

        // Scans all non-type View elements for a legend that Revit allows to duplicate.
        _hasCopyableLegend = new FilteredElementCollector(globalRevit.ModPlus.UiApplication.ActiveUIDocument.Document)
            .WhereElementIsNotElementType()
            .OfClass(typeof(View)).OfType<View>()
            .Any(v => v.ViewType == ViewType.Legend &&
                      v.CanViewBeDuplicated(ViewDuplicateOption.Duplicate));
    }

    /// <summary>
    /// Результат окна диалога добавления нового листа Excel
    /// </summary>
    public AddingNewSheetWinResult Result { get; private set; } = AddingNewSheetWinResult.None;

    /// <summary>
    /// Является ли контекст используемым для замены исходного файла
    /// </summary>
    public bool IsForReplaceSource { get; }

    /// <summary>
    /// Заголовок для кнопки "ОК"
    /// </summary>
    public string AcceptButtonTitle => IsForReplaceSource
        ? Language.GetCommonItem("accept")
        : Language.GetCommonItem("insert");

    /// <summary>
    /// Ошибки
    /// </summary>
    public string Errors
    {
        get => _errors;
        set
        {
            // The equality guard prevents repeated notifications; IsEnableAcceptButton is also
            // raised because it is computed from Errors.
            if (_errors == value)
                return;
            _errors = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(IsEnableAcceptButton));
        }
    }

    /// <summary>
    /// Доступна ли кнопка "ОК"
    /// </summary>
    public bool IsEnableAcceptButton => string.IsNullOrEmpty(Errors);

    /// <summary>
    /// Создать новый * вид или использовать существующий (при использовании окна для вставки таблицы в существующий вид)
    /// </summary>
    public int CreateOrUseExistView
    {
        get => _createOrUseExistView;
        set
        {
            if (_createOrUseExistView == value)
                return;
            _createOrUseExistView = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(IsVisibleNewViewSettings));
            // Revalidates because the two modes check different things: the new view name versus a
            // chosen ExistView.
            Validate();
        }
    }

    /// <summary>
    /// Отображать параметры нового вида
    /// </summary>
    public bool IsVisibleNewViewSettings => CreateOrUseExistView == 0;

    /// <summary>
    /// Файл excel
    /// </summary>
    public string FileName { get; set; }

    /// <summary>
    /// Выбор листа доступен или нет
    /// </summary>
    public bool IsEnabledSheetSelection => !string.IsNullOrEmpty(FileName);

    /// <summary>
    /// Имена листов
    /// </summary>
    public ObservableCollection<string> SheetNames { get; }

    /// <summary>
    /// Имя выбранного листа
    /// </summary>
    public string SelectedSheetName
    {
        get => _selectedSheetName;
        set
        {
            // Changing the sheet resets the dependent state; this relies on _excelReader having
            // been created by SelectFileCommand, since it is used without a null check.
            if (_selectedSheetName == value)
                return;
            _selectedSheetName = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(IsSheetSelected));
            PrintAreas.Clear();
            foreach (var printArea in _excelReader.GetPrintAreas(value))
            {
                PrintAreas.Add(printArea);
            }

            // Fields are written directly so the SelectedPrintArea and CustomRange setters do not
            // each run Validate on half-updated state; notifications are raised by hand and one
            // Validate runs at the end. With no print areas the selection becomes null.
            _selectedPrintArea = PrintAreas.FirstOrDefault();
            OnPropertyChanged(nameof(SelectedPrintArea));
            // The custom range starts as the used range, so switching to CustomArea shows the
            // sheet's actual extent to edit.
            _customRange = _excelReader.GetUsedRangeAddress(value);
            _usedArea = _customRange;
            OnPropertyChanged(nameof(CustomRange));
            foreach (var newView in NewViews)
            {
                // Every candidate new view is named after the sheet as a default, whichever type
                // is selected.
                newView.Name = value;
            }

            Validate();
        }
    }

    /// <summary>
    /// Выбран ли лист
    /// </summary>
    public bool IsSheetSelected => !string.IsNullOrEmpty(SelectedSheetName);

    /// <summary>
    /// Диапазон для импорта
    /// </summary>
    public ImportRange ImportRange
    {
        // Each read queries the config store, so IsVisiblePrintArea, IsVisibleCustomArea and
        // Validate all see the stored value.
        get => _userConfigFileUtils.GetValue(ImportRange.UsedArea, nameof(ImportRange));
        set
        {
            // There is no equality check here, so every assignment writes the config and
            // revalidates.
            _userConfigFileUtils.SetValue(value, nameof(ImportRange));
            OnPropertyChanged();
            OnPropertyChanged(nameof(IsVisiblePrintArea));
            OnPropertyChanged(nameof(IsVisibleCustomArea));
            Validate();
        }
    }

    /// <summary>
    /// Отображать зону печати
    /// </summary>
    public bool IsVisiblePrintArea => ImportRange == ImportRange.PrintArea;

    /// <summary>
    /// Отображать пользовательскую область
    /// </summary>
    public bool IsVisibleCustomArea => ImportRange == ImportRange.CustomArea;

    /// <summary>
    /// Зоны печати
    /// </summary>
    public ObservableCollection<string> PrintAreas { get; }

    /// <summary>
    /// Выбранная зона печати
    /// </summary>
    public string SelectedPrintArea
    {
        get => _selectedPrintArea;
        set
        {
            if (_selectedPrintArea == value)
                return;
            _selectedPrintArea = value;
            OnPropertyChanged();
            Validate();
        }
    }

    /// <summary>
    /// Пользовательский диапазон
    /// </summary>
    public string CustomRange
    {
        get => _customRange;
        set
        {
            if (_customRange == value)
                return;
            _customRange = value;
            OnPropertyChanged();
            Validate();
        }
    }

    /// <summary>
    /// Названия видов, которые могут быть созданы
    /// </summary>
    public List<NewView> NewViews { get; }

    /// <summary>
    /// Новый вид
    /// </summary>
    public NewView NewView
    {
        get => _newView;
        set
        {
            if (_newView == value)
                return;
            // The old view is unsubscribed before replacing it so that renaming a view that is no
            // longer selected does not trigger validation.
            if (_newView != null)
                _newView.PropertyChanged -= NewViewOnPropertyChanged;
            _newView = value;
            OnPropertyChanged();
            Validate();
            if (_newView != null)
                _newView.PropertyChanged += NewViewOnPropertyChanged;
        }
    }

    /// <summary>
    /// Доступные виды для поиска на редактирование
    /// </summary>
    public List<ExistView> ExistViews { get; }

    /// <summary>
    /// Выбранный вид на редактирование
    /// </summary>
    public ExistView ExistView
    {
        get => _existView;
        set
        {
            // Same subscription swap as NewView, so only the selected existing view's Name changes
            // revalidate.
            if (_existView == value)
                return;
            if (_existView != null)
                _existView.PropertyChanged -= ExistViewOnPropertyChanged;
            _existView = value;
            OnPropertyChanged();
            Validate();
            if (_existView != null)
                _existView.PropertyChanged += ExistViewOnPropertyChanged;
        }
    }

    /// <summary>
    /// Команда выбора файла
    /// </summary>
    public ICommand SelectFileCommand => new RelayCommand(() =>
        SafeExecute.Execute(() =>
        {
            // The dialog offers .xlsx and .xlsm files and opens in the last used folder when that
            // folder still exists.
            var openFileDialog = new OpenFileDialog
            {
                Filter = $"{Language.GetItem("h8")} | *.xlsx;*.xlsm"
            };
            var lastPath = UserConfigFile.GetValue("fenlaLor", "LastPath");
            if (Directory.Exists(lastPath))
                openFileDialog.InitialDirectory = lastPath;
            if (openFileDialog.ShowDialog() == true)
            {
                // Remembers the chosen file's folder under "LastPath" for the next time the dialog
                // opens.
                UserConfigFile.SetValue("fenlaLor", "LastPath",
                    new FileInfo(openFileDialog.FileName).DirectoryName, true);
                SheetNames.Clear();
                FileName = openFileDialog.FileName;
                _excelReader = ExcelReader.GetExcelReader(openFileDialog.FileName);
                if (_excelReader != null)
                {
                    foreach (var name in _excelReader.GetWorksheetsNames())
                    {
                        SheetNames.Add(name);
                    }

                    // A workbook without worksheet names shows message m38 and clears FileName, so
                    // sheet selection stays disabled and Validate reports the missing file.
                    if (!SheetNames.Any())
                    {
                        MessageBox.Show(Language.GetItem("m38"), MessageBoxIcon.Close);
                        FileName = string.Empty;
                    }
                }

                OnPropertyChanged(nameof(FileName));
                OnPropertyChanged(nameof(IsEnabledSheetSelection));
                Validate();
            }
        }));

    /// <summary>
    /// Команда "ОК"
    /// </summary>
    public ICommand AcceptCommand => new RelayCommand<Window>(win =>
        SafeExecute.Execute(() =>
        {
            // Result is set only when not replacing the source; in replace mode it stays None and
            // DialogResult alone marks acceptance.
            if (IsForReplaceSource is false)
            {
                if (CreateOrUseExistView == 0)
                {
                    Result = AddingNewSheetWinResult.AddNewView;
                }
                else
                {
                    // If the chosen existing view is not empty the user must confirm erasing it;
                    // answering No returns without closing the window or changing Result.
                    if (ExistView.IsEmpty() is false)
                    {
                        if (!MessageBox.ShowYesNo(Language.GetItem("m35"), MessageBoxIcon.Alert))
                            return;
                        
                        Result = AddingNewSheetWinResult.InsertIntoExistsViewWithErasing;
                    }
                    else
                    {
                        Result = AddingNewSheetWinResult.InsertIntoExistsView;
                    }
                }
            }

            // Closes the modal dialog with a positive result.
            win.DialogResult = true;
        }));

    /// <summary>
    /// Команда "Отмена"
    /// </summary>
    public ICommand CancelCommand => new RelayCommand<Window>(win =>
        win.DialogResult = false);

    /// <summary>
    /// Returns the range for the current mode: the used area captured at sheet selection, the
    /// selected print area, or the typed custom range. Any other enum value throws; the value is
    /// not validated here.
    /// </summary>
    public string GetImportRange() =>
        ImportRange switch
        {
            ImportRange.UsedArea => _usedArea,
            ImportRange.PrintArea => SelectedPrintArea,
            ImportRange.CustomArea => CustomRange,
            _ => throw new ArgumentOutOfRangeException()
        };

    /// <summary>
    /// Two stages: regex shape, then each address against sheet limits. "A1:XFD1048576" passes;
    /// "XFE1" matches the regex but fails the column limit.
    /// </summary>
    private static bool IsValidRange(string range)
    {
        if (string.IsNullOrWhiteSpace(range))
            return false;
        if (RangeRegex.IsMatch(range) is false) return false;

        // The regex allows at most one colon, so there are one or two parts.
        var parts = range.Split(':');
        if (IsValidCellAddress(parts[0]) is false) return false;
        if (parts.Length > 1 && IsValidCellAddress(parts[1]) is false) return false;

        return true;
    }

    /// <summary>
    /// Splits the address at the first digit and converts letters as base 26 with A=1: "AB" gives
    /// 1*26+2 = 28. Rows must be 1..1048576 and columns at most 16384 (XFD); XFE gives
    /// 24*676+6*26+5 = 16385 and is rejected.
    /// </summary>
    private static bool IsValidCellAddress(string address)
    {
        var index = 0;
        while (index < address.Length && char.IsDigit(address[index]) is false)
        {
            index++;
        }

        // Index 0 means there are no letters; index equal to the length means there are no digits.
        if (index == 0 || index == address.Length) return false;

        var colPart = address[..index].ToUpper();
        var rowPart = address[index..];

        // TryParse fails on overflow and row 0 is rejected, so "A0" is invalid.
        if (int.TryParse(rowPart, out var row) is false || row < 1 || row > 1048576) return false;

        var col = 0;
        foreach (var c in colPart)
        {
            if (c is < 'A' or > 'Z') return false;
            col = (col * 26) + (c - 'A' + 1);
        }

        return col <= 16384;
    }

    private void Validate()
    {
        // Errors ends up as all messages joined by newlines; an empty string means the input is
        // valid.
        Errors = string.Empty;
        var errors = new List<string>();

        if (string.IsNullOrEmpty(FileName))
        {
            errors.Add(Language.GetItem("h10"));
        }

        if (string.IsNullOrEmpty(SelectedSheetName))
        {
            errors.Add(Language.GetItem("h11"));
        }

        if (ImportRange == ImportRange.CustomArea)
        {
            if (!IsValidRange(CustomRange))
            {
                errors.Add(Language.GetItem("m39"));
            }
        }

        if (IsForReplaceSource is false)
        {
            if (CreateOrUseExistView == 0)
            {
                // An empty name gives m32; otherwise the name clashes with a selectable view via
                // Match, or case-insensitively with any existing view of the same type, e.g. new
                // drafting view "Table" against existing "TABLE".
                if (string.IsNullOrEmpty(NewView.Name))
                {
                    errors.Add(Language.GetItem("m32"));
                }
                else if (ExistViews.FirstOrDefault(v => v.Match(NewView)) is not null
                         || (NewView.ViewType == AvailableViewType.DraftingView && HasName(_existDraftingViewNames, NewView.Name))
                         || (NewView.ViewType == AvailableViewType.Legend && HasName(_existLegendNames, NewView.Name))
                         || (NewView.ViewType == AvailableViewType.Schedule && HasName(_existScheduleNames, NewView.Name)))
                {
                    errors.Add(string.Format(Language.GetItem("m33"), NewView.DisplayName, NewView.Name));
                }

                // A new legend is refused when the document has no duplicable legend.
                if (NewView.ViewType == AvailableViewType.Legend && !_hasCopyableLegend)
                {
                    errors.Add(Language.GetItem("m36"));
                }
            }
            else
            {
                // In existing-view mode the only requirement is that a view is selected.
                if (ExistView is null)
                {
                    errors.Add(Language.GetItem("m34"));
                }
            }
        }

        Errors = string.Join(Environment.NewLine, errors);
    }

    /// <summary>
    /// Case-insensitive ordinal comparison; a match is any element equal to name.
    /// </summary>
    private bool HasName(List<string> names, string name)
    {
        return names.FirstOrDefault(n => n.Equals(name, StringComparison.OrdinalIgnoreCase)) is not null;
    }

    /// <summary>
    /// One pass over the document's non-type views, sorting names by view type; other view types
    /// are ignored.
    /// </summary>
    private void FillExistViewNames()
    {
        foreach (var view in new FilteredElementCollector(globalRevit.ModPlus.UiApplication.ActiveUIDocument.Document)
                     .WhereElementIsNotElementType()
                     .OfClass(typeof(View)).OfType<View>())
        {
            if (view.ViewType == ViewType.DraftingView)
                _existDraftingViewNames.Add(view.Name);
            else if (view.ViewType == ViewType.Legend)
                _existLegendNames.Add(view.Name);
            else if (view.ViewType == ViewType.Schedule)
                _existScheduleNames.Add(view.Name);
        }
    }

    /// <summary>
    /// Deferred query, run when the constructor calls ToList; views matching any entry of usedViews
    /// are excluded.
    /// </summary>
    private IEnumerable<ExistView> GetAllowableExistViews(List<ExistView> usedViews)
    {
        return new FilteredElementCollector(globalRevit.ModPlus.UiApplication.ActiveUIDocument.Document)
            .WhereElementIsNotElementType()
            .OfClass(typeof(View)).OfType<View>()
            .Where(IsAllowableExistView)
            .Select(v => new ExistView(v))
            .Where(v => usedViews.FirstOrDefault(uv => uv.Match(v)) is null);
    }

    /// <summary>
    /// Templates are excluded; drafting views and legends are accepted, schedules only with exactly
    /// one field.
    /// </summary>
    private bool IsAllowableExistView(View view)
    {
        if (view.IsTemplate)
            return false;
        switch (view.ViewType)
        {
            case ViewType.DraftingView:
            case ViewType.Legend:
                return true;
            case ViewType.Schedule:
                return ((ViewSchedule)view).Definition.GetFieldCount() == 1; // разрешаем только 1-колоночные
            default:
                return false;
        }
    }

    /// <summary>
    /// Only Name changes revalidate, since the name drives the empty and duplicate checks.
    /// </summary>
    private void NewViewOnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(Model.ExcelToView.NewView.Name))
            Validate();
    }

    /// <summary>
    /// Only a Name change of the selected existing view reruns Validate.
    /// </summary>
    private void ExistViewOnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(Model.ExcelToView.ExistView.Name))
            Validate();
    }
}
