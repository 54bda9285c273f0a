/*
 * Holds one finishing condition for rooms as an observable WPF view model: a room filter that
 * decides which rooms it applies to, lists of floor, ceiling and wall finishing entries, a
 * baseboard, and per-group parameter copy and value rules. Commands change the collections and
 * then raise change notifications for the derived flags, such as add availability and
 * remove-button visibility, so bound controls refresh without recomputing anything. Wall entries
 * share a pool of base wall type names, and UpdateAvailableBaseWallTypeNames keeps a base selected
 * in one entry out of the other entries' lists. Floor entries drive wall bottom offsets through
 * the floor flagged as under walls. Drag and drop only reorders floor and ceiling entries within
 * their own list, and Clone builds a copy with cloned items.
 */
extern alias DragDrop;
namespace renreRa.Models
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using Autodesk.Revit.DB;
    using Enums;
    using Factories;
    using DragDrop::ModPlus.GongSolutions.Wpf.DragDrop;
    using Helpers;
    using RenbeRia.Enums;
    using RenbeRia.Utils;
    using ModPlusAPI;
    using ModPlusAPI.Mvvm;

    /// <summary>
    /// Условия и результат для них
    /// </summary>
    public class ConditionItem : ObservableObject, IDropTarget
    {
        /// <summary>
        /// Upper bound on copy rules per finishing group; the IsEnabledAdd...CopyRule properties
        /// compare against it and the paste command hands it to the clipboard helper.
        /// </summary>
        private const int MaxParameterCopyRulesCount = 20;
        /// <summary>
        /// Upper bound on value rules per collection, checked in the can-execute of
        /// AddParameterValueRuleCommand.
        /// </summary>
        private const int MaxParameterValueRulesCount = 20;
        private string _name;
        private ElementApplyFilter _roomFilter;
        private BaseboardTypeItem _selectedBaseboard;
        private bool _floorGroupBoxVisible;
        private bool _ceilingGroupBoxVisible;
        private bool _wallGroupBoxVisible;
        private bool _baseboardGroupBoxVisible;
        /// <summary>
        /// New conditions start expanded in the editor.
        /// </summary>
        private bool _isExpanded = true;
        private bool _canMoveUp;
        private bool _canMoveDown;
        private bool _isRemoveFloorTypeButtonVisible;
        private bool _isRemoveCeilingTypeButtonVisible;
        private bool _isRemoveWallTypeButtonVisible;
        private LeadIntoDoorType _leadIntoDoorType;
        /// <summary>
        /// With this default mode, IsValid applies no base wall type check to wall entries.
        /// </summary>
        private BaseSelectionMode _baseSelectionMode = BaseSelectionMode.ForAllTypeBases;
        /// <summary>
        /// Starting lead-into-door amount; it is editable only while LeadIntoDoorType is Value, as
        /// IsEnabledLeadIntoDoorValue reports.
        /// </summary>
        private int _leadIntoDoorValue = 10;

        /// <summary>
        /// Starts with an empty room filter and empty collections; AddFloorTypeCommand and
        /// AddWallTypeCommand read the last entry, so at least one entry must be added before they
        /// run.
        /// </summary>
        public ConditionItem()
        {
            // Assigned through the property so the setter subscribes to the filter and restricts
            // it to rooms.
            RoomFilter = new ElementApplyFilter();
            FloorTypeItems = new System.Collections.ObjectModel.ObservableCollection<FloorTypeItem>();
            CeilingTypeItems = new System.Collections.ObjectModel.ObservableCollection<CeilingTypeItem>();
            WallTypeBaseItems = new System.Collections.ObjectModel.ObservableCollection<WallTypeBaseItem>();

            // A non-null baseboard matters because IsValid reads SelectedBaseboard.IsValid
            // whenever the baseboard group is visible.
            SelectedBaseboard = new BaseboardTypeItem();

            FloorTypeParameterCopyRules = new System.Collections.ObjectModel.ObservableCollection<ParameterCopyRule>();
            CeilingTypeParameterCopyRules = new System.Collections.ObjectModel.ObservableCollection<ParameterCopyRule>();
            WallTypeParameterCopyRules = new System.Collections.ObjectModel.ObservableCollection<ParameterCopyRule>();
            BaseboardTypeParameterCopyRules = new System.Collections.ObjectModel.ObservableCollection<ParameterCopyRule>();

            FloorTypeParameterValueRules = new System.Collections.ObjectModel.ObservableCollection<ParameterValueRule>();
            CeilingTypeParameterValueRules = new System.Collections.ObjectModel.ObservableCollection<ParameterValueRule>();
            WallTypeParameterValueRules = new System.Collections.ObjectModel.ObservableCollection<ParameterValueRule>();
            BaseboardTypeParameterValueRules = new System.Collections.ObjectModel.ObservableCollection<ParameterValueRule>();
        }

        /// <summary>
        /// Имя условия
        /// </summary>
        public string Name
        {
            get => _name;
            set
            {
                // Setters in this class share one pattern: return early on an equal value so no
                // notification fires, otherwise store the value and raise PropertyChanged.
                if (value == _name)
                    return;
                _name = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Разворачивать для редактирования
        /// </summary>
        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                if (value == _isExpanded)
                    return;
                _isExpanded = value;
                OnPropertyChanged();
                // IsValid is raised here as well, so a binding on it is refreshed each time the
                // item is expanded or collapsed.
                OnPropertyChanged(nameof(IsValid));
            }
        }

        /// <summary>
        /// Фильтра для назначения помещения
        /// </summary>
        public ElementApplyFilter RoomFilter
        {
            get => _roomFilter;
            set
            {
                // For a different instance the old filter is unsubscribed first, so a replaced
                // filter no longer pushes AutoName updates into this item.
                if (Equals(value, _roomFilter))
                    return;
                if (_roomFilter != null)
                    _roomFilter.PropertyChanged -= RoomFilterOnPropertyChanged;
                _roomFilter = value;
                // Any categories the assigned filter carried are discarded: the condition filters
                // rooms only, combined with And. The value must not be null, because it is
                // dereferenced here.
                _roomFilter.Categories.Clear();
                _roomFilter.Categories.Add(new RenbeRia.Models.RevitBuiltInCategory(BuiltInCategory.OST_Rooms));
                _roomFilter.AndOr = AndOr.And;
                _roomFilter.PropertyChanged += RoomFilterOnPropertyChanged;
                OnPropertyChanged();

                // AutoName depends on the filter's equality parameters, so it is refreshed when
                // the instance changes; later edits inside the filter reach it through
                // RoomFilterOnPropertyChanged.
                OnPropertyChanged(nameof(AutoName));
            }
        }

        /// <summary>
        /// Имя условия автоматически
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string AutoName => RoomFilter.EqualityParameters.Any()
                ? RoomFilter.EqualityParametersString
                : Language.GetItem("t89");

        /// <summary>
        /// Chooses the base check that IsValid applies to wall entries: SelectBases uses
        /// IsValidBaseWallType, Filter uses IsValidFilterBaseWallType, and any other value skips
        /// the check.
        /// </summary>
        public BaseSelectionMode BaseSelectionMode
        {
            get => _baseSelectionMode;
            set
            {
                if (value == _baseSelectionMode)
                    return;
                _baseSelectionMode = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Types of floors
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<FloorTypeItem> FloorTypeItems { get; private set; }

        /// <summary>
        /// Types of ceilings
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<CeilingTypeItem> CeilingTypeItems { get; private set; }

        /// <summary>
        /// Types of walls
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<WallTypeBaseItem> WallTypeBaseItems { get; private set; }

        /// <summary>
        /// Selected baseboard
        /// </summary>
        public BaseboardTypeItem SelectedBaseboard
        {
            get => _selectedBaseboard;
            set
            {
                if (Equals(value, _selectedBaseboard))
                    return;
                _selectedBaseboard = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Правила копирования значений параметров в элемент отделки (пол)
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<ParameterCopyRule> FloorTypeParameterCopyRules { get; private set; }

        /// <summary>
        /// Правила копирования значений параметров в элемент отделки (потолок)
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<ParameterCopyRule> CeilingTypeParameterCopyRules { get; private set; }

        /// <summary>
        /// Правила копирования значений параметров в элемент отделки (стена)
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<ParameterCopyRule> WallTypeParameterCopyRules { get; private set; }

        /// <summary>
        /// Правила копирования значений параметров в элемент отделки (плинтус)
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<ParameterCopyRule> BaseboardTypeParameterCopyRules { get; private set; }

        /// <summary>
        /// Значения параметров для отделки (пол)
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<ParameterValueRule> FloorTypeParameterValueRules { get; private set; }

        /// <summary>
        /// Значения параметров для отделки (потолок)
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<ParameterValueRule> CeilingTypeParameterValueRules { get; private set; }

        /// <summary>
        /// Значения параметров для отделки (стена)
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<ParameterValueRule> WallTypeParameterValueRules { get; private set; }

        /// <summary>
        /// Значения параметров для отделки (плинтус)
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<ParameterValueRule> BaseboardTypeParameterValueRules { get; private set; }

        /// <summary>
        /// Видим бокс выбора отделки пола
        /// </summary>
        public bool FloorGroupBoxVisible
        {
            get => _floorGroupBoxVisible;
            set
            {
                if (value == _floorGroupBoxVisible)
                    return;
                _floorGroupBoxVisible = value;
                OnPropertyChanged();
                // FinishingGroupsSummary is derived from the four visibility flags, so each of
                // their setters raises it as well.
                OnPropertyChanged(nameof(FinishingGroupsSummary));
            }
        }

        /// <summary>
        /// Видим бокс выбора отделки потолка
        /// </summary>
        public bool CeilingGroupBoxVisible
        {
            get => _ceilingGroupBoxVisible;
            set
            {
                if (value == _ceilingGroupBoxVisible)
                    return;
                _ceilingGroupBoxVisible = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(FinishingGroupsSummary));
            }
        }

        /// <summary>
        /// Видим бокс выбора отделки стен
        /// </summary>
        public bool WallGroupBoxVisible
        {
            get => _wallGroupBoxVisible;
            set
            {
                if (value == _wallGroupBoxVisible)
                    return;
                _wallGroupBoxVisible = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(FinishingGroupsSummary));
            }
        }

        /// <summary>
        /// Видим бокс выбора отделки плинтуса
        /// </summary>
        public bool BaseboardGroupBoxVisible
        {
            get => _baseboardGroupBoxVisible;
            set
            {
                if (value == _baseboardGroupBoxVisible)
                    return;
                _baseboardGroupBoxVisible = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(FinishingGroupsSummary));
            }
        }

        /// <summary>
        /// Краткое обозначение выбранных видов отделки
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string FinishingGroupsSummary
        {
            get
            {
                // Collects the text Language.GetItem returns for each visible group, in the fixed
                // order floor, ceiling, wall, baseboard. With floor and wall visible the result is
                // the t2 and t10 texts joined by " | ". With no group visible it is an empty
                // string.
                var summary = new System.Collections.Generic.List<string>();
                if (FloorGroupBoxVisible)
                    summary.Add(Language.GetItem("t2"));
                if (CeilingGroupBoxVisible)
                    summary.Add(Language.GetItem("t9"));
                if (WallGroupBoxVisible)
                    summary.Add(Language.GetItem("t10"));
                if (BaseboardGroupBoxVisible)
                    summary.Add(Language.GetItem("t54"));

                return string.Join(" | ", summary);
            }
        }

        /// <summary>
        /// Данное условия корректно?
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool IsValid
        {
            get
            {
                // A hidden group counts as valid, and a visible group needs every entry to be
                // valid. An empty list passes because All returns true when there are no elements.
                var fl = !FloorGroupBoxVisible || FloorTypeItems.All(ft => ft.IsValid);
                // rm checks the ceiling types only while the ceiling group is shown.
                bool rm = !CeilingGroupBoxVisible || CeilingTypeItems.All(ct => ct.IsValid);
                // A wall entry must pass the base check chosen by BaseSelectionMode, and every
                // finishing layer in AllParts must have a valid finishing type.
                var fw = !WallGroupBoxVisible || WallTypeBaseItems.All(wb =>
                {
                    var validForSelectedMode = BaseSelectionMode == BaseSelectionMode.SelectBases
                        ? wb.IsValidBaseWallType
                        : BaseSelectionMode == BaseSelectionMode.Filter
                            ? wb.IsValidFilterBaseWallType
                            : true;
                    return validForSelectedMode && wb.AllParts.All(p => p.IsValidFinishingWallType);
                });
                // SelectedBaseboard is dereferenced whenever the baseboard group is visible.
                bool bb = !BaseboardGroupBoxVisible || SelectedBaseboard.IsValid;

                return fl && rm && fw && bb;
            }
        }

        /// <summary>
        /// Значение величины заглубления в дверной проем
        /// </summary>
        public int LeadIntoDoorValue
        {
            get => _leadIntoDoorValue;
            set
            {
                if (_leadIntoDoorValue == value)
                    return;
                _leadIntoDoorValue = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Можно переместить вверх?
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool CanMoveUp
        {
            // Nothing in this class computes the move flags; it stores them and copies them in
            // Clone.
            get => _canMoveUp;
            set
            {
                if (value == _canMoveUp)
                    return;
                _canMoveUp = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Можно переместить вниз?
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool CanMoveDown
        {
            get => _canMoveDown;
            set
            {
                if (value == _canMoveDown)
                    return;
                _canMoveDown = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Видимость кнопки удаления типа пола
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool IsRemoveFloorTypeButtonVisible
        {
            // The remove-button flags are recomputed by the Update...RemoveButtons methods after
            // adds, deletes and Clone.
            get => _isRemoveFloorTypeButtonVisible;
            set
            {
                if (value == _isRemoveFloorTypeButtonVisible)
                    return;
                _isRemoveFloorTypeButtonVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Видимость кнопки удаления типа потолка
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool IsRemoveCeilingTypeButtonVisible
        {
            get => _isRemoveCeilingTypeButtonVisible;
            set
            {
                if (value == _isRemoveCeilingTypeButtonVisible)
                    return;
                _isRemoveCeilingTypeButtonVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Видимость кнопки удаления типа стены
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool IsRemoveWallTypeButtonVisible
        {
            get => _isRemoveWallTypeButtonVisible;
            set
            {
                if (value == _isRemoveWallTypeButtonVisible)
                    return;
                _isRemoveWallTypeButtonVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Доступно поле для ввода значения величины заглубления в дверной проем?
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool IsEnabledLeadIntoDoorValue => LeadIntoDoorType == LeadIntoDoorType.Value;

        /// <summary>
        /// Доступно добавление дополнительного типа пола?
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool IsEnabledAddFloorType => FloorTypeItems.Count < 7;

        /// <summary>
        /// Доступно добавление дополнительного типа потолка?
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool IsEnabledAddCeilingType => CeilingTypeItems.Count < 7;

        /// <summary>
        /// Доступно добавление дополнительного правила копирования значения параметра (пол)?
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool IsEnabledAddFloorTypeParameterCopyRule => FloorTypeParameterCopyRules.Count < MaxParameterCopyRulesCount;

        /// <summary>
        /// Доступно добавление дополнительного правила копирования значения параметра (потолок)?
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool IsEnabledAddCeilingTypeParameterCopyRule => CeilingTypeParameterCopyRules.Count < MaxParameterCopyRulesCount;

        /// <summary>
        /// Доступно добавление дополнительного правила копирования значения параметра (стена)?
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool IsEnabledAddWallTypeParameterCopyRule => WallTypeParameterCopyRules.Count < MaxParameterCopyRulesCount;

        /// <summary>
        /// Доступно добавление дополнительного правила копирования значения параметра (плинтус)?
        /// </summary>
        public bool IsEnabledAddBaseboardTypeParameterCopyRule => BaseboardTypeParameterCopyRules.Count < MaxParameterCopyRulesCount;

        /// <summary>
        /// Доступо добавление дополнительного типа стены?
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool IsForAllTypeWallsVisible => WallTypeBaseItems.Count < 2;

        /// <summary>
        /// Способ выбора заглубления в дверной проем
        /// </summary>
        public LeadIntoDoorType LeadIntoDoorType
        {
            get => _leadIntoDoorType;
            set
            {
                if (_leadIntoDoorType == value)
                    return;
                _leadIntoDoorType = value;
                OnPropertyChanged();
                // IsEnabledLeadIntoDoorValue is computed from this type, so it is raised together
                // with it.
                OnPropertyChanged(nameof(IsEnabledLeadIntoDoorValue));
            }
        }

        #region Commands

        /// <summary>
        /// Command properties are expression-bodied, so each read builds a new RelayCommand. The
        /// lambdas act on this item's state, so every instance behaves the same.
        /// </summary>
        public ICommand AddFloorTypeCommand =>
            new RelayCommand(
                () =>
                {
                    SafeExecute.Execute(() =>
                    {
                        var newType = new FloorTypeItem();
                        // Requires at least one floor entry, because Last throws on an empty
                        // collection. The under-walls flag is handed from the old last entry to
                        // the new one rather than duplicated, so the bottom-most entry keeps that
                        // role.
                        var last = FloorTypeItems.Last();
                        if (last.IsUnderWalls)
                        {
                            last.IsUnderWalls = false;
                            newType.IsUnderWalls = true;
                        }
                        else
                        {
                            newType.IsUnderWalls = false;
                        }

                        FloorTypeItems.Add(newType);
                        // A second entry makes the remove buttons appear, and the count can reach
                        // the limit of 7 that IsEnabledAddFloorType checks, so both are refreshed.
                        UpdateFloorTypeRemoveButtons();
                        OnPropertyChanged(nameof(IsEnabledAddFloorType));
                    });
                });

        /// <summary>
        /// Ceiling entries have no under-walls rule, so a plain new entry is appended;
        /// IsEnabledAddCeilingType stops further adds at 7 entries.
        /// </summary>
        public ICommand AddCeilingTypeCommand =>
            new RelayCommand(
                () =>
                {
                    SafeExecute.Execute(() =>
                    {
                        CeilingTypeItems.Add(new CeilingTypeItem());
                        UpdateCeilingTypeRemoveButtons();
                        OnPropertyChanged(nameof(IsEnabledAddCeilingType));
                    });
                });

        /// <summary>
        /// Sets a floor entry's LevelOffset to the previous entry's offset plus the thickness of
        /// its chosen floor type, so offsets accumulate down the list.
        /// </summary>
        public ICommand SetLevelOffsetFromFloorTypeThicknessCommand =>
            new RelayCommand<FloorTypeItem>(
                floorTypeItem =>
                {
                    SafeExecute.Execute(() =>
                    {
                        var index = FloorTypeItems.IndexOf(floorTypeItem);
                        // The first entry starts from 0. So does an entry missing from the list,
                        // because IndexOf then returns -1.
                        var offset = index > 0
                            ? FloorTypeItems[index - 1].LevelOffset
                            : 0;
                        // FindMatch looks up the entry's stored type name among the active
                        // document's floor types by Name and FamilyName. When nothing matches, the
                        // offset stays unchanged.
                        var selectedFloorType = floorTypeItem.FloorTypeName.FindMatch(
                            RevitDataFactory.GetFloorTypes(RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document),
                            ft => ft.Name,
                            ft => ft.FamilyName);
                        if (selectedFloorType is null)
                            return;
                        // The default thickness parameter is a Revit length in internal feet,
                        // converted by FtToMm and rounded to a whole number. With a previous
                        // offset of 20 and a converted thickness of 49.99, the new offset is 20 +
                        // 50 = 70. Math.Round rounds halves to even, so 2.5 becomes 2.
                        floorTypeItem.LevelOffset = offset + (int)Math.Round(selectedFloorType
                            .get_Parameter(BuiltInParameter.FLOOR_ATTR_DEFAULT_THICKNESS_PARAM)
                            .AsDouble()
                            .FtToMm());
                    });
                });

        public ICommand DeleteFloorTypeCommand =>
            new RelayCommand<FloorTypeItem>(
                floorType =>
                {
                    SafeExecute.Execute(() =>
                    {
                        // Remove does nothing when the item is absent; the remove-button flag and
                        // the add limit are recomputed either way.
                        FloorTypeItems.Remove(floorType);
                        UpdateFloorTypeRemoveButtons();
                        OnPropertyChanged(nameof(IsEnabledAddFloorType));
                    });
                });

        public ICommand DeleteCeilingTypeCommand =>
            new RelayCommand<CeilingTypeItem>(
                ceilingType =>
                {
                    SafeExecute.Execute(() =>
                    {
                        CeilingTypeItems.Remove(ceilingType);
                        UpdateCeilingTypeRemoveButtons();
                        OnPropertyChanged(nameof(IsEnabledAddCeilingType));
                    });
                });

        public ICommand UpdateUnderWallsCheckboxCommand =>
            new RelayCommand<FloorTypeItem>(
                floorType =>
                {
                    SafeExecute.Execute(() =>
                    {
                        // Runs after a floor's under-walls checkbox changes. Clearing the flag on
                        // every other entry leaves at most one floor marked, and wall bottom
                        // offsets are then resynced from it.
                        FloorTypeItems.Where(ft => ft != floorType).ToList().ForEach(ft => ft.IsUnderWalls = false);
                        UpdateBottomOffsetFinishingWalls();
                    });
                });

        public ICommand UpdateBottomOffsetFinishingWallsCommand =>
            new RelayCommand(
                () =>
                {
                    // Resyncs wall bottom offsets from the current under-walls floor without
                    // touching any floor flags.
                    SafeExecute.Execute(UpdateBottomOffsetFinishingWalls);
                });

        public ICommand UpdateBottomOffsetFinishingWallsValueCommand =>
            new RelayCommand<FloorTypeItem>(
                floorType =>
                {
                    SafeExecute.Execute(() =>
                    {
                        // Only the floor under walls feeds the walls, and only while the wall
                        // group is shown; in that case its new LevelOffset is copied into each
                        // wall entry's BottomOffset.
                        if (!WallGroupBoxVisible || !floorType.IsUnderWalls)
                            return;
                        foreach (WallTypeBaseItem wallType in WallTypeBaseItems)
                        {
                            wallType.BottomOffset = floorType.LevelOffset;
                        }
                    });
                });

        /// <summary>
        /// Removing a wall entry frees the bases it had selected, so they are handed back to the
        /// remaining entries before the pool is reconciled.
        /// </summary>
        public ICommand DeleteWallTypeBaseCommand =>
            new RelayCommand<WallTypeBaseItem>(
                wallType =>
                {
                    SafeExecute.Execute(() =>
                    {
                        // Selected, found bases are cloned before removal. A null
                        // BaseWallTypeNames yields null, which the property pattern below treats
                        // as nothing to hand back.
                        var removedSelectedBases = wallType.BaseWallTypeNames?
                            .Where(b => b.IsSelected && !b.IsNotFound)
                            .Select(x => x.Clone())
                            .ToList();

                        WallTypeBaseItems.Remove(wallType);

                        // Each remaining entry gets a clone of every freed base it lacks by
                        // DisplayName, inserted in name order; entries with a null list are
                        // skipped.
                        if (removedSelectedBases is { Count: > 0 } && WallTypeBaseItems.Count > 0)
                        {
                            foreach (WallTypeBaseItem newBaseItem in WallTypeBaseItems)
                            {
                                if (newBaseItem.BaseWallTypeNames is null)
                                    continue;

                                foreach (TypeNameItem removedBase in removedSelectedBases)
                                {
                                    if (newBaseItem.BaseWallTypeNames.Any(t => t.DisplayName == removedBase.DisplayName))
                                        continue;
                                    var cloned = removedBase.Clone();
                                    InsertBaseTypeSorted(newBaseItem.BaseWallTypeNames, cloned);
                                }
                            }
                        }

                        // Reconciling afterwards drops bases still selected elsewhere.
                        // Remove-button visibility and IsForAllTypeWallsVisible depend on the new
                        // count.
                        UpdateAvailableBaseWallTypeNames();
                        UpdateWallTypeRemoveButtons();
                        OnPropertyChanged(nameof(IsForAllTypeWallsVisible));
                    });
                });

        public ICommand AddFloorTypeParameterCopyRuleCommand =>
            new RelayCommand(
                () =>
                {
                    SafeExecute.Execute(() =>
                    {
                        // After adding, the availability flag is raised so a bound add control
                        // turns off once the list holds MaxParameterCopyRulesCount rules.
                        FloorTypeParameterCopyRules.Add(new ParameterCopyRule());
                        OnPropertyChanged(nameof(IsEnabledAddFloorTypeParameterCopyRule));
                    });
                });

        public ICommand AddCeilingTypeParameterCopyRuleCommand =>
            new RelayCommand(
                () =>
                {
                    SafeExecute.Execute(() =>
                    {
                        CeilingTypeParameterCopyRules.Add(new ParameterCopyRule());
                        OnPropertyChanged(nameof(IsEnabledAddCeilingTypeParameterCopyRule));
                    });
                });

        public ICommand AddWallTypeCommand =>
            new RelayCommand(
                () =>
                {
                    SafeExecute.Execute(() =>
                    {
                        // Requires at least one wall entry whose BaseWallTypeNames is not null.
                        // The new entry is offered clones of only the bases the last entry left
                        // unselected. It copies the last entry's offsets, top mode and height, and
                        // starts with IsValidBaseWallType false.
                        var lastWallType = WallTypeBaseItems.Last();
                        var allNotSelectedWallBases = lastWallType.BaseWallTypeNames
                            .Where(b => !b.IsSelected)
                            .Select(x => x.Clone())
                            .ToList();
                        var newWallType = new WallTypeBaseItem
                        {
                            BaseWallTypeNames = new System.Collections.ObjectModel.ObservableCollection<TypeNameItem>(allNotSelectedWallBases),
                            BottomOffset = lastWallType.BottomOffset,
                            IsBottomOffsetEnabled = lastWallType.IsBottomOffsetEnabled,
                            TopMode = lastWallType.TopMode,
                            TopOffset = lastWallType.TopOffset,
                            TotalHeight = lastWallType.TotalHeight,
                            LinkBaseTypeNameItem = Language.GetItem("t62"),
                            IsValidBaseWallType = false
                        };

                        // Добавляем первый слой в соответствии с последним
                        newWallType.AddLayer(lastWallType.AllParts.FirstOrDefault()?.FinishingWallTypeNames);

                        // The pool is not reconciled here. The offered list already excludes the
                        // last entry's selections, and after a reconcile it also excludes bases
                        // selected by other entries.
                        WallTypeBaseItems.Add(newWallType);
                        UpdateWallTypeRemoveButtons();
                        OnPropertyChanged(nameof(IsForAllTypeWallsVisible));
                    });
                });

        public ICommand AddWallTypeParameterCopyRuleCommand =>
            new RelayCommand(
                () =>
                {
                    SafeExecute.Execute(() =>
                    {
                        WallTypeParameterCopyRules.Add(new ParameterCopyRule());
                        OnPropertyChanged(nameof(IsEnabledAddWallTypeParameterCopyRule));
                    });
                });

        public ICommand AddBaseboardTypeParameterCopyRuleCommand =>
            new RelayCommand(
                () =>
                {
                    SafeExecute.Execute(() =>
                    {
                        BaseboardTypeParameterCopyRules.Add(new ParameterCopyRule());
                        OnPropertyChanged(nameof(IsEnabledAddBaseboardTypeParameterCopyRule));
                    });
                });

        public ICommand RemoveFloorTypeParameterCopyRuleCommand =>
            new RelayCommand<ParameterCopyRule>(
                rule =>
                {
                    SafeExecute.Execute(() =>
                    {
                        // Removing a rule can bring the count back under the limit, so
                        // availability is raised again.
                        FloorTypeParameterCopyRules.Remove(rule);
                        OnPropertyChanged(nameof(IsEnabledAddFloorTypeParameterCopyRule));
                    });
                });

        public ICommand RemoveCeilingTypeParameterCopyRuleCommand =>
            new RelayCommand<ParameterCopyRule>(
                rule =>
                {
                    SafeExecute.Execute(() =>
                    {
                        CeilingTypeParameterCopyRules.Remove(rule);
                        OnPropertyChanged(nameof(IsEnabledAddCeilingTypeParameterCopyRule));
                    });
                });

        public ICommand RemoveWallTypeParameterCopyRuleCommand =>
            new RelayCommand<ParameterCopyRule>(
                rule =>
                {
                    SafeExecute.Execute(() =>
                    {
                        WallTypeParameterCopyRules.Remove(rule);
                        OnPropertyChanged(nameof(IsEnabledAddWallTypeParameterCopyRule));
                    });
                });

        public ICommand RemoveBaseboardTypeParameterCopyRuleCommand =>
            new RelayCommand<ParameterCopyRule>(
                rule =>
                {
                    SafeExecute.Execute(() =>
                    {
                        BaseboardTypeParameterCopyRules.Remove(rule);
                        OnPropertyChanged(nameof(IsEnabledAddBaseboardTypeParameterCopyRule));
                    });
                });

        /// <summary>
        /// The command parameter is the rule collection to copy; can-execute also rejects any
        /// parameter that is not such a collection.
        /// </summary>
        public ICommand CopyParameterCopyRulesCommand =>
            new RelayCommand<System.Collections.ObjectModel.ObservableCollection<ParameterCopyRule>>(rules =>
                SafeExecute.Execute(() => ParameterCopyRulesClipboardHelper.Copy(rules)),
                p => p is System.Collections.ObjectModel.ObservableCollection<ParameterCopyRule> rules &&
                     ParameterCopyRulesClipboardHelper.CanCopy(rules));

        public ICommand PasteParameterCopyRulesCommand =>
            new RelayCommand<System.Collections.ObjectModel.ObservableCollection<ParameterCopyRule>>(rules =>
                    SafeExecute.Execute(() =>
                    {
                        // The target collection comes from the parameter and can be any of the
                        // four groups, so all four availability flags are raised. The helper
                        // receives the limit as well.
                        ParameterCopyRulesClipboardHelper.Paste(rules, MaxParameterCopyRulesCount);
                        OnPropertyChanged(nameof(IsEnabledAddFloorTypeParameterCopyRule));
                        OnPropertyChanged(nameof(IsEnabledAddCeilingTypeParameterCopyRule));
                        OnPropertyChanged(nameof(IsEnabledAddWallTypeParameterCopyRule));
                        OnPropertyChanged(nameof(IsEnabledAddBaseboardTypeParameterCopyRule));
                    }),
                p => p is System.Collections.ObjectModel.ObservableCollection<ParameterCopyRule> rules &&
                     ParameterCopyRulesClipboardHelper.CanPaste(rules, MaxParameterCopyRulesCount));

        /// <summary>
        /// Serves all four value-rule collections: the parameter names the target, and can-execute
        /// allows an add only while that collection holds fewer than MaxParameterValueRulesCount
        /// rules.
        /// </summary>
        public ICommand AddParameterValueRuleCommand =>
            new RelayCommand<System.Collections.ObjectModel.ObservableCollection<ParameterValueRule>>(
                rules =>
                    SafeExecute.Execute(() =>
                        rules.Add(new ParameterValueRule())),
                p => p is System.Collections.ObjectModel.ObservableCollection<ParameterValueRule> rules &&
                     rules.Count < MaxParameterValueRulesCount);

        public ICommand RemoveParameterValueRuleCommand =>
            new RelayCommand<ParameterValueRule>(
                rule =>
                {
                    SafeExecute.Execute(() =>
                    {
                        // The rule's owning collection is not known here, so removal is tried on
                        // all four; Remove returns false and changes nothing where the rule is
                        // absent.
                        FloorTypeParameterValueRules.Remove(rule);
                        CeilingTypeParameterValueRules.Remove(rule);
                        WallTypeParameterValueRules.Remove(rule);
                        BaseboardTypeParameterValueRules.Remove(rule);
                    });
                });

        public ICommand UpdatingWhenBaseWallTypeChangedCommand =>
            new RelayCommand(
                () =>
                {
                    SafeExecute.Execute(UpdatingWhenBaseWallTypeChanged);
                });

        #endregion

        /// <summary>
        /// Delegates to UpdateAvailableBaseWallTypeNames.
        /// </summary>
        public void UpdatingWhenBaseWallTypeChanged()
        {
            UpdateAvailableBaseWallTypeNames();
        }

        /// <summary>
        /// Обновление доступных для отделки стен типов основ
        /// </summary>
        public void UpdateAvailableBaseWallTypeNames()
        {
            // With no wall entries there is nothing to reconcile.
            if (WallTypeBaseItems == null || WallTypeBaseItems.Count == 0)
                return;

            // Builds the pool of known bases: for each DisplayName among the found bases of all
            // entries, the first item in entry order becomes the prototype for re-adding.
            var selectedBasesByName = WallTypeBaseItems
                .Where(w => w.BaseWallTypeNames != null)
                .SelectMany(w => w.BaseWallTypeNames)
                .Where(t => !t.IsNotFound)
                .GroupBy(t => t.DisplayName)
                .ToDictionary(g => g.Key, g => g.First());

            foreach (WallTypeBaseItem wallTypeBaseItem in WallTypeBaseItems)
            {
                if (wallTypeBaseItem.BaseWallTypeNames == null)
                    continue;

                // Обновляем доступные типы основ
                var selectedInOtherWalls = new System.Collections.Generic.HashSet<string>(WallTypeBaseItems
                    .Where(w => w != wallTypeBaseItem)
                    .SelectMany(w => w.SelectedBaseTypeNameItems.Where(t => !t.IsNotFound))
                    .Select(t => t.DisplayName));
                // An entry keeps its own selections, but it drops any unselected, found base that
                // another entry has selected. Items marked IsNotFound are never removed or added.
                var toRemove = wallTypeBaseItem.BaseWallTypeNames
                    .Where(item => !item.IsSelected &&
                                   !item.IsNotFound &&
                                   selectedInOtherWalls.Contains(item.DisplayName))
                    .ToList();
                foreach (TypeNameItem item in toRemove)
                {
                    wallTypeBaseItem.BaseWallTypeNames.Remove(item);
                }

                // Bases that no other entry has selected and that are missing here are re-added as
                // sorted clones. Example: with W1 {A selected, B} and W2 {B}, W2 has no A while W1
                // holds it. Once W1 deselects A, the next call gives W2 a clone of A, placed
                // before B.
                foreach (TypeNameItem prototype in selectedBasesByName.Values)
                {
                    if (selectedInOtherWalls.Contains(prototype.DisplayName))
                        continue;
                    if (wallTypeBaseItem.BaseWallTypeNames.Any(item => item.DisplayName == prototype.DisplayName))
                        continue;
                    var cloned = prototype.Clone();
                    InsertBaseTypeSorted(wallTypeBaseItem.BaseWallTypeNames, cloned);
                }
            }
        }

        /// <summary>Создает копию данного объекта</summary>
        /// <returns>Копия объекта</returns>
        public ConditionItem Clone()
        {
            // Properties are assigned through their setters, so the cloned RoomFilter is again
            // restricted to rooms and subscribed. Each collection is replaced by a new one holding
            // clones of the items, so the empty collections made by the constructor are discarded.
            var result = new ConditionItem
            {
                Name = Name,
                IsExpanded = IsExpanded,

                // ReSharper disable once PossibleNullReferenceException
                RoomFilter = RoomFilter.Clone(),
                BaseSelectionMode = BaseSelectionMode,

                FloorTypeItems = new System.Collections.ObjectModel.ObservableCollection<FloorTypeItem>(FloorTypeItems.Select(item => item.Clone())),
                FloorTypeParameterCopyRules = new System.Collections.ObjectModel.ObservableCollection<ParameterCopyRule>(
                    FloorTypeParameterCopyRules.Select(rule => rule.Clone())),
                FloorTypeParameterValueRules = new System.Collections.ObjectModel.ObservableCollection<ParameterValueRule>(
                    FloorTypeParameterValueRules.Select(rule => rule.Clone())),
                LeadIntoDoorType = LeadIntoDoorType,
                LeadIntoDoorValue = LeadIntoDoorValue,
                FloorGroupBoxVisible = FloorGroupBoxVisible,

                CeilingGroupBoxVisible = CeilingGroupBoxVisible,
                CeilingTypeItems = new System.Collections.ObjectModel.ObservableCollection<CeilingTypeItem>(CeilingTypeItems.Select(item => item.Clone())),
                CeilingTypeParameterCopyRules = new System.Collections.ObjectModel.ObservableCollection<ParameterCopyRule>(
                    CeilingTypeParameterCopyRules.Select(rule => rule.Clone())),
                CeilingTypeParameterValueRules = new System.Collections.ObjectModel.ObservableCollection<ParameterValueRule>(
                    CeilingTypeParameterValueRules.Select(rule => rule.Clone())),

                WallGroupBoxVisible = WallGroupBoxVisible,
                WallTypeBaseItems = new System.Collections.ObjectModel.ObservableCollection<WallTypeBaseItem>(WallTypeBaseItems.Select(item => item.Clone())),
                WallTypeParameterCopyRules = new System.Collections.ObjectModel.ObservableCollection<ParameterCopyRule>(
                    WallTypeParameterCopyRules.Select(rule => rule.Clone())),
                WallTypeParameterValueRules = new System.Collections.ObjectModel.ObservableCollection<ParameterValueRule>(
                    WallTypeParameterValueRules.Select(rule => rule.Clone())),

                // ReSharper disable once PossibleNullReferenceException
                SelectedBaseboard = SelectedBaseboard?.Clone(),
                BaseboardGroupBoxVisible = BaseboardGroupBoxVisible,
                BaseboardTypeParameterCopyRules = new System.Collections.ObjectModel.ObservableCollection<ParameterCopyRule>(
                    BaseboardTypeParameterCopyRules.Select(rule => rule.Clone())),
                BaseboardTypeParameterValueRules = new System.Collections.ObjectModel.ObservableCollection<ParameterValueRule>(
                    BaseboardTypeParameterValueRules.Select(rule => rule.Clone())),

                CanMoveUp = CanMoveUp,
                CanMoveDown = CanMoveDown
            };
            // Remove-button flags are not copied but recomputed from the cloned counts.
            result.UpdateFloorTypeRemoveButtons();
            result.UpdateCeilingTypeRemoveButtons();
            result.UpdateWallTypeRemoveButtons();
            return result;
        }

        #region IDropTarget

        /// <summary>
        /// Drop hints, drag enter and drag leave need no handling; only DragOver and Drop act.
        /// </summary>
        public void DropHint(IDropHintInfo dropHintInfo)
        {
        }

        public void DragEnter(IDropInfo dropInfo)
        {
        }

        /// <summary>
        /// Allows an insert-style move only when the dragged item belongs to the floor or ceiling
        /// list and is dropped back into that same list. For any other drag, no effects are set
        /// here.
        /// </summary>
        public void DragOver(IDropInfo dropInfo)
        {
            if (!CanMoveInList(dropInfo, FloorTypeItems) &&
                !CanMoveInList(dropInfo, CeilingTypeItems))
                return;

            dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
            dropInfo.Effects = DragDropEffects.Move;
        }

        public void DragLeave(IDropInfo dropInfo)
        {
        }

        public void Drop(IDropInfo dropInfo)
        {
            // Both calls run, but CanMoveInList lets at most one of them act, because the target
            // collection can be only one of the two instances.
            SafeExecute.Execute(() =>
            {
                MoveInList(dropInfo, FloorTypeItems);
                MoveInList(dropInfo, CeilingTypeItems);
            });
        }

        #endregion

        /// <summary>
        /// Обновление видимости кнопки удаления типа пола
        /// </summary>
        public void UpdateFloorTypeRemoveButtons()
        {
            // Delete buttons show only while more than one entry exists, so removal is offered
            // only when at least one entry would remain.
            IsRemoveFloorTypeButtonVisible = FloorTypeItems.Count > 1;
        }

        /// <summary>
        /// Обновление видимости кнопки удаления типа потолка
        /// </summary>
        public void UpdateCeilingTypeRemoveButtons()
        {
            // Same rule for ceiling entries.
            IsRemoveCeilingTypeButtonVisible = CeilingTypeItems.Count > 1;
        }

        /// <summary>
        /// Обновление видимости кнопки удаления типа стены
        /// </summary>
        public void UpdateWallTypeRemoveButtons()
        {
            // Same rule for wall entries.
            IsRemoveWallTypeButtonVisible = WallTypeBaseItems.Count > 1;
        }

        /// <summary>
        /// Обновление состояния элемента "Отметка низа" основ отделки стен с учетом типа пола, который должен быть под стенами
        /// </summary>
        public void UpdateBottomOffsetFinishingWalls()
        {
            // The under-walls floor is looked up only when both the wall and floor groups are
            // visible; otherwise it counts as absent.
            FloorTypeItem floorTypeUnderWalls = WallGroupBoxVisible && FloorGroupBoxVisible
                ? FloorTypeItems.FirstOrDefault(ft => ft.IsUnderWalls)
                : null;
            foreach (WallTypeBaseItem wallTypeBaseItem in WallTypeBaseItems)
            {
                // With such a floor, each wall's bottom offset is locked and set to the floor's
                // LevelOffset. Without one, it becomes editable again and keeps its last value.
                wallTypeBaseItem.IsBottomOffsetEnabled = floorTypeUnderWalls == null;
                if (floorTypeUnderWalls != null)
                    wallTypeBaseItem.BottomOffset = floorTypeUnderWalls.LevelOffset;
            }
        }

        public System.Collections.Generic.List<FloorTypeItem> GetFloorTypeItemsUnderWalls()
        {
            // The first floor flagged under walls is the reference. With none flagged, the result
            // is empty.
            var floorTypeUnderWalls = FloorTypeItems.FirstOrDefault(ft => ft.IsUnderWalls);
            if (floorTypeUnderWalls == null)
                return new System.Collections.Generic.List<FloorTypeItem>();
            // Keeps the flagged floor and every floor whose LevelOffset is not above it, in list
            // order: offsets [0, 20 (flagged), 50] give the first two entries.
            return FloorTypeItems.Where(ft => ft.IsUnderWalls || ft.LevelOffset <= floorTypeUnderWalls.LevelOffset).ToList();
        }

        public System.Collections.Generic.List<FloorTypeItem> GetFloorTypeItemsAboveWalls()
        {
            var floorTypeItemsUnderWalls = GetFloorTypeItemsUnderWalls();
            // The complement of GetFloorTypeItemsUnderWalls in list order. In the example above it
            // is the 50 entry, and with no flagged floor it is every entry.
            return FloorTypeItems.Where(ft => !floorTypeItemsUnderWalls.Contains(ft)).ToList();
        }

        /// <summary>
        /// Inserts before the first item whose DisplayName is not less than the new one, comparing
        /// ordinally and ignoring case, so a sorted list stays sorted. ["Alpha", "Gamma"] plus
        /// "beta" gives ["Alpha", "beta", "Gamma"]. A new item with an equal name goes before the
        /// existing one, and null arguments are ignored.
        /// </summary>
        private static void InsertBaseTypeSorted(System.Collections.ObjectModel.ObservableCollection<TypeNameItem> collection, TypeNameItem newItem)
        {
            if (collection == null || newItem == null)
                return;
            var insertIndex = 0;
            while (insertIndex < collection.Count &&
                   string.Compare(collection[insertIndex].DisplayName, newItem.DisplayName, StringComparison.OrdinalIgnoreCase) < 0)
            {
                insertIndex++;
            }

            collection.Insert(insertIndex, newItem);
        }

        private static bool CanMoveInList<T>(IDropInfo dropInfo, System.Collections.ObjectModel.ObservableCollection<T> items)
        {
            // True only when the dragged data is a T, the drop targets this exact collection
            // instance and the item is already in it, so drag and drop can only reorder a list.
            return dropInfo.Data is T data && ReferenceEquals(dropInfo.TargetCollection, items) && items.Contains(data);
        }

        private static void MoveInList<T>(IDropInfo dropInfo, System.Collections.ObjectModel.ObservableCollection<T> items)
        {
            if (!CanMoveInList(dropInfo, items))
                return;
            var sourceIndex = items.IndexOf((T)dropInfo.Data);
            // InsertIndex counts gaps before the item is taken out, so a move downward subtracts
            // one. In [A, B, C, D], dragging A to gap 3 gives target 2 and [B, C, A, D], while
            // dragging D to gap 1 gives [A, D, B, C]. Dropping B at gap 1 or 2 leaves the list
            // unchanged.
            var targetIndex = dropInfo.InsertIndex > sourceIndex ? dropInfo.InsertIndex - 1 : dropInfo.InsertIndex;
            if (targetIndex != sourceIndex)
                items.Move(sourceIndex, targetIndex);
        }

        private void RoomFilterOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Any change inside the room filter, whatever the property, raises AutoName.
            OnPropertyChanged(nameof(AutoName));
        }
    }
}
