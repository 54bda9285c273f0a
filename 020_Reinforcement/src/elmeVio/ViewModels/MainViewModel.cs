/*
 * Drives the main window of a Revit column reinforcement tool. Columns come from a pick, the
 * active view, the whole model, or ids stored on the active view, and each one is wrapped in an
 * AdvancedColumn. Analysis then initializes the columns and finds their relations to floors, beams
 * and other analyzed columns. Grouping matches the analyzed columns by profile, size and,
 * optionally, level, height or a shared parameter. Reinforcement creates rebars for the checked
 * columns of the checked groups inside one transaction group. A new selection clears the analysis
 * and the groups, grouping reads the analysis results, and the creation helpers all report into
 * the shared _resultService while the progress members drive the window's progress bar.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using elmeVio.Application;
using elmeVio.Enums;
using elmeVio.Models;
using elmeVio.Models.RelativeElements;
using elmeVio.Models.ReinforcementAdvancedData;
using elmeVio.Models.TransverseShapes;
using elmeVio.Revit;
using elmeVio.Services;
using elmeVio.Utils;
using elmeVio.Views;
using RenbeRia;
using RenbeRia.Utils;
using ModPlusAPI;
using ModPlusAPI.Enums;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Services;
using ModPlusAPI.Windows;
using ModPlusStyle.Common;
using ModPlusStyle.Controls.Dialogs;
using Reinforcement.Common.Enums;
using Reinforcement.Common.Models;
using Reinforcement.Common.Models.TransverseShapes;
using Reinforcement.Common.Services;
using Reinforcement.Common.Utils;

namespace elmeVio.ViewModels
{
    /// <summary>
    /// Main view model for a <see cref="MainWindow"/> view
    /// </summary>
    public class MainViewModel : ObservableObject
    {
        #region Datа

        /// <summary>
        /// Backs the persisted settings UseSymbolGeometry, GroupByLevel, GroupByHeight,
        /// GroupByParameter and ParameterForGroup. None of their GetValue/SetValue calls passes an
        /// explicit key, so the utility itself decides which stored entry each property maps to.
        /// </summary>
        private readonly UserConfigFileUtils _userConfigFileUtils;
        /// <summary>
        /// Used to hide and show the window around picks, to report progress and to own dialogs and
        /// result lists. It stays null when only the parameterless constructor runs, so every
        /// command that touches the window needs the constructor that takes it.
        /// </summary>
        private readonly MainWindow _parentWindow;
        /// <summary>
        /// Ids parsed once, in the constructor, from the string stored on the active view. The
        /// field is readonly, so ReSelectColumns and IsEnabledReselect see the same ids for the
        /// whole life of this view model.
        /// </summary>
        private readonly List<long> _previousSelectedColumnIds;

        /// <summary>
        /// Starts at 1 rather than 0, matching the value ClearProgressBar restores between phases.
        /// </summary>
        private double _progressMaximum = 1;
        private bool _isEnableAnalysis;
        private bool _isEnableReinforcementCreation;
        private bool _isEnabled = true;
        private bool _savedPopupIsOpen;
        private ColumnsGroup _selectedColumnsGroup;
        /// <summary>
        /// GroupColumns and Reinforcement each replace this with a new instance. All creation
        /// helpers add their warnings and errors to whatever instance is current, so they must only
        /// run after Reinforcement has created a fresh one. Analysis uses its own local
        /// ResultService instead.
        /// </summary>
        private ResultService _resultService;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MainViewModel"/> class.
        /// </summary>
        public MainViewModel()
        {
            // Both constructors go through here, so the settings properties work even when the
            // window-less constructor is used.
            _userConfigFileUtils = new UserConfigFileUtils(ModPlusConnector.Instance);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MainViewModel"/> class.
        /// </summary>
        /// <param name="parentWindow">Parent window</param>
        public MainViewModel(MainWindow parentWindow)
            : this()
        {
            _parentWindow = parentWindow;

            // The collections are created only in this constructor. The parameterless constructor
            // leaves them null, and every method below that reads them would fail in that case.
            SelectedAdvancedColumns = new ObservableCollection<AdvancedColumn>();
            AnalyzedAdvancedColumns = new ObservableCollection<AdvancedColumn>();
            ColumnsGroups = new ObservableCollection<ColumnsGroup>();

            // These two commands are created once and kept. The expression-bodied commands below
            // build a new RelayCommand each time their property is read.
            AnalysisCommand = new RelayCommand(Analysis);
            GroupColumnsCommand = new RelayCommand(GroupColumns);
            
            // ToList runs the lazy iterator immediately, so the active view is read exactly once,
            // at construction. The iterator dereferences ActiveUIDocument, which means a document
            // must be open when the window is created.
            _previousSelectedColumnIds = GetPreviousSelectedColumnIds().ToList();

            // daysLeft is only filled, by reference, when a trial period is running. When the
            // function is bought, neither message flag is set and both stay false.
            var daysLeft = 0;
            if (!Registration.IsFunctionBought(ModPlusConnector.Instance))
            {
                if (Registration.TestPeriodIsOn(ModPlusConnector.Instance, ref daysLeft))
                {
                    TrialPeriodDaysLeft = daysLeft;
                    IsVisibleTrialVersionMessage = true;
                }
                else
                {
                    IsVisibleTrialVersionMessage = false;
                    IsVisibleNoLicenseMessage = true;
                }
            }
        }
        #endregion

        #region Commands
        
        /// <summary>
        /// Закрытие окна активной задачи
        /// </summary>
        public ICommand OnClosedCommand =>
            new RelayCommand(() =>
                RenbeRia.RenbeRiaEvent.Run(() =>
                    SafeExecute.Execute(() =>
                    {
                        // Stores the ids of the selected columns as a comma-joined string on the
                        // active graphical view, so a later window can offer to reselect them. For
                        // example, ids 101 and 205 are stored as "101,205", which
                        // GetPreviousSelectedColumnIds splits back into longs. The work is passed
                        // to RenbeRiaEvent.Run and wrapped in SafeExecute.
                        var doc = RenbeRia.ModPlus.UiApplication.ActiveUIDocument?.Document;
                        if (doc == null)
                            return;

                        var elementIds = ElementUtils.GetValidElementIds(doc, SelectedAdvancedColumns);
                        // When no valid ids remain, nothing is written, so whatever string was
                        // stored earlier on the view stays in place.
                        if (!elementIds.Any())
                            return;
                        var view = RenbeRia.ModPlus.UiApplication.ActiveUIDocument.ActiveGraphicalView;
                        if (view == null)
                            return;
                        // Writing the view's extended parameter modifies the document, so it has
                        // to happen inside a started and committed transaction.
                        using (var transaction = new Transaction(doc, Language.GetItem("srd")))
                        {
                            transaction.Start();
                            view.SetExtParameter("PreviousSelectedColumns", string.Join(",", elementIds));
                            transaction.Commit();
                        }
                    })));

        /// <summary>
        /// Выбор колонн
        /// </summary>
        public ICommand PickColumnsCommand =>
            new RelayCommand(() =>
            {
                // The window is hidden so the user can pick elements in the model. It is shown
                // again modelessly afterwards whether the pick succeeds or is cancelled, because
                // ProcessColumnsSelection catches cancellation and other exceptions itself.
                _parentWindow.Hide();
                ProcessColumnsSelection(ElementCollectorUtils.PickColumns);
                RenbeRia.ModPlus.ShowModeless(_parentWindow);
            });

        /// <summary>
        /// Выбор колонн на активном виде
        /// </summary>
        public ICommand SelectAllColumnsInViewCommand =>
            new RelayCommand(() => ProcessColumnsSelection(ElementCollectorUtils.GetAllColumnsInView));

        /// <summary>
        /// Выбор колонн в проекте
        /// </summary>
        public ICommand SelectAllColumnsInModelCommand =>
            new RelayCommand(() => ProcessColumnsSelection(ElementCollectorUtils.GetAllColumnsInModel));

        /// <summary>
        /// Повторный выбор тех же объектов для анализа
        /// </summary>
        public ICommand ReSelectColumnsCommand =>
            new RelayCommand(ReSelectColumns);

        /// <summary>
        /// Анализ
        /// </summary>
        public ICommand AnalysisCommand { get; }

        /// <summary>
        /// Группировка колонн
        /// </summary>
        public ICommand GroupColumnsCommand { get; }

        /// <summary>
        /// Отметить все группы колонн
        /// </summary>
        public ICommand CheckAllGroupsOfColumnsCommand =>
            new RelayCommand(() =>
            {
                // Reinforcement only processes groups whose Selected value is not false, so this
                // checks every group for creation.
                foreach (var columnsGroup in ColumnsGroups)
                    columnsGroup.Selected = true;
            });

        /// <summary>
        /// Снять выделение со всех групп колонн
        /// </summary>
        public ICommand UncheckAllGroupsOfColumnsCommand =>
            new RelayCommand(() =>
            {
                foreach (var columnsGroup in ColumnsGroups)
                    columnsGroup.Selected = false;
            });


        /// <summary>
        /// Скопировать данные армирования с выбранной группы на
        /// остальные отмеченные
        /// </summary>
        public ICommand CopyColumnsReinforcementDataToSelectedGroupCommand => new RelayCommand<ColumnsGroup>(o =>
            SafeExecute.Execute(() =>
            {
                // Copies the reinforcement data of the group passed as the parameter onto every
                // other checked group; the source group itself and unchecked groups are skipped.
                // For each target, WorkRebarsPosition is unsubscribed before SetFrom overwrites
                // the data, and CalculateAll(false) is run after the copy. This order is kept for
                // every target group.
                foreach (var columnsGroup in ColumnsGroups)
                {
                    // пропускаем невыбранный и текущий
                    if (columnsGroup.Selected == false || columnsGroup == o)
                        continue;

                    columnsGroup.ReinforcementData.WorkRebarsPosition.Unsubscribe();
                    columnsGroup.ReinforcementData.SetFrom(o.ReinforcementData, null);
                    columnsGroup.ReinforcementData.WorkRebarsPosition.CalculateAll(false);
                }

                // The confirmation is shown once after the loop, even when no other group was
                // checked and nothing was copied.
                DialogManager.ShowMessageAsync(_parentWindow, Language.GetItem("m23"), string.Empty);
            }));

        /// <summary>
        /// Сохранить данные колонны
        /// </summary>
        public ICommand SaveColumnsReinforcementDataAsDefault => new RelayCommand<ColumnsGroup>(o =>
            SafeExecute.Execute(() =>
            {
                // The SavedPopupIsOpen setter raises no notification when the value is already
                // true, so the popup only reopens after something has set the flag back to false.
                ReinforcementDataStorageService.SaveAsDefault(o.ReinforcementData);
                SavedPopupIsOpen = true;
            }));

        /// <summary>
        /// Сохранить данные колонны в файл
        /// </summary>
        public ICommand SaveColumnReinforcementDataToFileCommand => new RelayCommand<ColumnsGroup>(o =>
            SafeExecute.Execute(() =>
                ReinforcementDataStorageService.Save(o.ReinforcementData, _parentWindow)));

        /// <summary>
        /// Загрузка данных колонны
        /// </summary>
        public ICommand LoadColumnReinforcementDataFromFileCommand => new RelayCommand<ColumnsGroup>(o =>
            SafeExecute.Execute(() =>
                ReinforcementDataStorageService.Load<ColumnReinforcementData>(_parentWindow, data =>
                {
                    // A null result from the loader is ignored and leaves the group unchanged.
                    if (data == null)
                        return;

                    // Loaded data is applied only to a group that contains at least one column; an
                    // empty group keeps its current data.
                    if (o.AdvancedColumns.Count > 0)
                        o.ReinforcementData.SetFrom(data, null);
                })));
        #endregion

        #region Public properties
        /// <summary>
        /// Видимость сообщения о пробном периоде
        /// </summary>
        public bool IsVisibleTrialVersionMessage { get; }

        /// <summary>
        /// Видимость сообщения об отсутствии лицензии
        /// </summary>
        public bool IsVisibleNoLicenseMessage { get; }
        
        /// <summary>
        /// Оставшиеся дни пробного периода
        /// </summary>
        public int TrialPeriodDaysLeft { get; }

        /// <summary>
        /// Выбранные колонны
        /// </summary>
        public ObservableCollection<AdvancedColumn> SelectedAdvancedColumns { get; }

        /// <summary>
        /// Проанализированные колонны
        /// </summary>
        public ObservableCollection<AdvancedColumn> AnalyzedAdvancedColumns { get; }

        /// <summary>
        /// Список параметров проанализированных колонн
        /// </summary>
        public ObservableCollection<string> ColumnsParameters { get; } =
            new ObservableCollection<string>();

        /// <summary>
        /// Группы колонн
        /// </summary>
        public ObservableCollection<ColumnsGroup> ColumnsGroups { get; }

        /// <summary>
        /// Максимальное значение шкалы с процессом выполнения работы
        /// </summary>
        public double ProgressMaximum
        {
            // Upper bound of the progress bar. The analysis and grouping loops set it to their
            // column count and report index + 1 as the value, so the last column fills the bar.
            get => _progressMaximum;
            set
            {
                _progressMaximum = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Доступность окна для действий
        /// </summary>
        public bool IsEnabled
        {
            // Bound to window availability. It is set to false while analysis, grouping or
            // creation runs, and restored in their finally blocks or after creation.
            get => _isEnabled;
            set
            {
                _isEnabled = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Возможен ли анализ
        /// </summary>
        public bool IsEnableAnalysis
        {
            get => _isEnableAnalysis;
            set
            {
                // The equality guard avoids raising a change notification when the value does not
                // change.
                if (value == _isEnableAnalysis)
                    return;
                _isEnableAnalysis = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Доступно ли создание арматуры для проанализированных элементов
        /// </summary>
        public bool IsEnableReinforcementCreation
        {
            get => _isEnableReinforcementCreation;
            set
            {
                // Analysis sets this to true after it completes. A new selection in
                // ProcessColumnsSelection turns it back off until the columns are analyzed again.
                if (value == _isEnableReinforcementCreation)
                    return;
                _isEnableReinforcementCreation = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Открыто ли всплывающее окно о сохранении данных
        /// </summary>
        public bool SavedPopupIsOpen
        {
            get => _savedPopupIsOpen;
            set
            {
                if (_savedPopupIsOpen == value)
                    return;
                _savedPopupIsOpen = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Использовать геометрию символа семейства
        /// </summary>
        public bool UseSymbolGeometry
        {
            // Defaults to false when nothing is stored. Analysis passes this value to every
            // TryToInitialize call, so changing it re-enables the analysis button whenever columns
            // are selected, because the earlier results were built with the other setting.
            get => _userConfigFileUtils.GetValue(false);
            set
            {
                _userConfigFileUtils.SetValue(value);
                OnPropertyChanged();

                if (SelectedAdvancedColumns.Any())
                    IsEnableAnalysis = true;
            }
        }

        /// <summary>
        /// Группировать по уровню
        /// </summary>
        public bool GroupByLevel
        {
            // When enabled, GetAllowableGroupForColumn only puts a column into a group whose first
            // column is on the same level.
            get => _userConfigFileUtils.GetValue(false);
            set
            {
                _userConfigFileUtils.SetValue(value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Группировать по высоте
        /// </summary>
        public bool GroupByHeight
        {
            // When enabled, grouping also requires Geometry.Height to equal that of the group's
            // first column exactly.
            get => _userConfigFileUtils.GetValue(false);
            set
            {
                _userConfigFileUtils.SetValue(value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Группировать по общему параметру
        /// </summary>
        public bool GroupByParameter
        {
            // When enabled, GroupColumns passes ParameterForGroup to each column and requires
            // IsMatchByParameter against the group's first column.
            get => _userConfigFileUtils.GetValue(false);
            set
            {
                _userConfigFileUtils.SetValue(value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Параметр, по которому необходимо провести группировку колонн
        /// </summary>
        public string ParameterForGroup
        {
            // Name of the parameter used for grouping. Analysis resets it to an empty string when
            // the name is not among the parameters shared by all analyzed columns.
            get => _userConfigFileUtils.GetValue();
            set
            {
                _userConfigFileUtils.SetValue(value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Группа колонн, выбранных в таблице
        /// </summary>
        public ColumnsGroup SelectedColumnsGroup
        {
            get => _selectedColumnsGroup;
            set
            {
                // Equals also handles null on either side, so clearing the grid selection raises a
                // change only once.
                if (Equals(value, _selectedColumnsGroup))
                    return;
                _selectedColumnsGroup = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Возможен ли повторный выбор тех же колонн
        /// </summary>
        public bool IsEnabledReselect => _previousSelectedColumnIds != null && _previousSelectedColumnIds.Any();

        #endregion

        #region Functions

        /// <summary>
        /// Fills ColumnsParameters with the parameter names that every analyzed column has. Each
        /// column's names are sorted and the lists are intersected pairwise. For example, {Mark,
        /// Level, Comments} and {Mark, Level} give {Level, Mark}. Intersect keeps the order of its
        /// first list and drops duplicates, so the result stays sorted and distinct. With no
        /// analyzed columns the collection is simply left empty.
        /// </summary>
        private void GetParametersFromAnalyzedColumns()
        {
            ColumnsParameters.Clear();
            // Aggregate throws on an empty sequence, so this guard is required before the
            // intersection.
            if (AnalyzedAdvancedColumns.Any())
            {
                var parList = new List<List<string>>();
                foreach (var advancedColumn in AnalyzedAdvancedColumns)
                {
                    var pl = new List<string>();
                    // The explicit Parameter type in the foreach casts each item of the Parameters
                    // set.
                    foreach (Parameter p in advancedColumn.Column.Parameters)
                        pl.Add(p.Definition.Name);

                    parList.Add(pl);
                }

                // сортируем для избежания различий
                parList.ForEach(pl => pl.Sort());

                // задействуем пересечение языка linq
                parList.Aggregate((p1, p2) => p1.Intersect(p2).ToList()).ForEach(ColumnsParameters.Add);
            }
        }

        /// <summary>
        /// Rebuilds the selection from the ids read at construction and clears the old analysis and
        /// groups. A null collection leaves the current selection untouched. The finally block
        /// shows the window and re-enables it whether the lookup succeeded, was cancelled or
        /// failed.
        /// </summary>
        private void ReSelectColumns() =>
            RenbeRia.RenbeRiaEvent.Run(() =>
                SafeExecute.Execute(() =>
                {
                    try
                    {
                        _parentWindow.Hide();
                        IsEnabled = false;
                        var collection = ElementCollectorUtils.GetColumnsFromSource(_previousSelectedColumnIds);
                        _parentWindow.Show();
                        if (collection != null)
                        {
                            // зачищаем старое
                            SelectedAdvancedColumns.Clear();
                            AnalyzedAdvancedColumns.Clear();
                            ColumnsGroups.Clear();

                            foreach (var element in collection)
                            {
                                // Each returned element is cast to FamilyInstance. An element of
                                // any other kind would throw InvalidCastException, which the
                                // general catch shows in the exception box.
                                SelectedAdvancedColumns.Add(new AdvancedColumn((FamilyInstance)element));
                            }
                        
                            // Analysis becomes available only when at least one column was found.
                            if (SelectedAdvancedColumns.Any())
                                IsEnableAnalysis = true;
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // ignore
                    }
                    catch (Exception exception)
                    {
                        ExceptionBox.ShowInExceptionBox(exception);
                    }
                    finally
                    {
                        _parentWindow.Show();
                        IsEnabled = true;
                    }
                }));

        /// <summary>
        /// Restores the bar to maximum 1, value 0 and empty text between phases. Render priority is
        /// used so the window redraws the change while the long loops are still running.
        /// </summary>
        private void ClearProgressBar()
        {
            ProgressMaximum = 1;
            _parentWindow.SetProgressValue(0, DispatcherPriority.Render);
            _parentWindow.SetProgressText(string.Empty, DispatcherPriority.Render);
        }

        /// <summary>
        /// Runs one of the selection strategies and replaces the whole selection with its result. A
        /// null result means there is nothing new, and the previous selection and analysis stay as
        /// they were. Revit's OperationCanceledException, raised when the user cancels a pick, is
        /// ignored. Any other exception is shown.
        /// </summary>
        private void ProcessColumnsSelection(Func<List<Element>> selectAction)
        {
            try
            {
                var elements = selectAction.Invoke();
                if (elements != null)
                {
                    // выключаем кнопку анализа, т.к. выбор новых колонн
                    IsEnableAnalysis = false;
                    IsEnableReinforcementCreation = false;

                    // зачищаем старое
                    SelectedAdvancedColumns.Clear();
                    AnalyzedAdvancedColumns.Clear();
                    ColumnsGroups.Clear();

                    foreach (var element in elements)
                    {
                        // Same FamilyInstance cast as in ReSelectColumns; a failed cast ends up in
                        // the general catch below.
                        SelectedAdvancedColumns.Add(new AdvancedColumn((FamilyInstance)element));
                    }

                    if (SelectedAdvancedColumns.Any())
                        IsEnableAnalysis = true;
                }
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                // ignore
            }
            catch (Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
            }
        }

        /// <summary>
        /// Lazily yields the stored ids that still resolve to a FamilyInstance accepted by
        /// ColumnsSelectionFilter. Ids of deleted or non-column elements are skipped silently.
        /// </summary>
        private IEnumerable<Element> GetPreviousSelectedColumns()
        {
            var doc = RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document;
            foreach (var id in _previousSelectedColumnIds)
            {
                var element = doc.GetElement(new ElementId((int)id));
                if (element is FamilyInstance column)
                {
                    if (ColumnsSelectionFilter.IsAllowableElement(column))
                        yield return column;
                }
            }
        }

        /// <summary>
        /// Splits the stored string on commas and yields every piece that parses as a long;
        /// unparsable pieces are skipped. For example, "101,abc,205" gives 101 and 205. A missing
        /// view or an empty string yields nothing.
        /// </summary>
        private IEnumerable<long> GetPreviousSelectedColumnIds()
        {
            var view = RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document.ActiveView;
            if (view != null)
            {
                var saved = view.GetExtParameter("PreviousSelectedColumns");
                if (!string.IsNullOrEmpty(saved))
                {
                    foreach (var s in saved.Split(','))
                    {
                        if (long.TryParse(s, out var i))
                            yield return i;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the analysis from the current selection in two passes. The first pass
        /// initializes each column and keeps the ones that succeed. The second pass finds each kept
        /// column's relations to floors, beams and the other kept columns. It then refreshes the
        /// parameter list, shows any warnings, and switches the buttons so reinforcement can be
        /// created.
        /// </summary>
        private void Analysis()
        {
            try
            {
                IsEnabled = false;

                AnalyzedAdvancedColumns.Clear();
                ColumnsGroups.Clear();

                // чистим кеш
                RebarTypeService.Instance.ClearCache();
                RebarShapeSearchService.Instance.ClearCache();

                // Columns deleted from the model are pruned first, so the progress maximum and the
                // loop cover only elements that still exist.
                RemoveNotExists();

                foreach (var selectedAdvancedColumn in SelectedAdvancedColumns)
                {
                    // Each column's own cached analysis is dropped before re-initialization.
                    selectedAdvancedColumn.ClearAnalysisCache();
                }

                ClearProgressBar();
                // The value is set to index + 1, so with 3 columns the bar moves through 1, 2 and
                // 3 of 3.
                ProgressMaximum = SelectedAdvancedColumns.Count;

                var resultService = new ResultService();

                // анализ и подстановка параметров по умолчанию
                for (var index = 0; index < SelectedAdvancedColumns.Count; index++)
                {
                    _parentWindow.SetProgressText($"{Language.GetItem("p1")} {index}/{SelectedAdvancedColumns.Count}",
                        DispatcherPriority.Render);
                    _parentWindow.SetProgressValue(index + 1, DispatcherPriority.Render);

                    var advancedColumn = SelectedAdvancedColumns[index];

                    // A column that cannot be initialized is left out of AnalyzedAdvancedColumns.
                    // Only a non-empty reason becomes a warning, tagged with the column id.
                    if (advancedColumn.TryToInitialize(UseSymbolGeometry, out var reason))
                    {
                        AnalyzedAdvancedColumns.Add(advancedColumn);
                    }
                    else
                    {
                        // если empty - ничего не говорим о причине не добавления в список
                        if (!string.IsNullOrEmpty(reason))
                        {
                            resultService.Add($"{Language.GetItem("e2")}: {reason}",
                                advancedColumn.Column.Id.ToString(),
                                ResultItemType.Warning);
                        }
                    }
                }

                // определяем связи
                if (AnalyzedAdvancedColumns.Any())
                {
                    // Floors and beams are collected once for all analyzed columns, before the
                    // loop. Every FindRelations call then searches the same full lists.
                    var advancedRelativeFloors = GetAdvancedFloors();
                    var advancedRelativeBeams = GetAdvancedBeams();

                    ClearProgressBar();
                    ProgressMaximum = AnalyzedAdvancedColumns.Count;

                    // A List copy of the analyzed columns is built once and passed to every
                    // FindRelations call.
                    var allAnalyzedAdvancedColumns = AnalyzedAdvancedColumns.ToList();
                    for (var index = 0; index < AnalyzedAdvancedColumns.Count; index++)
                    {
                        var advancedColumn = AnalyzedAdvancedColumns[index];
                        _parentWindow.SetProgressText($"{Language.GetItem("p2")} {index}/{AnalyzedAdvancedColumns.Count}",
                            DispatcherPriority.Render);
                        _parentWindow.SetProgressValue(index + 1, DispatcherPriority.Render);

                        advancedColumn.Relations
                            .FindRelations(
                                advancedRelativeFloors,
                                allAnalyzedAdvancedColumns,
                                advancedRelativeBeams);
                    }
                }

                // заполняем параметры
                GetParametersFromAnalyzedColumns();
                
                // переносим выбор в нужный комбобокс
                if (!ColumnsParameters.Contains(ParameterForGroup))
                    ParameterForGroup = string.Empty;
                else OnPropertyChanged(nameof(ParameterForGroup));

                // Warnings collected during the analysis are shown, joined with "; ".
                resultService.Show(_parentWindow, Language.GetItem("e1"), "; ");

                IsEnabled = true;
                // On success, creation is enabled and analysis is disabled until the selection or
                // UseSymbolGeometry changes. On an exception these lines are skipped, and only the
                // finally block runs.
                IsEnableReinforcementCreation = true;
                IsEnableAnalysis = false;
            }
            catch (Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
            }
            finally
            {
                // Runs on success and on failure, so the window never stays disabled.
                IsEnabled = true;
                ClearProgressBar();
            }
        }

        /// <summary>
        /// Rebuilds ColumnsGroups from the analyzed columns. Each column goes into the first
        /// existing group it matches, or into a new group seeded with the stored default data for
        /// its profile. A failure for one column is recorded as a warning and the loop continues
        /// with the next.
        /// </summary>
        private void GroupColumns()
        {
            _resultService = new ResultService();

            try
            {
                IsEnabled = false;

                ColumnsGroups.Clear();

                ClearProgressBar();
                RemoveNotExists();
                ProgressMaximum = AnalyzedAdvancedColumns.Count;

                // получение данных создания армирования для группы
                var defaultRectangularData = ReinforcementDataStorageService
                    .LoadDefault<ColumnReinforcementData>("Rectangular");
                var defaultCircleData = ReinforcementDataStorageService
                    .LoadDefault<ColumnReinforcementData>("Circle");

                for (var index = 0; index < AnalyzedAdvancedColumns.Count; index++)
                {
                    try
                    {
                        _parentWindow.SetProgressValue(index + 1, DispatcherPriority.Render);
                    
                        var advancedColumn = AnalyzedAdvancedColumns[index];

                        // устанавливаем значение параметра группировки
                        advancedColumn.TryToSetGroupParameter(GroupByParameter ? ParameterForGroup : null);

                        // ищем группу, подходящую колонне
                        var allowableGroup = GetAllowableGroupForColumn(advancedColumn);
                        if (allowableGroup == null)
                        {
                            // A circular profile gets the circle defaults; every other profile
                            // type gets the rectangular defaults.
                            allowableGroup = new ColumnsGroup(
                                advancedColumn.Geometry,
                                advancedColumn.Geometry.ProfileType == ColumnProfileType.Circle
                                    ? defaultCircleData
                                    : defaultRectangularData);
                            ColumnsGroups.Add(allowableGroup);
                        }

                        allowableGroup.AddColumn(advancedColumn);
                    }
                    catch (Exception exception)
                    {
                        // The failing column's id goes into the result list and grouping continues
                        // with the next column.
                        _resultService.Add(exception.Message,
                            AnalyzedAdvancedColumns[index].Column.Id.ToString(),
                            ResultItemType.Warning);
                    }
                }

                // Shows the warnings collected while grouping, if there are any.
                _resultService.ShowByTime(_parentWindow);
            }
            catch (Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
            }
            finally
            {
                ClearProgressBar();
                IsEnabled = true;
            }
        }

        /// <summary>
        /// Returns the first group, in creation order, that matches the column; otherwise null.
        /// Profile type and DisplaySize are always compared. Level, height and parameter are
        /// compared only when their flags are on, and always against the group's first column. For
        /// example, with GroupByHeight on, a group whose first column is 3000 high rejects a 3300
        /// column, which then starts a new group.
        /// </summary>
        private ColumnsGroup GetAllowableGroupForColumn(AdvancedColumn advancedColumn)
        {
            foreach (var columnsGroup in ColumnsGroups)
            {
                // тот же тип профиля
                if (columnsGroup.ColumnProfileType != advancedColumn.Geometry.ProfileType)
                    continue;

                // тот же размер
                if(columnsGroup.DisplaySize != advancedColumn.Geometry.DisplaySize)
                    continue;

                // адекватность определяется по первой колонне группы
                var firstColumn = columnsGroup.AdvancedColumns.FirstOrDefault();
                // A group with no columns cannot be compared, so it is skipped rather than
                // matched.
                if (firstColumn == null)
                    continue;

                // уровень
                if (GroupByLevel && firstColumn.Level != advancedColumn.Level)
                    continue;

                // высота
                if (GroupByHeight && firstColumn.Geometry.Height != advancedColumn.Geometry.Height)
                    continue;

                // параметр группировки
                if (GroupByParameter && !firstColumn.IsMatchByParameter(advancedColumn, ParameterForGroup))
                    continue;

                return columnsGroup;
            }

            return null;
        }

        /// <summary>
        /// For each analyzed column, collects the floors whose bounding boxes intersect the
        /// column's extra outline, first in the host document and then in every loaded link. When
        /// the outline is empty, no spatial filter is applied and all floors of that document are
        /// taken. A floor near several columns is added once per column, because the list is not
        /// de-duplicated.
        /// </summary>
        private IList<RelativeFloor> GetAdvancedFloors()
        {
            var relativeFloors = new List<RelativeFloor>();
            foreach (var advancedColumn in AnalyzedAdvancedColumns)
            {
                // по месту
                var collector =
                    new FilteredElementCollector(RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document)
                        .WhereElementIsNotElementType();
                var outline = advancedColumn.Geometry.GetExtraOutline();
                if (!outline.IsEmpty)
                    collector = collector.WherePasses(new BoundingBoxIntersectsFilter(outline));
                relativeFloors.AddRange(collector
                    .OfClass(typeof(Floor))
                    .OfType<Floor>()
                    .Select(f => new RelativeFloor(f))
                    .Where(f => f.IsValid));

                // по связи
                foreach (var instance in
                    new FilteredElementCollector(RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document)
                        .OfClass(typeof(RevitLinkInstance))
                        .OfType<RevitLinkInstance>())
                {
                    // GetLinkDocument returns null for a link that is not loaded, and such links
                    // are skipped.
                    var doc = instance.GetLinkDocument();
                    if (doc == null)
                        continue;

                    collector = new FilteredElementCollector(doc).WhereElementIsNotElementType();
                    // The outline is computed with the link's total transform, so that it can be
                    // compared with the linked document's geometry.
                    outline = advancedColumn.Geometry.GetExtraOutline(instance.GetTotalTransform());
                    if (!outline.IsEmpty)
                        collector = collector.WherePasses(new BoundingBoxIntersectsFilter(outline));
                    // Floors found in a link are wrapped together with their link instance. Only
                    // wrappers that report IsValid are kept.
                    relativeFloors.AddRange(collector
                        .OfClass(typeof(Floor))
                        .OfType<Floor>()
                        .Select(f => new RelativeFloor(f, instance))
                        .Where(f => f.IsValid));
                }
            }

            return relativeFloors;
        }

        /// <summary>
        /// Works like GetAdvancedFloors, but collects structural framing family instances that have
        /// a swept profile. Each one is wrapped as a RelativeBeam, with its link instance when it
        /// comes from a link, and only valid wrappers are kept. The list is built per column and is
        /// not de-duplicated either.
        /// </summary>
        private IList<RelativeBeam> GetAdvancedBeams()
        {
            var relativeBeams = new List<RelativeBeam>();
            foreach (var advancedColumn in AnalyzedAdvancedColumns)
            {
                // по месту
                var collector =
                    new FilteredElementCollector(RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document)
                        .WhereElementIsNotElementType();
                var outline = advancedColumn.Geometry.GetExtraOutline();
                if (!outline.IsEmpty)
                {
                    collector = collector.WherePasses(new BoundingBoxIntersectsFilter(outline));
                }
                relativeBeams.AddRange(collector
                    .OfCategory(BuiltInCategory.OST_StructuralFraming)
                    .OfClass(typeof(FamilyInstance))
                    .Cast<FamilyInstance>()
                    .Where(f => f.HasSweptProfile())
                    .Select(f => new RelativeBeam(f))
                    .Where(b => b.IsValid));

                // по связи
                foreach (var instance in
                    new FilteredElementCollector(RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document)
                        .OfClass(typeof(RevitLinkInstance))
                        .OfType<RevitLinkInstance>())
                {
                    var doc = instance.GetLinkDocument();
                    if (doc == null)
                        continue;

                    collector = new FilteredElementCollector(doc).WhereElementIsNotElementType();
                    outline = advancedColumn.Geometry.GetExtraOutline(instance.GetTotalTransform());
                    if (!outline.IsEmpty)
                        collector = collector.WherePasses(new BoundingBoxIntersectsFilter(outline));
                    relativeBeams.AddRange(collector
                        .OfCategory(BuiltInCategory.OST_StructuralFraming)
                        .OfClass(typeof(FamilyInstance))
                        .Cast<FamilyInstance>()
                        .Where(f => f.HasSweptProfile())
                        .Select(f => new RelativeBeam(f, instance))
                        .Where(b => b.IsValid));
                }
            }

            return relativeBeams;
        }

        /// <summary>
        /// Walks backwards so that RemoveAt does not shift indices that have not been checked yet.
        /// With 5 items, removing index 3 leaves indices 0 to 2 untouched for the next steps.
        /// </summary>
        private void RemoveNotExists()
        {
            for (var i = SelectedAdvancedColumns.Count - 1; i >= 0; i--)
            {
                if(!SelectedAdvancedColumns[i].StillExists())
                    SelectedAdvancedColumns.RemoveAt(i);
            }
        }
        #endregion

        #region Команды создания арматуры
        
        /// <summary>
        /// Создание арматуры
        /// </summary>
        public ICommand ReinforcementCommand =>
            new RelayCommand(Reinforcement);

        /// <summary>
        /// Checks that at least one kind of reinforcement is enabled, that some group is checked,
        /// and, when the document has no rebar shapes, that the user agrees to continue. The rest
        /// runs through RenbeRiaEvent inside a transaction group. RebarShapeCleanService.Collect
        /// runs before the creation transaction and Clean runs after its commit. The steps run in
        /// this order: remove old rebars, reset covers, create work rebars, then couplers, then
        /// plate joints and transverse bars, and finally recalculate covers.
        /// </summary>
        private void Reinforcement()
        {
            if (!Application.Settings.Instance.CreateLongitudinalReinforcement &&
                !Application.Settings.Instance.CreateTransverseReinforcement &&
                !Application.Settings.Instance.CreatePlateJointsReinforcement)
            {
                MessageBox.Show(Language.GetItem("m24"), MessageBoxIcon.Alert);
            }
            else
            {
                // Groups are taken when Selected is not false. Inside a group, each step below
                // uses only columns whose own Selected is true.
                var selectedGroupsOfColumns = ColumnsGroups
                    .Where(g => g.Selected != false)
                    .ToList();
                if (!selectedGroupsOfColumns.Any())
                {
                    MessageBox.Show(Language.GetItem("m25"), MessageBoxIcon.Alert, _parentWindow);
                }
                else
                {
                    // Only element types of class RebarShape are counted. When there are none,
                    // answering No ends the command before anything is disabled or created.
                    var rebarShapes = new FilteredElementCollector(RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document)
                        .OfClass(typeof(RebarShape))
                        .WhereElementIsElementType()
                        .ToList();
                    if (!rebarShapes.Any())
                    {
                        if (!MessageBox.ShowYesNo(Language.GetItem("m27"), MessageBoxIcon.Question, _parentWindow)) 
                            return;
                    }

                    // The window is disabled before the work is queued. It is re-enabled only when
                    // the window stays open after creation.
                    IsEnabled = false;

                    Document doc = RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document;

                    RenbeRia.RenbeRiaEvent.Run(() =>
                    {
                        string localName =
                            Language.GetPluginLocalName(ModPlusConnector.Instance);
                        // The group is named with the plugin's local name. Assimilate at the end
                        // merges its transactions into one undo entry.
                        using (TransactionGroup transactionGroup = new TransactionGroup(doc, localName))
                        {
                            transactionGroup.Start();

                            // Сбор мусорных форм перед созданием арматуры
                            RebarShapeCleanService.Collect();
                            
                            using (Transaction transaction = new Transaction(doc, "Create reinforcement"))
                            {
                                // замена предупреждений об удлинении отрезков при перелоджировании
                                WarningSwallower.Set(transaction);

                                // ReSharper disable AccessToDisposedClosure
                                transaction.Start();
                                // A fresh result list per run, shared by every Create* helper
                                // called below.
                                _resultService = new ResultService();

                                // очищаем коллекцию, чтобы показывать для каждой арматуры в списке
                                // ошибки на событие LengthChanged только по каждому конкретному элементу, 
                                // иначе возникает путаница
                                RebarBendRuleService.Instance.ClearShowedErrors();

                                // чистим кеш
                                RebarTypeService.Instance.ClearCache();
                                RebarShapeSearchService.Instance.ClearCache();

                                // Coupler types are filled before any column is processed.
                                CouplerMap.Instance.FillCouplerTypes();

                                try
                                {
                                    // удаление элементов, созданных предыдущими запусками 
                                    // и попадющими в задачу
                                    if (Application.Settings.Instance.RemoveReinforcementOption !=
                                        RemoveReinforcementOption.NotRemove)
                                    {
                                        _parentWindow.SetProgressText(Language.GetItem("p8"), DispatcherPriority.Background);
                                        RemoveOldReinforcement(selectedGroupsOfColumns, doc);
                                    }

                                    // stepCount is the number of checked columns multiplied by the
                                    // steps per column. For example, with longitudinal and
                                    // transverse creation on, stepsInColumn is 2 + 1 = 3. Two
                                    // groups with 3 and 2 checked columns then give 5 × 3 = 15.
                                    var stepCount = 0;
                                    var stepsInColumn = 0;

                                    // шаги создания арматуры для колонны:
                                    if (Application.Settings.Instance.CreateLongitudinalReinforcement)
                                        stepsInColumn += 2; // 1. создание рабочей арматуры и 2. создание стыков
                                    if (Application.Settings.Instance.CreateTransverseReinforcement ||
                                        Application.Settings.Instance.CreatePlateJointsReinforcement)
                                        stepsInColumn++; // 2 или 3. создание поперечной арматуры и арматуры на плитные стыки

                                    foreach (var columnsGroup in selectedGroupsOfColumns)
                                        stepCount += columnsGroup.AdvancedColumns.Count(c => c.Selected) * stepsInColumn;

                                    ProgressMaximum = stepCount;
                                    var currentStep = 1;

                                    // обработка выбранных колонн выбранных групп
                                    // назначение защитного слоя
                                    foreach (var columnsGroup in selectedGroupsOfColumns)
                                    {
                                        foreach (var advancedColumn in columnsGroup.AdvancedColumns
                                            .Where(c => c.Selected && ElementUtils.ElementExists(c)))
                                        {
                                            RebarCoverUtils.SetRebarCover(advancedColumn.Column, 0, true, true, true);
                                        }
                                    }


                                    // рабочая арматура и стыки
                                    if (Application.Settings.Instance.CreateLongitudinalReinforcement)
                                    {
                                        // создание рабочей арматуры и кеширование типоразмера муфты для последующего присоединения
                                        foreach (var columnsGroup in selectedGroupsOfColumns)
                                            foreach (var advancedColumn in columnsGroup.AdvancedColumns
                                                .Where(c => c.Selected && ElementUtils.ElementExists(c)))
                                            {
                                                // The cached coupler type and the list of work
                                                // rebars are reset for this column. This means the
                                                // coupler step later pairs only rebars created in
                                                // this run.
                                                advancedColumn.SetNullCachedCouplerType();

                                                advancedColumn.CreatedWorkRebars.Clear();
                                                _parentWindow.SetProgressText(
                                                    $"{Language.GetItem("p9")}: {currentStep}/{stepCount} [id: {advancedColumn.Column.Id}]",
                                                    DispatcherPriority.Background);
                                                _parentWindow.SetProgressValue(currentStep,
                                                    DispatcherPriority.Background);
                                                // Each column's work rebars are created and tagged.
                                                // currentStep advances once per column here.
                                                CreateColumnLongitudinalReinforcement(advancedColumn);
                                                currentStep++;
                                            }

                                        // обновляем вид, чтобы не не было исключения - Не удается привязать к удаленному объекту
                                        RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document.Regenerate();

                                        // устройство муфт
                                        foreach (var columnsGroup in selectedGroupsOfColumns)
                                            foreach (var advancedColumn in columnsGroup.AdvancedColumns
                                                .Where(c => c.Selected && ElementUtils.ElementExists(c)))
                                            {
                                                _parentWindow.SetProgressText(
                                                    $"{Language.GetItem("p15")}: {currentStep}/{stepCount} [id: {advancedColumn.Column.Id}]",
                                                    DispatcherPriority.Background);
                                                _parentWindow.SetProgressValue(currentStep,
                                                    DispatcherPriority.Background);
                                                CreateCouplers(advancedColumn);
                                            }
                                    }

                                    // поперечная арматура и на плитные стыки
                                    if (Application.Settings.Instance.CreateTransverseReinforcement ||
                                        Application.Settings.Instance.CreatePlateJointsReinforcement)
                                    {
                                        // One loop covers both plate joints and transverse bars,
                                        // and currentStep advances once per column whichever of
                                        // the two actually ran.
                                        foreach (var columnsGroup in selectedGroupsOfColumns)
                                            foreach (var advancedColumn in columnsGroup.AdvancedColumns
                                                .Where(c => c.Selected && ElementUtils.ElementExists(c)))
                                            {
                                                // арматура на плитные стыки
                                                if (Application.Settings.Instance.CreatePlateJointsReinforcement &&
                                                    advancedColumn.Relations.GetLowerFloorOrPlate() != null &&
                                                    advancedColumn.Relations.LowerColumn == null &&
                                                    advancedColumn.ReinforcementData.NeedPlateJoints)
                                                {
                                                    _parentWindow.SetProgressText(
                                                        $"{Language.GetItem("p14")}: {currentStep}/{stepCount} [id: {advancedColumn.Column.Id}]",
                                                        DispatcherPriority.Background);
                                                    _parentWindow.SetProgressValue(currentStep,
                                                        DispatcherPriority.Background);
                                                    CreateColumnPlateJoints(advancedColumn);
                                                }

                                                // поперечная арматура
                                                if (Application.Settings.Instance.CreateTransverseReinforcement)
                                                {
                                                    // Чистим внутреннюю коллекцию для работы с мусорной арматурой
                                                    advancedColumn.CreatedTransverseShapes.Clear();

                                                    _parentWindow.SetProgressText(
                                                        $"{Language.GetItem("p10")}: {currentStep}/{stepCount} [id: {advancedColumn.Column.Id}]",
                                                        DispatcherPriority.Background);
                                                    _parentWindow.SetProgressValue(currentStep,
                                                        DispatcherPriority.Background);
                                                    // The transverse helper fills
                                                    // CreatedTransverseShapes, which the cover step
                                                    // below reads.
                                                    CreateColumnTransverseReinforcement(advancedColumn, doc);
                                                }

                                                currentStep++;
                                            }
                                    }

                                    // обновляем покрытия
                                    foreach (var columnsGroup in selectedGroupsOfColumns)
                                    {
                                        foreach (var advancedColumn in columnsGroup.AdvancedColumns.Where(c => c.Selected))
                                        {
                                            // For columns that calculate their cover from the
                                            // reinforcement, the largest diameter among the
                                            // created transverse rebars is subtracted from
                                            // WorkingRebarCover. Shapes whose
                                            // STRUCTURAL_BENDING_MAIN_REBAR parameter equals 0, or
                                            // whose STRUCTURAL_REBAR_END_ORIENTATION equals 1, are
                                            // left out. For example, a cover of 50 with eligible
                                            // diameters 8 and 10 gives 50 − 10 = 40. When no rebar
                                            // is eligible, the value stays NaN and the cover is
                                            // used unchanged.
                                            if (advancedColumn.ReinforcementData.CoverBehavior ==
                                                CoverBehavior.CalculateByReinforcement)
                                            {
                                                double mostDiameterTransverseShape = double.NaN;

                                                foreach (Rebar transverseShape in advancedColumn.CreatedTransverseShapes)
                                                {
                                                    Element shape =
                                                        doc.GetElement(transverseShape.GetShapeId());
                                                    if (shape.get_Parameter(BuiltInParameter.STRUCTURAL_BENDING_MAIN_REBAR)
                                                        .AsInteger() ==
                                                        0)
                                                        continue;
                                                    if (shape
                                                            .get_Parameter(BuiltInParameter.STRUCTURAL_REBAR_END_ORIENTATION)
                                                            .AsInteger() ==
                                                        1)
                                                        continue;

                                                    var diameter = CreateRebarUtils.GetModelDiameterInMm(transverseShape);
                                                    if (double.IsNaN(mostDiameterTransverseShape) ||
                                                        diameter > mostDiameterTransverseShape)
                                                        mostDiameterTransverseShape = diameter;
                                                }

                                                var coverAtTheTopAndBottom = advancedColumn.ReinforcementData.WorkingRebarCover;
                                                if (!double.IsNaN(mostDiameterTransverseShape))
                                                    coverAtTheTopAndBottom -= mostDiameterTransverseShape;
                                                // The reduced value and JointsTopEndsCover are
                                                // applied to the column with different flag
                                                // combinations in the two calls.
                                                RebarCoverUtils.SetRebarCover(advancedColumn.Column, coverAtTheTopAndBottom, false,
                                                    false, true);
                                                RebarCoverUtils.SetRebarCover(advancedColumn.Column,
                                                    advancedColumn.ReinforcementData.JointsTopEndsCover, true, false, false);
                                            }
                                        }
                                    }
                                }
                                catch (Exception exception)
                                {
                                    // An exception in any step is shown, and the transaction below
                                    // is still committed. Whatever was created before the failure
                                    // stays in the model.
                                    ExceptionBox.ShowInExceptionBox(exception);
                                }

                                // The window either closes or is reset and re-enabled, depending
                                // on the setting.
                                if (!Application.Settings.Instance.NotCloseWindow)
                                {
                                    _parentWindow.Close();
                                }
                                else
                                {
                                    ClearProgressBar();
                                    IsEnabled = true;
                                }

                                // When the window has closed, the results are owned by Revit's
                                // main window instead.
                                if (Application.Settings.Instance.NotCloseWindow)
                                    _resultService.Show(_parentWindow, null, "; ");
                                else
                                    _resultService.Show(RenbeRia.ModPlus.GetRevitWindowHandle(), null, "; ");

                                // The transaction is committed after the results are shown, while
                                // still inside the transaction group.
                                transaction.Commit();
                            }
                            RebarShapeCleanService.Clean();

                            transactionGroup.Assimilate();
                        }
                    });

                    // ReSharper enable AccessToDisposedClosure
                }
            }
        }
        #region RemoveReinforcement
        /// <summary>
        /// Удаление существующих объектов арматуры колонны
        /// </summary>
        private void RemoveOldReinforcement(IEnumerable<ColumnsGroup> selectedGroupsOfAdvancedColumns, Document doc)
        {
            // Collects the rebars to delete from each checked column and from the floor or plate
            // below it, if there is one. With RemoveAll, every rebar hosted there is collected,
            // except rebars tagged as plate joints that do not cross this column. Otherwise, only
            // rebars carrying one of this tool's tags are collected, and only for the kinds that
            // will be created in this run.
            bool removeAll =
                Application.Settings.Instance.RemoveReinforcementOption ==
                RemoveReinforcementOption.RemoveAll;

            // Коллекция ElementId элементов для удаления
            var allIds = new List<ElementId>();
            foreach (var columnsGroup in selectedGroupsOfAdvancedColumns)
            {
                foreach (var advancedColumn in columnsGroup.AdvancedColumns.Where(c => c.Selected))
                {
                    // коллекция из колонны и плиты перекрытия ниже (если есть)
                    var hostDatas = new List<RebarHostData> { RebarHostData.GetRebarHostData(advancedColumn.Column) };
                    var lowerFloor = advancedColumn.Relations.GetLowerFloorOrPlate();
                    // Without a lower floor, only the column itself is searched.
                    if (lowerFloor != null)
                        hostDatas.Add(RebarHostData.GetRebarHostData(lowerFloor.Floor));

                    foreach (var hostData in hostDatas)
                    {
                        var rebarsInHost = hostData.GetRebarsInHost();
                        // A host that returns no rebar list is skipped.
                        if (rebarsInHost != null)
                            foreach (var rebar in rebarsInHost)
                            {
                                // The tag is the one set with SetExtParameter when the tool
                                // creates a rebar.
                                var parameterValue = rebar.GetExtParameter(ExtStorageNames.ExtParameterName);
                                if (removeAll)
                                {
                                    // Удаляем все одноименные элементы
                                    if (parameterValue == ExtStorageNames.ColumnPlateJoints)
                                    {
                                        // Если стык в плитном перекрытии, то проверяем пересечение его с текущей колонной
                                        if (IntersectColumn(rebar, advancedColumn))
                                            allIds.Add(rebar.Id);
                                    }
                                    else
                                    {
                                        allIds.Add(rebar.Id);
                                    }
                                }
                                else
                                {
                                    // Both main and additional-joint work rebars count as
                                    // longitudinal reinforcement.
                                    if ((parameterValue == ExtStorageNames.ColumnWorkingRebar || parameterValue ==
                                         ExtStorageNames.ColumnWorkingRebarAdditionalJoint) &&
                                        Application.Settings.Instance.CreateLongitudinalReinforcement)
                                    {
                                        allIds.Add(rebar.Id);
                                    }
                                    else if (parameterValue == ExtStorageNames.ColumnTransverseRebar &&
                                             Application.Settings.Instance.CreateTransverseReinforcement)
                                    {
                                        allIds.Add(rebar.Id);
                                    }
                                    else if (parameterValue == ExtStorageNames.ColumnPlateJoints &&
                                             Application.Settings.Instance.CreatePlateJointsReinforcement)
                                    {
                                        // Если стык в плитном перекрытии, то проверяем пересечение его с текущей колонной
                                        if (IntersectColumn(rebar, advancedColumn))
                                            allIds.Add(rebar.Id);
                                    }
                                }
                            }
                    }
                }
            }

            // Удаляем
            if (allIds.Any())
                doc.Delete(allIds);
        }

        /// <summary>
        /// Returns true as soon as one straight segment of the rebar's centerline has a part inside
        /// the column solid. Arcs and other curve types are not tested, so a rebar made only of
        /// curves returns false.
        /// </summary>
        private bool IntersectColumn(Rebar rebar, AdvancedColumn advancedColumn)
        {
            var curves = rebar.GetCenterLineCurves();
            foreach (var line in curves.OfType<Line>())
            {
                if (advancedColumn.Geometry.Solid.GetInsideLine(line) != null)
                {
                    return true;
                }
            }

            return false;
        }
        #endregion
        #region LongitudinalReinforcement
        /// <summary>
        /// Создание рабочей арматуры
        /// </summary>
        /// <param name="advancedColumn">Колонна</param>
        private void CreateColumnLongitudinalReinforcement(AdvancedColumn advancedColumn)
        {
            // Picks the calculation from the column's relation type and the joint setting stored
            // for that type. For example, Top with BendsInPlate uses the bend-in-plate
            // calculation. A relation type not handled here, or a setting the inner switch does
            // not cover, leaves the data null, and the column gets no work rebars. An exception is
            // recorded as a warning with the column id and does not stop the other columns.
            var data = advancedColumn.ReinforcementData;
            try
            {
                List<RebarCreationData> rebarCreationDatas = null;
                List<RebarCreationData> additionalRebarCreationDatas = null;
                var columnRelationType = advancedColumn.GetColumnRelationType();
                switch (columnRelationType)
                {
                    case ColumnRelationType.MiddleSmallDifference:
                        switch (data.JointsMiddleSmallDifference)
                        {
                            case WorkRebarsJointsMiddleSmallDifference.None:
                                rebarCreationDatas =
                                    ReinforcementCalculationService
                                        .GetDataForCreateLongitudinalReinforcementWithoutJoints(advancedColumn,
                                            columnRelationType);
                                break;
                            case WorkRebarsJointsMiddleSmallDifference.Straight:
                                rebarCreationDatas =
                                    ReinforcementCalculationService
                                        .GetDataForCreateLongitudinalReinforcementWithStraightJoints(advancedColumn,
                                            columnRelationType);
                                break;
                            case WorkRebarsJointsMiddleSmallDifference.Bottle:
                                rebarCreationDatas =
                                    ReinforcementCalculationService
                                        .GetDataForCreateLongitudinalReinforcementWithBottleJoints(advancedColumn);
                                break;
                        }

                        break;
                    case ColumnRelationType.MiddleLargeDifference:
                        switch (data.JointsMiddleLargeDifference)
                        {
                            case WorkRebarsJointsMiddleLargeDifference.None:
                                rebarCreationDatas =
                                    ReinforcementCalculationService
                                        .GetDataForCreateLongitudinalReinforcementWithoutJoints(advancedColumn,
                                            columnRelationType);
                                break;
                            case WorkRebarsJointsMiddleLargeDifference.Straight:
                                rebarCreationDatas =
                                    ReinforcementCalculationService
                                        .GetDataForCreateLongitudinalReinforcementWithStraightJoints(advancedColumn,
                                            columnRelationType);
                                break;
                            // Additional rods create the main bars without joints, plus a separate
                            // set of straight rods for the joint.
                            case WorkRebarsJointsMiddleLargeDifference.AdditionalRods:
                                rebarCreationDatas =
                                    ReinforcementCalculationService
                                        .GetDataForCreateLongitudinalReinforcementWithoutJoints(advancedColumn,
                                            columnRelationType);
                                additionalRebarCreationDatas =
                                    ReinforcementCalculationService
                                        .GetDataForCreateLongitudinalAdditionalJointsRebars(advancedColumn);
                                break;
                        }

                        break;
                    case ColumnRelationType.Top:
                        switch (data.JointsTop)
                        {
                            case WorkRebarsJointsTop.None:
                                rebarCreationDatas =
                                    ReinforcementCalculationService
                                        .GetDataForCreateLongitudinalReinforcementWithoutJoints(advancedColumn,
                                            columnRelationType);
                                break;
                            case WorkRebarsJointsTop.Straight:
                                rebarCreationDatas =
                                    ReinforcementCalculationService
                                        .GetDataForCreateLongitudinalReinforcementWithStraightJoints(advancedColumn,
                                            columnRelationType);
                                break;
                            case WorkRebarsJointsTop.BendsInPlate:
                                rebarCreationDatas =
                                    ReinforcementCalculationService
                                        .GetDataForCreateLongitudinalReinforcementWithBendInPlateJoints(advancedColumn,
                                            columnRelationType);
                                break;
                        }

                        break;
                }

                if (rebarCreationDatas == null)
                    return;

                foreach (var rebarCreationData in rebarCreationDatas)
                {
                    // Entries without a sketch are skipped.
                    if (rebarCreationData.Sketch == null)
                        continue;

                    RebarNamedShape namedShape;
                    // The ExtData marker "IsBottleShape" selects the bottle shape. Otherwise, a
                    // sketch of more than one curve becomes L-shaped with a big bend, and a single
                    // curve becomes straight. For example, a two-curve sketch gives
                    // LShapedWithBigBend.
                    switch (rebarCreationData.ExtData)
                    {
                        case "IsBottleShape":
                            namedShape = RebarNamedShape.Bottle;
                            break;
                        default:
                            namedShape = rebarCreationData.Sketch.Count > 1
                                ? RebarNamedShape.LShapedWithBigBend
                                : RebarNamedShape.Straight;
                            break;
                    }

                    var rebar =
                        CreateRebarUtils.CreateRebar(namedShape,
                            data.WorkingRebarBarType,
                            rebarCreationData,
                            _resultService);
                    if (rebar != null)
                    {
                        // The tag lets RemoveOldReinforcement find these rebars on a later run.
                        rebar.SetExtParameter(ExtStorageNames.ExtParameterName, ExtStorageNames.ColumnWorkingRebar);
                        data.WorkingRebarParameters?.ApplyToElement(rebar, _resultService);
                        // Only main work rebars are added to CreatedWorkRebars. The additional
                        // joint rods below are tagged differently and not added, so CreateCouplers
                        // never pairs them.
                        advancedColumn.CreatedWorkRebars.Add(rebar);
                    }
                }

                if (additionalRebarCreationDatas != null)
                {
                    foreach (var rebarCreationData in additionalRebarCreationDatas)
                    {
                        var rebar =
                            CreateRebarUtils.CreateRebar(RebarNamedShape.Straight,
                                data.WorkingRebarBarType,
                                rebarCreationData,
                                _resultService);
                        if (rebar != null)
                        {
                            rebar.SetExtParameter(ExtStorageNames.ExtParameterName,
                                ExtStorageNames.ColumnWorkingRebarAdditionalJoint);
                            data.JointsMiddleLargeDifferenceAdditionalRebarParameters?.ApplyToElement(rebar,
                                _resultService);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                _resultService.Add(string.Format(Language.GetItem("re1"), advancedColumn.Column.Id) + " " +
                                   exception.Message, ResultItemType.Warning);
            }
        }
        
        /// <summary>
        /// Создание муфт
        /// </summary>
        /// <param name="advancedColumn"></param>
        private void CreateCouplers(AdvancedColumn advancedColumn)
        {
            try
            {
                // Couplers are placed only when a coupler type is available and the lower column
                // is an AdvancedColumn. The lower column's CreatedWorkRebars were filled by the
                // first loop in Reinforcement.
                var coupler = advancedColumn.GetCouplerTypeToConnectWithLowerColumn();
                if (coupler != null && advancedColumn.Relations.LowerColumn is AdvancedColumn lowerColumn)
                {
                    // Tries every pairing of a lower-column rebar with a rebar of this column that
                    // has the same Quantity. The line from the start of the lower rebar's first
                    // driving line to the start of this rebar's must be parallel to the lower
                    // rebar's line, within 1e-9. For example, lower (0,0,0)–(0,0,3) and upper
                    // (0,0,3)–(0,0,6) are joined, but an upper bar starting at (0.2,0,3) is
                    // skipped.
                    foreach (var topRebar in lowerColumn.CreatedWorkRebars)
                        foreach (var bottomRebar in advancedColumn.CreatedWorkRebars)
                        {
                            if (topRebar.Quantity == bottomRebar.Quantity)
                            {
                                // Both rebars need a straight first driving curve; otherwise the
                                // pair is skipped.
                                if (!(topRebar.GetShapeDrivenAccessor().ComputeDrivingCurves().FirstOrDefault() is Line
                                              bottomTopRebarDrivingLine &&
                                          bottomRebar.GetShapeDrivenAccessor().ComputeDrivingCurves()
                                              .FirstOrDefault() is Line
                                              bottomBottomRebarDrivingLine))
                                    continue;

                                var normal = GeometryUtils.TryCreateLine(
                                    bottomTopRebarDrivingLine.GetEndPoint(0),
                                    bottomBottomRebarDrivingLine.GetEndPoint(0));
                                // Null means no line could be built between the two start points,
                                // and the pair is skipped.
                                if (normal == null ||
                                    !normal.IsParallelTo(bottomTopRebarDrivingLine, 1e-9))
                                    continue;

                                // End 1 of the lower rebar is joined to end 0 of the upper rebar.
                                var firstReinforcementData = RebarReinforcementData.Create(topRebar.Id, 1);
                                var secondReinforcementData =
                                    RebarReinforcementData.Create(bottomRebar.Id, 0);
                                var newCoupler =
                                    RebarCoupler.Create(RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document,
                                        coupler.Id, firstReinforcementData, secondReinforcementData, out var error);
                                // A failed creation is reported as an error, with a message looked
                                // up under the "rce" key plus the numeric error value.
                                if (newCoupler == null)
                                {
                                    _resultService.Add(
                                        string.Format(Language.GetItem("re18"), lowerColumn.Column.Id,
                                            advancedColumn.Column.Id) + " " +
                                        Language.GetItem("ReinforcementCoupler", $"rce{(int)error}"),
                                        ResultItemType.Error);
                                }
                            }
                        }
                }
            }
            catch (Exception exception)
            {
                _resultService.Add(string.Format(Language.GetItem("re19"), advancedColumn.Column.Id) + " " +
                                   exception.Message, ResultItemType.Warning);
            }
        }
        #endregion

        #region ReinforcementJointsOnPlatesFunc
        /// <summary>
        /// Создание арматуры плитных стыков
        /// </summary>
        /// <param name="advancedColumn">Колонна</param>
        private void CreateColumnPlateJoints(AdvancedColumn advancedColumn)
        {
            // Each plate joint type maps to one named shape; an unknown value throws and is
            // recorded by the catch. The bar type is resolved for that shape and passed to the
            // calculation. Types A and B get an extra parameter adjustment after each rebar is
            // created. The catch reads the lower floor's id, which Reinforcement checks for before
            // calling this method.
            var data = advancedColumn.ReinforcementData;
            var plateJointsType = data.PlateJointsType;
            try
            {
                var namedShape = plateJointsType switch
                {
                    PlateJointsType.TypeA => RebarNamedShape.LShapedWithBigBend,
                    PlateJointsType.TypeB => RebarNamedShape.LShapedWithBigBend,
                    PlateJointsType.TypeC => RebarNamedShape.UShaped,
                    PlateJointsType.TypeD => RebarNamedShape.UShaped,
                    PlateJointsType.TypeE => RebarNamedShape.LShaped,
                    PlateJointsType.TypeF => RebarNamedShape.LShaped,
                    PlateJointsType.TypeG => RebarNamedShape.Straight,
                    _ => throw new ArgumentOutOfRangeException(nameof(plateJointsType))
                };

                var rebarBarType = data.PlateJointsRebarBarType.GetRebarBarType(namedShape, true);
                var rebarCreationDatas =
                    ReinforcementCalculationService.CalculateDataForLowerFloorJoints(advancedColumn,
                        rebarBarType);
                if (rebarCreationDatas == null)
                    return;

                foreach (var rebarCreationData in rebarCreationDatas)
                {
                    // Null or empty sketches are skipped.
                    if (rebarCreationData.Sketch == null || !rebarCreationData.Sketch.Any())
                        continue;

                    var rebar =
                        CreateRebarUtils.CreateRebar(namedShape,
                            data.PlateJointsRebarBarType,
                            rebarCreationData,
                            _resultService);
                    if (rebar != null)
                    {
                        rebar.SetExtParameter(ExtStorageNames.ExtParameterName, ExtStorageNames.ColumnPlateJoints);
                        // Only the two L-shaped-with-big-bend types get the extra adjustment.
                        if (plateJointsType == PlateJointsType.TypeA || plateJointsType == PlateJointsType.TypeB)
                            LShapedRebarWithBigBendHelper.FindAndChangeParameter(rebar, rebarBarType, advancedColumn);

                        data.PlateJointsRebarParameters?.ApplyToElement(rebar, _resultService);
                    }
                }
            }
            catch (Exception exception)
            {
                _resultService.Add(string.Format(
                        Language.GetItem("re17"),
                        advancedColumn.Relations.GetLowerFloorOrPlate().Floor.Id,
                        advancedColumn.Column.Id) + " " + exception.Message,
                    advancedColumn.Column.Id.ToString(),
                    ResultItemType.Warning);
            }
        }
        #endregion

        #region TransverseReinforcementFunc
        /// <summary>
        /// Создание поперечной арматуры
        /// </summary>
        /// <param name="advancedColumn">Колонна</param>
        /// <param name="doc">Документ Revit</param>
        private void CreateColumnTransverseReinforcement(AdvancedColumn advancedColumn, Document doc)
        {
            // Gets the layout points first; a failure there is recorded and the column is skipped.
            // When the only shape is a circular spiral, the spiral helper is given the last layout
            // point. Otherwise the shapes are created in ShapeOrientation order, and each
            // consecutive pair is tested for intersection.
            var data = advancedColumn.ReinforcementData;

            // получение точек размещения поперечных армировок
            List<XYZ> layoutPoints;
            try
            {
                layoutPoints = ReinforcementCalculationService.GetTransverseLayoutPoints(advancedColumn);
            }
            catch (Exception exception)
            {
                _resultService.Add(
                    $"{string.Format(Language.GetItem("re2"), advancedColumn.Column.Id)}: {exception.Message}",
                    advancedColumn.Column.Id.ToString(),
                    ResultItemType.Warning);
                return;
            }

            // Создаем по спарльную арматуру цилиндрической колонны
            if (data.TransverseShapesPosition.Shapes.Count == 1 &&
                data.TransverseShapesPosition.Shapes.First().Definition.ImageName == TransverseShapeImageName.Circle_Spiral)
            {
                CreateColumnSpiralReinforcement(advancedColumn, doc, layoutPoints.Last());
                return;
            }

            TransverseShape prev = null;
            var deltaZ = 0.0;
            foreach (var transverseShape in data.TransverseShapesPosition.Shapes.OrderBy(s => s.Definition.ShapeOrientation))
            {
                try
                {
                    transverseShape.GenerateSketch();

                    // Проверяем, не пересекается ли буква Z с предыдущей арматурой Z
                    var hasIntersect = false;

                    // Если Z проверяем только на попарное пересечение, но не на все остальные.
                    if (prev != null &&
                        transverseShape.Definition.ImageName == TransverseShapeImageName.Horizontal_Three &&
                        prev.Definition.ImageName == TransverseShapeImageName.Horizontal_Three)
                        hasIntersect = false;
                    else if (prev != null &&
                             transverseShape.Definition.ImageName == TransverseShapeImageName.Vertical_Three &&
                             prev.Definition.ImageName == TransverseShapeImageName.Vertical_Three)
                        hasIntersect = false;
                    else if (prev != null)
                        hasIntersect = ReinforcementCalculationService.IsIntersectShapeGeometry(transverseShape, prev, advancedColumn);

                    // On an intersection, deltaZ grows by the previous bar's diameter, and all
                    // points move up by the new cumulative deltaZ. With 0.03 ft bars, a first hit
                    // moves the points by 0.03, and a second hit makes deltaZ 0.06 and moves them
                    // by another 0.06, so 0.09 ft in total.
                    if (hasIntersect)
                    {
                        deltaZ += prev.RebarBarTypeWrapper.ModelDiameterFt;
                        for (var i = 0; i < layoutPoints.Count; i++)
                        {
                            layoutPoints[i] += XYZ.BasisZ * deltaZ;
                        }
                    }

                    // prev is updated only after GenerateSketch and the intersection test have
                    // succeeded.
                    prev = transverseShape;

                    RebarNamedShape namedShape =
                        transverseShape.Definition.ImageName.ToNamedShape(transverseShape.HookType);

                    // A rhombus that is a rectangular girth is created with the girth shape.
                    if (namedShape == RebarNamedShape.Rhombus && transverseShape.IsRectangularGirth())
                        namedShape = RebarNamedShape.Girth;

                    var transverseRebarCreationDatas =
                        ReinforcementCalculationService.GetDataForCreateTransverseReinforcement(advancedColumn,
                            layoutPoints, transverseShape);
                    // A null result skips this shape without a warning.
                    if (transverseRebarCreationDatas == null) 
                        continue;

                    foreach (var rebarCreationData in transverseRebarCreationDatas)
                    {
                        Rebar rebar =
                            CreateRebarUtils.CreateRebar(namedShape,
                                transverseShape.RebarBarTypeWrapper,
                                rebarCreationData,
                                _resultService);
                        if (rebar != null)
                        {
                            rebar.SetExtParameter(ExtStorageNames.ExtParameterName, ExtStorageNames.ColumnTransverseRebar);
                            transverseShape.Parameters?.ApplyToElement(rebar, _resultService);
                            // Tagged rebars are added to CreatedTransverseShapes for the cover
                            // calculation in Reinforcement.
                            advancedColumn.CreatedTransverseShapes.Add(rebar);
                        }
                    }
                }
                catch (Exception exception)
                {
                    _resultService.Add(
                        $"{string.Format(Language.GetItem("re3"), transverseShape.Definition.ImageName, advancedColumn.Column.Id)}: {exception.Message}",
                        advancedColumn.Column.Id.ToString(),
                        ResultItemType.Warning);
                }
            }
        }

        /// <summary>
        /// Creates a single spiral from the spiral shape of the bar-type wrapper, placed at
        /// topPoint. Its height, pitch and radius are set through parameters, and it is then moved
        /// horizontally so that its center sits over topPoint. A missing shape, a missing radius
        /// parameter, or a shape definition that is not by arc throws, and the exception is
        /// recorded as a warning.
        /// </summary>
        private void CreateColumnSpiralReinforcement(AdvancedColumn advancedColumn, Document doc, XYZ topPoint)
        {
            var data = advancedColumn.ReinforcementData;
            var transverseShape = data.TransverseShapesPosition.Shapes.First();
            transverseShape.GenerateSketch();

            var sharedShape = transverseShape.RebarBarTypeWrapper.SpiralShapeAndHook.Shape;
            try
            {
                if (sharedShape?.RebarShape == null)
                {
                    throw new ArgumentException(Language.GetItem("e7"));
                }

                var rebarBarType = transverseShape.RebarBarTypeWrapper.GetRebarBarType(RebarNamedShape.Spiral, true);
                var shapeDefinition = (RebarShapeDefinitionByArc)sharedShape.RebarShape.GetRebarShapeDefinition();

                SharedParameterElement radiusConstraintElement = null;
                // Looks for the shared parameter, among those of the shape definition, whose name
                // equals SpiralRebarRadiusConstraintParameterName.
                foreach (ElementId shapeDefinitionParamId in shapeDefinition.GetParameters())
                {
                    if (doc.GetElement(shapeDefinitionParamId) is SharedParameterElement curParam)
                    {
                        if (curParam.Name == transverseShape.SpiralRebarRadiusConstraintParameterName)
                        {
                            radiusConstraintElement = curParam;
                            break;
                        }
                    }
                }

                if (radiusConstraintElement == null)
                {
                    throw new ArgumentException(Language.GetItem("e9"));
                }

                // The height is the column height minus whichever indents are enabled, converted
                // from mm to feet. For example, 3000 − 50 − 100 = 2850 mm.
                var spiralHeight = advancedColumn.Geometry.Height.MmToFt();

                // Учитываем настройки разбивки по поперечной арматуре относительно верхнего и нижнего торца колонны
                if (data.TransverseLayoutConsiderIndentFromColumnTop)
                    spiralHeight -= data.TransverseLayoutIndentFromColumnTop.MmToFt();

                if (data.TransverseLayoutConsiderIndentFromColumnBottom)
                    spiralHeight -= data.TransverseLayoutIndentFromColumnBottom.MmToFt();

                // The y axis is the cross product of the larger-side normal and Z, which gives a
                // horizontal axis at right angles to x.
                var xDirection = advancedColumn.Geometry.GetProfileBiggerSideNormalVector();
                var yDirection = xDirection.CrossProduct(XYZ.BasisZ);
                var newRebar = Rebar.CreateFromRebarShape(
                    doc,
                    sharedShape.RebarShape,
                    rebarBarType,
                    advancedColumn.Column,
                    topPoint,
                    xDirection,
                    yDirection);

                if (newRebar != null)
                {
                    // The spiral height computed above is written to REBAR_ELEM_HOOK_OFFSET, and
                    // the pitch is converted from mm to feet.
                    newRebar.get_Parameter(BuiltInParameter.REBAR_ELEM_HOOK_OFFSET).Set(spiralHeight);
                    newRebar.get_Parameter(BuiltInParameter.REBAR_ELEM_SPIRAL_PITCH).Set(transverseShape.SpiralPitch.MmToFt());

                    // Задаем радиус арматуры
                    var spiralArc = transverseShape.DrawingData.RevitCurvesRevitHooks.FirstOrDefault().ConvertToRevitCurve(topPoint, xDirection, yDirection) as Arc;
                    // The radius written is the arc radius plus half the bar diameter. For
                    // example, an arc radius of 0.5 ft with a 0.04 ft bar gives 0.52 ft.
                    if (spiralArc != null)
                    {
                        // определил путем сопоставления значения свойств:
                        // Радиус к центральной линии
                        // Радиус к наружной грани
                        // Радиус по расчету (в .rs)
                        newRebar
                            .get_Parameter(radiusConstraintElement.GuidValue)
                            .Set(spiralArc.Radius + transverseShape.RebarBarTypeWrapper.ModelDiameterFt.GetHalf());
                    }

                    // Перегенерируем документ, чтобы обновились данные о геометрии арматуры
                    doc.Regenerate();

                    // Перемещаем, чтобы совпадал верх спирали
                    var rebar = newRebar;
                    // The geometry is read with non-visible objects included, in the active view.
                    var arc = rebar
                        // у спирали одна кривая, поэтому я выбрал FirstOrDefault.
                        .get_Geometry(new Options { IncludeNonVisibleObjects = true, View = doc.ActiveView })
                        .GetTransformed(Transform.Identity)
                        .OfType<Arc>()
                        .FirstOrDefault();
                    if (arc != null)
                    {
                        // Projecting both points onto the plane z = 0 removes their vertical
                        // components, so the move is horizontal only and the height set at
                        // creation is kept.
                        var plane = Plane.CreateByNormalAndOrigin(XYZ.BasisZ, XYZ.Zero);
                        var arcCenter = GeometryUtils.ProjectOnto(plane, arc.Center);
                        var topPointProject = GeometryUtils.ProjectOnto(plane, topPoint);
                        ElementTransformUtils.MoveElement(doc, rebar.Id, topPointProject - arcCenter);
                    }

                    // Tagged as transverse rebar, like the other transverse shapes, and added to
                    // the same list for the cover calculation.
                    newRebar.SetExtParameter(ExtStorageNames.ExtParameterName, ExtStorageNames.ColumnTransverseRebar);

                    transverseShape.Parameters?.ApplyToElement(newRebar, _resultService);

                    advancedColumn.CreatedTransverseShapes.Add(newRebar);
                }
            }
            catch (Exception exception)
            {
                _resultService.Add(
                    $"{string.Format(Language.GetItem("re3"), transverseShape.Definition.ImageName, advancedColumn.Column.Id)}: {exception.Message}",
                    advancedColumn.Column.Id.ToString(),
                    ResultItemType.Warning);
            }
        }
        #endregion
        #endregion
    }
}
