/*
 * Holds one user-editable rule set for making floors from rooms: a room filter, a floor type name,
 * a level offset, door-opening lead-in settings and parameter copy rules. Each setter skips equal
 * values and raises PropertyChanged, so listeners react only to real changes. The constructor
 * fills the floor type list from the document before any property is assigned, so FloorType can be
 * checked against it. IsValid is derived state, kept out of XML serialization, and recomputed only
 * when FloorType changes.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Xml.Serialization;
using Autodesk.Revit.DB;
using RenbeRia.Enums;
using RenbeRia.Models;
using RenbeRia.Utils;
using ModPlusAPI;
using ModPlusAPI.Mvvm;

namespace mprFloorByRoom
{
    /// <summary>
    /// Конфигурация для создания полов по помещениям
    /// </summary>
    public class Configuration : ObservableObject
    {
        private bool _isChecked = true;
        private ElementApplyFilter _roomFilter;
        private string _floorType;
        private int _levelOffset;
        private LeadIntoDoorType _leadIntoDoorType;
        private int _leadIntoDoorValue = 10;

        /// <summary>
        /// Инициализация нового экземпляра класса <see cref="Configuration"/>
        /// </summary>
        public Configuration()
        {
            RoomFilter = new ElementApplyFilter();
            FloorTypes = new ObservableCollection<string>();
            ParameterCopyRules = new ObservableCollection<ParameterCopyRule>();
            // This must run before FloorType is set, because the FloorType setter accepts only
            // names already in FloorTypes; with an empty list every name would become an empty
            // string.
            FillFloorTypes();
        }

        /// <summary>
        /// Обработка корректная
        /// </summary>
        [XmlIgnore]
        public bool IsValid { get; private set; }

        /// <summary>
        /// Обработка активна
        /// </summary>
        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                if (_isChecked == value)
                    return;
                _isChecked = value;
                OnPropertyChanged(nameof(IsChecked));
            }
        }

        /// <summary>
        /// Фильтр помещений
        /// </summary>
        public ElementApplyFilter RoomFilter
        {
            get => _roomFilter;
            set
            {
                if (Equals(value, _roomFilter))
                    return;
                _roomFilter = value;

                #region Категории для фильтра

                // Whatever categories and combine mode the incoming filter carries, it is narrowed
                // to the rooms category alone and combined with And.
                _roomFilter.Categories.Clear();
                _roomFilter.Categories.Add(
                    new RevitBuiltInCategory(BuiltInCategory.OST_Rooms));

                #endregion

                _roomFilter.AndOr = AndOr.And;
                OnPropertyChanged(nameof(RoomFilter));
            }
        }

        /// <summary>
        /// Тип пола для создания
        /// </summary>
        public string FloorType
        {
            get => _floorType;
            set
            {
                if (_floorType == value)
                    return;
                // A name that no floor type in the current document carries is stored as an empty
                // string, which leaves IsValid false.
                _floorType = FloorTypes.Contains(value) ? value : string.Empty;
                OnPropertyChanged(nameof(FloorType));
                // IsValid follows only this setter, so a configuration whose FloorType was never
                // assigned keeps IsValid false.
                CheckIsValid();
            }
        }

        /// <summary>
        /// Список доступных типов пола
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<string> FloorTypes { get; }

        /// <summary>
        /// Смещение от уровня помещения
        /// </summary>
        public int LevelOffset
        {
            get => _levelOffset;
            set
            {
                if (_levelOffset == value)
                    return;
                _levelOffset = value;
                OnPropertyChanged(nameof(LevelOffset));
            }
        }

        /// <summary>
        /// Тип заведения границы в дверной проём
        /// </summary>
        public LeadIntoDoorType LeadIntoDoorType
        {
            get => _leadIntoDoorType;
            set
            {
                if (_leadIntoDoorType == value)
                    return;
                _leadIntoDoorType = value;
                OnPropertyChanged(nameof(LeadIntoDoorType));
                // The dependent IsEnabledLeadIntoDoorValue is announced too, so the value field is
                // enabled only while the type is Value.
                OnPropertyChanged(nameof(IsEnabledLeadIntoDoorValue));
            }
        }

        /// <summary>
        /// Значение заведения границы в дверной проём
        /// </summary>
        public int LeadIntoDoorValue
        {
            get => _leadIntoDoorValue;
            set
            {
                if (_leadIntoDoorValue == value)
                    return;
                _leadIntoDoorValue = value;
                OnPropertyChanged(nameof(LeadIntoDoorValue));
            }
        }

        /// <summary>
        /// Доступно ли изменение значения заведения границы
        /// </summary>
        public bool IsEnabledLeadIntoDoorValue => LeadIntoDoorType == LeadIntoDoorType.Value;

        /// <summary>
        /// Правила копирования значений параметров
        /// </summary>
        public ObservableCollection<ParameterCopyRule> ParameterCopyRules { get; set; }

        /// <summary>
        /// Команда добавления правила копирования параметра
        /// </summary>
        public ICommand AddParameterCopyRuleCommand
        {
            get
            {
                // A new command object is built on every read of this property.
                return new RelayCommand(() =>
                {
                    SafeExecute.Execute(() => { ParameterCopyRules.Add(new ParameterCopyRule()); });
                });
            }
        }

        /// <summary>
        /// Команда удаляения правила копирования параметра
        /// </summary>
        public ICommand RemoveParameterCopyRuleCommand
        {
            get
            {
                return new RelayCommand<ParameterCopyRule>(rule =>
                {
                    SafeExecute.Execute(() => { ParameterCopyRules.Remove(rule); });
                });
            }
        }

        /// <summary>
        /// Заполнить список типов полов
        /// </summary>
        public void FillFloorTypes()
        {
            // Returns early when the list is already filled, so a second call adds no duplicates.
            if (FloorTypes.Any())
                return;
            // GetFloorTypes caches its result in a static field, so every configuration in one run
            // shares the same list of types.
            foreach (var floorType in Context.GetFloorTypes())
            {
                FloorTypes.Add(floorType.Name);
            }
        }

        private void CheckIsValid()
        {
            // Both null and empty count as invalid.
            IsValid = !string.IsNullOrEmpty(FloorType);
            OnPropertyChanged(nameof(IsValid));
        }
    }
}
