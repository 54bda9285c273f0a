/*
 * Keeps an ordered collection of per-level parameter mappings and converts it to and from a single
 * string. That string is exposed through SaveData, the only member serialized to XML. The
 * collection itself is XmlIgnore. Commands add a level numbered after the last one, up to five,
 * clear all levels, or remove one level and renumber the rest from 1. Clone round-trips through
 * SaveData into a fresh instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Xml.Serialization;
using ModPlusAPI;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Mvvm;

namespace dorsaNix.Models.SettingsParts
{
    /// <summary>
    /// Параметры для заполнения таблицы квартир по этажам
    /// </summary>
    public class FlatByLevelParametersSettings : ObservableObject, ICloneable<FlatByLevelParametersSettings>
    {
        public FlatByLevelParametersSettings()
        {
            // The collection is created once and never replaced. The UI and the SaveData setter
            // add to the same instance.
            FlatByLevelParameters = new ObservableCollection<FlatByLevelParameters>();
        }

        /// <summary>
        /// Параметры заполнения по этажам
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<FlatByLevelParameters> FlatByLevelParameters { get; }

        /// <summary>
        /// Строка с данными для сохранения настроек
        /// </summary>
        public string SaveData
        {
            get
            {
                // Levels are joined with "|", a level is separated from its pairs by "$", and the
                // key is separated from the target by "@". For example, level 1 with
                // LivingRoomsCount mapped to "N" gives "1$LivingRoomsCount@N$LivingArea@$…". An
                // empty collection gives "".
                return string.Join(
                    "|",
                    FlatByLevelParameters
                        .Select(p => $"{p.Level}${string.Join("$", p.Parameters.Select(i => $"{i.SourceParameterKeyName}@{i.TargetParameterName}"))}"));
            }

            set
            {
                // A null or empty value adds nothing but still raises PropertyChanged below.
                if (!string.IsNullOrEmpty(value))
                {
                    var list = new List<FlatByLevelParameters>();

                    // 1$...$...|2$...$...|...
                    foreach (var parametersString in value.Split('|'))
                    {
                        // A segment without "$" is skipped, even if it holds a valid level number.
                        if (!parametersString.Contains("$"))
                            continue;
                        var levelStringArray = parametersString.Split('$');
                        // A level that is not an integer drops the whole segment. Split always
                        // returns at least one element, so the length check never triggers.
                        if (levelStringArray.Length == 0 || !int.TryParse(levelStringArray[0], out int level))
                            continue;
                        var fParameters = new FlatByLevelParameters(level);
                        foreach (var iString in levelStringArray.Skip(1))
                        {
                            // A pair without "@" is skipped, and its key keeps an empty target.
                            if (!iString.Contains("@"))
                                continue;
                            var parameterStringArray = iString.Split('@');
                            // Enum.TryParse is case-sensitive here, and an unknown key name is
                            // ignored.
                            if (Enum.TryParse(parameterStringArray[0], out Enums.ParameterKeyName keyName) &&
                                fParameters.Parameters.FirstOrDefault(j => j.SourceParameterKeyName == keyName) is
                                    { } flatByLevelParameter)
                            {
                                // Only the text between the first and second "@" becomes the
                                // target name.
                                flatByLevelParameter.TargetParameterName = parameterStringArray[1];
                            }
                        }

                        list.Add(fParameters);
                    }

                    // Levels are sorted ascending but not renumbered, so duplicates or gaps from
                    // the string are kept. The items are appended to whatever the collection
                    // already holds.
                    foreach (var item in list.OrderBy(f => f.Level))
                    {
                        FlatByLevelParameters.Add(item);
                    }
                }

                OnPropertyChanged();
            }
        }

        public ICommand AddNewLevelCommand
        {
            get
            {
                // Each read of the property creates a new command object.
                return new RelayCommand(
                    () => SafeExecute.Execute(() =>
                    {
                        // The new level is Count + 1, so levels stay consecutive only while
                        // removals renumber.
                        int level = FlatByLevelParameters.Count + 1;
                        FlatByLevelParameters.Add(new FlatByLevelParameters(level));
                    }),
                    _ => FlatByLevelParameters.Count < 5);
            }
        }

        public ICommand ClearCommand
        {
            get
            {
                return new RelayCommand(
                    () => SafeExecute.Execute(() => FlatByLevelParameters.Clear()),
                    _ => FlatByLevelParameters.Count > 0);
            }
        }

        public ICommand RemoveLevelCommand
        {
            get
            {
                return new RelayCommand<FlatByLevelParameters>(
                    parameters => SafeExecute.Execute(() =>
                    {
                        // After removal, the remaining levels are renumbered 1..n in collection
                        // order. For example, removing level 2 of 3 turns level 3 into 2.
                        FlatByLevelParameters.Remove(parameters);
                        for (int i = 0; i < FlatByLevelParameters.Count; i++)
                        {
                            var flatByLevelParameters = FlatByLevelParameters[i];
                            flatByLevelParameters.Level = i + 1;
                        }
                    }));
            }
        }

        /// <inheritdoc />
        public FlatByLevelParametersSettings Clone() =>
            new FlatByLevelParametersSettings() { SaveData = SaveData };
    }
}
