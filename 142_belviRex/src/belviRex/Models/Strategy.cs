/*
 * Holds one strategy's settings as a WPF-bindable model that XML serialization can save and load:
 * type, name, source and target filters and pre-filters, rules, colour and an Excel data-source
 * file. It also exposes the commands the strategy's UI binds to. Changes to the rule list, to a
 * rule's keys or filter categories, and to the category collections of the four strategy filters
 * each end in Validate, which rebuilds Problems and so refreshes ProblemsString and
 * IsVisibleProblems. Excel and XML imports both go through ImportStrategy, which asks the user
 * what to replace, adds the rules with ids from GetIdForNewRule, then runs MigrateLegacyMatchKeys.
 * The data-source file is checked by RefreshDataSourceFileProblem before ReadDataSourceSheets
 * lists its sheets.
 */
namespace belviRex.Models
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Xml.Serialization;
    using Autodesk.Revit.DB;
    using DataSource;
    using Enums;
    using Microsoft.Win32;
    using RenbeRia.Models;
    using RenbeRia.Utils;
    using ModPlusAPI;
    using ModPlusAPI.Exceptions;
    using ModPlusAPI.IO;
    using ModPlusAPI.Mvvm;
    using ModPlusAPI.Services;
    using ModPlusStyle.Controls;
    using ModPlusStyle.Controls.Dialogs;
    using Services;

    /// <summary>
    /// Класс "Стратегия"
    /// </summary>
    [Serializable]
    public class Strategy : ObservableObject, ModPlusAPI.Abstractions.ICloneable<Strategy>
    {
        /// <summary>
        /// Only the StrategyType setter writes this field, and each write also rebuilds Definition.
        /// </summary>
        private StrategyType _strategyType;
        private ElementApplyFilter _sourceElementFilter;
        private ElementApplyFilter _sourceElementPreFilter;
        private ElementApplyFilter _targetElementFilter;
        private ElementApplyFilter _targetElementPreFilter;
        /// <summary>
        /// Resource key that Background looks up; null, empty or "Standard" makes Background fall
        /// back to the LightBlackBrush resource.
        /// </summary>
        private string _brushName;
        private bool _isOpenColorizePopup;
        private bool _isOpenRulesColorizePopup;
        /// <summary>
        /// Null when no file is set or the resolved file exists. Only RefreshDataSourceFileProblem
        /// writes it, and Validate copies it into Problems.
        /// </summary>
        private string _dataSourceFileProblem;
        private string _dataSourceSheet;
        /// <summary>
        /// Starts empty rather than null, so a new strategy shows the localized placeholder from
        /// DisplayName, at reduced opacity and regular weight, and HasName is false.
        /// </summary>
        private string _name = string.Empty;
        private string _description = string.Empty;
        /// <summary>
        /// New strategies start checked; Clone sets its copy to unchecked.
        /// </summary>
        private bool _isChecked = true;
        private bool _isOpenExportPopup;
        private bool _isOpenImportPopup;

        /// <summary>
        /// Initializes a new instance of the <see cref="Strategy"/> class.
        /// </summary>
        public Strategy()
        {
            // All four filters are assigned through their setters rather than the fields, so each
            // one's Categories.CollectionChanged handler is attached from the start and category
            // edits re-run Validate.
            SourceElementFilter = new ElementApplyFilter();
            SourceElementPreFilter = new ElementApplyFilter();
            TargetElementFilter = new ElementApplyFilter();
            TargetElementPreFilter = new ElementApplyFilter();

            // Get-only and created once, so bindings keep the same instance; ReadDataSourceSheets
            // and RemoveDataSourceFileCommand only clear and refill it.
            DataSourceSheets = new ObservableCollection<string>();
            Rules = new ObservableCollection<Rule>();
            // Hooked here for the initial collection only; assigning a new Rules collection
            // skips this handler.
            Rules.CollectionChanged += RulesOnCollectionChanged;

            // ProblemsString and IsVisibleProblems are computed from this collection and have no
            // setters. The handler below re-raises them on every change, including each Clear and
            // Add that Validate makes.
            Problems = new ObservableCollection<string>();
            Problems.CollectionChanged += (_, _) =>
            {
                OnPropertyChanged(nameof(ProblemsString));
                OnPropertyChanged(nameof(IsVisibleProblems));
            };
        }

        /// <summary>
        /// ID
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Тип стратегии
        /// </summary>
        public StrategyType StrategyType
        {
            // Definition is XML-ignored, so after deserialization it exists only because the XML
            // value of StrategyType passes through this setter. Until StrategyType is assigned,
            // Definition is null, and GetDisplayName, EditGroupKey and EditMatchKey would read it.
            get => _strategyType;
            // There is no equality check: assigning the current type again still builds a new
            // StrategyDefinition and raises both notifications.
            set
            {
                _strategyType = value;
                Definition = new StrategyDefinition(value);
                OnPropertyChanged();
                OnPropertyChanged(nameof(Definition));
            }
        }

        /// <summary>
        /// Определение
        /// </summary>
        [XmlIgnore]
        public StrategyDefinition Definition { get; private set; }

        /// <summary>
        /// Название стратегии
        /// </summary>
        public string Name
        {
            get => _name;
            set
            {
                // Every property computed from Name is re-raised here, because none of them has
                // its own setter. A new property that derives from Name needs its own raise added
                // to this list.
                if (_name == value) return;
                _name = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(DisplayName));
                OnPropertyChanged(nameof(DisplayNameOpacity));
                OnPropertyChanged(nameof(DisplayNameFontWeight));
                OnPropertyChanged(nameof(ToolTip));
                OnPropertyChanged(nameof(HasName));
            }
        }

        /// <summary>
        /// Определяет, указано ли имя
        /// </summary>
        [XmlIgnore]
        public bool HasName => !string.IsNullOrEmpty(Name);

        /// <summary>
        /// Описание
        /// </summary>
        public string Description
        {
            get => _description;
            set
            {
                // Only ToolTip depends on Description, so it is the only extra property raised.
                if (_description == value) return;
                _description = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(ToolTip));
            }
        }
        
        [XmlIgnore]
        private bool _isOpenNameAndDescriptionPopup;

        /// <summary>
        /// UI-only popup state; it is not saved with the strategy.
        /// </summary>
        [XmlIgnore]
        public bool IsOpenNameAndDescriptionPopup
        {
            get => _isOpenNameAndDescriptionPopup;
            set
            {
                if (_isOpenNameAndDescriptionPopup == value) return;
                _isOpenNameAndDescriptionPopup = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Expression-bodied, so every read returns a new RelayCommand; the same holds for the
        /// other command properties below.
        /// </summary>
        public ICommand SwitchIsOpenNameAndDescriptionPopup => new RelayCommand(
            () => IsOpenNameAndDescriptionPopup = !IsOpenNameAndDescriptionPopup);

        /// <summary>
        /// Всплывающая подсказка для имени стратегии
        /// </summary>
        [XmlIgnore]
        public string ToolTip
        {
            // Name "A" with Description "B" gives "A", two line breaks, then "B". An empty
            // Description returns Name alone, which may itself be empty.
            get
            {
                if (string.IsNullOrEmpty(Description))
                    return Name;
                return Name + Environment.NewLine + Environment.NewLine + Description;
            }
        }

        /// <summary>
        /// Отображаемое имя типа стратегии
        /// </summary>
        [XmlIgnore]
        public string DisplayName => string.IsNullOrEmpty(Name) ? Language.GetItem("t15") : Name;

        /// <summary>
        /// Прозрачность отображаемого имени типа стратегии
        /// </summary>
        [XmlIgnore]
        public double DisplayNameOpacity => string.IsNullOrEmpty(Name) ? 0.53 : 1;

        /// <summary>
        /// Насыщенность отображаемого имени типа стратегии
        /// </summary>
        [XmlIgnore]
        public FontWeight DisplayNameFontWeight =>
            string.IsNullOrEmpty(Name) ? FontWeights.Regular : FontWeights.SemiBold;

        /// <summary>
        /// Определяет, отмечена ли стратегия
        /// </summary>
        public bool IsChecked
        {
            // Marks the whole strategy; it is separate from each rule's IsChecked, which
            // RulesCount counts.
            get => _isChecked;
            set
            {
                if (_isChecked == value) return;
                _isChecked = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Определяет элементы какой категории будут записывать данные
        /// </summary>
        public ElementApplyFilter SourceElementFilter
        {
            // The handler is moved from the old filter's Categories to the new one's, so only the
            // current filter's category edits raise SourceElementFilter and run Validate. There is
            // no equality check here: reassigning the same instance removes the handler and adds
            // it again, leaving one subscription. A null filter gets no handler.
            get => _sourceElementFilter;
            set
            {
                if (_sourceElementFilter is not null)
                    _sourceElementFilter.Categories.CollectionChanged -= SourceFilterCategoriesOnCollectionChanged;
                _sourceElementFilter = value;
                if (_sourceElementFilter is not null)
                    _sourceElementFilter.Categories.CollectionChanged += SourceFilterCategoriesOnCollectionChanged;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Определяет элементы какой категории будут записывать данные
        /// </summary>
        public ElementApplyFilter SourceElementPreFilter
        {
            get => _sourceElementPreFilter;
            set
            {
                // Unlike SourceElementFilter, this setter returns early for the same instance, so
                // nothing is raised and the single subscription stays as it is.
                if (_sourceElementPreFilter == value) return;
                if (_sourceElementPreFilter is not null)
                    _sourceElementPreFilter.Categories.CollectionChanged -= SourcePreFilterCategoriesOnCollectionChanged;
                _sourceElementPreFilter = value;
                if (_sourceElementPreFilter is not null)
                    _sourceElementPreFilter.Categories.CollectionChanged += SourcePreFilterCategoriesOnCollectionChanged;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Определяет элементы какой категории будут запрашивать данные
        /// </summary>
        public ElementApplyFilter TargetElementFilter
        {
            get => _targetElementFilter;
            set
            {
                // Same handler swap as SourceElementFilter, wired to
                // TargetFilterCategoriesOnCollectionChanged, with no equality check.
                if (_targetElementFilter is not null)
                    _targetElementFilter.Categories.CollectionChanged -= TargetFilterCategoriesOnCollectionChanged;
                _targetElementFilter = value;
                if (_targetElementFilter is not null)
                    _targetElementFilter.Categories.CollectionChanged += TargetFilterCategoriesOnCollectionChanged;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Опреляет элементы категории, которые будут запрашивать данные
        /// </summary>
        public ElementApplyFilter TargetElementPreFilter
        {
            get => _targetElementPreFilter;
            set
            {
                // Same-instance assignments return early; otherwise the category handler moves to
                // the new pre-filter, as for the source pre-filter.
                if (_targetElementPreFilter == value) return;
                if (_targetElementPreFilter is not null)
                    _targetElementPreFilter.Categories.CollectionChanged -= TargetPreFilterCategoriesOnCollectionChanged;
                _targetElementPreFilter = value;
                if (_targetElementPreFilter is not null)
                    _targetElementPreFilter.Categories.CollectionChanged += TargetPreFilterCategoriesOnCollectionChanged;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Правила
        /// </summary>
        public ObservableCollection<Rule> Rules { get; set; }

        /// <summary>
        /// Количество правил, отмеченных для выполнения
        /// </summary>
        public string RulesCount => $"{Rules.Count(r => r.IsChecked)}/{Rules.Count}";

        /// <summary>
        /// Имя ресурса цвета фона
        /// </summary>
        public string BrushName
        {
            get => _brushName;
            set
            {
                // Background is computed from BrushName and has no setter, so it is raised here so
                // the brush is looked up again.
                if (value == _brushName) return;
                _brushName = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(Background));
            }
        }

        /// <summary>
        /// Background
        /// </summary>
        [XmlIgnore]
        public SolidColorBrush Background
        {
            // The brush is looked up on every read and never cached. The lookup element is the
            // main window when one is set, otherwise the current palette control; with neither,
            // the result is null.
            get
            {
                var parent = (FrameworkElement)Command.MainWindow ?? belviRex.View.Controls.PaletteControl.Current;

                if (parent is null)
                    return null;

                try
                {
                    // A named brush is used only when the resource exists and is a
                    // SolidColorBrush. Otherwise, for example "Standard" or an unknown key, the
                    // LightBlackBrush resource is returned, or null if that is not a
                    // SolidColorBrush.
                    if (!string.IsNullOrEmpty(BrushName) && BrushName != "Standard" &&
                        parent.TryFindResource(BrushName) is SolidColorBrush solidColorBrush)
                    {
                        return solidColorBrush;
                    }

                    return parent.TryFindResource("LightBlackBrush") as SolidColorBrush;
                }
                catch
                {
                    // Any exception during the resource lookup yields null rather than an error in
                    // the binding.
                    return null;
                }
            }
        }

        /// <summary>
        /// Lets other code make bindings read Background again when BrushName has not changed,
        /// since each read repeats the resource lookup.
        /// </summary>
        internal void RefreshBackground() => OnPropertyChanged(nameof(Background));

        /// <summary>
        /// Определяет, открыто ли окно выбора цвета
        /// </summary>
        [XmlIgnore]
        public bool IsOpenColorizePopup
        {
            // UI state of the strategy colour picker; SelectBackgroundColorCommand closes it after
            // a pick.
            get => _isOpenColorizePopup;
            set
            {
                if (_isOpenColorizePopup == value) return;
                _isOpenColorizePopup = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Определяет, открыто ли окно выбора цвета для выделенных правил
        /// </summary>
        [XmlIgnore]
        public bool IsOpenRulesColorizePopup
        {
            // UI state of the colour picker for the selected rules;
            // SelectRulesBackgroundColorCommand closes it.
            get => _isOpenRulesColorizePopup;
            set
            {
                if (_isOpenRulesColorizePopup == value) return;
                _isOpenRulesColorizePopup = value;
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// Unlike most backing fields it is not XML-ignored through its property, so the chosen
        /// file is saved with the strategy.
        /// </summary>
        private DataSourceFile _dataSourceFile;

        /// <summary>
        /// Setting the file only raises its own change; it neither re-checks the file nor reloads
        /// sheets. The callers that change it (select, remove, import) follow up with
        /// RefreshDataSourceFileProblem or ReadDataSourceSheets.
        /// </summary>
        public DataSourceFile DataSourceFile
        {
            get => _dataSourceFile;
            set
            {
                if (_dataSourceFile == value) return;
                _dataSourceFile = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Has no setter; RefreshDataSourceFileProblem changes the field and then raises this
        /// property and IsVisibleDataSourceFileProblem.
        /// </summary>
        [XmlIgnore]
        public string DataSourceFileProblem => _dataSourceFileProblem;

        [XmlIgnore]
        public bool IsVisibleDataSourceFileProblem => !string.IsNullOrEmpty(_dataSourceFileProblem);

        /// <summary>
        /// Листы для файла-источника данных
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<string> DataSourceSheets { get; }

        /// <summary>
        /// Активный лист для файла-источника данных
        /// </summary>
        [XmlIgnore]
        public string DataSourceSheet
        {
            // DataSourceSheet is not saved, but each real change is copied into the saved
            // SelectedDataSourceSheet. That copy is what lets ReadDataSourceSheets select the same
            // sheet again after loading or after the file becomes available.
            get => _dataSourceSheet;
            set
            {
                // Assigning the current value returns here, so SelectedDataSourceSheet is not
                // updated in that case.
                if (_dataSourceSheet == value) return;
                _dataSourceSheet = value;
                OnPropertyChanged();

                SelectedDataSourceSheet = value;
            }
        }

        /// <summary>
        /// Лист, который был выбран при загрузке данных.
        /// Нужен для переподключения после ошибки
        /// </summary>
        public string SelectedDataSourceSheet { get; set; }

        /// <summary>
        /// Список проблем
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<string> Problems { get; }

        /// <summary>
        /// Empty Problems gives an empty string; otherwise one problem per line in the order
        /// Validate added them.
        /// </summary>
        [XmlIgnore]
        public string ProblemsString => string.Join(Environment.NewLine, Problems);

        /// <summary>
        /// True as soon as Validate adds any problem, including the data-source file problem.
        /// </summary>
        [XmlIgnore]
        public bool IsVisibleProblems => Problems.Count > 0;

        /// <summary>
        /// Добавляет правило
        /// </summary>
        public ICommand AddRuleCommand => new RelayCommand<MainWindow>(
            win => SafeExecute.Execute(() =>
            {
                // Unless Interop.IsFullVersion is true, a strategy holds at most 3 rules through
                // this command: with 3 rules the msg19 dialog is shown instead of adding a fourth.
                // The dialog task is started without awaiting, so the command returns at once.
                if (Rules.Count >= 3 && !Interop.IsFullVersion)
                {
                    DialogManager.ShowMessageAsync(win, Language.GetItem("msg19"));
                }
                else
                    Rules.Add(GetNewRule());
            }));

        /// <summary>
        /// Копирует выделенные правила в буфер обмена
        /// </summary>
        public ICommand CopyRulesToClipboardCommand => new RelayCommand<belviRex.View.Controls.StrategyControl>(
            control => SafeExecute.Execute(() =>
            {
                // Only Rule rows of the grid selection are copied, each turned into its string
                // form, in the order SelectedItems lists them.
                var stringRules = 
                    control.DgRuleItems.SelectedItems
                        .OfType<Rule>()
                        .Select(r => r.GetStringRepresent())
                        .ToList();

                // With no rule selected the clipboard is left untouched and no notification is
                // shown.
                if (!stringRules.Any()) return;

                // формат **Rules~&~Rule1~&~Rule2~&~...
                var resultClipBoardText = "Rules" + "~&~" + string.Join("~&~", stringRules);
                // IsEnabledPasteRulesFromClipboard reads the clipboard and nothing else notifies
                // it, so it is raised by hand after the copy to enable the paste button.
                Clipboard.Clear();
                ClipboardUtils.CopyToClipboard(resultClipBoardText);
                OnPropertyChanged(nameof(IsEnabledPasteRulesFromClipboard));

                // Confirmation goes through the main window, so this command expects
                // Command.MainWindow to be set.
                Command.MainWindow.ShowNotification(Language.GetCommonItem("copied"));
            }));

        /// <summary>
        /// Доступна ли вставка правил из буфера обмена
        /// </summary>
        public bool IsEnabledPasteRulesFromClipboard =>
            Clipboard.ContainsText() &&
            ClipboardUtils.GetFromClipboard().StartsWith("Rules");

        /// <summary>
        /// Вставляет правила из буфера обмена
        /// </summary>
        public ICommand PasteRulesFromClipboardCommand => new RelayCommand(
            () => SafeExecute.Execute(() =>
            {
                // Reached only while IsEnabledPasteRulesFromClipboard is true, meaning the
                // clipboard text starts with "Rules". Parsing and the rule cap are left to
                // AddRulesFromStringRepresent.
                var fromClipBoard = ClipboardUtils.GetFromClipboard();
                AddRulesFromStringRepresent(fromClipBoard);
            }), _ => IsEnabledPasteRulesFromClipboard);

        /// <summary>
        /// Удаляет выделенные правила
        /// </summary>
        public ICommand RemoveRulesCommand => new RelayCommand<IList<object>>(
            objects => SafeExecute.Execute(() =>
            {
                // The selection is copied to a list first. Removing rules can change a list tied
                // to the grid selection, and enumerating it while it changes would fail. Each
                // removal unsubscribes the rule in RulesOnCollectionChanged.
                foreach (var rule in objects.OfType<Rule>().ToList())
                {
                    Rules.Remove(rule);
                }
            }));

        /// <summary>
        /// Дублирует выделенные правила
        /// </summary>
        public ICommand CloneRulesCommand => new RelayCommand<IList<object>>(
            objects => SafeExecute.Execute(() =>
            {
                // Each clone gets its id after the previous clone was added, so the ids stay
                // distinct. Example: with ids 1, 2, 3 and rules 1 and 2 selected, the clones get 4
                // and 5.
                foreach (var rule in objects.OfType<Rule>().ToList())
                {
                    var cloned = rule.Clone();
                    cloned.Id = GetIdForNewRule();
                    Rules.Add(cloned);
                }
            }));

        /// <summary>
        /// UI state of the export menu; not saved.
        /// </summary>
        [XmlIgnore]
        public bool IsOpenExportPopup
        {
            get => _isOpenExportPopup;
            set
            {
                if (_isOpenExportPopup == value) return;
                _isOpenExportPopup = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The export menu can only be opened while the strategy has at least one rule.
        /// </summary>
        public ICommand SwitchIsOpenExportPopupCommand => new RelayCommand(() =>
                IsOpenExportPopup = !IsOpenExportPopup,
            _ => Rules.Any());

        /// <summary>
        /// The short delay hands control back to the dispatcher so the progress ring can render
        /// before the synchronous Excel export blocks the UI thread. The middle callback is empty,
        /// and the last one hides the ring.
        /// </summary>
        public ICommand ExportToExcelCommand => new RelayCommand(
            () => SafeExecute.ExecuteAsync(async () =>
            {
                Command.MainWindow.ShowProgressRing();
                await Task.Delay(10);
                new ExcelImportExportService().Export(this);
            }, () =>
            {
                // nothing
            }, () => Command.MainWindow.HideProgressRing()));

        /// <summary>
        /// Exports the whole strategy as XML through UserSettingsService; members marked XmlIgnore
        /// are left out, so runtime state such as Problems and the sheet list is not written.
        /// </summary>
        public ICommand ExportToXmlCommand => new RelayCommand(
            () => SafeExecute.ExecuteAsync(async () =>
            {
                Command.MainWindow.ShowProgressRing();
                await Task.Delay(10);
                // The suggested file name comes from GetDisplayName. For example, type name "T"
                // and Name "N" give "T - N.xml", and an empty Name gives "T.xml".
                var sfd = new SaveFileDialog
                {
                    Filter = "Xml (.xml)|*.xml",
                    FileName = GetDisplayName() + ".xml",
                    AddExtension = true
                };

                // If the dialog is cancelled nothing is written and Explorer is not opened; the
                // ring is still hidden by the last callback.
                if (sfd.ShowDialog() == true)
                {
                    // сохраняем в xml
                    new UserSettingsService(ModPlusConnector.Instance.Name).SetToFile(sfd.FileName, this);
                    FileSystemHelper.OpenExplorerAndSelectFile(sfd.FileName);
                }
            }, () =>
            {
                // nothing
            }, () => Command.MainWindow.HideProgressRing()));

        /// <summary>
        /// UI state of the import menu; not saved.
        /// </summary>
        [XmlIgnore]
        public bool IsOpenImportPopup
        {
            get => _isOpenImportPopup;
            set
            {
                if (_isOpenImportPopup == value) return;
                _isOpenImportPopup = value;
                OnPropertyChanged();
            }
        }

        public ICommand SwitchIsOpenImportPopupCommand => new RelayCommand(() =>
            IsOpenImportPopup = !IsOpenImportPopup);

        /// <summary>
        /// Imports rules and strategy settings from an Excel file. Import hands back the metadata
        /// through out parameters, and a null rule list leaves the strategy unchanged.
        /// </summary>
        public ICommand ImportFromExcelCommand => new RelayCommand(
            () => SafeExecute.ExecuteAsync(async () =>
            {
                // The try covers the whole import so the progress ring is hidden in the finally
                // block on every path, including early exits and errors.
                try
                {
                    Command.MainWindow.ShowProgressRing();
                    await Task.Delay(10);

                    var rules = new ExcelImportExportService().Import(
                        StrategyType,
                        out var name,
                        out var description,
                        out string dataSourceFullFileName,
                        out string dataSourceSheetName,
                        out var strategySourceElementFilter,
                        out var strategyTargetElementFilter,
                        out var strategySourceElementPreFilter,
                        out var strategyTargetElementPreFilter,
                        out var strategyBrushName);

                    if (rules is not null)
                        await ImportStrategy(
                            name,
                            description,
                            rules,
                            strategySourceElementFilter,
                            strategyTargetElementFilter,
                            dataSourceFullFileName,
                            dataSourceSheetName,
                            strategyBrushName,
                            strategySourceElementPreFilter,
                            strategyTargetElementPreFilter);
                }
                catch (IOException ex)
                {
                    // A UserException thrown here is not caught by the sibling catch below; it
                    // leaves this block and reaches SafeExecute.ExecuteAsync. Only UserExceptions
                    // raised inside the try are shown in the error dialog.
                    throw new UserException(ex.Message);
                }
                catch (UserException ex)
                {
                    await DialogManager.ShowMessageAsync(Command.MainWindow, Language.GetCommonItem("error"), ex.Message);
                }
                finally
                {
                    Command.MainWindow.HideProgressRing();
                }
            }));

        /// <summary>
        /// Loads a saved Strategy from XML and merges it through ImportStrategy. Only the loaded
        /// object's values are used, not the object itself.
        /// </summary>
        public ICommand ImportFromXmlCommand => new RelayCommand(
            () => SafeExecute.ExecuteAsync(async () =>
            {
                try
                {
                    Command.MainWindow.ShowProgressRing();
                    await Task.Delay(10);
                    var ofd = new OpenFileDialog
                    {
                        Multiselect = false,
                        Filter = "Xml|*.xml"
                    };
                    if (ofd.ShowDialog() == true)
                    {
                        var strategy = new UserSettingsService(ModPlusConnector.Instance.Name)
                            .GetFromFile<Strategy>(ofd.FileName, "Strategy");
                        // A file whose strategy has no rules shows the msg29 message and returns
                        // without changing anything; the finally block still hides the ring.
                        if (strategy.Rules is null || strategy.Rules.Count == 0)
                        {
                            await DialogManager.ShowMessageAsync(Command.MainWindow, Language.GetItem("msg29"));
                            return;
                        }

                        // A missing data-source file is passed as an empty path, which makes
                        // ImportStrategy skip the data source. The sheet comes from the saved
                        // SelectedDataSourceSheet, because DataSourceSheet is not serialized.
                        await ImportStrategy(
                            strategy.Name,
                            strategy.Description,
                            strategy.Rules.ToList(),
                            strategy.SourceElementFilter,
                            strategy.TargetElementFilter,
                            strategy.DataSourceFile?.FullFileName ?? string.Empty,
                            strategy.SelectedDataSourceSheet,
                            strategy.BrushName,
                            strategy.SourceElementPreFilter,
                            strategy.TargetElementPreFilter);
                    }
                }
                catch (IOException ex)
                {
                    throw new UserException(ex.Message);
                }
                catch (UserException ex)
                {
                    await DialogManager.ShowMessageAsync(Command.MainWindow, Language.GetCommonItem("error"), ex.Message);
                }
                finally
                {
                    Command.MainWindow.HideProgressRing();
                }
            }));

        /// <summary>
        /// Отметить все правила
        /// </summary>
        public ICommand CheckAllRulesCommand => new RelayCommand(() =>
        {
            // Sets every rule's flag, including rules already checked.
            foreach (var rule in Rules)
            {
                rule.IsChecked = true;
            }
        });

        /// <summary>
        /// Снять отметки со всех правил
        /// </summary>
        public ICommand UncheckAllRulesCommand => new RelayCommand(() =>
        {
            // Clears every rule's flag, including rules already unchecked.
            foreach (var rule in Rules)
            {
                rule.IsChecked = false;
            }
        });

        /// <summary>
        /// Установить Id правил в порядке их следования
        /// </summary>
        public ICommand SetRuleSortIdsCommand => new RelayCommand(
            () => SafeExecute.Execute(() =>
            {
                // Renumbers rules by their position in the list. Example: ids 7, 2, 9 become 1, 2,
                // 3, so ids stay unique and follow the displayed order.
                for (var i = 0; i < Rules.Count; i++)
                {
                    Rules[i].Id = i + 1;
                }
            }));


        /// <summary>
        /// (Пере)окрашивает стратегию
        /// </summary>
        public ICommand ChangeColorizePopupOpenStateCommand => new RelayCommand(
            () => SafeExecute.Execute(() => IsOpenColorizePopup = !IsOpenColorizePopup));

        /// <summary>
        /// Color strategy brush select command
        /// </summary>
        public ICommand SelectBackgroundColorCommand => new RelayCommand<ListBox>(
            lb => SafeExecute.Execute(() =>
            {
                // With a null list only the popup is closed. Otherwise a selected colour item sets
                // BrushName, and the selection is cleared so the list opens with nothing chosen
                // and the same colour can be picked again.
                if (lb is not null)
                {
                    if (lb.SelectedItem is ColorizeBackgroundItem item)
                        BrushName = item.BrushName;
                    lb.SelectedIndex = -1;
                }

                // The popup closes whether or not a colour was chosen.
                IsOpenColorizePopup = false;
            }));

        /// <summary>
        /// Определяет, открыто ли окно выбора цвета для правил
        /// </summary>
        public ICommand ChangeRulesColorizePopupOpenStateCommand => new RelayCommand(
            () => SafeExecute.Execute(() => IsOpenRulesColorizePopup = !IsOpenRulesColorizePopup));

        /// <summary>
        /// Цвет для выбранных правил
        /// </summary>
        public ICommand SelectRulesBackgroundColorCommand => new RelayCommand<MultiBindingParameters>(
            parameters => SafeExecute.Execute(() =>
            {
                // The multi-binding must supply exactly two values: the colour ListBox and the
                // selected rows. Any other shape only closes the popup.
                if (parameters.Parameters.Count == 2 &&
                    parameters.Parameters[0] is ListBox listBox &&
                    parameters.Parameters[1] is IList<object> objects)
                {
                    if (listBox.SelectedItem is ColorizeBackgroundItem item)
                    {
                        // Every selected Rule gets the same brush name; non-Rule rows are ignored.
                        foreach (var rule in objects.OfType<Rule>())
                        {
                            rule.BrushName = item.BrushName;
                        }
                    }

                    // The selection is cleared even when no colour item was selected, so the next
                    // opening starts with nothing chosen.
                    listBox.SelectedIndex = -1;
                }

                IsOpenRulesColorizePopup = false;
            }));

        /// <summary>
        /// Выбор файла для источника данных
        /// </summary>
        public ICommand SelectDataSourceFileCommand => new RelayCommand(
            () => SafeExecute.Execute(() =>
            {
                // Only existing .xlsx files can be chosen. Cancelling the dialog leaves the
                // current file, sheets and problems as they were.
                var ofd = new OpenFileDialog
                {
                    Multiselect = false,
                    CheckFileExists = true,
                    Filter = "Excel|*.xlsx"
                };

                if (ofd.ShowDialog() == true)
                {
                    // FileName holds just the name for display and FullFileName the full path
                    // chosen in the dialog.
                    DataSourceFile = new DataSourceFile
                    {
                        FileName = Path.GetFileName(ofd.FileName),
                        FullFileName = ofd.FileName
                    };

                    // FileAvailabilityService is reset before the reload, which then checks the
                    // new file through RefreshDataSourceFileProblem.
                    FileAvailabilityService.Reset();

                    // читаем листы
                    ReadDataSourceSheets(true);
                }
            }));

        /// <summary>
        /// Удаляет файл-источник данных
        /// </summary>
        public ICommand RemoveDataSourceFileCommand => new RelayCommand(
            () => SafeExecute.Execute(() =>
            {
                // Clearing the file and refreshing the problem also re-runs Validate, so any
                // missing-file problem disappears. DataSourceSheet and SelectedDataSourceSheet
                // keep their values.
                DataSourceSheets.Clear();
                DataSourceFile = null;
                RefreshDataSourceFileProblem();
            }));

        /// <summary>
        /// Открывает окно проверки формулы правила
        /// </summary>
        public ICommand PlayFormulaCommand => new RelayCommand<Rule>(
            rule => SafeExecute.Execute(() =>
            {
                // Opens a modeless window with Show, not ShowDialog, owned by the main window,
                // over a context built from this strategy and the rule.
                var context = new belviRex.View.PlayFormulaContext(this, rule);
                var playFormulaWindow = new belviRex.View.Windows.PlayFormulaWindow
                {
                    DataContext = context,
                    Owner = Command.MainWindow
                };
                playFormulaWindow.Show();
            }));

        /// <summary>
        /// Обновляет значения
        /// </summary>
        public void ReadDataSourceSheets(bool reload)
        {
            // проверка файла-источника
            RefreshDataSourceFileProblem();

            // RefreshDataSourceFileProblem above always runs, and it also runs Validate. Only the
            // sheet reload is skipped when reload is false and sheets are already listed.
            if (!reload && DataSourceSheets.Any()) return;

            // After refilling, the saved sheet is selected if the file still has it; otherwise the
            // first sheet is. Example: sheets "A", "B" with saved "B" select "B"; saved "C"
            // selects "A", which also updates SelectedDataSourceSheet if DataSourceSheet actually
            // changes. With no sheets, DataSourceSheet keeps its value.
            DataSourceSheets.Clear();

            // если указан файл - заполняем листами его
            if (_dataSourceFileProblem is null)
            {
                // Sheets are read only when RefreshDataSourceFileProblem found no problem. A
                // missing file therefore leaves the list empty instead of raising an error here.
                foreach (var dataSourceSheet in ExcelDataService.GetSheetNames(DataSourceFile?.ResolvedFullFileName))
                {
                    DataSourceSheets.Add(dataSourceSheet);
                }
            }

            // переподключение к выбранному файлу/листу
            if (SelectedDataSourceSheet is not null && DataSourceSheets.Contains(SelectedDataSourceSheet))
                DataSourceSheet = SelectedDataSourceSheet;
            else if (DataSourceSheets.Any())
                DataSourceSheet = DataSourceSheets.First();
        }

        /// <summary>
        /// Формат, аналогичный <see cref="Rule.GetStringRepresent"/>
        /// </summary>
        public void AddRulesFromStringRepresent(string data)
        {
            // Runs inside SafeExecute, so a parsing error while building a rule stops the loop.
            // Rules added before the error stay.
            SafeExecute.Execute(() =>
            {
                // Splits on "~&~" and drops the first segment. Example: "Rules~&~R1~&~R2" gives R1
                // and R2. Text without the separator gives nothing, and the method returns before
                // touching Rules.
                var rules = data.Split(new[] { "~&~" }, StringSplitOptions.None)
                    .Skip(1) // first is "Rules"
                    .ToList();

                if (!rules.Any()) return;

                foreach (var stringRepresent in rules)
                {
                    // The cap is checked before each added rule. Example: without the full
                    // version, 2 existing rules and 3 pasted ones add only the first pasted rule,
                    // then show msg19 and stop.
                    if (Rules.Count >= 3 && !Interop.IsFullVersion)
                    {
                        DialogManager.ShowMessageAsync(Command.MainWindow, Language.GetItem("msg19"));
                        break;
                    }

                    // GetNewRule reads Rules, which already contains the previously pasted rule,
                    // so each pasted rule gets a distinct id.
                    var rule = GetNewRule();
                    rule.SetFromStringRepresent(stringRepresent, StrategyType);
                    Rules.Add(rule);
                }
            });
        }

        /// <summary>
        /// Keeps per-rule subscriptions in step with the list. Added rules are subscribed to their
        /// own changes and to both of their filters' category collections; removed rules are
        /// unsubscribed. Other actions fall into neither branch.
        /// </summary>
        private void RulesOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action is NotifyCollectionChangedAction.Add && e.NewItems is not null)
            {
                foreach (var rule in e.NewItems.OfType<Rule>())
                {
                    rule.PropertyChanged += RuleOnPropertyChanged;
                    rule.SourceElementFilter.Categories.CollectionChanged += RuleCategoriesOnCollectionChanged;
                    rule.TargetElementFilter.Categories.CollectionChanged += RuleCategoriesOnCollectionChanged;
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove && e.OldItems is not null)
            {
                foreach (var rule in e.OldItems.OfType<Rule>())
                {
                    rule.PropertyChanged -= RuleOnPropertyChanged;
                    rule.SourceElementFilter.Categories.CollectionChanged -= RuleCategoriesOnCollectionChanged;
                    rule.TargetElementFilter.Categories.CollectionChanged -= RuleCategoriesOnCollectionChanged;
                }
            }

            // RulesCount is computed and has no setter, so it is raised on every list change.
            // Example: 5 rules, 2 checked, gives "2/5". Validate then re-checks the categories and
            // keys of the new set.
            OnPropertyChanged(nameof(RulesCount));
            Validate();
        }

        /// <summary>
        /// Adding or removing a category in any subscribed rule's source or target filter can break
        /// its fit with the pre-filters, so the strategy is re-validated.
        /// </summary>
        private void RuleCategoriesOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Validate();
        }

        /// <summary>
        /// Only IsChecked changes the count. Only MatchKey and TargetGroupKey are re-validated
        /// here, because ValidateGrouping reads them; other rule properties do not trigger
        /// validation through this handler.
        /// </summary>
        private void RuleOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Rule.IsChecked))
                OnPropertyChanged(nameof(RulesCount));

            if (e.PropertyName is nameof(Rule.MatchKey) or nameof(Rule.TargetGroupKey))
                Validate();
        }

        /// <summary>
        /// New rules get the lowest free id and the filter settings fixed by this StrategyType, so
        /// they match the strategy before any user edits.
        /// </summary>
        private Rule GetNewRule()
        {
            var rule = new Rule
            {
                Id = GetIdForNewRule()
            };

            // заполняем неизменяемые данные для правила
            StrategyBehavior.SetImmutableFilterProperties(StrategyType, rule);

            return rule;
        }

        /// <summary>
        /// Returns the smallest positive id not used by any rule, because HashSet.Add returns false
        /// for ids already present. Examples: ids 1, 2, 4 give 3; 2, 3 give 1; no rules give 1.
        /// </summary>
        private int GetIdForNewRule()
        {
            var hashSet = new HashSet<int>(Rules.Select(i => i.Id));
            var newId = 1;
            while (!hashSet.Add(newId))
            {
                newId++;
            }

            return newId;
        }

        public string GetDisplayName()
        {
            // Needs Definition, so StrategyType must have been set. Example: type name "T" with
            // Name "N" gives "T - N"; an empty Name gives just "T".
            return string.IsNullOrEmpty(Name) ? Definition.StrategyTypeName : Definition.StrategyTypeName + " - " + Name;
        }

        /// <summary>
        /// Редактирование формулы
        /// </summary>
        public void EditFormula(MainWindow win, Rule rule)
        {
            SafeExecute.Execute(() =>
            {
                // The editor works on EditValue and on clones in EditFields, so cancelling leaves
                // the formula's Value and Fields unchanged.
                rule.Formula.EditValue = rule.Formula.Value;
                rule.Formula.EditFields.Clear();
                foreach (var formulaField in rule.Formula.Fields)
                {
                    var clone = formulaField.Clone();
                    clone.CheckIsInFavoriteList();
                    rule.Formula.EditFields.Add(clone);
                }

                // Source categories come from the rule. Target categories fall back to
                // strategy-wide ones when the rule has none, and for the Types strategy type
                // parameters are also returned.
                var sourceCategories = rule.GetSourceCategories(this);
                var targetCategories = GetTargetCategoriesForParameterSearch(rule, out var targetTypeParameters);
                var formulaEditor = new belviRex.View.Windows.FormulaEditor(
                    StrategyType,
                    sourceCategories,
                    targetCategories,
                    targetTypeParameters,
                    StrategyBehavior.GetSourceParameterToolTip(StrategyType),
                    StrategyBehavior.GetTargetParameterToolTip(StrategyType),
                    rule.Formula.EditFields,
                    SelectionService.GetProjectInfoParameterNames().ToList(),
                    SelectionService.GetGlobalParameterNames().ToList())
                {
                    DataContext = rule.Formula,
                    Owner = win
                };
                // The open editor is stored on the formula while the dialog runs and cleared
                // afterwards, whether the user accepts or cancels.
                rule.Formula.FormulaEditor = formulaEditor;
                // On OK the edits are copied back, and fields with an empty key or value are
                // dropped. Example: fields (a, 1), (b, ""), ("", 2) keep only (a, 1). Fields are
                // cloned again so Fields and EditFields share no objects.
                if (formulaEditor.ShowDialog().GetValueOrDefault())
                {
                    rule.Formula.Value = rule.Formula.EditValue;
                    rule.Formula.Fields.Clear();
                    foreach (var formulaField in
                             rule.Formula.EditFields.Where(f =>
                                 !string.IsNullOrEmpty(f.Key) && !string.IsNullOrEmpty(f.Value)))
                    {
                        rule.Formula.Fields.Add(formulaField.Clone());
                    }

                    // Formula changes are not among the rule properties RuleOnPropertyChanged
                    // re-validates, yet ValidateGrouping checks the formula's functions, so
                    // Validate is called directly here.
                    rule.Formula.RaiseValueChanged();
                    Validate();
                }

                rule.Formula.FormulaEditor = null;
            });
        }

        /// <summary>
        /// Редактирование ключа группировки
        /// </summary>
        public void EditGroupKey(MainWindow win, Rule rule)
        {
            SafeExecute.Execute(() =>
            {
                // The dialog edits a clone. A cancelled dialog leaves the rule's key object
                // unchanged, and OK replaces it with the clone.
                var groupKey = rule.TargetGroupKey.Clone();
                var hasSourceElement = StrategyBehavior.HasSourceElement(StrategyType);
                var groupKeyEditor = new belviRex.View.Windows.GroupKeyEditor(
                    Definition.TargetGroupKeyHeader,
                    StrategyType,
                    rule.Formula.CreateExpressionOptions(),
                    GetGroupKeyParameterNames(rule, false),
                    StrategyBehavior.GetTargetParameterToolTip(StrategyType),
                    hasSourceElement ? GetGroupKeyParameterNames(rule, true) : null,
                    StrategyBehavior.GetSourceParameterToolTip(StrategyType))
                {
                    DataContext = groupKey,
                    Owner = win
                };
                if (!groupKeyEditor.ShowDialog().GetValueOrDefault()) return;

                rule.TargetGroupKey = groupKey;
            });
        }

        public void EditMatchKey(MainWindow win, Rule rule)
        {
            SafeExecute.Execute(() =>
            {
                // As in EditGroupKey, only the clone is edited. The preview context is built
                // lazily from the clone, so a preview reflects edits not yet accepted.
                var matchKey = rule.MatchKey.Clone();
                var groupKeyEditor = new belviRex.View.Windows.MatchKeyEditor(
                    Definition.MatchKeyHeader,
                    StrategyType,
                    rule.Formula.CreateExpressionOptions(),
                    GetGroupKeyParameterNames(rule, false),
                    StrategyBehavior.GetTargetParameterToolTip(StrategyType),
                    GetGroupKeyParameterNames(rule, true),
                    StrategyBehavior.GetSourceParameterToolTip(StrategyType),
                    () => new belviRex.View.MatchPreviewContext(this, rule, matchKey))
                {
                    DataContext = matchKey,
                    Owner = win
                };

                if (!groupKeyEditor.ShowDialog().GetValueOrDefault()) return;

                rule.MatchKey = matchKey;
            });
        }

        /// <summary>
        /// Legacy OneToMany source group key data migrates to the unified MatchKey model.
        /// </summary>
        public void MigrateLegacyMatchKeys()
        {
            // Moves each OneToMany rule's legacy source group key into MatchKey.Source, with its
            // target group key in MatchKey.Target, and switches the strategy to ManyToMany if any
            // rule was moved. Every rule's legacy key is cleared, so a second call changes
            // nothing.
            var isOneToMany = StrategyType == StrategyType.OneToMany;
            var hasLegacyOneToManyData = false;
            foreach (var rule in Rules)
            {
                if (rule.LegacySourceGroupKey is null)
                    continue;

                // Only a non-empty legacy key is moved, and only when the rule has no match key
                // yet, so an existing match key is never overwritten.
                if (isOneToMany && !rule.LegacySourceGroupKey.IsEmpty && rule.MatchKey.IsEmpty)
                {
                    // MatchKey.Target takes the current TargetGroupKey object before the rule gets
                    // a fresh empty one, so the old target key moves into MatchKey instead of
                    // being lost.
                    rule.MatchKey.Source = rule.LegacySourceGroupKey;
                    rule.MatchKey.Target = rule.TargetGroupKey;
                    rule.TargetGroupKey = new GroupKey();
                    // The source side takes the target side's case setting and has sorting turned
                    // off, since the legacy key's sort settings do not carry over.
                    rule.MatchKey.Source.IgnoreCase = rule.MatchKey.Target.IgnoreCase;
                    rule.MatchKey.Source.Sort = false;
                    rule.MatchKey.Source.SortDescending = false;
                    rule.MatchKey.Source.SortValue = string.Empty;
                    hasLegacyOneToManyData = true;
                }

                // Rules of other strategy types, and OneToMany rules that already had a match key,
                // just lose the legacy key.
                rule.LegacySourceGroupKey = null;
            }

            // The type changes once, after the loop. The StrategyType setter rebuilds Definition
            // to match.
            if (hasLegacyOneToManyData)
                StrategyType = StrategyType.ManyToMany;
        }

        /// <summary>
        /// Source names come from element instances in the current document for the rule's source
        /// categories. Target names prefer type parameters when any were returned (the Types
        /// strategy); otherwise they are read from instances of the target categories.
        /// </summary>
        private ICollection<CategoryParameterNamesItem> GetGroupKeyParameterNames(Rule rule, bool isSourceParameters)
        {
            if (isSourceParameters)
            {
                return ElementApplyFilter.SearchParameterNamesFromInstancesInCurrentDocument(rule.GetSourceCategories(this)).ToList();
            }

            // для групп проекта и сборок необходимо определить объекты
            // которые могут запрашивать (источник)
            var targetCategories = GetTargetCategoriesForParameterSearch(rule, out var targetTypeParameters);

            if (targetTypeParameters is not null && targetTypeParameters.Count > 0)
                return targetTypeParameters;

            return ElementApplyFilter.SearchParameterNamesFromInstancesInCurrentDocument(targetCategories).ToList();
        }

        /// <summary>
        /// Uses the rule's own target categories when it has any. Otherwise InGroup, InAssembly and
        /// OnlyFamilies take the categories found in the current model, Types returns no categories
        /// but fills targetTypeParameters, and every other type returns the empty list.
        /// </summary>
        private List<RevitBuiltInCategory> GetTargetCategoriesForParameterSearch(Rule rule,
            out ICollection<CategoryParameterNamesItem> targetTypeParameters)
        {
            targetTypeParameters = null;
            var targetCategories = rule.GetTargetCategories(this);

            if (targetCategories.Any())
                return targetCategories;

            switch (StrategyType)
            {
                case StrategyType.InGroup:
                    return SelectionService.GetCategoriesOfGroupChildren()
                        .Select(c => new RevitBuiltInCategory(c)).ToList();
                case StrategyType.InAssembly:
                    return SelectionService.GetCategoriesOfAssemblyChildren()
                        .Select(c => new RevitBuiltInCategory(c)).ToList();
                case StrategyType.OnlyFamilies:
                    return SelectionService.GetCategoriesOfFamilyInstances()
                        .Select(c => new RevitBuiltInCategory(c)).ToList();
                case StrategyType.Types:
                    // targetTypeParameters is set only on this path; on every other path it stays
                    // null.
                    targetTypeParameters = SelectionService.GetTypeParameters().ToList();
                    return targetCategories;
                case StrategyType.InHost:
                    return targetCategories;
                default:
                    return targetCategories;
            }
        }
        
        public Strategy Clone()
        {
            // The copy gets a new Guid and starts unchecked. The initializer sets StrategyType
            // after Definition, so the copy ends up with the definition built by the StrategyType
            // setter. Filters are assigned through setters, so the copy's category handlers are
            // attached.
            var clone = new Strategy
            {
                Id = Guid.NewGuid(),
                Name = Name,
                Definition = Definition.Clone(),
                IsChecked = false,
                StrategyType = StrategyType,
                SourceElementFilter = SourceElementFilter.Clone(),
                SourceElementPreFilter = SourceElementPreFilter.Clone(),
                TargetElementFilter = TargetElementFilter.Clone(),
                TargetElementPreFilter = TargetElementPreFilter.Clone(),
                BrushName = BrushName,
                Description = Description,
                DataSourceFile = DataSourceFile?.Clone(),
                SelectedDataSourceSheet = SelectedDataSourceSheet
            };
            // Rules are added one by one to the copy's own collection, so its handler subscribes
            // them. Cloned rules keep their ids. DataSourceSheets, DataSourceSheet and Problems
            // are not copied.
            foreach (var rule in Rules)
                clone.Rules.Add(rule.Clone());
            return clone;
        }

        /// <summary>
        /// Raising the filter property refreshes bindings that display its categories, and Validate
        /// re-checks the rules against the changed categories.
        /// </summary>
        private void SourceFilterCategoriesOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(SourceElementFilter));
            Validate();
        }

        /// <summary>
        /// Same as the source filter handler, for the source pre-filter that
        /// ValidateRuleCategoriesByPreFilter checks rules against.
        /// </summary>
        private void SourcePreFilterCategoriesOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(SourceElementPreFilter));
            Validate();
        }

        /// <summary>
        /// Same as the source filter handler, for the target filter.
        /// </summary>
        private void TargetFilterCategoriesOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(TargetElementFilter));
            Validate();
        }

        /// <summary>
        /// Same as the source filter handler, for the target pre-filter.
        /// </summary>
        private void TargetPreFilterCategoriesOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(TargetElementPreFilter));
            Validate();
        }

        private async Task ImportStrategy(
            string name,
            string description,
            List<Rule> rules,
            ElementApplyFilter strategySourceElementFilter,
            ElementApplyFilter strategyTargetElementFilter,
            string dataSourceFullFileName,
            string dataSourceSheetName,
            string strategyBrushName,
            ElementApplyFilter strategySourceElementPreFilter,
            ElementApplyFilter strategyTargetElementPreFilter)
        {
            // The three flags start as "apply imported values" and are turned off by the dialogs
            // below. The data source is applied only when an incoming path exists.
            var setNameAndDescription = true;
            var setFilters = true;
            var setDataSource = !string.IsNullOrEmpty(dataSourceFullFileName);
            // When rules already exist, the user chooses between replacing them, which clears
            // Rules, and adding to them. Adding also keeps the current name and description.
            if (Rules.Any())
            {
                var dr = await DialogManager.ShowMessageAsync(Command.MainWindow, Language.GetItem("msg10"),
                    Language.GetItem("msg11"), MessageDialogStyle.AffirmativeAndNegative,
                    new MetroDialogSettings
                    {
                        AffirmativeButtonText = Language.GetCommonItem("replace"),
                        NegativeButtonText = Language.GetCommonItem("add")
                    });
                if (dr == MessageDialogResult.Affirmative)
                    Rules.Clear();
                else
                    setNameAndDescription = false;
            }

            // The filters question is asked only if a current filter or pre-filter is non-empty
            // and the import brings that same filter. Empty current filters are replaced silently.
            // Answering no keeps all current filters.
            if ((!StrategyBehavior.IsEmptySourceFilter(StrategyType, SourceElementFilter) &&
                 strategySourceElementFilter is not null) ||
                (!StrategyBehavior.IsEmptyTargetFilter(StrategyType, TargetElementFilter) &&
                 strategyTargetElementFilter is not null) ||
                (!SourceElementPreFilter.IsEmpty() && strategySourceElementPreFilter is not null) ||
                (!TargetElementPreFilter.IsEmpty() && strategyTargetElementPreFilter is not null))
            {
                var dr = await DialogManager.ShowMessageAsync(Command.MainWindow, Language.GetItem("msg26"),
                    null, MessageDialogStyle.AffirmativeAndNegative,
                    new MetroDialogSettings
                    {
                        AffirmativeButtonText = Language.GetCommonItem("yes"),
                        NegativeButtonText = Language.GetCommonItem("no")
                    });
                if (dr == MessageDialogResult.Negative)
                    setFilters = false;
            }

            // The data-source question is asked only when a file is already set and the import
            // brings a path; answering no keeps the current file.
            if (DataSourceFile is not null & setDataSource)
            {
                var dr = await DialogManager.ShowMessageAsync(
                    Command.MainWindow, Language.GetItem("msg27"),
                    null, MessageDialogStyle.AffirmativeAndNegative,
                    new MetroDialogSettings
                    {
                        AffirmativeButtonText = Language.GetCommonItem("yes"),
                        NegativeButtonText = Language.GetCommonItem("no")
                    });
                if (dr == MessageDialogResult.Negative)
                    setDataSource = false;
            }

            if (setNameAndDescription)
            {
                // Null imported values leave the current name and description; empty strings
                // replace them.
                if (name is not null)
                    Name = name;
                if (description is not null)
                    Description = description;
            }

            if (setFilters)
            {
                // Imported filters that are null keep the current ones; assigning through the
                // setters moves the category handlers to the new filters.
                if (strategySourceElementFilter is not null)
                    SourceElementFilter = strategySourceElementFilter;
                if (strategyTargetElementFilter is not null)
                    TargetElementFilter = strategyTargetElementFilter;

                if (strategySourceElementPreFilter is not null)
                    SourceElementPreFilter = strategySourceElementPreFilter;
                if (strategyTargetElementPreFilter is not null)
                    TargetElementPreFilter = strategyTargetElementPreFilter;

                // Reapplies the filter settings fixed by this StrategyType to the strategy after
                // its filters were replaced.
                StrategyBehavior.SetImmutableFilterProperties(this);
            }

            if (setDataSource)
            {
                // SelectedDataSourceSheet is set before reading, so the reload selects the
                // imported sheet if the file has it, and falls back to the first sheet otherwise.
                DataSourceFile = new DataSourceFile
                {
                    FileName = Path.GetFileName(dataSourceFullFileName),
                    FullFileName = dataSourceFullFileName
                };
                SelectedDataSourceSheet = dataSourceSheetName;
                ReadDataSourceSheets(true);
            }

            // An empty imported brush keeps the current colour.
            if (!string.IsNullOrEmpty(strategyBrushName))
            {
                BrushName = strategyBrushName;
            }

            // необходимо сгенерировать Id
            var generateId = Rules.Any();

            // для не полной версии с количеством правил 3+
            // проверяем условие "Первые 3 правила для стратегии"
            if (!Interop.IsFullVersion)
            {
                // Without the full version the msg19 message is shown on every import. Rules are
                // then added only while the total stays within 3. Example: 1 existing rule and 5
                // imported add 2; 3 or more existing rules add none.
                await DialogManager.ShowMessageAsync(Command.MainWindow, Language.GetItem("msg19"));
                if (Rules.Count < 3)
                {
                    foreach (var rule in rules)
                    {
                        // generateId is computed after the replace-or-add choice. After replace
                        // Rules is empty and imported ids are kept; after add each imported rule
                        // gets the lowest free id.
                        if (generateId) rule.Id = GetIdForNewRule();
                        StrategyBehavior.SetImmutableFilterProperties(StrategyType, rule);
                        Rules.Add(rule);
                        if (Rules.Count >= 3)
                        {
                            break;
                        }
                    }
                }
            }
            else
            {
                // The full version adds every imported rule, giving each one the settings fixed by
                // this StrategyType.
                foreach (var rule in rules)
                {
                    if (generateId) rule.Id = GetIdForNewRule();
                    StrategyBehavior.SetImmutableFilterProperties(StrategyType, rule);
                    Rules.Add(rule);
                }
            }

            // Runs after the rules are added so imported rules with legacy keys are migrated too.
            // This can switch the strategy to ManyToMany.
            MigrateLegacyMatchKeys();
        }

        public void Validate()
        {
            // Problems is rebuilt from scratch on each call, and every Clear and Add re-raises
            // ProblemsString and IsVisibleProblems. Order: source categories, target categories,
            // key and formula checks, then the stored file problem.
            Problems.Clear();

            // проверка категорий
            if (StrategyBehavior.HasSourceElement(StrategyType)) // только если у стратегии есть такая настройка
            {
                // проверка категорий для правил, если указан фильтр
                ValidateRuleCategoriesByPreFilter(
                    SourceElementPreFilter,
                    rule => rule.GetSourceElementFilter(this),
                    StrategyBehavior.GetSourceHeader(StrategyType));
            }

            // Target categories are always checked; source categories are checked only for
            // strategy types that have a source element.
            ValidateRuleCategoriesByPreFilter(
                TargetElementPreFilter,
                rule => rule.GetTargetElementFilter(this),
                StrategyBehavior.GetTargetHeader(StrategyType));

            // Проверка правил на предмет группировки
            ValidateGrouping();

            // Файл-источник
            if (!string.IsNullOrEmpty(_dataSourceFileProblem)) Problems.Add(_dataSourceFileProblem);
        }

        public void RefreshDataSourceFileProblem()
        {
            // With no file or an empty path there is no problem. Otherwise the resolved path is
            // checked, and the message names the resolved path rather than the stored one.
            _dataSourceFileProblem = null;
            if (DataSourceFile is not null && !string.IsNullOrEmpty(DataSourceFile.FullFileName))
            {
                var resolved = DataSourceFile.ResolvedFullFileName;
                if (!FileAvailabilityService.Exists(resolved))
                {
                    _dataSourceFileProblem = string.Format(Language.GetItem("err113"), resolved);
                }
            }

            // Validate runs so the new result reaches Problems; the two computed properties are
            // then raised because they have no setters.
            Validate();
            OnPropertyChanged(nameof(DataSourceFileProblem));
            OnPropertyChanged(nameof(IsVisibleDataSourceFileProblem));
        }

        /// <summary>
        /// Adds one message per failed check, keyed by rule id, so one rule can produce several
        /// messages. Strategy types without key join must not have a match key. Types with key join
        /// need a complete match key and no separate target group key.
        /// </summary>
        private void ValidateGrouping()
        {
            var hasJoinKey = StrategyBehavior.SupportsKeyJoin(StrategyType);
            foreach (var rule in Rules)
            {
                if (!hasJoinKey && !rule.MatchKey.IsEmpty)
                {
                    Problems.Add(string.Format(Language.GetItem("err91"), rule.Id));
                }

                if (hasJoinKey)
                {
                    if (rule.MatchKey.IsEmpty)
                    {
                        Problems.Add(string.Format(Language.GetItem("err116"), rule.Id));
                    }
                    else if (!rule.TargetGroupKey.IsEmpty)
                    {
                        // The target group key is checked only when a match key exists; an empty
                        // match key reports err116 alone.
                        Problems.Add(string.Format(Language.GetItem("err117"), rule.Id));
                    }

                    if (rule.MatchKey.IsPartial)
                    {
                        Problems.Add(string.Format(Language.GetItem("err92"), rule.Id));
                    }

                    // The source side must not contain a "$[" ... "]" reference, and the target
                    // side must not contain an "@[" ... "]" reference. A null value counts as
                    // empty and never matches.
                    if (Regex.IsMatch(rule.MatchKey.Source.Value ?? string.Empty, @"\$\[(.*?)\]"))
                    {
                        Problems.Add(string.Format(Language.GetItem("err119"), rule.Id));
                    }

                    if (Regex.IsMatch(rule.MatchKey.Target.Value ?? string.Empty, @"\@\[(.*?)\]"))
                    {
                        Problems.Add(string.Format(Language.GetItem("err111"), rule.Id));
                    }
                }

                // Checked for every rule regardless of strategy type: one formula must not use
                // both group functions and write-back functions.
                if (rule.Formula.HasGroupFunctions && rule.Formula.HasWriteBackFunctions)
                {
                    Problems.Add(string.Format(Language.GetItem("err93"), rule.Id));
                }
            }
        }

        /// <summary>
        /// Compares each rule's categories with the pre-filter's categories. Rules that share no
        /// category with it are reported in one message, and rules that share some but not all in
        /// another. An empty pre-filter, or a rule without categories, is skipped.
        /// </summary>
        private void ValidateRuleCategoriesByPreFilter(
            ElementApplyFilter preFilter,
            Func<Rule, ElementApplyFilter> getRuleFilter,
            string filterHeader)
        {
            if (preFilter is null || preFilter.Categories.Count == 0) return;
            var preFilterCategories =
                new HashSet<BuiltInCategory>(preFilter.Categories.Select(c => c.SourceBuiltInCategory));

            var anyInvalid = new List<int>();
            var containsInvalid = new List<int>();
            foreach (var rule in Rules)
            {
                var ruleCategories = getRuleFilter(rule)
                    .Categories.Select(c => c.SourceBuiltInCategory).ToList();
                if (ruleCategories.Count == 0)
                    continue;
                // Example with pre-filter categories A and B: a rule with C is in anyInvalid, a
                // rule with A and C is in containsInvalid, and a rule with A alone passes.
                if (!ruleCategories.Any(preFilterCategories.Contains))
                    anyInvalid.Add(rule.Id);
                else if (ruleCategories.Any(c => !preFilterCategories.Contains(c)))
                    containsInvalid.Add(rule.Id);
            }

            // A non-empty header is wrapped in quote marks; an empty one is replaced by the fixed
            // text "Localization error".
            var filterHeaderString = string.IsNullOrEmpty(filterHeader)
                ? "Localization error"
                : $"\"{filterHeader}»";
            if (anyInvalid.Count > 0)
            {
                // All failing ids share one message, joined with commas, for example "3, 7".
                Problems.Add(string.Format(Language.GetItem("msg39"),
                    string.Join(", ", anyInvalid), filterHeaderString));
            }

            if (containsInvalid.Count > 0)
            {
                Problems.Add(string.Format(Language.GetItem("msg40"),
                    string.Join(", ", containsInvalid), filterHeaderString));
            }
        }
    }
}
