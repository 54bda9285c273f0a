/*
 * Groups the source-to-target parameter pairs for one level number. The constructor always creates
 * the same seven entries, one per source key. Only the target names and the level number change
 * later, and the level notifies so renumbering reaches bindings.
 */
using System.Collections.Generic;
using System.Diagnostics;
using dorsaNix.DefinedData;
using dorsaNix.Enums;
using ModPlusAPI.Mvvm;

namespace dorsaNix.Models.SettingsParts
{
    public class FlatByLevelParameters : ObservableObject
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _level;

        public FlatByLevelParameters(int level)
        {
            Level = level;
            // This order sets the order of pairs in FlatByLevelParametersSettings.SaveData.
            // Loading finds each pair by key, so it relies on one entry per key.
            Parameters = new List<FlatByLevelParameter>(7)
            {
                new FlatByLevelParameter(ParameterKeyName.LivingRoomsCount),
                new FlatByLevelParameter(ParameterKeyName.LivingArea),
                new FlatByLevelParameter(ParameterKeyName.FlatArea),
                new FlatByLevelParameter(ParameterKeyName.TotalArea),
                new FlatByLevelParameter(ParameterKeyName.TotalAreaWithoutFactor),
                new FlatByLevelParameter(ParameterKeyName.UnheatedRoomsArea),
                new FlatByLevelParameter(ParameterKeyName.UnheatedRoomsAreaWithFactor)
            };
        }

        public int Level
        {
            get => _level;
            set
            {
                if (value == _level)
                    return;

                _level = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A plain List, so adding or removing entries would raise no notification.
        /// </summary>
        public List<FlatByLevelParameter> Parameters { get; }
    }
}
