/*
 * Groups the target-parameter mappings for one level. Each instance starts with the same seven
 * flat parameter keys in a fixed order, each with an empty target, and only the level number can
 * be renamed with notification.
 */
using System.Collections.Generic;
using System.Diagnostics;
using ModPlusAPI.Mvvm;

namespace dorsaNix.Models.SettingsParts
{
    /// <summary>
    /// Параметры для заполнения таблицы квартир для одного этажа
    /// </summary>
    public class FlatByLevelParameters : ObservableObject
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _level;

        public FlatByLevelParameters(int level)
        {
            Level = level;
            // The list order is the order SaveData writes for each level. Keys outside this list
            // are ignored on load because the loader only fills existing entries.
            Parameters = new List<FlatByLevelParameter>
            {
                new FlatByLevelParameter(Enums.ParameterKeyName.LivingRoomsCount),
                new FlatByLevelParameter(Enums.ParameterKeyName.LivingArea),
                new FlatByLevelParameter(Enums.ParameterKeyName.FlatArea),
                new FlatByLevelParameter(Enums.ParameterKeyName.TotalArea),
                new FlatByLevelParameter(Enums.ParameterKeyName.TotalAreaWithoutFactor),
                new FlatByLevelParameter(Enums.ParameterKeyName.UnheatedRoomsArea),
                new FlatByLevelParameter(Enums.ParameterKeyName.UnheatedRoomsAreaWithFactor)
            };
        }

        /// <summary>
        /// Номер этажа
        /// </summary>
        public int Level
        {
            get => _level;
            set
            {
                // Equal values are ignored, so renumbering to the same level raises nothing.
                if (value == _level) return;
                _level = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Соответствия параметров
        /// </summary>
        public List<FlatByLevelParameter> Parameters { get; }
    }
}
