/*
 * Drives the sheet export window over Revit. It loads user settings, picks the current
 * configuration and reads open documents, plus linked ones if enabled, into PrintDocument rows.
 * Printer and path checks become error flags that gate PDF and DWG export and feed WarningMessage.
 * Window-rendered initialization must come first, because it captures the dispatcher that printer
 * selection and both export workers marshal onto. An export command calls ExportRunner, whose
 * BackgroundWorker handler invokes Export on that dispatcher; Export hands documents, printer and
 * flags to the print task, passing this context for progress. Row colors persist as JSON files
 * keyed by document title.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using RenbeRia;
using RenbeRia.Enums;
using RenbeRia.Models;
using ModPlusAPI;
using ModPlusAPI.Enums;
using ModPlusAPI.IO;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Services;
using ModPlusAPI.Windows;
using mideDor.Abstractions;
using mideDor.Commands;
using mideDor.Enum;
using mideDor.Model;
using mideDor.Model.Printer;
using mideDor.Services;
using mideDor.Services.Export;
using mideDor.Services.Impl.Common;
using mideDor.Services.Impl.Printer;
using mideDor.UI.Windows;
using ModPlusAPI.Exceptions;
using ModPlusStyle.Controls.Dialogs;
using Newtonsoft.Json;
using Application = Autodesk.Revit.ApplicationServices.Application;
using MessageBox = ModPlusAPI.Windows.MessageBox;
using Options = Autodesk.Revit.DB.Options;
using PrintManager = Autodesk.Revit.DB.PrintManager;
using RevitException = Autodesk.Revit.Exceptions.ApplicationException;
using FolderPicker = ModPlusAPI.Windows.FolderPicker;

namespace mideDor.UI.ViewModels
{
    /// <summary>
    /// Контекст для окна плагина
    /// </summary>
    public class MainContext : ObservableObject
    {
        /// <summary>
        /// Services handed in by the constructor; being readonly, they stay the same objects for
        /// the lifetime of the context.
        /// </summary>
        private readonly Autodesk.Revit.UI.UIApplication _uiApplication;
        private readonly PrinterManager _printerManager;
        private readonly PrintTask _printTask;
        private readonly UserSettingsService _userSettingsService;
        private readonly ModPlusConnector _modPlusConnector;
        private readonly FileCreator _fileCreator;

        /// <summary>
        /// Printer used for PDF output through printing. InitPrinterAndSettings sets it and nulls
        /// it whenever the chosen printer is missing, unsupported or fails to initialize.
        /// IsPrinterInitialized tests it, and Export passes it to the print task.
        /// </summary>
        private IVirtualPrinter _printer;
        /// <summary>
        /// Replaced by a new worker on every ExportRunner call; only the newest one is kept.
        /// </summary>
        private BackgroundWorker _backgroundWorker;
        /// <summary>
        /// Created at the start of each Export and left null until the first export, which is why
        /// CancelExportCommand checks for null. Window closing and export failures cancel it.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Captured when the window content is rendered. InitPrinterAndSettings, both export
        /// workers and the exception box fallback use it, so those paths expect that step to have
        /// run.
        /// </summary>
        private Dispatcher _dispatcher;

        /// <summary>
        /// Printer name recorded only after a successful initialization. Comparing it with the
        /// configured name decides whether closing settings, browsing a folder or switching
        /// configuration forces the printer to be initialized again.
        /// </summary>
        private string _previousSelectedPrinterName;

        /// <summary>
        /// Error flags are reset at the top of InitPrinterAndSettings and set by it or by
        /// ValidateExportPath. Each set flag adds one line to WarningMessage, and the
        /// printer-related ones also keep PDF export disabled.
        /// </summary>
        private bool _errorExportPath;
        private bool _errorPrinterNotSelected;
        private bool _errorPrinterNotInstalled;
        private bool _errorInitPrinter;
        private string _errorInitPrinterMessage;
        private bool _errorPrinterNotSupported;
        private bool _errorDwgExportOptions;
        /// <summary>
        /// Output mode snapshot taken when the settings panel opens; on close, a different mode
        /// triggers format detection for every sheet.
        /// </summary>
        private PdfOutputVia _pdfOutputViaOnOpenSettings;

        /// <summary>
        /// Snapshot of user formats taken when their settings open, each stored as name, height and
        /// width joined without separators, e.g. "A3", 297, 420 becomes "A3297420". On close,
        /// SetEquals against the same projection decides whether the printer is re-initialized, so
        /// the order and repetition of formats do not matter.
        /// </summary>
        private readonly HashSet<string> _cachedUserFormats = new HashSet<string>();

        /// <inheritdoc />
        public MainContext(
            UIApplication uiApplication,
            PrinterManager printerManager,
            PrintTask printTask,
            UserSettingsService userSettingsService,
            ModPlusConnector modPlusConnector,
            FileCreator fileCreator,
            OrganizationConfiguration organizationConfiguration)
        {
            _uiApplication = uiApplication;
            _printerManager = printerManager;
            _printTask = printTask;
            _userSettingsService = userSettingsService;
            _modPlusConnector = modPlusConnector;
            _fileCreator = fileCreator;
            OrganizationConfiguration = organizationConfiguration;
            // The three parameter lists start empty and are refilled from a document each time the
            // settings panel opens.
            SheetParameters = new List<string>();
            TitleBlockParameters = new List<string>();
            ProjectParameters = new List<string>();
            GeneralSettings = userSettingsService.Get<GeneralSettings>();
            // A configuration list with nothing in it gets one entry named with the localized
            // default, which also becomes current, so the code below can rely on
            // CurrentConfiguration being set.
            if (!GeneralSettings.Configurations.Any())
            {
                GeneralSettings.Configurations.Add(
                    new SettingsConfiguration
                    {
                        Name = Language.GetCommonItem("default")
                    });
                GeneralSettings.CurrentConfiguration = GeneralSettings.Configurations.First();
            }
            else
            {
                // The first configuration is renamed to the localized default on every load. The
                // current one is then the configuration whose name equals the stored
                // CurrentConfigurationName, falling back to the first; e.g. a stored name that
                // matches nothing selects the first.
                GeneralSettings.Configurations.First().Name = Language.GetCommonItem("default");
                GeneralSettings.CurrentConfiguration =
                    GeneralSettings.Configurations.FirstOrDefault(c => c.Name == GeneralSettings.CurrentConfigurationName)
                    ?? GeneralSettings.Configurations.First();
            }

            // An empty DWG setup name gets the first entry of DwgExportOptionsNames. That entry is
            // always the localized default, so this works even when the document has no named
            // setups.
            if (string.IsNullOrEmpty(GeneralSettings.CurrentConfiguration.DwgExportOptionsName))
            {
                GeneralSettings.CurrentConfiguration.DwgExportOptionsName = DwgExportOptionsNames.First();
            }

            // Handlers are attached only after the configuration has been chosen and patched, so
            // the assignments above trigger none of these reactions.
            GeneralSettings.PropertyChanged += GeneralSettingsOnPropertyChanged;
            GeneralSettings.CurrentConfigurationPropertyChanged += GeneralSettingsOnCurrentConfigurationPropertyChanged;

            OpenedDocuments = new ObservableCollection<PrintDocument>();
            OpenedDocuments.CollectionChanged += OpenedDocumentsOnCollectionChanged;
            // Auto reading only reveals the documents panel now; the documents themselves are read
            // once the window content has rendered.
            if (GeneralSettings.AutoReadSheetsOnLoad)
                IsVisibleDocuments = true;

            // Evaluated once here and never updated, so IsEnabledExportCurrent follows the view
            // that was active when the window was created, not later view switches.
            _isCurrentViewIsSheet = _uiApplication.ActiveUIDocument.ActiveGraphicalView is ViewSheet;
        }

        /// <summary>
        /// Ссылка на MainWindow
        /// </summary>
        public MainWindow MainWindow { get; set; }

        /// <summary>
        /// Сервис для показа результатов экспорта
        /// </summary>
        public ResultService ResultService { get; set; }

        /// <summary>
        /// Сервис для подавления стандартных окон Revit
        /// </summary>
        public WarningSuppressor WarningSuppressor { get; set; }

        /// <summary>
        /// Настройки для организаций
        /// </summary>
        public OrganizationConfiguration OrganizationConfiguration { get; }

        private bool _isVisibleDocuments;

        /// <summary>
        /// Отображать документы
        /// </summary>
        public bool IsVisibleDocuments
        {
            get => _isVisibleDocuments;
            set
            {
                // The equality check means PropertyChanged is raised only on an actual change; the
                // other simple setters in this class follow the same pattern.
                if (_isVisibleDocuments == value)
                    return;
                _isVisibleDocuments = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Коллекция документов
        /// </summary>
        public ObservableCollection<PrintDocument> OpenedDocuments { get; }

        private PrintDocument _selectedDocument;

        /// <summary>
        /// Выбранный документ
        /// </summary>
        public PrintDocument SelectedDocument
        {
            get => _selectedDocument;
            set
            {
                if (_selectedDocument == value)
                    return;
                _selectedDocument = value;
                OnPropertyChanged();
                // SheetsCountTotal is raised here as well, so bindings that show it re-read the
                // total when the selection moves.
                OnPropertyChanged(nameof(SheetsCountTotal));
            }
        }

        /// <summary>
        /// Отображать количество выбранных листов перед именем документа
        /// </summary>
        public bool ShowSelectedSheetsCountInEachDocument => OpenedDocuments.Count > 1;

        private bool _isVisibleTrialVersionMessage;

        /// <summary>
        /// Отображать сообщение о пробной версии
        /// </summary>
        public bool IsVisibleTrialVersionMessage
        {
            get => _isVisibleTrialVersionMessage;
            set
            {
                if (value == _isVisibleTrialVersionMessage)
                    return;
                _isVisibleTrialVersionMessage = value;
                OnPropertyChanged();
            }
        }

        private int _trialPeriodDaysLeft;

        /// <summary>
        /// Остаток дней пробного периода
        /// </summary>
        public int TrialPeriodDaysLeft
        {
            get => _trialPeriodDaysLeft;
            set
            {
                if (value == _trialPeriodDaysLeft)
                    return;
                _trialPeriodDaysLeft = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Настройки
        /// </summary>
        public GeneralSettings GeneralSettings { get; }

        /// <summary>
        /// Доступные принтеры для печати в PDF
        /// </summary>
        public List<string> InstalledPrinters => _printerManager.GetInstalledPrinters();

        /// <summary>
        /// Текущий принтер поддерживается плагином
        /// </summary>
        public bool IsPrinterSupported =>
            GeneralSettings.CurrentConfiguration.PdfOutputVia != PdfOutputVia.Printing
            || _printerManager.IsPrinterSupported(GeneralSettings.CurrentConfiguration.PrinterName);

        /// <summary>
        /// Инициализирован ли принтер
        /// </summary>
        private bool IsPrinterInitialized => GeneralSettings.CurrentConfiguration.PdfOutputVia != PdfOutputVia.Printing || _printer != null;

        /// <summary>
        /// Доступные именованные настройки для экспорта DWG
        /// </summary>
        public List<string> DwgExportOptionsNames
        {
            get
            {
                // A new list is built on every read: the localized default name first, then the
                // document's named DWG/DXF setups in ordinal order, so the first entry is always
                // the default.
                var result = new List<string> { Language.GetCommonItem("default") };
                try
                {
                    result.AddRange(
                        RevitReadService
                            .GetDwgExportOptionsNames(_uiApplication.ActiveUIDocument.Document)
                            .OrderBy(o => o, new OrdinalStringComparer()));
                }
                catch (Exception exception)
                {
                    // A failure while reading setups is only logged; the caller still receives a
                    // list holding just the default name.
                    PrintCommand.Logger?.Error("Не удалось получить список именованных настроек экспорта DWG/DXF", exception, nameof(DwgExportOptionsNames));
                }

                return result;
            }
        }

        /// <summary>
        /// Параметры для свойств
        /// </summary>
        public List<string> SheetParameters { get; set; }

        /// <summary>
        /// Параметры штампа
        /// </summary>
        public List<string> TitleBlockParameters { get; set; }

        /// <summary>
        /// Параметры проекта
        /// </summary>
        public List<string> ProjectParameters { get; set; }

        private string _selectedSheetParameter;

        /// <summary>
        /// Выбранный из списка параметр для свойств листа
        /// </summary>
        public string SelectedSheetParameter
        {
            get => _selectedSheetParameter;
            set
            {
                if (_selectedSheetParameter == value)
                    return;
                _selectedSheetParameter = value;
                OnPropertyChanged();
            }
        }

        private string _selectedTitleBlockParameter;

        /// <summary>
        /// Выбранный из списка параметр для свойств штампа
        /// </summary>
        public string SelectedTitleBlockParameter
        {
            get => _selectedTitleBlockParameter;
            set
            {
                if (_selectedTitleBlockParameter == value) return;
                _selectedTitleBlockParameter = value;
                OnPropertyChanged();
            }
        }

        private string _mergedFileNameSelectedSheetParameter;

        /// <summary>
        /// Выбранный из списка параметр для свойств листа (маска имени объединенного файла)
        /// </summary>
        public string MergedFileNameSelectedSheetParameter
        {
            get => _mergedFileNameSelectedSheetParameter;
            set
            {
                if (_mergedFileNameSelectedSheetParameter == value) return;
                _mergedFileNameSelectedSheetParameter = value;
                OnPropertyChanged();
            }
        }

        private string _selectedProjectParameter;

        /// <summary>
        /// Выбранный из списка параметр для свойств проекта
        /// </summary>
        public string SelectedProjectParameter
        {
            get => _selectedProjectParameter;
            set
            {
                if (_selectedProjectParameter == value)
                    return;
                _selectedProjectParameter = value;
                OnPropertyChanged();
            }
        }

        private string _mergedFileNameSelectedProjectParameter;

        /// <summary>
        /// Выбранный из списка параметр для свойств проекта (маска имени объединенного файла)
        /// </summary>
        public string MergedFileNameSelectedProjectParameter
        {
            get => _mergedFileNameSelectedProjectParameter;
            set
            {
                if (_mergedFileNameSelectedProjectParameter == value)
                    return;
                _mergedFileNameSelectedProjectParameter = value;
                OnPropertyChanged();
            }
        }

        private SystemVairable _selectedSystemVariable;

        /// <summary>
        /// Выбранный из списка системный атрибут
        /// </summary>
        public SystemVairable SelectedSystemVariable
        {
            get => _selectedSystemVariable;
            set
            {
                if (_selectedSystemVariable == value)
                    return;
                _selectedSystemVariable = value;
                OnPropertyChanged();
            }
        }

        private MergedFileSystemVairable _mergedFileNameSelectedSystemVariable;

        /// <summary>
        /// Выбранный из списка системный атрибут (маска имени объединенного файла)
        /// </summary>
        public MergedFileSystemVairable MergedFileNameSelectedSystemVariable
        {
            get => _mergedFileNameSelectedSystemVariable;
            set
            {
                if (_mergedFileNameSelectedSystemVariable == value)
                    return;
                _mergedFileNameSelectedSystemVariable = value;
                OnPropertyChanged();
            }
        }

        private bool _isSettingsOpen;

        /// <summary>
        /// Открыт ли раздел настроек
        /// </summary>
        public bool IsSettingsOpen
        {
            get => _isSettingsOpen;
            set
            {
                if (_isSettingsOpen == value)
                    return;
                _isSettingsOpen = value;
                OnPropertyChanged();
                // Closing the panel saves settings, drops the cached formats and re-initializes.
                // The printer is forced to re-initialize only when its name differs from the last
                // one initialized, though InitPrinterAndSettings also does so when printing is
                // used and no printer exists yet.
                if (!value)
                {
                    SaveSettings();
                    FormatsService.ClearCache();
                    InitPrinterAndSettings(_previousSelectedPrinterName != GeneralSettings.CurrentConfiguration.PrinterName);

                    // Перепроверяем форматы листов, если поменялся формат вывода
                    if (GeneralSettings.CurrentConfiguration.PdfOutputVia != _pdfOutputViaOnOpenSettings)
                    {
                        // Sheet formats are re-detected only when the output mode differs from the
                        // snapshot; e.g. switching away from printing and back within one opening
                        // counts as no change.
                        foreach (var openedDocument in OpenedDocuments)
                            foreach (var rowItem in openedDocument.GetAllSheets())
                            {
                                rowItem.DetectFormat();
                            }
                    }
                }
                else
                {
                    // Opening stores the current output mode so the close branch can compare
                    // against it.
                    _pdfOutputViaOnOpenSettings = GeneralSettings.CurrentConfiguration.PdfOutputVia;
                }
            }
        }

        private bool _isOpenUserFormatSettings;

        /// <summary>
        /// Открыты ли дополнительные настройки пользовательских форматов
        /// </summary>
        public bool IsOpenUserFormatSettings
        {
            get => _isOpenUserFormatSettings;
            set
            {
                if (_isOpenUserFormatSettings == value)
                    return;
                _isOpenUserFormatSettings = value;
                OnPropertyChanged();
                // Opening takes the format snapshot. Closing saves, drops cached formats and
                // forces printer re-initialization only if the set of formats differs from that
                // snapshot.
                if (value)
                {
                    _cachedUserFormats.Clear();
                    foreach (var cachedFormat in GeneralSettings.UserFormatSettings.Formats.Select(f => $"{f.Name}{f.Height}{f.Width}"))
                    {
                        _cachedUserFormats.Add(cachedFormat);
                    }
                }
                else
                {
                    SaveSettings();
                    FormatsService.ClearCache();
                    if (!_cachedUserFormats.SetEquals(GeneralSettings.UserFormatSettings.Formats.Select(f => $"{f.Name}{f.Height}{f.Width}")))
                        InitPrinterAndSettings(true);
                }

                // Formats are re-detected on both opening and closing, which also refreshes the
                // count of sheets with format problems.
                DetectFormats();
            }
        }

        /// <summary>
        /// Текст предупреждающего сообщения
        /// </summary>
        public string WarningMessage
        {
            get
            {
                // Each set error flag contributes one localized line, and the lines are joined by
                // line breaks. With no flags set the result is empty and IsVisibleWarningMessage
                // turns false.
                var list = new List<string>();
                if (_errorExportPath)
                    list.Add(Language.GetItem("err10"));
                // The initialization line carries the stored message after a colon: either the
                // printer enumeration error or the exception text from initialization.
                if (_errorInitPrinter)
                    list.Add(Language.GetItem("err21") + ": " + _errorInitPrinterMessage);
                if (_errorPrinterNotSelected)
                    list.Add(Language.GetItem("err19"));
                if (_errorPrinterNotInstalled)
                    list.Add(string.Format(Language.GetItem("err11"), GeneralSettings.CurrentConfiguration.PrinterName));
                // The unsupported-printer line is formatted with the configured printer name and
                // the printer manager's supported printer list.
                if (_errorPrinterNotSupported)
                    list.Add(string.Format(Language.GetItem("err12"), GeneralSettings.CurrentConfiguration.PrinterName, _printerManager.SupportedPrinters));
                if (_errorDwgExportOptions)
                    list.Add(Language.GetItem("err1"));

                return string.Join(Environment.NewLine, list);
            }
        }

        /// <summary>
        /// Отображать предупреждения
        /// </summary>
        public bool IsVisibleWarningMessage => !string.IsNullOrEmpty(WarningMessage);

        /// <summary>
        /// Количество листов для всех документов
        /// </summary>
        public int SheetsCountTotal => OpenedDocuments.Select(d => d.SheetsCountTotal).Sum();

        /// <summary>
        /// Количество выбранных листов для всех документов
        /// </summary>
        public int SheetsCountSelected => OpenedDocuments.SelectMany(d => d.GetSheetsForPrint()).Count();

        /// <summary>
        /// Количество задач с проблемой формата
        /// </summary>
        public int SheetsCountFormatErrorProblem => OpenedDocuments.Select(d => d.SheetsCountFormatErrorProblem).Sum();

        private bool _isEnabledPdfExport;

        /// <summary>
        /// Доступен ли экспорт в PDF
        /// </summary>
        public bool IsEnabledPdfExport
        {
            get => _isEnabledPdfExport;
            set
            {
                if (_isEnabledPdfExport == value)
                    return;
                _isEnabledPdfExport = value;
                OnPropertyChanged();
                // IsEnabledExportCurrent depends on this value, so it is notified together with
                // it.
                OnPropertyChanged(nameof(IsEnabledExportCurrent));
            }
        }

        private bool _isEnabledDwgExport;

        /// <summary>
        /// Доступен ли экспорт в DWG
        /// </summary>
        public bool IsEnabledDwgExport
        {
            get => _isEnabledDwgExport;
            set
            {
                if (_isEnabledDwgExport == value)
                    return;
                _isEnabledDwgExport = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Активен ли вид листа?
        /// </summary>
        // ReSharper disable once InconsistentNaming
        private readonly bool _isCurrentViewIsSheet;

        /// <summary>
        /// Доступен ли экспорт текущего? Должен быть открыт лист и доступен экспорт в PDF
        /// </summary>
        public bool IsEnabledExportCurrent => _isCurrentViewIsSheet && IsEnabledPdfExport && GeneralSettings.CurrentConfiguration.IsAnyPdf;

        private bool _isOpenReadSheetSettings;

        /// <summary>
        /// Открыто ли окно настроек считывания листов
        /// </summary>
        public bool IsOpenReadSheetSettings
        {
            get => _isOpenReadSheetSettings;
            set
            {
                if (_isOpenReadSheetSettings == value) return;
                _isOpenReadSheetSettings = value;
                OnPropertyChanged();
            }
        }

        private bool _isVisibleProgress;

        /// <summary>
        /// Отображать прогресс?
        /// </summary>
        public bool IsVisibleProgress
        {
            get => _isVisibleProgress;
            set
            {
                if (_isVisibleProgress == value) return;
                _isVisibleProgress = value;
                OnPropertyChanged();
            }
        }

        private int _progressMaximum;

        /// <summary>
        /// Прогресс задачи
        /// </summary>
        public int ProgressMaximum
        {
            get => _progressMaximum;
            set
            {
                if (_progressMaximum == value) return;
                _progressMaximum = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Отмена экспорта
        /// </summary>
        public ICommand CancelExportCommand
        {
            get
            {
                return new RelayCommand(() => SafeExecute.Execute(() =>
                {
                    // Before any export has started there is no token source, so the request is
                    // logged and ignored.
                    if (_cancellationTokenSource == null)
                    {
                        PrintCommand.Logger?.Warn("Отмена экспорта запрошена до начала экспорта: экспорт еще не запущен в Revit", nameof(CancelExportCommand));
                        return;
                    }

                    // This cancels the token that Export passed to task.Execute. Export then skips
                    // the result list and final dialog, because it checks IsCancellationRequested
                    // afterward.
                    _cancellationTokenSource.Cancel();
                }));
            }
        }

        /// <summary>
        /// Изменить отображаемые статус и заголовок экспорта
        /// </summary>
        /// <param name="title">Заголовок</param>
        /// <param name="status">Статус</param>
        public void SetStatus(string title, string status)
        {
            // Export passes this context to task.Execute, and these public methods are how
            // progress title, text and value reach the window. ExportRunner calls SetStatus with
            // empty strings to reset them.
            MainWindow.SetProgressTitle(title);
            MainWindow.SetProgressText(status);
        }

        /// <summary>
        /// Увеличить значение прогресса на <paramref name="value" />
        /// </summary>
        /// <param name="value">На какое значение увеличить?</param>
        public void Increment(int value)
        {
            // Progress grows relative to the bar's current value, e.g. a bar at 3 incremented by 2
            // is set to 5.
            MainWindow.SetProgressValue(MainWindow.Progress.Value + value);
        }

        /// <summary>
        /// Выполняет переключение окна настроек считывания листов
        /// </summary>
        public ICommand SwitchIsOpenReadSheetSettingsCommand
        {
            get
            {
                return new RelayCommand(() => IsOpenReadSheetSettings = !IsOpenReadSheetSettings);
            }
        }

        /// <summary>
        /// Выбор листов документа/документов для печати
        /// </summary>
        public ICommand ReadDocumentsCommand
        {
            get
            {
                // Each read of this property creates a new command; ReadDocuments runs inside
                // SafeExecute.Execute.
                return new RelayCommand(() => SafeExecute.Execute(ReadDocuments));
            }
        }

        /// <summary>
        /// Удаление документа
        /// </summary>
        public ICommand RemoveDocument
        {
            get
            {
                return new RelayCommand<PrintDocument>(printDocument => SafeExecute.Execute(() =>
                {
                    // Colors are written before removal, so the next ReadDocuments restores them
                    // for this document. Removal also raises CollectionChanged, which refreshes
                    // the per-document count visibility.
                    SaveRowItemColorSettings(printDocument);

                    OpenedDocuments.Remove(printDocument);
                }));
            }
        }

        /// <summary>
        /// Отметить листы для печати по заданному фильтру
        /// </summary>
        public ICommand CheckSheetsByFilter
        {
            get
            {
                return new RelayCommand<MainWindow>(window => SafeExecute.Execute(() =>
                    {
                        // Shows the filter dialog. The first callback applies the result; the
                        // second only hides the dialog.
                        var customDialog = new CustomDialog { Title = Language.GetItem("h154") };

                        var checkByFilterContext = new CheckByFilterContext(
                            context =>
                            {
                                // The hide call is not awaited, so the sheet marking below runs
                                // while the dialog closes.
                                DialogManager.HideMetroDialogAsync(window, customDialog);
                                // Scope and filter are stored into the current configuration, so
                                // they are saved with the settings and offered again next time.
                                GeneralSettings.CurrentConfiguration.CheckSheetsScope = context.CheckSheetsScope;
                                GeneralSettings.CurrentConfiguration.CheckSheetsFilter = context.CheckSheetsFilter;

                                // The filter is normalized to AND logic, with the sheets category
                                // as its only category, whatever the dialog returned.
                                GeneralSettings.CurrentConfiguration.CheckSheetsFilter.AndOr = AndOr.And;
                                GeneralSettings.CurrentConfiguration.CheckSheetsFilter.Categories.Clear();

                                // Emptiness is evaluated before the sheets category is re-added.
                                // With an empty filter every sheet in scope is marked for printing
                                // instead of being matched.
                                var filterIsEmpty = GeneralSettings.CurrentConfiguration.CheckSheetsFilter.IsEmpty();
                                GeneralSettings.CurrentConfiguration.CheckSheetsFilter.Categories.Add(new RevitBuiltInCategory(BuiltInCategory.OST_Sheets));

                                // AllDocuments marks sheets in every read document; any other
                                // scope touches only SelectedDocument.
                                if (GeneralSettings.CurrentConfiguration.CheckSheetsScope == CheckSheetsScope.AllDocuments)
                                {
                                    foreach (var printDocument in OpenedDocuments)
                                    {
                                        foreach (var rowItem in printDocument.GetAllSheets())
                                        {
                                            rowItem.ToPrint = filterIsEmpty || GeneralSettings.CurrentConfiguration.CheckSheetsFilter.IsMatch(rowItem.RevitView);
                                        }

                                        // Each document recounts its selected sheets after its
                                        // rows change.
                                        printDocument.UpdateSheetsCountSelected();
                                    }
                                }
                                else
                                {
                                    foreach (var rowItem in SelectedDocument.GetAllSheets())
                                    {
                                        rowItem.ToPrint = filterIsEmpty || GeneralSettings.CurrentConfiguration.CheckSheetsFilter.IsMatch(rowItem.RevitView);
                                    }

                                    SelectedDocument.UpdateSheetsCountSelected();
                                }
                            },
                            () => DialogManager.HideMetroDialogAsync(window, customDialog),
                            GeneralSettings.CurrentConfiguration);

                        customDialog.Content = new CheckByFilterControl { DataContext = checkByFilterContext };
                        DialogManager.ShowMetroDialogAsync(window, customDialog);
                    }));
            }
        }

        /// <summary>
        /// Инициализация окна после его отрисовки
        /// </summary>
        public ICommand OnContentRenderedCommand
        {
            get
            {
                // The command is created once and cached.
                return _onContentRenderedCommand ?? (_onContentRenderedCommand = new RelayCommand(
                    () =>
                    {
                        using (PrintCommand.Logger?.Scope("Инициализация окна плагина (ContentRendered)", nameof(OnContentRenderedCommand)))
                        {
                            try
                            {
                                // A bought function counts as registered. Otherwise the
                                // test-period call fills testPeriodLeft, which stays 0 for
                                // registered users, and the trial banner shows whenever the
                                // function is not bought.
                                var isRegistered = false;
                                var testPeriodLeft = 0;
                                PrintCommand.Logger?.Info("Проверка лицензии", nameof(OnContentRenderedCommand));
                                if (Registration.IsFunctionBought(_modPlusConnector))
                                    isRegistered = true;
                                else
                                    Registration.TestPeriodIsOn(_modPlusConnector, out testPeriodLeft);

                                IsVisibleTrialVersionMessage = !isRegistered;
                                TrialPeriodDaysLeft = testPeriodLeft;

                                // The dispatcher must be captured before InitPrinterAndSettings
                                // below, which invokes printer selection on it, and before any
                                // export worker runs.
                                _dispatcher = Dispatcher.CurrentDispatcher;

                                var configuration = GeneralSettings.CurrentConfiguration;
                                PrintCommand.Logger?.Info("Получение списка установленных принтеров", nameof(OnContentRenderedCommand));
                                var printers = InstalledPrinters;
                                // A missing or uninstalled printer is replaced with the first
                                // installed one. With no printers the name becomes null, and
                                // initialization later reports that no printer is selected.
                                if (string.IsNullOrEmpty(configuration.PrinterName) || !printers.Contains(configuration.PrinterName))
                                {
                                    configuration.PrinterName = printers.FirstOrDefault();
                                    var printerText = configuration.PrinterName ?? "<нет доступных принтеров>";
                                    PrintCommand.Logger?.Info($"Выбран принтер по умолчанию: {printerText}", nameof(OnContentRenderedCommand));
                                }
                                else
                                {
                                    PrintCommand.Logger?.Info($"Принтер из настроек: {configuration.PrinterName}", nameof(OnContentRenderedCommand));
                                }

                                PrintCommand.Logger?.Info("Получение настроек экспорта DWG/DXF", nameof(OnContentRenderedCommand));
                                var dwgOptions = DwgExportOptionsNames;
                                // A stale or empty DWG setup name falls back to the first entry,
                                // which is the localized default.
                                if (string.IsNullOrEmpty(configuration.DwgExportOptionsName) || !dwgOptions.Contains(configuration.DwgExportOptionsName))
                                {
                                    configuration.DwgExportOptionsName = dwgOptions.FirstOrDefault();
                                }

                                PrintCommand.Logger?.Info("Инициализация принтера и настроек", nameof(OnContentRenderedCommand));
                                // Initialization is forced here because no printer has been
                                // initialized in this window yet.
                                InitPrinterAndSettings(true);

                                if (GeneralSettings.AutoReadSheetsOnLoad)
                                {
                                    PrintCommand.Logger?.Info("Чтение документов при загрузке окна", nameof(OnContentRenderedCommand));
                                    ReadDocuments();
                                }

                                PrintCommand.Logger?.Info("Окно плагина инициализировано", nameof(OnContentRenderedCommand));
                            }
                            catch (Exception exception)
                            {
                                // Any failure is logged and shown in the exception box; the window
                                // stays open.
                                PrintCommand.Logger?.Error("Ошибка инициализации окна плагина", exception, nameof(OnContentRenderedCommand));
                                ExceptionBox.ShowInExceptionBox(exception);
                            }
                        }
                    }));
            }
        }

        /// <summary>
        /// Действия при закрытии окна
        /// </summary>
        public ICommand OnWindowClosedCommand
        {
            get
            {
                return new RelayCommand(() => SafeExecute.Execute(() =>
                {
                    // Closing cancels a running export first, then saves settings and row colors
                    // and asks the printer manager to restore printer settings.
                    _cancellationTokenSource?.Cancel();
                    SaveSettings();
                    SaveRowItemColorSettings();
                    _printerManager.RestorePrinterSettings();
                }));
            }
        }

        private ICommand _openCloseSettingsCommand;

        /// <summary>
        /// Открытие или закрытие окна настроек
        /// </summary>
        public ICommand OpenCloseSettingsCommand
        {
            get
            {
                return _openCloseSettingsCommand ?? (_openCloseSettingsCommand = new RelayCommand(
                    () =>
                    {
                        // The parameter lists are cleared on every toggle, so they stay empty
                        // while settings are closed.
                        SheetParameters.Clear();
                        TitleBlockParameters.Clear();
                        ProjectParameters.Clear();

                        // Lists are loaded only when opening: from the selected document if there
                        // is one, otherwise from the active document.
                        if (!IsSettingsOpen)
                        {
                            var document = SelectedDocument != null
                                             ? SelectedDocument.Document
                                             : ModPlus.UiApplication.ActiveUIDocument.Document;

                            SheetParameters = RevitReadService.GetSheetParameters(document);
                            // Each list is replaced by a new object, so PropertyChanged is raised
                            // by hand. The first entry becomes the preselected parameter, or null
                            // if the list is empty.
                            OnPropertyChanged(nameof(SheetParameters));
                            SelectedSheetParameter = SheetParameters.FirstOrDefault();

                            TitleBlockParameters = RevitReadService.GetTitleBlockParameters(document);
                            OnPropertyChanged(nameof(TitleBlockParameters));
                            SelectedTitleBlockParameter = TitleBlockParameters.FirstOrDefault();

                            ProjectParameters = RevitReadService.GetProjectParameters(document);
                            OnPropertyChanged(nameof(ProjectParameters));
                            SelectedProjectParameter = ProjectParameters.FirstOrDefault();
                        }

                        // Flipping the flag runs the IsSettingsOpen setter, which saves and
                        // re-initializes on close.
                        IsSettingsOpen = !IsSettingsOpen;
                    }));
            }
        }

        private ICommand _openCloseUserFormatSettingsCommand;

        /// <summary>
        /// Открыть или закрыть дополнительные настройки пользовательских форматов
        /// </summary>
        public ICommand OpenCloseUserFormatSettingsCommand
        {
            get
            {
                return _openCloseUserFormatSettingsCommand ?? (_openCloseUserFormatSettingsCommand = new RelayCommand(() =>
                {
                    IsOpenUserFormatSettings = !IsOpenUserFormatSettings;
                }));
            }
        }

        /// <summary>
        /// Добавить выбранный из списка параметр для свойств листа
        /// </summary>
        public ICommand AddSelectedSheetParameterToMaskCommand
        {
            get
            {
                // The token is inserted at the caret by replacing the whole text, e.g. text "AB"
                // with caret 1 and parameter Number becomes "A<Number>B". Each source has its own
                // delimiters: angle brackets for sheet, hash signs for title block, asterisks for
                // project and percent signs for system values.
                return new RelayCommand<TextBox>(tb =>
                    tb.Text = tb.Text.Insert(tb.CaretIndex, $"<{SelectedSheetParameter}>"));
            }
        }

        /// <summary>
        /// Добавить выбранный из списка параметр для свойств штампа
        /// </summary>
        public ICommand AddSelectedTitleBlockParameterToMaskCommand
        {
            get
            {
                return new RelayCommand<TextBox>(tb =>
                    tb.Text = tb.Text.Insert(tb.CaretIndex, $"#{SelectedTitleBlockParameter}#"));
            }
        }

        /// <summary>
        /// Добавить выбранный из списка параметр для свойств проекта
        /// </summary>
        public ICommand AddSelectedProjectParameterToMaskCommand
        {
            get
            {
                return new RelayCommand<TextBox>(tb =>
                    tb.Text = tb.Text.Insert(tb.CaretIndex, $"*{SelectedProjectParameter}*"));
            }
        }

        /// <summary>
        /// Добавить выбранный из списка системный параметр
        /// </summary>
        public ICommand AddSelectedSystemVariableToMaskCommand
        {
            get
            {
                return new RelayCommand<TextBox>(tb =>
                    tb.Text = tb.Text.Insert(tb.CaretIndex, $"%{SelectedSystemVariable}%"));
            }
        }

        /// <summary>
        /// Добавить выбранный из списка параметр в маску имени объединенного файла
        /// </summary>
        public ICommand AddSelectedSheetParameterToMergedFileNameMaskCommand
        {
            get
            {
                // The merged file mask uses the same delimiters but reads its own set of selected
                // values.
                return new RelayCommand<TextBox>(tb =>
                    tb.Text = tb.Text = tb.Text.Insert(tb.CaretIndex, $"<{MergedFileNameSelectedSheetParameter}>"));
            }
        }

        /// <summary>
        /// Добавить выбранный из списка параметр для свойств проекта
        /// </summary>
        public ICommand AddSelectedProjectParameterToMergedFileNameMaskCommand
        {
            get
            {
                return new RelayCommand<TextBox>(tb =>
                    tb.Text = tb.Text.Insert(tb.CaretIndex, $"*{MergedFileNameSelectedProjectParameter}*"));
            }
        }

        /// <summary>
        /// Добавить выбранный из списка системный параметр
        /// </summary>
        public ICommand AddSelectedSystemVariableToMergedFileNameMaskCommand
        {
            get
            {
                return new RelayCommand<TextBox>(tb =>
                    tb.Text = tb.Text.Insert(tb.CaretIndex, $"%{MergedFileNameSelectedSystemVariable}%"));
            }
        }

        /// <summary>
        /// Выбор папки для сохранения
        /// </summary>
        public ICommand BrowseFolderCommand
        {
            get
            {
                // invokeInit tells whether re-initialization should follow a chosen folder. The
                // picker opens at the configured path if it exists, else at the desktop.
                return new RelayCommand<bool>(invokeInit => SafeExecute.Execute(() =>
                {
                    var configuration = GeneralSettings.CurrentConfiguration;
                    var folderBrowserDialog = new FolderPicker
                    {
                        Title = Language.GetItem("h40"),
                        InputPath = Directory.Exists(configuration.Path)
                            ? configuration.Path
                            : Environment.GetFolderPath(Environment.SpecialFolder.Desktop)
                    };

                    // A cancelled dialog, or a null result, leaves the path untouched.
                    if (folderBrowserDialog.ShowDialog(PrintCommand.MainWindow, true).GetValueOrDefault())
                    {
                        // The new path is saved at once, before any re-initialization.
                        configuration.Path = folderBrowserDialog.ResultPath;
                        SaveSettings();

                        // Если окно настроек было закрыто, то нужно перепроверить все
                        if (invokeInit)
                            InitPrinterAndSettings(_previousSelectedPrinterName != configuration.PrinterName);
                    }
                }));
            }
        }

        /// <summary>
        /// Печать
        /// </summary>
        public ICommand ExportCommand
        {
            get
            {
                // Runs ExportWorker through ExportRunner; the predicate below decides whether the
                // button is enabled.
                return _exportCommand ?? (_exportCommand = new RelayCommand(
                    () => ExportRunner(ExportWorker),
                    _ =>
                    {
                        // A chosen format counts only if it can run: DWG or DXF with DWG export
                        // enabled, PDF or merged PDF with PDF export enabled, or DWF or DWFX,
                        // which no flag gates.
                        var result = IsEnabledDwgExport && (GeneralSettings.CurrentConfiguration.IsDwg || GeneralSettings.CurrentConfiguration.IsDxf) ||
                                     IsEnabledPdfExport && (GeneralSettings.CurrentConfiguration.IsPdf || GeneralSettings.CurrentConfiguration.IsMergedPdf) ||
                                     GeneralSettings.CurrentConfiguration.IsDwf || GeneralSettings.CurrentConfiguration.IsDwfx;

                        // It also needs at least one selected sheet and a usable target: either
                        // export beside each document, or an existing configured path. E.g. PDF
                        // chosen and enabled, two sheets ticked, path missing and not exporting
                        // beside documents gives false.
                        return result && SheetsCountSelected > 0
                                      && (GeneralSettings.CurrentConfiguration.ExportToDocumentLocationDirectory
                                          || GeneralSettings.CurrentConfiguration.IsExportPathExists);
                    }
                    ));
            }
        }

        private ICommand _exportCurrentCommand;

        /// <summary>
        /// Печать текущего вида
        /// </summary>
        public ICommand ExportCurrentCommand
        {
            get
            {
                return _exportCurrentCommand ?? (_exportCurrentCommand = new RelayCommand(() =>
                {
                    // обработка на случай, если активный вид - лист, но он пустой

                    var viewSheet = _uiApplication.ActiveUIDocument.ActiveGraphicalView as ViewSheet;
                    // Nothing happens when the active view is not a sheet.
                    if (viewSheet == null)
                        return;
                    // Title block instances placed on the active sheet, collected with the sheet
                    // as owner view.
                    var familyInstances =
                        new FilteredElementCollector(_uiApplication.ActiveUIDocument.Document, viewSheet.Id)
                            .WhereElementIsNotElementType()
                            .OfCategory(BuiltInCategory.OST_TitleBlocks)
                            .OfClass(typeof(FamilyInstance))
                            .OfType<FamilyInstance>();

                    // A sheet without a title block gets a message and is not exported.
                    if (!familyInstances.Any())
                    {
                        DialogManager.ShowMessageAsync(MainWindow, Language.GetItem("err27"));
                        return;
                    }

                    ExportRunner(ExportCurrentWorker);
                }));
            }
        }

        /// <summary>
        /// Изменение перечня документов
        /// </summary>
        private void OpenedDocumentsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // ShowSelectedSheetsCountInEachDocument depends on the document count, so each
            // collection change re-raises it.
            OnPropertyChanged(nameof(ShowSelectedSheetsCountInEachDocument));
        }

        /// <summary>
        /// Активация вида
        /// </summary>
        /// <param name="e">Параметры события</param>
        public void OnViewActivated(ViewActivatedEventArgs e) => SafeExecute.Execute(() =>
        {
            // View events are ignored while the progress panel is visible, that is between
            // ExportRunner and the end of Export.
            if (IsVisibleProgress)
                return;

            // На какие документы было изменение?
            var activeDocuments = ModPlus.UiApplication.Application.Documents.OfType<Document>().Select(d => d.GetHashCode()).ToList();

            // Есть документы, которых нет в активных экземплярах приложения
            for (var i = OpenedDocuments.Count - 1; i >= 0; i--)
            {
                // Walking backwards keeps RemoveAt from shifting entries not yet visited.
                // Documents are matched by comparing Document hash codes with DocumentHashCode.
                var printDocument = OpenedDocuments[i];
                if (activeDocuments.Contains(printDocument.DocumentHashCode))
                    continue;

                // так как этого документа больше нет, то нужно обновить перечень документов
                OpenedDocuments.RemoveAt(i);
            }

            // A document that should be read but is missing means one was opened, so everything is read again;
            // otherwise only the bold mark of the active view is moved.
            var expectedDocuments = GeneralSettings.ProcessAllOpenedFiles
                ? ModPlus.UiApplication.Application.Documents.OfType<Document>()
                    .Where(d => !string.IsNullOrEmpty(d.Title) && !d.IsLinked).ToList()
                : new List<Document> { ModPlus.UiApplication.ActiveUIDocument.Document };
            // With ProcessAllOpenedFiles off, only the active document is expected, so switching
            // to another project that has no entry triggers a full re-read.
            if (expectedDocuments.Any(d => OpenedDocuments.All(p => p.DocumentHashCode != d.GetHashCode())))
            {
                ReadDocuments();
            }
            else
            {
                HighlightActiveViewOfCurrentDocument();
            }
        });

        /// <summary>
        /// Изменение документа
        /// </summary>
        /// <param name="sender">Отправитель</param>
        /// <param name="e">Параметры события</param>
        private void OpenedDocumentOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Per-document counts are forwarded as the context's aggregated properties. A change
            // in selected sheets also recomputes that document's mask names, which take the sheets
            // for print as input.
            if (e.PropertyName == nameof(PrintDocument.SheetsCountFormatErrorProblem))
            {
                OnPropertyChanged(nameof(SheetsCountFormatErrorProblem));
            }
            else if (e.PropertyName == nameof(PrintDocument.SheetsCountSelected))
            {
                OnPropertyChanged(nameof(SheetsCountSelected));
                SetNameByMask((PrintDocument)sender);
            }
        }

        #region Request

        /// <summary>
        /// Команда при начальном рендеринге окна
        /// </summary>
        private ICommand _onContentRenderedCommand;

        /// <summary>
        /// Команда для кнопки экспорта
        /// </summary>
        private ICommand _exportCommand;

        #endregion

        /// <summary>
        /// Запись настроек в файл
        /// </summary>
        private void SaveSettings() => _userSettingsService.Set(GeneralSettings);

        /// <summary>
        /// Сохранение информации о цвете строк в файл
        /// </summary>
        private void SaveRowItemColorSettings()
        {
            // Color files live in a SheetExport folder under the user data directory;
            // CreateDirectory does nothing if it already exists.
            var directoryPath = Path.Combine(
                Constants.UserDataDirectory,
                "SheetExport");
            Directory.CreateDirectory(directoryPath);
            foreach (var printDocument in OpenedDocuments)
                SaveRowItemColorSettings(printDocument, directoryPath);
        }

        /// <summary>
        /// Сохранение информации о цвете строк в файл
        /// </summary>
        /// <param name="printDocument">Документ</param>
        /// <param name="path">Путь к папке для сохранения. Необязательный параметр. Если не задан, то используется дефолтное значение</param>
        private void SaveRowItemColorSettings(PrintDocument printDocument, string path = null)
        {
            // Without an explicit folder the same default folder is used and created, so
            // single-document calls such as RemoveDocument need no setup.
            if (string.IsNullOrEmpty(path))
            {
                path = Path.Combine(
                    Constants.UserDataDirectory,
                    "SheetExport");
                Directory.CreateDirectory(path);
            }

            // The list is flat: each top-level row followed by all its nested items, so loading
            // can match any level by title.
            var list = new List<RowItemColorSettings>();
            foreach (var rowItem in printDocument.RowItems)
            {
                list.Add(new RowItemColorSettings(rowItem));
                list.AddRange(rowItem.GetAllItems().Select(item => new RowItemColorSettings(item)));
            }

            // The file is named after the document title and holds JSON. Documents sharing a title
            // share one file, and the last write wins.
            var filePath = Path.Combine(path, $"{printDocument.Title}.dat");
            File.WriteAllText(filePath, JsonConvert.SerializeObject(list));
        }

        /// <summary>
        /// Чтение документов
        /// </summary>
        private void ReadDocuments()
        {
            // Reading closes the read-settings panel and shows the document list.
            IsOpenReadSheetSettings = false;

            IsVisibleDocuments = true;

            // Colors of the current rows are saved before the list is cleared, so the reload below
            // restores them.
            if (OpenedDocuments.Any())
            {
                // Сохранить информацию
                SaveRowItemColorSettings();
            }

            OpenedDocuments.Clear();

            // Sheets preselected in Revit: invalid ids are skipped, the rest are resolved in the
            // active document, and only ViewSheet elements are kept.
            var selectedSheetIds = _uiApplication.ActiveUIDocument.Selection
                .GetElementIds()
                .Where(id => id != ElementId.InvalidElementId)
                .Select(_uiApplication.ActiveUIDocument.Document.GetElement)
                .Where(e => e is ViewSheet)
                .Select(e => e.Id).ToList();

            var processAllOpenedFiles = GeneralSettings.ProcessAllOpenedFiles;
            var processLinkedFiles = GeneralSettings.ProcessAllLinkedFiles;

            if (processAllOpenedFiles)
            {
                // Every open non-linked document with a title is read. The preselection applies
                // only to the active one; others start from an empty list.
                var allDocuments = _uiApplication.Application.Documents
                    .OfType<Document>()
                    .Where(d => !string.IsNullOrEmpty(d.Title) && !d.IsLinked);
                foreach (var document in allDocuments)
                {
                    var printDocument = new PrintDocument(
                        document,
                        null,
                        null,
                        GeneralSettings,
                        Equals(document, _uiApplication.ActiveUIDocument.Document) ? selectedSheetIds : new List<ElementId>());
                    // Subscribing before adding means count changes reach the aggregated
                    // properties from the start.
                    printDocument.PropertyChanged += OpenedDocumentOnPropertyChanged;
                    OpenedDocuments.Add(printDocument);
                    // Linked documents are appended directly after their host.
                    if (processLinkedFiles)
                    {
                        ReadLinkedDocuments(document);
                    }
                }
            }
            else
            {
                var document = _uiApplication.ActiveUIDocument.Document;

                var printDocument = new PrintDocument(
                    document,
                    null,
                    null,
                    GeneralSettings,
                    selectedSheetIds);
                printDocument.PropertyChanged += OpenedDocumentOnPropertyChanged;
                OpenedDocuments.Add(printDocument);

                if (processLinkedFiles)
                {
                    ReadLinkedDocuments(document);
                }
            }

            // The active document's entry is selected, otherwise the first one, or null when
            // nothing was read.
            SelectedDocument = OpenedDocuments.FirstOrDefault(d => Equals(d.Document, ModPlus.UiApplication.ActiveUIDocument.Document))
                               ?? OpenedDocuments.FirstOrDefault();

            // Загрузка информации о цвете строк из файла
            foreach (var openedDocument in OpenedDocuments)
            {
                // Cached colors are matched by Title only, and the first cached entry with an
                // equal title wins; e.g. two sheets both titled "A-01" get the same color.
                var cachedList = LoadRowItemColorSettingsList(openedDocument);
                if (!cachedList.Any())
                    continue;

                foreach (var rowItem in openedDocument.RowItems)
                {
                    var s = cachedList.FirstOrDefault(i => i.Title == rowItem.Title);
                    if (s != null)
                    {
                        rowItem.ColorType = s.ColorType;
                    }

                    // Nested items are matched against the same flat list.
                    foreach (var item in rowItem.GetAllItems())
                    {
                        var si = cachedList.FirstOrDefault(i => i.Title == item.Title);
                        if (si != null)
                        {
                            item.ColorType = si.ColorType;
                        }
                    }
                }
            }

            // The aggregated counts are raised explicitly because the collection was rebuilt.
            OnPropertyChanged(nameof(SheetsCountFormatErrorProblem));
            OnPropertyChanged(nameof(SheetsCountSelected));

            // Bold marking and mask names are refreshed for the new rows.
            HighlightActiveViewOfCurrentDocument();

            SetNameByMask();
        }

        /// <summary>
        /// Получение списка в виде <see cref="RowItemColorSettings"/>
        /// </summary>
        /// <param name="printDocument">Документ</param>
        /// <returns></returns>
        private List<RowItemColorSettings> LoadRowItemColorSettingsList(PrintDocument printDocument)
        {
            // Loading also creates the folder. A missing file, or JSON that deserializes to null,
            // yields an empty list, which the caller skips.
            var directoryPath = Path.Combine(
                Constants.UserDataDirectory,
                "SheetExport");
            Directory.CreateDirectory(directoryPath);

            var filePath = Path.Combine(directoryPath, $"{printDocument.Title}.dat");

            if (File.Exists(filePath))
            {
                return JsonConvert.DeserializeObject<List<RowItemColorSettings>>(File.ReadAllText(filePath))
                       ?? new List<RowItemColorSettings>();
            }

            return new List<RowItemColorSettings>();
        }

        /// <summary>
        /// Чтение связанных файлов
        /// </summary>
        /// <param name="document">Документ, в котором есть связанные файлы</param>
        private void ReadLinkedDocuments(Document document)
        {
            // Link instances placed in the host document.
            var links = new FilteredElementCollector(document)
                .WhereElementIsNotElementType()
                .OfCategory(BuiltInCategory.OST_RvtLinks)
                .OfClass(typeof(RevitLinkInstance))
                .OfType<RevitLinkInstance>()
                .ToList();

            // Links of an unsaved host (empty PathName) are not read; a message names the document
            // and the method returns.
            if (links.Any() && string.IsNullOrEmpty(document.PathName))
            {
                MessageBox.Show(string.Format(Language.GetItem("err22"), document.Title));
                return;
            }

            // Per-link failures are collected in a local result service and shown after the loop,
            // so one broken link does not stop the others.
            var rs = new ResultService();
            // Only link types loaded in the host are considered. Each type uses its first
            // instance, so a link placed several times is read once.
            var revitLinkTypes = new FilteredElementCollector(document)
                .WhereElementIsElementType()
                .OfCategory(BuiltInCategory.OST_RvtLinks)
                .OfClass(typeof(RevitLinkType))
                .OfType<RevitLinkType>()
                .Where(t => RevitLinkType.IsLoaded(document, t.Id));
            foreach (var revitLinkType in revitLinkTypes)
            {
                try
                {
                    var instance = links.FirstOrDefault(i => i.GetTypeId() == revitLinkType.Id);
                    var linkedDocument = instance?.GetLinkDocument();
                    // Types with no instance, or no linked document, are skipped without a
                    // message.
                    if (linkedDocument == null)
                        continue;

                    var printDocument = new PrintDocument(
                        linkedDocument,
                        instance,
                        revitLinkType,
                        GeneralSettings,
                        new List<ElementId>());
                    printDocument.PropertyChanged += OpenedDocumentOnPropertyChanged;
                    OpenedDocuments.Add(printDocument);
                }
                catch (Exception exception)
                {
                    // The error names the link type and the exception message, keyed by the type's
                    // id.
                    rs.Add(
                        string.Format(Language.GetItem("err30"), revitLinkType.Name, exception.Message),
                        revitLinkType.Id.ToString(),
                        ResultItemType.Error);
                }
            }

            rs.Show(MainWindow);
        }

        /// <summary>
        /// Инициализация принтера, если установлен данный функционал
        /// </summary>
        /// <param name="initPdfPrinter">Инициализировать ли PDF-принтер?</param>
        /// <returns></returns>
        private void InitPrinterAndSettings(bool initPdfPrinter) => RenbeRiaEvent.Run(() =>
        {
            // Every run starts with all flags cleared and both exports enabled, then re-derives
            // them; ValidateExportPath sets the final enablement.
            _errorExportPath = false;
            _errorInitPrinter = false;
            _errorInitPrinterMessage = string.Empty;
            _errorPrinterNotSelected = false;
            _errorPrinterNotInstalled = false;
            _errorPrinterNotSupported = false;
            _errorDwgExportOptions = false;
            IsEnabledDwgExport = true;
            IsEnabledPdfExport = true;
            try
            {
                var configuration = GeneralSettings.CurrentConfiguration;

                // If the printer list could not be read and PDF goes through printing, PDF export
                // is disabled with the enumeration error. Masks and path are still refreshed, and
                // the DWG setup check is skipped.
                if (_printerManager.IsPrintersEnumerationFailed && configuration.PdfOutputVia == PdfOutputVia.Printing)
                {
                    PrintCommand.Logger?.Warn(
                        "Инициализация принтера пропущена: не удалось получить список установленных принтеров",
                        nameof(InitPrinterAndSettings));
                    _printer = null;
                    _errorInitPrinter = true;
                    _errorInitPrinterMessage = _printerManager.PrintersEnumerationErrorMessage;
                    IsEnabledPdfExport = false;
                    SetNameByMask();
                    ValidateExportPath();
                    return;
                }

                // The printer is (re)initialized when forced, or when printing is used and no
                // printer exists yet; e.g. an unforced call with a printer already present skips
                // this block.
                if (initPdfPrinter
                    || configuration.PdfOutputVia == PdfOutputVia.Printing && _printer == null)
                {
                    if (configuration.PdfOutputVia == PdfOutputVia.Printing)
                    {
                        if (_printerManager.IsPrinterInstalled(configuration.PrinterName))
                        {
                            if (IsPrinterSupported)
                            {
                                // Инициализация выбранного принтера
                                try
                                {
                                    // Order matters: initialize, select the driver in Revit on the
                                    // dispatcher, then record the name. An initialization failure
                                    // keeps the previous name, so the next comparison still sees a
                                    // change.
                                    _printer = _printerManager.InitPdfPrinter(configuration.PrinterName);
                                    _dispatcher.Invoke(ChangePrinter);
                                    _previousSelectedPrinterName = configuration.PrinterName;
                                }
                                catch (Exception exception)
                                {
                                    PrintCommand.Logger?.Error(
                                        $"Ошибка инициализации принтера \"{configuration.PrinterName}\"",
                                        exception,
                                        nameof(InitPrinterAndSettings));
                                    _printer = null;
                                    _errorInitPrinter = true;
                                    _errorInitPrinterMessage = exception.Message;
                                    IsEnabledPdfExport = false;
                                }
                            }
                            else
                            {
                                // An unsupported printer is dropped here; its error flag is set by
                                // the check below.
                                _printer = null;
                            }
                        }
                        else
                        {
                            _printer = null;
                            // An empty name means no printer is chosen; a non-empty one that is
                            // not installed gets the not-installed message.
                            if (string.IsNullOrEmpty(configuration.PrinterName))
                                _errorPrinterNotSelected = true;
                            else
                                _errorPrinterNotInstalled = true;
                            IsEnabledPdfExport = false;
                        }
                    }
                    else
                    {
                        // Other output modes need no printer, so PDF export stays enabled.
                        IsEnabledPdfExport = true;
                    }
                }

                // The support check runs even when initialization was skipped, so switching to an
                // unsupported printer disables PDF export.
                if (!IsPrinterSupported && configuration.PdfOutputVia == PdfOutputVia.Printing)
                {
                    _printer = null;
                    _errorPrinterNotSupported = true;
                    IsEnabledPdfExport = false;
                }

                // An empty DWG setup name disables DWG and DXF export.
                if (string.IsNullOrEmpty(configuration.DwgExportOptionsName))
                {
                    _errorDwgExportOptions = true;
                    IsEnabledDwgExport = false;
                }

                SetNameByMask();
                ValidateExportPath();
            }
            catch (Exception exception)
            {
                // Unexpected failures are shown in the exception box. The finally block still
                // refreshes the warning text, including after the early return above.
                ExceptionBox.ShowInExceptionBox(exception);
            }
            finally
            {
                OnPropertyChanged(nameof(WarningMessage));
                OnPropertyChanged(nameof(IsVisibleWarningMessage));
            }
        });

        /// <summary>
        /// Изменены общие настройки
        /// </summary>
        /// <param name="sender">Отправитель</param>
        /// <param name="e">Данные события</param>
        private void GeneralSettingsOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only switching to another configuration is handled here; edits inside the current
            // one arrive through the handler below.
            if (e.PropertyName != nameof(GeneralSettings.CurrentConfiguration))
                return;

            try
            {
                var configuration = GeneralSettings.CurrentConfiguration;

                // The new configuration gets the same printer and DWG setup fallbacks as on window
                // start.
                var printers = InstalledPrinters;
                if (string.IsNullOrEmpty(configuration.PrinterName) || !printers.Contains(configuration.PrinterName))
                {
                    configuration.PrinterName = printers.FirstOrDefault();
                }

                var dwgOptions = DwgExportOptionsNames;
                if (string.IsNullOrEmpty(configuration.DwgExportOptionsName) || !dwgOptions.Contains(configuration.DwgExportOptionsName))
                {
                    configuration.DwgExportOptionsName = dwgOptions.FirstOrDefault();
                }

                // Re-initialization is forced only when the new configuration's printer differs
                // from the last one initialized.
                InitPrinterAndSettings(_previousSelectedPrinterName != GeneralSettings.CurrentConfiguration.PrinterName);

                OnPropertyChanged(nameof(IsPrinterSupported));
            }
            catch (Exception exception)
            {
                // Failures here are logged only, without a message to the user.
                PrintCommand.Logger?.Error("Ошибка при смене конфигурации настроек", exception, nameof(GeneralSettingsOnPropertyChanged));
            }
        }

        /// <summary>
        /// Изменены параметры текущей конфигурации
        /// </summary>
        /// <param name="sender">Отправитель</param>
        /// <param name="e">Данные события</param>
        private void GeneralSettingsOnCurrentConfigurationPropertyChanged(object sender, string e)
        {
            // Printer name or output mode changes only refresh the support flag; the printer
            // itself is re-initialized when settings close.
            if (e == nameof(GeneralSettings.CurrentConfiguration.PrinterName)
                || e == nameof(GeneralSettings.CurrentConfiguration.PdfOutputVia))
            {
                OnPropertyChanged(nameof(IsPrinterSupported));
            }
            else if (e == nameof(GeneralSettings.CurrentConfiguration.Path)
                     || e == nameof(GeneralSettings.CurrentConfiguration.ExportToDocumentLocationDirectory))
            {
                // Path changes re-run validation immediately, so buttons and warnings follow the
                // edit.
                ValidateExportPath();
            }
            else if (e == nameof(GeneralSettings.CurrentConfiguration.IsAnyPdf))
            {
                // IsAnyPdf feeds IsEnabledExportCurrent, so the current-sheet button is
                // re-evaluated.
                OnPropertyChanged(nameof(IsEnabledExportCurrent));
            }
        }

        /// <summary>
        /// Проверка корректности пути экспорта
        /// </summary>
        private void ValidateExportPath()
        {
            // A path error needs both conditions: export beside documents is off, and the path is
            // empty or missing. E.g. an empty path with export beside documents on is not an
            // error.
            if (!GeneralSettings.CurrentConfiguration.ExportToDocumentLocationDirectory
                && (string.IsNullOrEmpty(GeneralSettings.CurrentConfiguration.Path)
                    || !Directory.Exists(GeneralSettings.CurrentConfiguration.Path)))
            {
                _errorExportPath = true;

                // A path error disables both exports, whatever the other flags say.
                IsEnabledPdfExport = false;
                IsEnabledDwgExport = false;
            }
            else
            {
                _errorExportPath = false;
                // Otherwise PDF is enabled only with no printer error and, when printing is used,
                // an initialized printer. DWG is enabled only when a DWG setup name is present.
                IsEnabledPdfExport = !_errorInitPrinter
                                     && !_errorPrinterNotSelected
                                     && !_errorPrinterNotInstalled
                                     && !_errorPrinterNotSupported
                                     && IsPrinterInitialized;
                IsEnabledDwgExport = !_errorDwgExportOptions;
            }

            OnPropertyChanged(nameof(WarningMessage));
            OnPropertyChanged(nameof(IsVisibleWarningMessage));
        }

        /// <summary>
        /// Заполнить свойство "Имя документа по маске" по маске
        /// </summary>
        private void SetNameByMask()
        {
            // Mask names are computed only when the sheet tree shows them and either the
            // organization or the configuration defines a mask.
            var configuration = GeneralSettings.CurrentConfiguration;
            if (!configuration.ShowMaskNameInSheetTree || !HasNameMask())
                return;
            foreach (var printDocument in OpenedDocuments)
            {
                SetNameByMask(printDocument);
            }
        }

        /// <summary>
        /// Заполнить свойство "Имя документа по маске" по маске
        /// </summary>
        /// <param name="printDocument">Документ</param>
        private void SetNameByMask(PrintDocument printDocument)
        {
            var configuration = GeneralSettings.CurrentConfiguration;
            if (!configuration.ShowMaskNameInSheetTree || !HasNameMask())
                return;

            // The sheets chosen for print are materialized once and passed to every mask call for
            // this document.
            var printCount = printDocument.GetSheetsForPrint().ToList();

            foreach (var rowItem in printDocument.GetAllSheets())
            {
                rowItem.MaskName = _fileCreator.GetMaskFilename(rowItem, configuration, OrganizationConfiguration, printCount);
            }
        }

        /// <summary>
        /// Есть ли настроенные маски имени файла или страниц
        /// </summary>
        /// <returns></returns>
        private bool HasNameMask()
        {
            return OrganizationConfiguration.HasFileNameMask || GeneralSettings.CurrentConfiguration.HasNameMask;
        }

        /// <summary>
        /// Выбор принтера
        /// </summary>
        private void ChangePrinter()
        {
            // Selects the configured printer as the active document's print driver inside a
            // transaction, with the matching Revit dialog suppressed.
            var document = _uiApplication.ActiveUIDocument.Document;

            using (new DialogSuppressionScope(_uiApplication, "SelectNewPrintDriver"))
            using (var t = new Transaction(document, "fix_bug_REVIT-74585"))
            {
                // On success the transaction commits. Any failure rolls back and is logged as a
                // warning, not rethrown, so the caller still records the printer name.
                t.Start();
                try
                {
                    var printManager = document.PrintManager;
                    printManager.SelectNewPrintDriver(GeneralSettings.CurrentConfiguration.PrinterName);
                    t.Commit();
                    PrintCommand.Logger?.Info($"Принтер выбран в Revit (SelectNewPrintDriver): \"{printManager.PrinterName}\"", nameof(ChangePrinter));
                }
                catch (RevitException exception)
                {
                    t.RollBack();
                    PrintCommand.Logger?.Warn(
                        $"Не удалось выбрать принтер \"{GeneralSettings.CurrentConfiguration.PrinterName}\" в Revit (SelectNewPrintDriver): {exception.GetType().Name}: {exception.Message}",
                        nameof(ChangePrinter));
                }
                catch (Exception exception)
                {
                    t.RollBack();
                    PrintCommand.Logger?.Warn(
                        $"Не удалось выбрать принтер \"{GeneralSettings.CurrentConfiguration.PrinterName}\" в Revit (SelectNewPrintDriver): {exception.GetType().Name}: {exception.Message}",
                        nameof(ChangePrinter));
                }
            }
        }

        /// <summary>
        /// Проверка размеров листов
        /// </summary>
        private void DetectFormats()
        {
            // Re-runs format detection for every sheet of every read document, then raises the
            // format-problem count.
            foreach (var printDocument in OpenedDocuments)
                foreach (var rowItem in printDocument.GetAllSheets())
                {
                    rowItem.DetectFormat();
                }

            OnPropertyChanged(nameof(SheetsCountFormatErrorProblem));
        }

        /// <summary>
        /// Подсвечивает жирным вид, который активен в текущем документе
        /// </summary>
        private void HighlightActiveViewOfCurrentDocument()
        {
            // Sheet rows whose id equals the active view's id become bold; all others become
            // normal.
            var activeViewId = ModPlus.UiApplication.ActiveUIDocument.ActiveGraphicalView.Id;
            foreach (var printDocument in OpenedDocuments)
            {
                foreach (var sheetRow in printDocument.GetAllSheets())
                {
                    sheetRow.NameFontWeight = sheetRow.Id == activeViewId ? System.Windows.FontWeights.Bold : System.Windows.FontWeights.Normal;
                }
            }
        }

        /// <summary>
        /// Запуск выполнения указанной функции
        /// </summary>
        /// <param name="exportWorker"></param>
        private void ExportRunner(DoWorkEventHandler exportWorker)
        {
            // Prior results are cleared and the progress bar is reset before the panel shows;
            // while it is visible, view activation events are ignored.
            ResultService?.Clear();

            MainWindow.SetProgressValue(0);
            SetStatus(string.Empty, string.Empty);
            IsVisibleProgress = true;

            // Each run gets a new worker. Both handlers invoke Export on the captured dispatcher,
            // so the worker thread waits until Export returns while the export itself runs on that
            // dispatcher's thread.
            _backgroundWorker = new BackgroundWorker();
            _backgroundWorker.WorkerReportsProgress = true;
            _backgroundWorker.DoWork += exportWorker;
            _backgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Печать всех открытых документов
        /// </summary>
        /// <param name="sender">Отправитель</param>
        /// <param name="e">Данные события</param>
        private void ExportWorker(object sender, DoWorkEventArgs e) => _dispatcher.Invoke(() =>
            Export(OpenedDocuments.ToList()));

        /// <summary>
        /// Печать текущего
        /// </summary>
        /// <param name="sender">Отправитель</param>
        /// <param name="e">Данные события</param>
        private void ExportCurrentWorker(object sender, DoWorkEventArgs e)
        {
            List<PrintDocument> printDocuments;
            // Format flags are copied so they can be written back after the forced single-PDF
            // export.
            bool dwf = GeneralSettings.CurrentConfiguration.IsDwf,
                dwfx = GeneralSettings.CurrentConfiguration.IsDwfx,
                dwg = GeneralSettings.CurrentConfiguration.IsDwg,
                pdf = GeneralSettings.CurrentConfiguration.IsPdf,
                mergedPdf = GeneralSettings.CurrentConfiguration.IsMergedPdf;
            try
            {
                var revitDoc = _uiApplication.ActiveUIDocument.Document;
                // Each format flag, saved above, is forced so that exporting the current sheet
                // always produces a single plain PDF, whatever the configuration says; the saved
                // values are written back below.
                GeneralSettings.CurrentConfiguration.IsDwf = false;
                GeneralSettings.CurrentConfiguration.IsDwfx = false;
                GeneralSettings.CurrentConfiguration.IsDwg = false;
                GeneralSettings.CurrentConfiguration.IsPdf = true;
                GeneralSettings.CurrentConfiguration.IsMergedPdf = false;

                // One PrintDocument is built directly from the active sheet and its document.
                printDocuments = new List<PrintDocument>(1)
                {
                    new PrintDocument((ViewSheet)_uiApplication.ActiveUIDocument.ActiveGraphicalView, revitDoc, GeneralSettings)
                };

                if (OpenedDocuments.Any())
                {
                    // When documents have been read, the sheet's row color is copied from the
                    // matching row. If the active document or sheet is not among them, First
                    // throws and the catch below restores the flags; e.g. with only another
                    // project read, this raises InvalidOperationException.
                    var item = printDocuments[0].GetSheetsForPrint().First();

                    var openedSheet = OpenedDocuments
                        .First(d => d.Document.Equals(revitDoc))
                        .GetAllSheets()
                        .First(s => s.Id == item.Id);

                    item.ColorType = openedSheet.ColorType;
                }
            }
            catch (Exception exception)
            {
                // An exception here restores the flags before returning, so the configuration
                // keeps the user's formats.
                RestoreFormatFlags();
                ExceptionBox.ShowInExceptionBox(exception);
                return;
            }

            // Invoke blocks this worker thread until Export returns; only then are the flags
            // restored.
            _dispatcher.Invoke(() => Export(printDocuments));

            try
            {
                // Restoration is wrapped separately, so a failure here is shown without escaping
                // the worker.
                RestoreFormatFlags();
            }
            catch (Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
            }

            // Writes back the five saved flags; both the error path and the normal path use it.
            void RestoreFormatFlags()
            {
                GeneralSettings.CurrentConfiguration.IsDwf = dwf;
                GeneralSettings.CurrentConfiguration.IsDwfx = dwfx;
                GeneralSettings.CurrentConfiguration.IsDwg = dwg;
                GeneralSettings.CurrentConfiguration.IsPdf = pdf;
                GeneralSettings.CurrentConfiguration.IsMergedPdf = mergedPdf;
            }
        }

        /// <summary>
        /// Экспорт документа/-ов
        /// </summary>
        /// <param name="printDocuments">Параметры документов для экспорта</param>
        private void Export(List<PrintDocument> printDocuments) => RenbeRiaEvent.Run(() =>
        {
            using (PrintCommand.Logger?.Scope("ЭКСПОРТ", nameof(Export)))
            {
                try
                {
                    try
                    {
                        // A fresh token source is created per export; CancelExportCommand and
                        // window closing cancel whichever is current.
                        _cancellationTokenSource = new CancellationTokenSource();

                        // Revit warnings are switched off for the export, with the configured
                        // temp-view handling, and switched back on in the finally block.
                        WarningSuppressor.TempViewProcessVariant = GeneralSettings.CurrentConfiguration.TempViewProcessVariant;
                        WarningSuppressor.TurnOffWarnings(ModPlus.UiApplication);

                        // Init receives the current printer and the enablement flags, so formats
                        // disabled by InitPrinterAndSettings reach the task as false.
                        var task = _printTask.Init(_printer, GeneralSettings, printDocuments, ResultService, IsEnabledPdfExport, IsEnabledDwgExport);

                        // The progress maximum is read after Init, once the job count is known.
                        ProgressMaximum = _printTask.JobCount;

                        MainWindow.SetProgressTitle(Language.GetCommonItem("export"));

                        // The task gets this context for progress and the token for cancellation.
                        var result = task.Execute(this, _cancellationTokenSource.Token);

                        PrintCommand.Logger?.Info(
                            $"Экспорт завершен. Результат: {result}. " +
                            $"Отмена запрошена: {_cancellationTokenSource.IsCancellationRequested}",
                            nameof(Export));

                        // The single & evaluates both sides. Results and the final dialog appear
                        // only when cancellation was not requested and the task reported success.
                        if (!_cancellationTokenSource.IsCancellationRequested & result)
                        {
                            // Если отмена не запрошена, то экспорт завершен и нужно показать сообщение об окончании
                            ResultService?.Show();
                            ShowFinalDialog(printDocuments);
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancellation is logged and otherwise ignored; the finally block still
                        // hides progress.
                        PrintCommand.Logger?.Warn("Экспорт отменен", nameof(Export));
                        // игнорируем отмену
                    }
                    catch (PathTooLongException pathTooLongException)
                    {
                        // A too-long path is shown as a UserException built from its message,
                        // after the token is cancelled.
                        PrintCommand.Logger?.Error("Слишком длинный путь", pathTooLongException, nameof(Export));
                        SafeCancelExport();
                        SafeShowExceptionBox(new UserException(pathTooLongException.Message, true, false));
                    }
                    catch (Exception exception)
                    {
                        // Other failures also cancel the token, then queue the exception box on a
                        // dispatcher.
                        PrintCommand.Logger?.Error("Необработанная ошибка экспорта", exception, nameof(Export));
                        SafeCancelExport();
                        SafeShowExceptionBox(exception);
                    }
                }
                finally
                {
                    // Each cleanup step is wrapped on its own, so a failure restoring warnings
                    // does not leave progress visible.
                    try
                    {
                        WarningSuppressor?.TurnOnWarnings(ModPlus.UiApplication);
                    }
                    catch (Exception exception)
                    {
                        PrintCommand.Logger?.Error("Не удалось отключить подавление диалогов Revit", exception, nameof(Export));
                    }

                    try
                    {
                        ResultService?.Clear();
                        IsVisibleProgress = false;
                    }
                    catch (Exception exception)
                    {
                        PrintCommand.Logger?.Error("Ошибка при завершении экспорта", exception, nameof(Export));
                    }

                    // The log file location is written at the end of every export.
                    PrintCommand.Logger?.Info($"Лог-файл: \"{PrintCommand.Logger.FilePath}\"", nameof(Export));
                }
            }
        });

        private void SafeCancelExport()
        {
            try
            {
                // Exceptions from Cancel are logged and not rethrown, so the catch blocks in
                // Export can go on to report the original error.
                _cancellationTokenSource?.Cancel();
            }
            catch (Exception exception)
            {
                PrintCommand.Logger?.Error("Не удалось отменить задачу экспорта", exception, nameof(SafeCancelExport));
            }
        }

        private void SafeShowExceptionBox(Exception exception)
        {
            try
            {
                // The window's dispatcher is preferred, with the captured one as fallback. If
                // neither exists, or the chosen one is shutting down, the box is skipped with a
                // warning.
                var dispatcher = MainWindow?.Dispatcher ?? _dispatcher;
                if (dispatcher == null || dispatcher.HasShutdownStarted || dispatcher.HasShutdownFinished)
                {
                    PrintCommand.Logger?.Warn(
                        "Диспетчер недоступен. Окно с сообщением об ошибке показано не будет",
                        nameof(SafeShowExceptionBox));
                    return;
                }

                // BeginInvoke queues the box instead of waiting for it, so Export's finally block
                // runs without the dialog being closed first.
                dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        PrintCommand.Logger?.Info("Показ окна с сообщением об ошибке: начало", nameof(SafeShowExceptionBox));
                        ExceptionBox.ShowInExceptionBox(exception);
                        PrintCommand.Logger?.Info("Показ окна с сообщением об ошибке: окно закрыто", nameof(SafeShowExceptionBox));
                    }
                    catch (Exception exceptionBoxException)
                    {
                        PrintCommand.Logger?.Error("Не удалось показать окно с сообщением об ошибке", exceptionBoxException, nameof(SafeShowExceptionBox));
                    }
                }));

                PrintCommand.Logger?.Info("Показ окна с сообщением об ошибке поставлен в очередь диспетчера", nameof(SafeShowExceptionBox));
            }
            catch (Exception exceptionBoxException)
            {
                PrintCommand.Logger?.Error("Не удалось поставить показ окна с сообщением об ошибке в очередь диспетчера", exceptionBoxException, nameof(SafeShowExceptionBox));
            }
        }

        private void ShowFinalDialog(List<PrintDocument> printDocuments)
        {
            MainWindow.Dispatcher.Invoke(() => SafeExecute.Execute(() =>
            {
                // Folders to offer after export; the set keeps each folder once, e.g. two
                // documents from one folder open it once.
                var manualDecision = new HashSet<string>();
                // With export beside documents, each exported document adds its parent folder, or
                // the configured path when that folder is missing but the path exists. Unexported
                // documents add nothing.
                if (GeneralSettings.CurrentConfiguration.ExportToDocumentLocationDirectory)
                {
                    foreach (var document in printDocuments)
                    {
                        if (!document.Exported)
                            continue;

                        if (Directory.Exists(document.ParentFolder))
                            manualDecision.Add(document.ParentFolder);
                        else if (GeneralSettings.CurrentConfiguration.IsExportPathExists)
                            manualDecision.Add(GeneralSettings.CurrentConfiguration.Path);
                    }
                }
                else
                {
                    // Otherwise only the configured path is offered, and only if it exists.
                    if (GeneralSettings.CurrentConfiguration.IsExportPathExists)
                        manualDecision.Add(GeneralSettings.CurrentConfiguration.Path);
                }

                // With no folder to offer, the method returns before any prompt or save.
                if (!manualDecision.Any())
                    return;

                var openFolderAction = GeneralSettings.CurrentConfiguration.OpenFolderAction;
                // DoNotOpen and Open act without asking; any other value shows a yes/no prompt.
                if (openFolderAction == OpenFolderAction.DoNotOpen)
                    return;

                if (openFolderAction == OpenFolderAction.Open)
                {
                    foreach (var path in manualDecision)
                        OpenDirectoryInExplorer(path);
                    return;
                }

                var hide = false;
                // The hide flag from the prompt turns the answer into a stored choice: yes stores
                // Open, no stores DoNotOpen.
                if (MessageBox.ShowYesNo(Language.GetItem("h41"), Language.GetItem("h121"), ref hide))
                {
                    foreach (var path in manualDecision)
                        OpenDirectoryInExplorer(path);

                    if (hide)
                        GeneralSettings.CurrentConfiguration.OpenFolderAction = OpenFolderAction.Open;
                }
                else
                {
                    if (hide)
                        GeneralSettings.CurrentConfiguration.OpenFolderAction = OpenFolderAction.DoNotOpen;
                }

                // Settings are saved after the prompt, whether or not a choice was stored.
                SaveSettings();
            }));
        }

        /// <summary>
        /// Открывает указанную папку в проводнике
        /// </summary>
        /// <param name="path">Путь к папке</param>
        private void OpenDirectoryInExplorer(string path)
        {
            // UseShellExecute hands the folder path to the shell, which opens it instead of
            // starting it as a program.
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
        }
    }
}
