/*
 * Keeps a list of up to five levels, each with its parameter pairs, and stores them as one
 * delimited string. SaveData flattens the collection on get and parses it on set. The collection
 * itself is excluded from XML, so SaveData is what persists. Commands add a level, clear all
 * levels, or remove one level and renumber the rest. Clone copies by round-tripping through
 * SaveData.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Xml.Serialization;
using dorsaNix.Enums;
using ModPlusAPI;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Mvvm;

namespace dorsaNix.Models.SettingsParts
{
    public class FlatByLevelParametersSettings : ObservableObject, ICloneable<FlatByLevelParametersSettings>
    {
        public FlatByLevelParametersSettings()
        {
            // Created once and exposed without a setter, so bindings keep the same collection
            // instance.
            FlatByLevelParameters = new ObservableCollection<FlatByLevelParameters>();
        }

        [XmlIgnore]
        public ObservableCollection<FlatByLevelParameters> FlatByLevelParameters { get; }

        public string SaveData
        {
            get
            {
                // Format: levels joined by "|", each a level number followed by "$Key@Target"
                // items. For example, level 1 with one target "P" gives
                // "1$LivingRoomsCount@P$LivingArea@…". A null target is written as nothing after
                // "@".
                return string.Join(
                    "|", FlatByLevelParameters.Select(p => $@"{p.Level}${string.Join("$",
                        p.Parameters.Select(i => $"{i.SourceParameterKeyName}@{i.TargetParameterName}"))}"));
            }
            set
            {
                // A null or empty value adds nothing but still raises the notification below.
                if (!string.IsNullOrEmpty(value))
                {
                    var list = new List<FlatByLevelParameters>();
                    foreach (var data in value.Split('|'))
                    {
                        // Pieces without "$" are skipped entirely, for example a lone "3".
                        if (!data.Contains('$'))
                            continue;

                        var parts = data.Split('$');
                        // A piece whose first part is not an integer is dropped with all its
                        // pairs.
                        if (parts.Length != 0 && int.TryParse(parts[0], out var level))
                        {
                            var flatByLevelParameters = new FlatByLevelParameters(level);
                            foreach (var pair in parts.Skip(1))
                            {
                                // Pairs without "@" leave that target name as it was.
                                if (!pair.Contains('@')) 
                                    continue;

                                var keyValue = pair.Split('@');

                                FlatByLevelParameter parameter = null;
                                // An unknown key name, or a key not among the seven preset pairs,
                                // is ignored. A pair like "FlatArea@" sets the target to an empty
                                // string, not null.
                                if (Enum.TryParse<ParameterKeyName>(keyValue[0], out var parameterKeyName) && 
                                    (parameter = flatByLevelParameters.Parameters.FirstOrDefault(j => j.SourceParameterKeyName == parameterKeyName)) != null)
                                {
                                    parameter.TargetParameterName = keyValue[1];
                                }
                            }

                            list.Add(flatByLevelParameters);
                        }
                    }

                    // Parsed levels are appended to the existing collection in ascending level
                    // order. For example, "2$…|1$…" adds level 1, then level 2. Level numbers are
                    // kept as read, not renumbered.
                    foreach (var item in list.OrderBy(f => f.Level))
                    {
                        FlatByLevelParameters.Add(item);
                    }
                }
                OnPropertyChanged(nameof(SaveData));
            }
        }
        
        /// <summary>
        /// Each get returns a new command. The new level is numbered Count + 1, and the command can
        /// run only while fewer than five levels exist.
        /// </summary>
        public ICommand AddNewLevelCommand => new RelayCommand(
            () => SafeExecute.Execute(() =>
            {
                var lvl = FlatByLevelParameters.Count + 1;
                FlatByLevelParameters.Add(new FlatByLevelParameters(lvl));
            }),
            _ => FlatByLevelParameters.Count < 5);

        /// <summary>
        /// Can run only when at least one level exists.
        /// </summary>
        public ICommand ClearCommand => new RelayCommand(
            () => SafeExecute.Execute(() => FlatByLevelParameters.Clear()),
            _ => FlatByLevelParameters.Count > 0);

        public ICommand RemoveLevelCommand => new RelayCommand<FlatByLevelParameters>(
            parameters => SafeExecute.Execute(() =>
            {
                FlatByLevelParameters.Remove(parameters);

                // Renumbers from 1 after removal. For example, removing level 2 of levels 1, 2, 3
                // leaves levels 1 and 2.
                for (var index = 0; index < FlatByLevelParameters.Count; index++)
                {
                    var item = FlatByLevelParameters[index];
                    item.Level = index + 1;
                }
            }));

        /// <summary>
        /// The new instance starts empty, so parsing fills it with fresh level objects that share
        /// nothing with the source.
        /// </summary>
        public FlatByLevelParametersSettings Clone() => new FlatByLevelParametersSettings
        {
            SaveData = SaveData
        };
    }
}
