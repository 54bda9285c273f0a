/*
 * Backs the schedule numbering mode: it reads the active schedule's definition and elements,
 * offers candidate parameters, checks whether numbering can run, and starts numbering or clearing.
 * Refresh runs first for a view. It resets the parameter lists and cached schedule state, refills
 * them, and then lets the attached configuration pick its selections from the new lists.
 * CanNumerate and the visibility properties use the cached itemized flag, the schedule-group data
 * and the configuration. Numerate and clear commands run through Host.RunRevitOperation and
 * delegate to NumerateService. OnDocumentChanged calls Refresh again when the tracked schedule
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using static RenbeRia.ModPlus;
using mprNumbering.Enums;
using mprNumbering.Models;
using mprNumbering.Services;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Windows;
using MessageBox = ModPlusAPI.Windows.MessageBox;

namespace mprNumbering.Context
{
    using View = Autodesk.Revit.DB.View;

    /// <summary>
    /// Context for numbering elements in schedule
    /// </summary>
    public class InScheduleContext : ModeContext
    {
        /// <summary>
        /// Backing field for ProcessSelectedRows. The constructor seeds it from the host, so the
        /// stored choice carries over into this context.
        /// </summary>
        private bool _processSelectedRows;
        /// <summary>
        /// Parameter ids of the sort/group fields that NumerateService treats as schedule groups.
        /// CanNumerate refuses a numbering parameter that matches any of them, and
        /// CollectScheduleGroups rebuilds the list on each refresh.
        /// </summary>
        private readonly List<ElementId> _scheduleGroupParameterIds = new List<ElementId>();
        /// <summary>
        /// Cached IsItemized value of the schedule definition. It drives the visibility properties
        /// and the additional-sorting check in CanNumerate.
        /// </summary>
        private bool _isItemized;
        /// <summary>
        /// True when the schedule's collector finds at least one valid non-type element.
        /// OnDocumentChanged also uses it to decide whether added elements require a refresh.
        /// </summary>
        private bool _hasElements;
        private bool _isClearMenuOpen;
        private bool _hasSelectedElements;
        private string _clearAllElementsText;
        private string _clearSelectedElementsText;
        /// <summary>
        /// Id of the schedule last refreshed. Null means the current view is not a schedule, and
        /// OnDocumentChanged and OnConfigurationAttached then skip their work.
        /// </summary>
        private ElementId _viewScheduleId;
        /// <summary>
        /// Set when any sort/group field counts as a schedule group, even when that field's
        /// parameter id is invalid and so never reaches _scheduleGroupParameterIds.
        /// </summary>
        private bool _hasScheduleGroups;

        /// <summary>
        /// Initializes a new instance of the <see cref="InScheduleContext"/> class.
        /// </summary>
        /// <param name="host"><see cref="NumberingContext"/> host</param>
        public InScheduleContext(NumberingContext host)
            : base(host)
        {
            Parameters = new ObservableCollection<ExtParameter>();
            PrefixSuffixParameters = new ObservableCollection<ExtParameter>();
            GroupParameters = new ObservableCollection<ExtParameter>();
            SortingParameters = new ObservableCollection<ExtParameter>();
            // Copied from the host so the setter's equality guard compares against the value
            // actually stored.
            _processSelectedRows = host.ProcessSelectedRows;
        }

        /// <inheritdoc/>
        public override NumberingMode Mode => NumberingMode.InSchedule;

        /// <summary>
        /// Categorical parameters
        /// </summary>
        public ObservableCollection<ExtParameter> Parameters { get; }

        /// <summary>
        /// Prefix and suffix parameters
        /// </summary>
        public ObservableCollection<ExtParameter> PrefixSuffixParameters { get; }

        /// <summary>
        /// Group by parameter
        /// </summary>
        public ObservableCollection<ExtParameter> GroupParameters { get; }

        /// <summary>
        /// Sorting parameters
        /// </summary>
        public ObservableCollection<ExtParameter> SortingParameters { get; }

        /// <summary>
        /// Gets or sets a value indicating whether to enumerate only selected elements in view
        /// </summary>
        public bool ProcessSelectedRows
        {
            get => _processSelectedRows;
            set
            {
                // An unchanged value returns early, so it raises no notification and writes
                // nothing back to the host.
                if (_processSelectedRows == value)
                    return;
                // The new value is written to Host.ProcessSelectedRows after the notification,
                // which keeps it as the saved choice.
                _processSelectedRows = value;
                OnPropertyChanged(nameof(ProcessSelectedRows));

                // Save value
                Host.ProcessSelectedRows = value;
            }
        }

        /// <inheritdoc/>
        public override bool CanNumerate
        {
            get
            {
                // Reset on every read, so a reason left from an earlier failed check is not shown
                // once all checks pass.
                WhyCantNumerate = string.Empty;
                if (!_hasElements)
                {
                    // The element check runs before every other check, so an empty or non-schedule
                    // view reports only this reason.
                    WhyCantNumerate = Language.GetItem("m2");
                    return false;
                }

                // Shared checks from the base class receive whether the group-by-parameter
                // controls are visible. When they fail, WhyCantNumerate stays as the base check
                // left it.
                if (!BaseCanNumerate(Configuration, IsVisibleGroupByParameter))
                    return false;

                var configuration = Configuration;

                // Если несколько параметров сортировки
                if (_isItemized && configuration.AdditionalSorting)
                {
                    // Additional sorting is only checked for itemized schedules, matching
                    // IsVisibleAdditionalSorting. It needs at least one sorting item, and every
                    // item must have a parameter chosen.
                    if (configuration.SortingItems.Count == 0)
                    {
                        WhyCantNumerate = Language.GetItem("r20");
                        return false;
                    }

                    if (configuration.SortingItems.Any(p => p.Parameter == null))
                    {
                        WhyCantNumerate = Language.GetItem("r21");
                        return false;
                    }
                }

                // Если нумерация в соответствии с группами элементов спецификации
                if (configuration.GroupByParameter && configuration.IsGroupingByScheduleGroups)
                {
                    // Grouping by schedule groups needs at least one group field, as found by
                    // CollectScheduleGroups.
                    if (!_hasScheduleGroups)
                    {
                        WhyCantNumerate = Language.GetItem("r16");
                        return false;
                    }

                    // In this grouping source only the Repeat and Unique behaviours are accepted.
                    // Any other InGroupBehaviour value blocks numbering with its own message.
                    if (configuration.InGroupBehaviour is not (InGroupBehaviour.Repeat or InGroupBehaviour.Unique))
                    {
                        WhyCantNumerate = Language.GetItem("r17");
                        return false;
                    }

                    // Нельзя сгруппировать по тому параметру, на который указывает группировка элементов спецификации
                    var groupableParameter = configuration.Parameter;
                    // For example, if the schedule groups by a field whose parameter id equals the
                    // chosen numbering parameter's id, IsMatchParameterId returns true and
                    // numbering is refused with r18.
                    if (groupableParameter != null && _scheduleGroupParameterIds.Any(groupableParameter.IsMatchParameterId))
                    {
                        WhyCantNumerate = Language.GetItem("r18");
                        return false;
                    }
                } // End if Configuration.IsGroupingByScheduleGroups

                return true;
            }
        }

        /// <summary>
        /// Показывать элементы группировки по параметру
        /// </summary>
        public bool IsVisibleGroupByParameter => _isItemized && !IsGroupingByScheduleGroups;

        /// <summary>
        /// Показывать элементы группировки по параметру, но с отметкой, что они недоступны
        /// </summary>
        public bool IsVisibleGroupByParameterUnavailable => !_isItemized && !IsGroupingByScheduleGroups;

        /// <summary>
        /// Показывать элементы поведения параметра нумерации внутри группировки
        /// </summary>
        public bool IsVisibleInGroupBehaviour => _isItemized || IsGroupingByScheduleGroups;

        /// <summary>
        /// Показывать ли дополнительную сортировку
        /// </summary>
        public bool IsVisibleAdditionalSorting => _isItemized;

        /// <summary>
        /// Возможно ли добавить дополнительный параметр сортировки
        /// </summary>
        public bool CanAddSortingParameter
        {
            get
            {
                var configuration = Configuration;
                // False when no configuration is attached, and also once the item count reaches
                // NumberingConfiguration.MaxSortingParameters.
                return configuration != null && configuration.SortingItems.Count < NumberingConfiguration.MaxSortingParameters;
            }
        }

        /// <summary>
        /// Добавить параметр сортировки
        /// </summary>
        public ICommand AddSortingParameterCommand => new RelayCommand(() =>
        {
            // The limit is checked again here because the command is rebuilt on each get and has
            // no CanExecute tied to CanAddSortingParameter.
            if (CanAddSortingParameter)
                Configuration.SortingItems.Add(new SortingParameter());
        });

        /// <summary>
        /// Удалить параметр сортировки
        /// </summary>
        public ICommand RemoveSortingParameterCommand => new RelayCommand<SortingParameter>(sortingParameter =>
        {
            // With no configuration attached the removal is silently skipped.
            Configuration?.SortingItems.Remove(sortingParameter);
        });

        /// <summary>
        /// The property pattern yields false when Configuration is null, so the visibility
        /// properties also work before a configuration is attached.
        /// </summary>
        private bool IsGroupingByScheduleGroups => Configuration is { IsGroupingByScheduleGroups: true };

        /// <inheritdoc/>
        public override ICommand NumerateCommand => new RelayCommand(() =>
        {
            // The configuration is read inside the operation, so the numbering uses whichever
            // configuration is attached when it actually runs.
            Host.RunRevitOperation(() =>
            {
                var configuration = Configuration;
                if (configuration == null)
                    return;

                var numerateService = new NumerateService(Host.UiApplication);
                // NumerateInSchedule returns whether numbering succeeded. Only on success is
                // NextValue stored through SaveContinuationValue, so a failed run leaves the
                // previous continuation value in place.
                if (numerateService.NumerateInSchedule(
                        new InScheduleNumerateData(configuration, Host.UserAlphabet, ProcessSelectedRows)))
                {
                    SaveContinuationValue(numerateService.NextValue);
                }
            });
        });

        /// <summary>
        /// Gets or sets a value indicating whether the menu with delete buttons is open
        /// </summary>
        public bool IsClearMenuOpen
        {
            get => _isClearMenuOpen;
            set
            {
                if (_isClearMenuOpen == value)
                    return;
                _isClearMenuOpen = value;
                OnPropertyChanged(nameof(IsClearMenuOpen));
            }
        }

        /// <summary>
        /// Gets a value indicating whether selected elements exist in the active view
        /// </summary>
        public bool HasSelectedElements
        {
            get => _hasSelectedElements;
            private set
            {
                if (_hasSelectedElements == value)
                    return;
                _hasSelectedElements = value;
                OnPropertyChanged(nameof(HasSelectedElements));
            }
        }

        /// <summary>
        /// «Delete numbering of all cells»
        /// </summary>
        public string ClearAllElementsText
        {
            get => _clearAllElementsText;
            private set
            {
                if (_clearAllElementsText == value)
                    return;
                _clearAllElementsText = value;
                OnPropertyChanged(nameof(ClearAllElementsText));
            }
        }

        /// <summary>
        /// «Delete numbering of selected cells»
        /// </summary>
        public string ClearSelectedElementsText
        {
            get => _clearSelectedElementsText;
            private set
            {
                if (_clearSelectedElementsText == value)
                    return;
                _clearSelectedElementsText = value;
                OnPropertyChanged(nameof(ClearSelectedElementsText));
            }
        }

        /// <summary>
        /// Open the menu with elements to delete
        /// </summary>
        public ICommand OpenClearMenuCommand => new RelayCommand(() =>
        {
            // The menu does not open without a chosen numbering parameter. Its name is captured
            // before the Revit event so the menu texts can include it.
            var selectedParameter = Configuration?.Parameter;
            if (selectedParameter == null)
                return;

            var parameterName = selectedParameter.Name;
            // The selection is read inside RevitEvent.Run. If that read throws, the exception is
            // shown and the menu still opens with HasSelectedElements false.
            RevitEvent.Run(() =>
            {
                var isSelectedInView = false;
                try
                {
                    var uiDoc = Host.UiApplication.ActiveUIDocument;
                    // The option for selected cells is enabled only when the active view is a
                    // schedule and at least one element is selected.
                    if (uiDoc?.Document.ActiveView is ViewSchedule && uiDoc.Selection.GetElementIds().Count > 0)
                        isSelectedInView = true;
                }
                catch (Exception exception)
                {
                    ExceptionBox.ShowInExceptionBox(exception);
                }

                // Both localized templates are formatted with the parameter name, so the menu
                // shows which parameter will be cleared.
                ClearAllElementsText = string.Format(Language.GetItem("h50"), parameterName);
                ClearSelectedElementsText = string.Format(Language.GetItem("h51"), parameterName);
                HasSelectedElements = isSelectedInView;
                IsClearMenuOpen = true;
            });
        });

        /// <inheritdoc/>
        public override ICommand ClearCommand => new RelayCommand(() =>
        {
            // The menu is closed before the operation starts, so it does not stay open during the
            // confirmation dialog or the clearing.
            IsClearMenuOpen = false;
            Host.RunRevitOperation(() =>
            {
                var configuration = Configuration;
                if (configuration == null)
                    return;
                // Clearing every cell asks for a yes/no confirmation first, while
                // ClearSelectedCommand clears without asking.
                if (!MessageBox.ShowYesNo(Language.GetItem("h18")))
                    return;
                var numerateService = new NumerateService(Host.UiApplication);
                numerateService.ClearInSchedule(configuration.Parameter);
            });
        });

        /// <summary>
        /// Delete cell numbering of the selected element in the schedule
        /// </summary>
        public ICommand ClearSelectedCommand => new RelayCommand(() =>
        {
            IsClearMenuOpen = false;
            Host.RunRevitOperation(() =>
            {
                var configuration = Configuration;
                if (configuration == null)
                    return;
                var numerateService = new NumerateService(Host.UiApplication);
                numerateService.ClearSelectedInSchedule(configuration.Parameter);
            });
        });

        /// <summary>
        /// The order matters: the configuration drops its parameter references before the
        /// collections are emptied. The lists are then refilled, the configuration picks again from
        /// the new lists, and the visibility and CanNumerate notifications are raised last, after
        /// the state they depend on is set.
        /// </summary>
        internal override void Refresh(View view)
        {
            Configuration?.ClearParameters();

            Parameters.Clear();
            PrefixSuffixParameters.Clear();
            GroupParameters.Clear();
            SortingParameters.Clear();

            if (view is ViewSchedule viewSchedule)
            {
                _viewScheduleId = viewSchedule.Id;
                _isItemized = viewSchedule.Definition.IsItemized;
                // Schedule groups are collected before parameters so that the cached group data is
                // current for any CanNumerate evaluation.
                CollectScheduleGroups(viewSchedule.Definition);

                // Only checks that the schedule has at least one valid non-type element. Unlike
                // CollectParameters, this check does not exclude link instances.
                _hasElements = new FilteredElementCollector(viewSchedule.Document, viewSchedule.Id)
                    .WhereElementIsNotElementType()
                    .Any(e => e.IsValidObject);
                CollectParameters(viewSchedule);
            }
            else
            {
                // For a view that is not a schedule, every cached flag is reset and the four
                // collections stay empty.
                _viewScheduleId = null;
                _hasElements = false;
                _scheduleGroupParameterIds.Clear();
                _hasScheduleGroups = false;
            }

            var configuration = Configuration;
            if (configuration != null)
                SelectParameters(configuration);

            RaiseGroupingVisibility();
            RaiseCanNumerate();
        }

        internal override void OnConfigurationPropertyChanged(PropertyChangedEventArgs e)
        {
            base.OnConfigurationPropertyChanged(e);

            // A GroupingSource change can switch IsGroupingByScheduleGroups, so every visibility
            // flag is raised again. A SortingParameters change only affects the add limit.
            if (e.PropertyName == nameof(NumberingConfiguration.GroupingSource))
                RaiseGroupingVisibility();
            else if (e.PropertyName == nameof(NumberingConfiguration.SortingParameters))
                OnPropertyChanged(nameof(CanAddSortingParameter));
        }

        internal override void OnDocumentChanged(DocumentChangedEventArgs e)
        {
            if (_viewScheduleId == null)
                return;

            // Example: if the schedule itself was not modified and it already had elements, the
            // method returns. If it had no elements and the change added some, the refresh runs,
            // so a schedule that was empty becomes usable.
            if (!e.GetModifiedElementIds().Contains(_viewScheduleId) && (_hasElements || e.GetAddedElementIds().Count == 0))
                return;

            // Refreshes only while the tracked schedule is still the active graphical view.
            // Otherwise the cached state waits for the next refresh.
            if (Host.UiApplication.ActiveUIDocument?.ActiveGraphicalView is ViewSchedule viewSchedule
                && viewSchedule.Id == _viewScheduleId)
            {
                Refresh(viewSchedule);
            }
        }

        /// <inheritdoc />
        protected override void OnConfigurationAttached(NumberingConfiguration configuration)
        {
            // Selection is skipped when no schedule was refreshed, because the parameter lists
            // would then be empty.
            if (_viewScheduleId != null)
                SelectParameters(configuration);

            RaiseGroupingVisibility();
        }

        private void CollectScheduleGroups(ScheduleDefinition definition)
        {
            _scheduleGroupParameterIds.Clear();
            _hasScheduleGroups = false;

            foreach (var sortGroupField in definition.GetSortGroupFields())
            {
                // Fields that NumerateService does not count as schedule groups are ignored
                // entirely.
                if (!NumerateService.IsScheduleGroupField(sortGroupField)) continue;

                _hasScheduleGroups = true;
                // The field's ParameterId can be InvalidElementId. Such a field still sets
                // _hasScheduleGroups but adds no id to the list.
                var parameterId = definition.GetField(sortGroupField.FieldId).ParameterId;
                if (parameterId != ElementId.InvalidElementId)
                    _scheduleGroupParameterIds.Add(parameterId);
            }
        }

        /// <summary>
        /// All five properties are computed from _isItemized and the configuration, so they are
        /// raised together whenever either changes.
        /// </summary>
        private void RaiseGroupingVisibility()
        {
            OnPropertyChanged(nameof(IsVisibleAdditionalSorting));
            OnPropertyChanged(nameof(CanAddSortingParameter));
            OnPropertyChanged(nameof(IsVisibleGroupByParameter));
            OnPropertyChanged(nameof(IsVisibleGroupByParameterUnavailable));
            OnPropertyChanged(nameof(IsVisibleInGroupBehaviour));
        }

        private void CollectParameters(ViewSchedule viewSchedule)
        {
            var doc = viewSchedule.Document;

            // Добавим первое значение для пустого значения параметра префикса и суффикса
            PrefixSuffixParameters.Add(new ExtParameter(null));

            // These lists gather entries that are unique by name before they are sorted. The empty
            // prefix/suffix entry added just above stays first, ahead of the sorted items, and
            // GroupParameters does not receive it.
            var extParameters = new List<ExtParameter>();
            var extParametersPrefixAndSuffix = new List<ExtParameter>();
            var sortingParameters = new List<ExtParameter>();

            var isItemized = viewSchedule.Definition.IsItemized;

            // List of all not type elements in schedule
            var elements = new FilteredElementCollector(doc, viewSchedule.Id)
                .WhereElementIsNotElementType()
                .Where(e => e.IsValidObject && !(e is RevitLinkInstance))
                .ToList();

            // Группу элементов нужно сгруппировать по типу элемента
            foreach (var elementsByType in elements.GroupBy(e => e.GetType()))
            {
                // Elements are grouped by their .NET type, and the first element of each group
                // supplies the instance and type parameters for the whole group.
                var element = elementsByType.FirstOrDefault();
                if (element == null) continue;

                // Сначала соберем параметры элемента, а потом типа elementsByType
                // В спецификациях же есть возможность удалить стандартное имя 
                // (например для окон, чтобы остались только типы и марки) при том,
                // что имя типа записывается в имя экземпляра

                // Специальные параметры имен (учитываются как параметры экземпляра, только для нескольких буле значений)
                // Но только не для списков спецификации
                foreach (var elementId in elementsByType
                             .GroupBy(e => e.GetTypeId())
                             .Select(t => t.First()))
                {
                    // extParameters is shared across all type groups, so once two name parameters
                    // exist the scan stops. Each distinct type id contributes its first element to
                    // CreateNameParameters, and a NameKind already present is skipped.
                    if (extParameters.Count(p => p.IsNameParameter) == 2)
                    {
                        // Точно два параметра имени, дальше можно не проверять имена параметров
                        break;
                    }

                    foreach (var nameParameter in ExtParameter.CreateNameParameters(elementId))
                    {
                        if (extParameters.All(p => p.NameKind != nameParameter.NameKind))
                            extParameters.Add(nameParameter);
                    }
                }

                // Параметры экземпляра
                var instanceParameters = element.Parameters.Cast<Parameter>().ToList();

                // Параметры типа
                var typeParameters = new List<Parameter>();
                // When no type element is found, only the instance parameters are matched against
                // the schedule fields.
                var elementType = doc.GetElement(element.GetTypeId());
                if (elementType != null)
                {
                    typeParameters.AddRange(elementType.Parameters.Cast<Parameter>());
                }

                // Добавление и проверка параметров, которые есть в спецификации
                foreach (var schedulableField in viewSchedule.Definition.GetSchedulableFields())
                {
                    // Сначала смотрим в параметрах экземпляра, затем - в параметрах типа

                    // Instance
                    // If schedule is not itemized then TYPE parameters get from type element,
                    //   but not from schedule instance (schedule element is instance, not type)
                    var parameter = instanceParameters.FirstOrDefault(p => p.Id == schedulableField.ParameterId);
                    // Parameters are matched to schedulable fields by id and made unique by
                    // definition name. An existing entry with the same name only has its
                    // IsInstanceParameter flag overwritten to true.
                    if (parameter != null)
                    {
                        if (ExtParameter.IsValid(parameter))
                        {
                            var extParameterByName = extParameters.FirstOrDefault(p => p.Name == parameter.Definition.Name);
                            if (extParameterByName != null)
                                extParameterByName.IsInstanceParameter = true;
                            else
                                extParameters.Add(new ExtParameter(parameter) { IsInstanceParameter = true });
                        }

                        // Passing the prefix/suffix check also makes an instance parameter a
                        // sorting candidate.
                        if (ExtParameter.IsValidForPrefixAndSuffix(parameter))
                        {
                            var extParameterByName = extParametersPrefixAndSuffix.FirstOrDefault(p => p.Name == parameter.Definition.Name);
                            if (extParameterByName != null)
                                extParameterByName.IsInstanceParameter = true;
                            else
                                extParametersPrefixAndSuffix.Add(new ExtParameter(parameter) { IsInstanceParameter = true });

                            AddSortingParameter(sortingParameters, parameter, true);
                        }
                    }

                    // Type
                    parameter = typeParameters.FirstOrDefault(p => p.Id == schedulableField.ParameterId);
                    if (parameter != null)
                    {
                        // In itemized schedules, type parameters only become sorting candidates.
                        // Otherwise they join the numbering and prefix/suffix lists flagged as
                        // type parameters, which overrides a same-named instance entry's flag to
                        // false.
                        if (isItemized)
                        {
                            if (ExtParameter.IsValidForPrefixAndSuffix(parameter))
                                AddSortingParameter(sortingParameters, parameter, false);
                        }
                        else
                        {
                            if (ExtParameter.IsValid(parameter))
                            {
                                var extParameterByName = extParameters.FirstOrDefault(p => p.Name == parameter.Definition.Name);
                                if (extParameterByName != null)
                                    extParameterByName.IsInstanceParameter = false;
                                else
                                    extParameters.Add(new ExtParameter(parameter) { IsInstanceParameter = false });
                            }

                            if (ExtParameter.IsValidForPrefixAndSuffix(parameter))
                            {
                                var extParameterByName = extParametersPrefixAndSuffix.FirstOrDefault(p => p.Name == parameter.Definition.Name);
                                if (extParameterByName != null)
                                    extParameterByName.IsInstanceParameter = false;
                                else
                                    extParametersPrefixAndSuffix.Add(new ExtParameter(parameter) { IsInstanceParameter = false });
                            }
                        }
                    }
                }
            }

            // Add to parameters
            foreach (var extParameter in extParameters.OrderBy(p => p.Name))
            {
                // Each list is ordered by name before it is published to its observable
                // collection.
                Parameters.Add(extParameter);
            }

            foreach (var extParameter in extParametersPrefixAndSuffix.OrderBy(p => p.Name))
            {
                PrefixSuffixParameters.Add(extParameter);
                // The same ExtParameter objects go into both PrefixSuffixParameters and
                // GroupParameters, so a flag changed on one shows in the other.
                GroupParameters.Add(extParameter);
            }

            foreach (var extParameter in sortingParameters.OrderBy(p => p.Name))
            {
                SortingParameters.Add(extParameter);
            }
        }

        private static void AddSortingParameter(
            List<ExtParameter> sortingParameters,
            Parameter parameter,
            bool isInstanceParameter)
        {
            // Entries are matched by name, so when the same name is added twice the later call
            // decides the IsInstanceParameter flag.
            var extParameterByName = sortingParameters.FirstOrDefault(p => p.Name == parameter.Definition.Name);
            if (extParameterByName != null)
                extParameterByName.IsInstanceParameter = isInstanceParameter;
            else
                sortingParameters.Add(new ExtParameter(parameter) { IsInstanceParameter = isInstanceParameter });
        }

        private void SelectParameters(NumberingConfiguration configuration)
        {
            // The configuration picks its selections from the freshly filled collections. Refresh
            // cleared its previous references first.
            configuration.SelectParameters(Parameters, PrefixSuffixParameters, GroupParameters, SortingParameters);
        }
    }
}
