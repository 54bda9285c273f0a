/*
 * Holds one processing configuration as a bindable model. It stores a name, the finishing options
 * and the baseboard offset origin. It also holds a list of conditions and four lists of parameter
 * copy rules, one each for floor, wall, baseboard and ceiling. Setters store a value and raise
 * change notifications only when the value differs, and changing the offset origin also refreshes
 * the computed texts that depend on it. Commands add or remove copy rules, then call
 * UpdateCopyRulesRemoveButtons and refresh the matching add-enabled flag, so the flags on the
 * rules and on the model follow each list's size. Clone builds a copy with cloned list items and
 * reruns the same flag update on it.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Input;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using renreRa.Enums;

namespace renreRa.Models
{
    /// <summary>
    /// Настройки
    /// </summary>
    public class ConfigurationItem : ObservableObject
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _name;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _floorDataTransferGroupBoxVisible;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _ceilingDataTransferGroupBoxVisible;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _wallDataTransferGroupBoxVisible;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _baseboardDataTransferGroupBoxVisible;

        /// <summary>
        /// Attaching to the base and joining walls start enabled, and joins start as butt. The
        /// other options start at their type's default, which is false or the enum's zero value.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _attachingFinishingToBase = true;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _joinFinishingWalls = true;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private WallJoinsType _wallJoinsType = WallJoinsType.Butt;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private MainRoom _mainRoomDeterminate;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _cutDoorSolids;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _shouldProcessFrenchWindows;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _removeCreatedFinishingElements;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private BottomOffsetOrigin _bottomOffsetOrigin;
        /// <summary>
        /// The popup state is UI-only. Its property is XmlIgnore and Clone does not copy it, so a
        /// clone starts with the popup closed (false).
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _isPopupAddiAdvancedSettingsOpen;

        /// <summary>
        /// Инициализирует экземпляр класса параметров-настроек для обработки
        /// </summary>
        public ConfigurationItem()
        {
            // All five collections are created here, so none is null right after construction.
            // Clone later replaces them through their private setters with lists of cloned items.
            Conditions = new ObservableCollection<ConditionItem>();
            FloorDataTransferParameterCopyRules = new ObservableCollection<ParameterCopyRule>();
            WallDataTransferParameterCopyRules = new ObservableCollection<ParameterCopyRule>();
            BaseboardDataTransferParameterCopyRules = new ObservableCollection<ParameterCopyRule>();
            CeilingDataTransferParameterCopyRules = new ObservableCollection<ParameterCopyRule>();
        }

        /// <summary>
        /// Наименование
        /// </summary>
        public string Name
        {
            get => _name;
            set
            {
                // Returns before notifying when the name is unchanged. Every other setter in this
                // class uses the same early return, except IsPopupAddiAdvancedSettingsOpen.
                if (_name == value) return;
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        /// <summary>
        /// Видимость GroupBox-а с переносом значений в пол
        /// </summary>
        public bool FloorDataTransferGroupBoxVisible
        {
            get => _floorDataTransferGroupBoxVisible;
            set
            {
                if (value == _floorDataTransferGroupBoxVisible)
                    return;
                _floorDataTransferGroupBoxVisible = value;
                OnPropertyChanged(nameof(FloorDataTransferGroupBoxVisible));
            }
        }

        /// <summary>
        /// Видимость GroupBox-а с переносом значений в потолок
        /// </summary>
        public bool CeilingDataTransferGroupBoxVisible
        {
            get => _ceilingDataTransferGroupBoxVisible;
            set
            {
                if (value == _ceilingDataTransferGroupBoxVisible)
                    return;
                _ceilingDataTransferGroupBoxVisible = value;
                OnPropertyChanged(nameof(CeilingDataTransferGroupBoxVisible));
            }
        }

        /// <summary>
        /// Видимость GroupBox-а с переносом значений в стены
        /// </summary>
        public bool WallDataTransferGroupBoxVisible
        {
            get => _wallDataTransferGroupBoxVisible;
            set
            {
                if (value == _wallDataTransferGroupBoxVisible)
                    return;
                _wallDataTransferGroupBoxVisible = value;
                OnPropertyChanged(nameof(WallDataTransferGroupBoxVisible));
            }
        }

        /// <summary>
        /// Видимость GroupBox-а с переносом значений в плинтус
        /// </summary>
        public bool BaseboardDataTransferGroupBoxVisible
        {
            get => _baseboardDataTransferGroupBoxVisible;
            set
            {
                if (value == _baseboardDataTransferGroupBoxVisible)
                    return;
                _baseboardDataTransferGroupBoxVisible = value;
                OnPropertyChanged(nameof(BaseboardDataTransferGroupBoxVisible));
            }
        }

        /// <summary>
        /// Способ определения главного помещения
        /// </summary>
        public MainRoom MainRoomDeterminate
        {
            get => _mainRoomDeterminate;
            set
            {
                // Assigning the same enum value again raises no notification.
                if (_mainRoomDeterminate == value) return;
                _mainRoomDeterminate = value;
                OnPropertyChanged(nameof(MainRoomDeterminate));
            }
        }

        /// <summary>
        /// Разбивать дверные солиды и использовать их для вырезания отделки, относящейся к внутреннему помещению, для которого размещен элемент
        /// </summary>
        public bool CutDoorSolids
        {
            get => _cutDoorSolids;
            set
            {
                if (_cutDoorSolids == value) return;
                _cutDoorSolids = value;
                OnPropertyChanged(nameof(CutDoorSolids));
            }
        }

        /// <summary>
        /// Обрабатывать французские окна
        /// </summary>
        public bool ShouldProcessFrenchWindows
        {
            get => _shouldProcessFrenchWindows;
            set
            {
                if (value == _shouldProcessFrenchWindows)
                    return;
                _shouldProcessFrenchWindows = value;
                OnPropertyChanged(nameof(ShouldProcessFrenchWindows));
            }
        }

        /// <summary>
        /// Привязать отделочные стены к основанию
        /// </summary>
        public bool AttachingFinishingToBase
        {
            get => _attachingFinishingToBase;
            set
            {
                if (value == _attachingFinishingToBase)
                    return;
                _attachingFinishingToBase = value;
                OnPropertyChanged(nameof(AttachingFinishingToBase));
            }
        }

        /// <summary>
        /// Соединять стены
        /// </summary>
        public bool JoinFinishingWalls
        {
            get => _joinFinishingWalls;
            set
            {
                if (value == _joinFinishingWalls)
                    return;
                _joinFinishingWalls = value;
                OnPropertyChanged(nameof(JoinFinishingWalls));
            }
        }

        /// <summary>
        /// Тип соединения
        /// </summary>
        public WallJoinsType WallJoinsType
        {
            get => _wallJoinsType;
            set
            {
                if (value == _wallJoinsType)
                    return;
                _wallJoinsType = value;
                OnPropertyChanged(nameof(WallJoinsType));
            }
        }

        /// <summary>
        /// Удалять ранее созданные отделочные элементы
        /// </summary>
        public bool RemoveCreatedFinishingElements
        {
            get => _removeCreatedFinishingElements;
            set
            {
                if (value == _removeCreatedFinishingElements)
                    return;
                _removeCreatedFinishingElements = value;
                OnPropertyChanged(nameof(RemoveCreatedFinishingElements));
            }
        }

        /// <summary>
        /// Точка отсчета смещения для плинтуса от основания
        /// </summary>
        public BottomOffsetOrigin BottomOffsetOrigin
        {
            get => _bottomOffsetOrigin;
            set
            {
                // An unchanged value returns before any notification, so the dependent properties
                // refresh only when the origin actually switches.
                if (value == _bottomOffsetOrigin)
                    return;
                _bottomOffsetOrigin = value;
                OnPropertyChanged(nameof(BottomOffsetOrigin));
                // IsBottomOffsetRoomLevel and the three texts below are computed from
                // BottomOffsetOrigin and have no setter of their own. Bindings learn of their
                // change only from these calls, so any new property derived from the origin needs
                // its own call here.
                OnPropertyChanged(nameof(IsBottomOffsetRoomLevel));
                OnPropertyChanged(nameof(BottomOffsetCaption));
                OnPropertyChanged(nameof(WarningMessageCreateBaseboard));
                OnPropertyChanged(nameof(TooltipTextBottomOffset));
            }
        }

        /// <summary>
        /// Признак того, что точка отсчета смещения для плинтуса --- уровень помещения
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool IsBottomOffsetRoomLevel => BottomOffsetOrigin == BottomOffsetOrigin.RoomLevel;

        /// <summary>
        /// Некоторые текста, зависящие от выбранного способа определения смещения для плинтуса
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string BottomOffsetCaption => IsBottomOffsetRoomLevel ? Language.GetItem("t4") : Language.GetItem("t85");

        /// <summary>
        /// Like BottomOffsetCaption, this picks one of two localized texts by key: the first when
        /// the origin is RoomLevel, the second otherwise.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string WarningMessageCreateBaseboard => IsBottomOffsetRoomLevel ? Language.GetItem("msg20") : Language.GetItem("msg32");

        /// <summary>
        /// The tooltip text is chosen the same way, from two keys switched by
        /// IsBottomOffsetRoomLevel.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string TooltipTextBottomOffset => IsBottomOffsetRoomLevel ? Language.GetItem("t87") : Language.GetItem("t29");

        /// <summary>
        /// Clone deep-copies the conditions through ConditionItem.Clone. No other member of this
        /// class reads or changes them.
        /// </summary>
        public ObservableCollection<ConditionItem> Conditions { get; private set; }

        /// <summary>
        /// Each of the four rule lists drives two things: its IsEnabledAdd...Parameter flag and the
        /// per-rule remove-button flag set in UpdateCopyRulesRemoveButtons.
        /// </summary>
        public ObservableCollection<ParameterCopyRule> FloorDataTransferParameterCopyRules { get; private set; }

        public ObservableCollection<ParameterCopyRule> WallDataTransferParameterCopyRules { get; private set; }

        public ObservableCollection<ParameterCopyRule> BaseboardDataTransferParameterCopyRules { get; private set; }

        public ObservableCollection<ParameterCopyRule> CeilingDataTransferParameterCopyRules { get; private set; }

        /// <summary>
        /// Признак того, что открыт popup с дополнительными настройками
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool IsPopupAddiAdvancedSettingsOpen
        {
            get => _isPopupAddiAdvancedSettingsOpen;
            set
            {
                // This setter has no equality check, so every assignment raises the notification
                // even when the value is the same.
                _isPopupAddiAdvancedSettingsOpen = value;
                OnPropertyChanged(nameof(IsPopupAddiAdvancedSettingsOpen));
            }
        }

        /// <summary>
        /// True while the floor list holds fewer than three rules. With two rules, Count 2 &lt; 3
        /// gives true; after one more add, Count 3 gives false. Because the value is computed,
        /// bindings see the change only through the OnPropertyChanged calls in the floor add and
        /// remove commands.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool IsEnabledAddFloorDataTransferParameter => FloorDataTransferParameterCopyRules.Count < 3;

        /// <summary>
        /// Applies the same three-rule limit to the wall list. It is refreshed by the wall add and
        /// remove commands.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool IsEnabledAddWallDataTransferParameter => WallDataTransferParameterCopyRules.Count < 3;

        /// <summary>
        /// Applies the same three-rule limit to the baseboard list.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool IsEnabledAddBaseboardDataTransferParameter => BaseboardDataTransferParameterCopyRules.Count < 3;

        /// <summary>
        /// Applies the same three-rule limit to the ceiling list.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool IsEnabledAddCeilingDataTransferParameter => CeilingDataTransferParameterCopyRules.Count < 3;

        /// <summary>
        /// Команда открытия popup с дополнительными настройками
        /// </summary>
        public ICommand PopupAddiAdvancedSettingsCommand => new RelayCommand(() => SafeExecute.Execute(() =>
        {
            // Each read of the command property builds a new RelayCommand. The action flips the
            // popup flag, so invoking it twice closes the popup again.
            IsPopupAddiAdvancedSettingsOpen = !IsPopupAddiAdvancedSettingsOpen;
        }));

        public ICommand AddFloorDataTransferParameterCopyRuleCommand => new RelayCommand(() => SafeExecute.Execute(() =>
        {
            // Adds a blank rule, then recomputes remove-button visibility across all four lists
            // and refreshes the floor add flag. For example, going from one rule to two makes both
            // floor rules removable.
            FloorDataTransferParameterCopyRules.Add(new ParameterCopyRule());
            UpdateCopyRulesRemoveButtons();
            OnPropertyChanged(nameof(IsEnabledAddFloorDataTransferParameter));
        }));

        public ICommand AddWallDataTransferParameterCopyRuleCommand => new RelayCommand(() => SafeExecute.Execute(() =>
        {
            // Follows the same steps for the wall list, refreshing the wall add flag.
            WallDataTransferParameterCopyRules.Add(new ParameterCopyRule());
            UpdateCopyRulesRemoveButtons();
            OnPropertyChanged(nameof(IsEnabledAddWallDataTransferParameter));
        }));

        public ICommand AddBaseboardDataTransferParameterCopyRuleCommand => new RelayCommand(() => SafeExecute.Execute(() =>
        {
            // Follows the same steps for the baseboard list, refreshing the baseboard add flag.
            BaseboardDataTransferParameterCopyRules.Add(new ParameterCopyRule());
            UpdateCopyRulesRemoveButtons();
            OnPropertyChanged(nameof(IsEnabledAddBaseboardDataTransferParameter));
        }));

        public ICommand AddCeilingDataTransferParameterCopyRuleCommand => new RelayCommand(() => SafeExecute.Execute(() =>
        {
            // Follows the same steps for the ceiling list, refreshing the ceiling add flag.
            CeilingDataTransferParameterCopyRules.Add(new ParameterCopyRule());
            UpdateCopyRulesRemoveButtons();
            OnPropertyChanged(nameof(IsEnabledAddCeilingDataTransferParameter));
        }));

        public ICommand RemoveFloorDataTransferParameterCopyRuleCommand => new RelayCommand<ParameterCopyRule>(rule => SafeExecute.Execute(() =>
        {
            // Removes the rule passed as the command parameter. If that rule is not in the floor
            // list, Remove returns false and the list is unchanged, but the flags are still
            // recomputed. For example, removing one of two rules leaves Count 1, which hides the
            // last rule's remove button.
            FloorDataTransferParameterCopyRules.Remove(rule);
            UpdateCopyRulesRemoveButtons();
            OnPropertyChanged(nameof(IsEnabledAddFloorDataTransferParameter));
        }));

        public ICommand RemoveWallDataTransferParameterCopyRuleCommand => new RelayCommand<ParameterCopyRule>(rule => SafeExecute.Execute(() =>
        {
            // Follows the same steps for the wall list.
            WallDataTransferParameterCopyRules.Remove(rule);
            UpdateCopyRulesRemoveButtons();
            OnPropertyChanged(nameof(IsEnabledAddWallDataTransferParameter));
        }));

        public ICommand RemoveBaseboardDataTransferParameterCopyRuleCommand => new RelayCommand<ParameterCopyRule>(rule => SafeExecute.Execute(() =>
        {
            // Follows the same steps for the baseboard list.
            BaseboardDataTransferParameterCopyRules.Remove(rule);
            UpdateCopyRulesRemoveButtons();
            OnPropertyChanged(nameof(IsEnabledAddBaseboardDataTransferParameter));
        }));

        public ICommand RemoveCeilingDataTransferParameterCopyRuleCommand => new RelayCommand<ParameterCopyRule>(rule => SafeExecute.Execute(() =>
        {
            // Follows the same steps for the ceiling list.
            CeilingDataTransferParameterCopyRules.Remove(rule);
            UpdateCopyRulesRemoveButtons();
            OnPropertyChanged(nameof(IsEnabledAddCeilingDataTransferParameter));
        }));

        /// <summary>
        /// Создает копию текущего объекта
        /// </summary>
        /// <returns></returns>
        public ConfigurationItem Clone()
        {
            // The object initializer goes through the public setters, so each value that differs
            // from the defaults raises notifications on the new object. Each list is rebuilt from
            // a Clone of every item, so edits to the copy's items do not reach this object's
            // items.
            var result = new ConfigurationItem
            {
                Name = Name,
                Conditions = new ObservableCollection<ConditionItem>(Conditions.Select(c => c.Clone())),
                FloorDataTransferParameterCopyRules = new ObservableCollection<ParameterCopyRule>(FloorDataTransferParameterCopyRules.Select(r => r.Clone())),
                WallDataTransferParameterCopyRules = new ObservableCollection<ParameterCopyRule>(WallDataTransferParameterCopyRules.Select(r => r.Clone())),
                BaseboardDataTransferParameterCopyRules = new ObservableCollection<ParameterCopyRule>(BaseboardDataTransferParameterCopyRules.Select(r => r.Clone())),
                CeilingDataTransferParameterCopyRules = new ObservableCollection<ParameterCopyRule>(CeilingDataTransferParameterCopyRules.Select(r => r.Clone())),
                MainRoomDeterminate = MainRoomDeterminate,
                CutDoorSolids = CutDoorSolids,
                ShouldProcessFrenchWindows = ShouldProcessFrenchWindows,
                AttachingFinishingToBase = AttachingFinishingToBase,
                JoinFinishingWalls = JoinFinishingWalls,
                WallJoinsType = WallJoinsType,
                RemoveCreatedFinishingElements = RemoveCreatedFinishingElements,
                FloorDataTransferGroupBoxVisible = FloorDataTransferGroupBoxVisible,
                WallDataTransferGroupBoxVisible = WallDataTransferGroupBoxVisible,
                BaseboardDataTransferGroupBoxVisible = BaseboardDataTransferGroupBoxVisible,
                CeilingDataTransferGroupBoxVisible = CeilingDataTransferGroupBoxVisible,
                BottomOffsetOrigin = BottomOffsetOrigin
            };
            // Sets the copied rules' remove-button flags from the copied list sizes, independent
            // of what ParameterCopyRule.Clone carries over.
            result.UpdateCopyRulesRemoveButtons();
            return result;
        }

        /// <summary>
        /// Recomputes, for every rule in each of the four lists, whether its remove button shows.
        /// The flag is true only when that list has more than one rule, so a single remaining rule
        /// cannot be removed through that button. Each list writes only its own flag on its rules,
        /// and an empty list is simply skipped.
        /// </summary>
        public void UpdateCopyRulesRemoveButtons()
        {
            foreach (var rule in FloorDataTransferParameterCopyRules)
            {
                // The loop does not modify the list, so every floor rule gets the same value. For
                // example, Count 1 gives false, and Count 2 or 3 gives true.
                rule.IsRemoveFloorCopyRulesButtonVisible = FloorDataTransferParameterCopyRules.Count > 1;
            }

            foreach (var rule in WallDataTransferParameterCopyRules)
            {
                rule.IsRemoveWallCopyRulesButtonVisible = WallDataTransferParameterCopyRules.Count > 1;
            }

            foreach (var rule in BaseboardDataTransferParameterCopyRules)
            {
                rule.IsRemoveBaseboardCopyRulesButtonVisible = BaseboardDataTransferParameterCopyRules.Count > 1;
            }

            foreach (var rule in CeilingDataTransferParameterCopyRules)
            {
                rule.IsRemoveCeilingCopyRulesButtonVisible = CeilingDataTransferParameterCopyRules.Count > 1;
            }
        }
    }
}
