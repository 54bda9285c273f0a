/*
 * Holds one saved set of plugin settings: identity and grouping data, an ordered list of
 * strategies, and options for collecting elements and intersecting solids, together with the
 * commands the settings window binds to. The commands change the Strategies collection in place.
 * They add, clone, remove, check or clear strategies, export the list to Excel, and import
 * strategies from Excel or XML through the private ImportStrategies pair, which asks whether to
 * add or replace, applies the free-version limits and fixes identifiers before adding. Popup flags
 * and the strategy chosen for removal are UI-only state, kept out of XML serialization. Clone
 * produces an independent copy with a new Id.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Xml.Serialization;
using Autodesk.Revit.DB;
using Microsoft.Win32;
using ModPlusAPI;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Exceptions;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Services;
using ModPlusAPI.Windows;
using ModPlusStyle.Controls;
using ModPlusStyle.Controls.Dialogs;
using belviRex.Enums;
using belviRex.Services;
using belviRex.View;
using belviRex.View.Controls;
using Application = Autodesk.Revit.ApplicationServices.Application;
using Parameter = Autodesk.Revit.DB.Parameter;

namespace belviRex.Models
{
    /// <summary>
    /// Конфигурация с настройками плагина
    /// </summary>
    [Serializable]
    public class Configuration : ObservableObject, ICloneable<Configuration>
    {
        private string _name;
        private string _group;
        private Strategy _currentStrategy;
        private bool _isOpenRemoveStrategyPopup;
        private bool _isOpenRemoveAllStrategiesPopup;
        /// <summary>
        /// Strategy chosen for removal, set by SwitchIsOpenRemoveStrategyPopupCommand and read
        /// later by RemoveStrategyCommand, so the toggle command must run before the remove command
        /// for the right item to go; it is not cleared after removal.
        /// </summary>
        private Strategy _strategyToRemove;
        private bool _isOpenExportStrategiesPopup;
        private bool _isOpenImportStrategiesPopup;
        private SelectionMode _selectionMode;
        private bool _collectFromLinkedFiles;
        private bool _specifyLinkedFiles;
        private double _solidTouchDistanceTolerance;
        private bool _solidTouchLargestContactOnly;
        private SolidIntersectionAlgorithm _solidIntersectionAlgorithm;
        private bool _getNestedFamiliesGeometryForEmptyParent;
        private bool _familiesByCalculationPointOnly;
        /// <summary>
        /// Only field with an explicit default; because XmlSerializer runs the parameterless
        /// constructor and then assigns only the elements it finds, stored data without a
        /// CommitAfter value keeps ProcessRule.
        /// </summary>
        private CommitAfter _commitAfter = CommitAfter.ProcessRule;

        /// <summary>
        /// Конфигурация с настройками плагина
        /// </summary>
        public Configuration()
        {
            // Gives a new configuration an empty, non-null collection so commands can call Count,
            // Add and Any at once; the public setter lets deserialization or Clone replace it with
            // another instance.
            Strategies = new ObservableCollection<Strategy>();
        }

        /// <summary>
        /// Идентификатор
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Имя (или '' для конфигураторов, созданных в более ранних версиях и ранних настроек у пользователей)
        /// </summary>
        public string Name
        {
            get => _name;
            set
            {
                // Equal values return early, so no change notifications are raised for a no-op
                // assignment.
                if (_name == value)
                    return;
                _name = value;
                OnPropertyChanged(nameof(Name));
                // DisplayName is computed from Name, so it is notified here as well; with Name
                // null or empty and Index 3 it shows the localized "configuration" item followed
                // by 3.
                OnPropertyChanged(nameof(DisplayName));
            }
        }

        /// <summary>
        /// Группа
        /// </summary>
        public string Group
        {
            get => _group;
            set
            {
                if (_group == value)
                    return;
                _group = value;
                OnPropertyChanged(nameof(Group));
                // HasGroup is derived from Group, so bindings on it are told to refresh whenever
                // Group changes; a whitespace-only Group counts as no group.
                OnPropertyChanged(nameof(HasGroup));
            }
        }

        /// <summary>
        /// Gets a value indicating whether the <see cref="Group"/> is assigned.
        /// </summary>
        [XmlIgnore]
        public bool HasGroup => !string.IsNullOrWhiteSpace(Group);

        /// <summary>
        /// Порядковый индекс
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// Системное имя
        /// </summary>
        [XmlIgnore]
        public string SystemName => $@"{Language.GetCommonItem("configuration")} {Index}";

        /// <summary>
        /// Имя отображаемое в интерфейсе
        /// </summary>
        [XmlIgnore]
        public string DisplayName => string.IsNullOrEmpty(Name) ? SystemName : Name;

        /// <summary>
        /// Стратегии
        /// </summary>
        public ObservableCollection<Strategy> Strategies { get; set; }

        /// <summary>
        /// Выделенная стратегия
        /// </summary>
        [XmlIgnore]
        public Strategy CurrentStrategy
        {
            get => _currentStrategy;
            set
            {
                // Reference comparison, so reselecting the same instance does not raise
                // notifications or reread its data source.
                if (ReferenceEquals(_currentStrategy, value))
                    return;
                _currentStrategy = value;
                OnPropertyChanged(nameof(CurrentStrategy));
                OnPropertyChanged(nameof(IsEnabledStrategyEdit));
                // Runs after both notifications, each time a different strategy is selected;
                // clearing the selection with null skips the call.
                _currentStrategy?.ReadDataSourceSheets(false);
            }
        }

        /// <summary>
        /// Доступно ли редактирование параметров для выделенной стратегии?
        /// </summary>
        public bool IsEnabledStrategyEdit => CurrentStrategy != null;

        /// <summary>
        /// Команда добавления стратегии
        /// </summary>
        public ICommand AddStrategyCommand
        {
            get
            {
                // The getter builds a new RelayCommand on every read, so the command carries no
                // state of its own and reads the current Strategies each time it runs.
                return new RelayCommand<MainWindow>(
                    window => SafeExecute.Execute(() =>
                    {
                        // Free version is limited
                        if (Strategies.Count >= 3 && !Interop.IsFullVersion)
                        {
                            // In the free version a fourth strategy is refused: with Count at 3 or
                            // more the message is shown and no dialog opens.
                            DialogManager.ShowMessageAsync(window, Language.GetItem("msg18"));
                            return;
                        }

                        var customDialog = new CustomDialog
                        {
                            Title = Language.GetItem("t8")
                        };
                        // The first callback handles a confirmed choice and the second only closes
                        // the dialog; both hide it without awaiting the hide.
                        var context = new StrategySelectionContext(
                            model =>
                            {
                                DialogManager.HideMetroDialogAsync(window, customDialog);
                                // The new strategy gets a fresh Guid and only the type taken from
                                // the selected template; all other settings keep their defaults.
                                var strategy = new Strategy
                                {
                                    Id = Guid.NewGuid(),
                                    StrategyType = model.SelectedStrategy.StrategyType,
                                };
                                // Fills the filter properties that are fixed for this strategy
                                // type before the strategy joins the collection and becomes
                                // visible.
                                StrategyBehavior.SetImmutableFilterProperties(strategy);
                                Strategies.Add(strategy);
                            },
                            _ => DialogManager.HideMetroDialogAsync(window, customDialog));
                        customDialog.Content = new StrategySelectionControl
                        {
                            DataContext = context
                        };
                        // The returned task is not awaited, so the command returns while the
                        // dialog is still open and the strategy is added later from the callback.
                        DialogManager.ShowMetroDialogAsync(window, customDialog);
                    }));
            }
        }

        /// <summary>
        /// Whether the remove-strategy confirmation popup is open.
        /// </summary>
        [XmlIgnore]
        public bool IsOpenRemoveStrategyPopup
        {
            get => _isOpenRemoveStrategyPopup;
            set
            {
                if (_isOpenRemoveStrategyPopup == value)
                    return;
                _isOpenRemoveStrategyPopup = value;
                OnPropertyChanged(nameof(IsOpenRemoveStrategyPopup));
            }
        }

        /// <summary>
        /// Whether the remove-all confirmation popup is open.
        /// </summary>
        [XmlIgnore]
        public bool IsOpenRemoveAllStrategiesPopup
        {
            get => _isOpenRemoveAllStrategiesPopup;
            set
            {
                if (_isOpenRemoveAllStrategiesPopup == value)
                    return;
                _isOpenRemoveAllStrategiesPopup = value;
                OnPropertyChanged(nameof(IsOpenRemoveAllStrategiesPopup));
            }
        }

        /// <summary>
        /// Команда отображения контекстного меню удаления стратегии
        /// </summary>
        public ICommand SwitchIsOpenRemoveStrategyPopupCommand
        {
            get
            {
                return new RelayCommand<Strategy>(strategy => SafeExecute.Execute(() =>
                {
                    // The strategy passed from the view is remembered even when this call closes
                    // the popup, so the last toggled item is what RemoveStrategyCommand removes.
                    _strategyToRemove = strategy;
                    IsOpenRemoveStrategyPopup = !IsOpenRemoveStrategyPopup;
                }));
            }
        }

        /// <summary>
        /// Команда удаления стратегии
        /// </summary>
        public ICommand RemoveStrategyCommand
        {
            get
            {
                return new RelayCommand(() =>
                    SafeExecute.Execute(() =>
                    {
                        // The popup is closed first, so it also closes when no strategy was
                        // remembered; removing an item not in the collection leaves it unchanged.
                        IsOpenRemoveStrategyPopup = false;
                        if (_strategyToRemove != null)
                            Strategies.Remove(_strategyToRemove);
                    }));
            }
        }

        /// <summary>
        /// Команда массового включения стратегий
        /// </summary>
        public ICommand CheckAllStrategiesCommand
        {
            get
            {
                return new RelayCommand(() => SafeExecute.Execute(() =>
                    {
                        // Sets IsChecked on every strategy; the can-execute check below disables
                        // the command while the list is empty.
                        foreach (var strategy in Strategies)
                        {
                            strategy.IsChecked = true;
                        }
                    }),
                    _ => Strategies.Count > 0);
            }
        }

        /// <summary>
        /// Команда массового отключения стратегий
        /// </summary>
        public ICommand UncheckAllStrategiesCommand
        {
            get
            {
                return new RelayCommand(() => SafeExecute.Execute(() =>
                    {
                        foreach (var strategy in Strategies)
                        {
                            strategy.IsChecked = false;
                        }
                    }),
                    _ => Strategies.Count > 0);
            }
        }

        /// <summary>
        /// Command that toggles the remove-all confirmation popup.
        /// </summary>
        public ICommand SwitchIsOpenRemoveAllStrategiesPopupCommand
        {
            get
            {
                // Toggle without SafeExecute; the popup can only open while at least one strategy
                // exists.
                return new RelayCommand(
                    () => IsOpenRemoveAllStrategiesPopup = !IsOpenRemoveAllStrategiesPopup,
                    _ => Strategies.Count > 0);
            }
        }

        /// <summary>
        /// Команда удаления всех стратегий
        /// </summary>
        public ICommand RemoveAllStrategiesCommand
        {
            get
            {
                return new RelayCommand(() => SafeExecute.Execute(() =>
                {
                    IsOpenRemoveAllStrategiesPopup = false;
                    // Removes every strategy without further confirmation; the popup toggled by
                    // the previous command acts as the confirmation step.
                    Strategies.Clear();
                }));
            }
        }

        /// <summary>
        /// Команда клонирования стратегии
        /// </summary>
        public ICommand CloneStrategyCommand
        {
            get
            {
                // The copy produced by Strategy.Clone is appended at the end of the list; this
                // path does not check the free-version limit of three used by AddStrategyCommand.
                return new RelayCommand<Strategy>(strategy =>
                    SafeExecute.Execute(() => Strategies.Add(strategy.Clone())));
            }
        }

        /// <summary>
        /// Whether the export popup is open.
        /// </summary>
        [XmlIgnore]
        public bool IsOpenExportStrategiesPopup
        {
            get => _isOpenExportStrategiesPopup;
            set
            {
                if (_isOpenExportStrategiesPopup == value)
                    return;
                _isOpenExportStrategiesPopup = value;
                OnPropertyChanged(nameof(IsOpenExportStrategiesPopup));
            }
        }

        /// <summary>
        /// Команда отображения контекстного меню выгрузки стратегий
        /// </summary>
        public ICommand SwitchIsOpenExportStrategiesPopupCommand
        {
            get
            {
                // Any() here is equivalent to the Count > 0 checks used by the other commands:
                // export is offered only when there is something to export.
                return new RelayCommand(() => IsOpenExportStrategiesPopup = !IsOpenExportStrategiesPopup,
                    _ => Strategies.Any());
            }
        }

        /// <summary>
        /// Команда выгрузки стратегий в Excel-файл
        /// </summary>
        public ICommand ExportStrategiesToExcelCommand
        {
            get
            {
                return new RelayCommand(() =>
                    SafeExecute.ExecuteAsync(async () =>
                        {
                            // The short delay yields to the dispatcher so the progress ring can
                            // render before the synchronous export blocks the UI thread.
                            Command.MainWindow.ShowProgressRing();
                            await Task.Delay(10);

                            var service = new ExcelImportExportService();
                            // The whole configuration is passed, not just the strategies; the ring
                            // is hidden through the last delegate given to
                            // SafeExecute.ExecuteAsync.
                            service.Export(this);
                        },
                        () =>
                        {
                            // ignore
                        },
                        () => Command.MainWindow.HideProgressRing()));
            }
        }

        /// <summary>
        /// Whether the import popup is open.
        /// </summary>
        [XmlIgnore]
        public bool IsOpenImportStrategiesPopup
        {
            get => _isOpenImportStrategiesPopup;
            set
            {
                if (_isOpenImportStrategiesPopup == value)
                    return;
                _isOpenImportStrategiesPopup = value;
                OnPropertyChanged(nameof(IsOpenImportStrategiesPopup));
            }
        }

        /// <summary>
        /// Команда отображения контекстного меню загрузки стратегий
        /// </summary>
        public ICommand SwitchIsOpenImportStrategiesPopupCommand
        {
            get
            {
                return new RelayCommand(() => IsOpenImportStrategiesPopup = !IsOpenImportStrategiesPopup);
            }
        }

        /// <summary>
        /// Команда загрузки стратегий из Excel-файла
        /// </summary>
        public ICommand ImportStrategiesFromExcelCommand
        {
            get
            {
                return new RelayCommand(() =>
                    SafeExecute.ExecuteAsync(async () =>
                    {
                        try
                        {
                            Command.MainWindow.ShowProgressRing();
                            await Task.Delay(10);

                            var service = new ExcelImportExportService();
                            // A null result means nothing was read, for example when the user
                            // cancels, and the current strategies are left untouched.
                            var strategies = service.Import();
                            if (strategies != null)
                                await ImportStrategies(strategies);
                        }
                        catch (IOException exception)
                        {
                            // A UserException thrown inside this catch block is not handled by the
                            // following catch clause of the same try, so it leaves the lambda for
                            // SafeExecute.ExecuteAsync to handle.
                            throw new UserException(exception.Message, true, false);
                        }
                        catch (UserException exception)
                        {
                            // UserExceptions raised inside the try, such as those from the import
                            // service, are shown as an error dialog and the command ends normally.
                            await DialogManager.ShowMessageAsync(Command.MainWindow,
                                Language.GetCommonItem("error"), exception.Message);
                        }
                        finally
                        {
                            Command.MainWindow.HideProgressRing();
                        }
                    }));
            }
        }

        /// <summary>
        /// Команда загрузки стратегий из XML-файла
        /// </summary>
        public ICommand ImportStrategiesFromXmlCommand
        {
            get
            {
                return new RelayCommand(() =>
                    SafeExecute.ExecuteAsync(async () =>
                    {
                        try
                        {
                            Command.MainWindow.ShowProgressRing();
                            await Task.Delay(10);

                            // Only one XML file can be picked; ShowDialog returns a nullable bool,
                            // and only an explicit true continues.
                            var ofd = new OpenFileDialog { Multiselect = false, Filter = "Xml|*.xml" };
                            var dialogResult = ofd.ShowDialog();
                            if (dialogResult.HasValue && dialogResult.Value)
                            {
                                var userSettingsService = new UserSettingsService(ModPlusConnector.Instance.Name);
                                // The same file is read twice under two root names, so it may hold
                                // either a whole configuration or a single strategy; the second
                                // read provides the fallback.
                                var config = userSettingsService.GetFromFile<Configuration>(ofd.FileName, "Configuration");
                                var strategy = userSettingsService.GetFromFile<Strategy>(ofd.FileName, "Strategy");
                                // When both reads produce no strategies or rules the user gets a
                                // message and the method returns; the finally block still hides
                                // the progress ring.
                                if ((config.Strategies == null || config.Strategies.Count == 0) &&
                                    (strategy.Rules == null || strategy.Rules.Count == 0))
                                {
                                    await DialogManager.ShowMessageAsync(Command.MainWindow, Language.GetItem("msg28"));
                                    return;
                                }

                                // A configuration's strategy list takes precedence; otherwise the
                                // single strategy is wrapped in a one-item list so both cases
                                // share the same import path.
                                if (config.Strategies != null && config.Strategies.Count > 0)
                                    await ImportStrategies(config.Strategies.ToList());
                                else
                                    await ImportStrategies(new List<Strategy> { strategy });
                            }
                        }
                        catch (IOException exception)
                        {
                            throw new UserException(exception.Message, true, false);
                        }
                        catch (UserException exception)
                        {
                            await DialogManager.ShowMessageAsync(Command.MainWindow,
                                Language.GetCommonItem("error"), exception.Message);
                        }
                        finally
                        {
                            Command.MainWindow.HideProgressRing();
                        }
                    }));
            }
        }

        /// <summary>
        /// Selection mode
        /// </summary>
        public SelectionMode SelectionMode
        {
            get => _selectionMode;
            set
            {
                if (_selectionMode == value)
                    return;
                _selectionMode = value;
                OnPropertyChanged(nameof(SelectionMode));
            }
        }

        /// <summary>
        /// Should elements from linked files be collected?
        /// </summary>
        public bool CollectFromLinkedFiles
        {
            get => _collectFromLinkedFiles;
            set
            {
                if (_collectFromLinkedFiles == value)
                    return;
                _collectFromLinkedFiles = value;
                OnPropertyChanged(nameof(CollectFromLinkedFiles));
            }
        }

        /// <summary>
        /// Should elements from specified linked files be collected?
        /// </summary>
        public bool SpecifyLinkedFiles
        {
            get => _specifyLinkedFiles;
            set
            {
                if (_specifyLinkedFiles == value)
                    return;
                _specifyLinkedFiles = value;
                OnPropertyChanged(nameof(SpecifyLinkedFiles));
            }
        }

        /// <summary>
        /// Solid touch distance tolerance.
        /// </summary>
        public double SolidTouchDistanceTolerance
        {
            get => _solidTouchDistanceTolerance;
            set
            {
                // Changes smaller than 0.001 are ignored and not stored at all: with 0.5 current,
                // setting 0.5004 gives a difference of 0.0004 and the value stays 0.5.
                if (Math.Abs(_solidTouchDistanceTolerance - value) < 0.001)
                    return;
                _solidTouchDistanceTolerance = value;
                OnPropertyChanged(nameof(SolidTouchDistanceTolerance));
            }
        }

        /// <summary>
        /// Use only the largest solid contact.
        /// </summary>
        public bool SolidTouchLargestContactOnly
        {
            get => _solidTouchLargestContactOnly;
            set
            {
                if (_solidTouchLargestContactOnly == value)
                    return;
                _solidTouchLargestContactOnly = value;
                OnPropertyChanged(nameof(SolidTouchLargestContactOnly));
            }
        }

        /// <summary>
        /// Same early-return and notification pattern as the other option properties; the value is
        /// copied by Clone and serialized with the configuration.
        /// </summary>
        public SolidIntersectionAlgorithm SolidIntersectionAlgorithm
        {
            get => _solidIntersectionAlgorithm;
            set
            {
                if (_solidIntersectionAlgorithm == value)
                    return;
                _solidIntersectionAlgorithm = value;
                OnPropertyChanged(nameof(SolidIntersectionAlgorithm));
            }
        }

        /// <summary>
        /// Use geometry of nested families when the source element is empty.
        /// </summary>
        public bool GetNestedFamiliesGeometryForEmptyParent
        {
            get => _getNestedFamiliesGeometryForEmptyParent;
            set
            {
                if (_getNestedFamiliesGeometryForEmptyParent == value)
                    return;
                _getNestedFamiliesGeometryForEmptyParent = value;
                OnPropertyChanged(nameof(GetNestedFamiliesGeometryForEmptyParent));
            }
        }

        /// <summary>
        /// Process families by calculation point only.
        /// </summary>
        public bool FamiliesByCalculationPointOnly
        {
            get => _familiesByCalculationPointOnly;
            set
            {
                if (_familiesByCalculationPointOnly == value)
                    return;
                _familiesByCalculationPointOnly = value;
                OnPropertyChanged(nameof(FamiliesByCalculationPointOnly));
            }
        }

        /// <summary>
        /// When changes are committed.
        /// </summary>
        public CommitAfter CommitAfter
        {
            get => _commitAfter;
            set
            {
                if (_commitAfter == value)
                    return;
                _commitAfter = value;
                OnPropertyChanged(nameof(CommitAfter));
            }
        }

        /// <summary>
        /// Создать копию
        /// </summary>
        public Configuration Clone()
        {
            // Builds a new instance through property setters: it gets a new Id, the name gets a
            // localized suffix, and each strategy is copied through Strategy.Clone. Index and
            // CurrentStrategy are not copied, so Index stays 0 and nothing is selected.
            return new Configuration
            {
                Id = Guid.NewGuid(),
                Name = Name + " " + Language.GetItem("t36"),
                Group = Group,
                Strategies = new ObservableCollection<Strategy>(Strategies.Select(s => s.Clone())),
                SelectionMode = SelectionMode,
                CollectFromLinkedFiles = CollectFromLinkedFiles,
                SpecifyLinkedFiles = SpecifyLinkedFiles,
                SolidTouchDistanceTolerance = SolidTouchDistanceTolerance,
                SolidTouchLargestContactOnly = SolidTouchLargestContactOnly,
                SolidIntersectionAlgorithm = SolidIntersectionAlgorithm,
                GetNestedFamiliesGeometryForEmptyParent = GetNestedFamiliesGeometryForEmptyParent,
                FamiliesByCalculationPointOnly = FamiliesByCalculationPointOnly,
                CommitAfter = CommitAfter
            };
        }

        private async Task ImportStrategies(List<Strategy> strategies)
        {
            // With an empty list the strategies are imported directly; otherwise the user chooses
            // between replacing, adding or cancelling.
            if (Strategies.Any())
            {
                var customDialog = new CustomDialog
                {
                    Title = Language.GetItem("msg3")
                };
                // The callbacks are, in order, replace, add and cancel; each hides the dialog
                // first, and the import calls inside them are not awaited.
                var strategySelectionContext = new AddReplaceDialogContext(
                    () =>
                    {
                        DialogManager.HideMetroDialogAsync(Command.MainWindow, customDialog);
                        // Replace empties the list before importing, so the free-version count
                        // check in the next method starts from zero.
                        Strategies.Clear();
                        ImportStrategies(Command.MainWindow, strategies);
                    },
                    () =>
                    {
                        DialogManager.HideMetroDialogAsync(Command.MainWindow, customDialog);
                        // Add keeps the existing strategies, so imported ones are appended after
                        // them and their Ids are checked against them.
                        ImportStrategies(Command.MainWindow, strategies);
                    },
                    () => DialogManager.HideMetroDialogAsync(Command.MainWindow, customDialog));
                customDialog.Content = new AddReplaceControl
                {
                    DataContext = strategySelectionContext
                };
                await DialogManager.ShowMetroDialogAsync(Command.MainWindow, customDialog);
            }
            else
            {
                await ImportStrategies(Command.MainWindow, strategies);
            }
        }

        private async Task ImportStrategies(MainWindow win, List<Strategy> strategies)
        {
            // Free version: the limit message is shown on every import, before anything is added.
            if(!Interop.IsFullVersion)
            {
                await DialogManager.ShowMessageAsync(win, Language.GetItem("msg18"));
                // Nothing is imported when three or more strategies already exist.
                if (Strategies.Count < 3)
                {
                    foreach (var strategy in strategies)
                    {
                        EnsureUniqueId(strategy);
                        strategy.MigrateLegacyMatchKeys();
                        StrategyBehavior.SetImmutableFilterProperties(strategy);
                        foreach (var rule in strategy.Rules)
                            StrategyBehavior.SetImmutableFilterProperties(strategy.StrategyType, rule);
                        // Walks down from the last rule and stops at index 3, so only the first
                        // three rules remain; with 5 rules, indices 4 and 3 are removed.
                        for (int i = strategy.Rules.Count - 1; i >= 3; i--)
                        {
                            strategy.Rules.RemoveAt(i);
                        }

                        Strategies.Add(strategy);
                        // Stops once the list reaches three: with one existing strategy and four
                        // imported, two are added and the rest are skipped.
                        if (Strategies.Count >= 3)
                            break;
                    }
                }
            }
            else
            {
                foreach (var strategy in strategies)
                {
                    // Id check, legacy-key migration and fixed filter properties run before the
                    // strategy is added, so the Id is compared with what is already in the list
                    // and the strategy enters it fully prepared.
                    EnsureUniqueId(strategy);
                    strategy.MigrateLegacyMatchKeys();
                    StrategyBehavior.SetImmutableFilterProperties(strategy);
                    foreach (var rule in strategy.Rules)
                        StrategyBehavior.SetImmutableFilterProperties(strategy.StrategyType, rule);
                    Strategies.Add(strategy);
                }
            }
        }

        /// <summary>
        /// Because each imported strategy is added before the next is checked, two imported
        /// strategies sharing an Id also end up with different Ids.
        /// </summary>
        private void EnsureUniqueId(Strategy strategy)
        {
            // An empty Guid or one already used in Strategies is replaced with a new Guid;
            // otherwise the imported Id is kept.
            if (strategy.Id == Guid.Empty || Strategies.Any(s => s.Id == strategy.Id))
                strategy.Id = Guid.NewGuid();
        }
    }
}
