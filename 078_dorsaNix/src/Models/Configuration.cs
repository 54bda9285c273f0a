/*
 * Groups one named set of settings: general and numbering settings, a parameter map, and
 * collections of room matrices, flat type tables, typical floor tables and condition tables. For
 * the first three collections one item is marked current. The Current properties are XML-ignored,
 * and their setters mirror the choice into each item's IsCurrent flag, which Initialization reads
 * back. Initialization has to run once the collections are filled, so each of those three has at
 * least one item and a selection. Clone deep-copies every part and re-selects the current items by
 * name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Xml.Serialization;
using ModPlusAPI;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Mvvm;

namespace dorsaNix.Models
{
    /// <summary> Контейнер для хранения диалоговых настроек </summary>
    public class Configuration : ObservableObject, ICloneable<Configuration>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _name;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private RoomMatrix _currentRoomMatrix;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private FlatTypeTable _currentFlatTypeTable;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private TypicalFloorTable _currentTypicalFloorTable;

        /// <summary> Имя набора </summary>
        public string Name
        {
            get => _name;
            set
            {
                if (_name == value)
                    return;
                _name = value;
                OnPropertyChanged();
            }
        }

        /// <summary> Идентификатор </summary>
        public Guid Id { get; set; }

        /// <summary> Общие настройки </summary>
        public Settings Settings { get; set; }

        /// <summary> Матрицы помещений </summary>
        public ObservableCollection<RoomMatrix> RoomMatrices { get; set; }

        /// <summary> Таблицы типов квартир </summary>
        public ObservableCollection<FlatTypeTable> FlatTypeTables { get; set; }

        /// <summary> Таблицы типовых этажей </summary>
        public ObservableCollection<TypicalFloorTable> TypicalFloorTables { get; set; }

        /// <summary> Сводная таблица параметров для выбранной спецификации </summary>
        public List<ParameterMapEntryDto> DefaultParametersMap { get; set; }

        /// <summary> Настройки нумерации </summary>
        public NumberingSettings NumberingSettings { get; set; }

        /// <summary> Таблицы условий расчета округленных площадей </summary>
        public ObservableCollection<ConditionTable> ConditionTables { get; set; }

        /// <summary> Текущая матрица помещений </summary>
        [XmlIgnore]
        public RoomMatrix CurrentRoomMatrix
        {
            // When nothing has been selected, the getter returns a new empty matrix on each call
            // instead of null. That instance is not stored.
            get => _currentRoomMatrix ?? new RoomMatrix();
            set
            {
                if (_currentRoomMatrix == value)
                    return;
                _currentRoomMatrix = value;
                OnPropertyChanged();
                // Every matrix is cleared before the new one is flagged, so at most one item in
                // RoomMatrices has IsCurrent set after this setter runs.
                foreach (var roomMatrix in RoomMatrices)
                {
                    roomMatrix.IsCurrent = false;
                }

                value.IsCurrent = true;
            }
        }

        /// <summary> Выбранная таблица типов квартир </summary>
        [XmlIgnore]
        public FlatTypeTable CurrentFlatTypeTable
        {
            // Same fallback as CurrentRoomMatrix: a fresh empty table on each call until one is
            // set.
            get => _currentFlatTypeTable ?? new FlatTypeTable();
            set
            {
                if (_currentFlatTypeTable == value)
                    return;
                _currentFlatTypeTable = value;
                OnPropertyChanged();
                // Keeps IsCurrent set on at most one item in FlatTypeTables.
                foreach (var flatTypeTable in FlatTypeTables)
                {
                    flatTypeTable.IsCurrent = false;
                }

                value.IsCurrent = true;
            }
        }

        /// <summary> Выбранная таблица типовых этажей </summary>
        [XmlIgnore]
        public TypicalFloorTable CurrentTypicalFloorTable
        {
            get => _currentTypicalFloorTable ?? new TypicalFloorTable();
            set
            {
                if (_currentTypicalFloorTable == value)
                    return;
                _currentTypicalFloorTable = value;
                OnPropertyChanged();
                // Keeps IsCurrent set on at most one item in TypicalFloorTables.
                foreach (var typicalFloorTable in TypicalFloorTables)
                {
                    typicalFloorTable.IsCurrent = false;
                }

                value.IsCurrent = true;
            }
        }

        /// <summary> The initialization </summary>
        public void Initialization()
        {
            // Gives each collection at least one item, named with a localized default plus " 1",
            // so the FirstOrDefault fallbacks below always find an item.
            if (!RoomMatrices.Any())
            {
                RoomMatrices.Add(new RoomMatrix { Name = Language.GetItem("h14") + " 1" });
            }

            if (!FlatTypeTables.Any())
            {
                FlatTypeTables.Add(new FlatTypeTable { Name = Language.GetItem("h15") + " 1" });
            }

            if (!TypicalFloorTables.Any())
            {
                TypicalFloorTables.Add(new TypicalFloorTable { Name = Language.GetItem("h175") + " 1" });
            }

            // An item already flagged IsCurrent wins, otherwise the first item is used. If the
            // second and third matrices are both flagged, the second is chosen and the setter
            // unflags the third.
            CurrentRoomMatrix = RoomMatrices.FirstOrDefault(m => m.IsCurrent) ?? RoomMatrices.FirstOrDefault();
            CurrentFlatTypeTable = FlatTypeTables.FirstOrDefault(t => t.IsCurrent) ?? FlatTypeTables.FirstOrDefault();
            CurrentTypicalFloorTable = TypicalFloorTables.FirstOrDefault(t => t.IsCurrent) ?? TypicalFloorTables.FirstOrDefault();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Configuration"/> class.
        /// </summary>
        public Configuration()
        {
            // Every new instance, including each clone, gets a fresh Id.
            Id = Guid.NewGuid();
            Settings = new Settings();
            RoomMatrices = new ObservableCollection<RoomMatrix>();
            FlatTypeTables = new ObservableCollection<FlatTypeTable>();
            TypicalFloorTables = new ObservableCollection<TypicalFloorTable>();
            DefaultParametersMap = new List<ParameterMapEntryDto>();
            NumberingSettings = new NumberingSettings();
            // Collections start empty; Initialization later adds a default item to the room
            // matrix, flat type and typical floor collections.
            ConditionTables = new ObservableCollection<ConditionTable>();
        }

        public Configuration Clone()
        {
            // Id is not copied, so the clone keeps the new Id from its constructor. Settings,
            // every collection item and every map entry are copied through their own Clone.
            var clone = new Configuration
            {
                Name = Name,
                Settings = Settings.Clone(),
                RoomMatrices = new ObservableCollection<RoomMatrix>(RoomMatrices.Select(m => m.Clone())),
                FlatTypeTables = new ObservableCollection<FlatTypeTable>(FlatTypeTables.Select(t => t.Clone())),
                TypicalFloorTables = new ObservableCollection<TypicalFloorTable>(TypicalFloorTables.Select(t => t.Clone())),
                DefaultParametersMap = DefaultParametersMap.Select(e => e.Clone()).ToList(),
                NumberingSettings = NumberingSettings.Clone(),
                ConditionTables = new ObservableCollection<ConditionTable>(ConditionTables.Select(t => t.Clone()))
            };
            
            // current configuration
            clone.CurrentRoomMatrix = 
                clone.RoomMatrices.FirstOrDefault(m => m.Name == CurrentRoomMatrix.Name) ?? clone.RoomMatrices.FirstOrDefault();
            // As with the room matrix above, the current flat type table is matched by Name
            // because the clones are new objects. With duplicate names the first match is taken,
            // and with no match the first item.
            clone.CurrentFlatTypeTable =
                clone.FlatTypeTables.FirstOrDefault(t => t.Name == CurrentFlatTypeTable.Name) ?? clone.FlatTypeTables.FirstOrDefault();
            clone.CurrentTypicalFloorTable =
                clone.TypicalFloorTables.FirstOrDefault(t => t.Name == CurrentTypicalFloorTable.Name) ?? clone.TypicalFloorTables.FirstOrDefault();
            // Condition tables carry no current selection, so nothing is re-selected for them.
            return clone;
        }
    }
}
