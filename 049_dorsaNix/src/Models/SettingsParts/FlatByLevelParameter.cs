/*
 * Pairs one flat parameter key with the name of the target parameter that receives its value for a
 * level. The source display name is looked up live on each read. It comes from the application's
 * parameter map for the current configuration, with DefinedData as the fallback. Only
 * TargetParameterName is stored and raises PropertyChanged.
 */
using System.Diagnostics;
using System.Linq;
using ModPlusAPI.Mvvm;

namespace dorsaNix.Models.SettingsParts
{
    /// <summary>
    /// Соответствие параметров для заполнения таблицы квартир по этажам
    /// </summary>
    public class FlatByLevelParameter : ObservableObject
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _targetParameterName;

        /// <summary>
        /// The source key is fixed at construction, and only the target name can change later.
        /// </summary>
        public FlatByLevelParameter(Enums.ParameterKeyName sourceParameterKeyName)
        {
            SourceParameterKeyName = sourceParameterKeyName;
        }

        /// <summary>
        /// Идентификатор параметра квартиры
        /// </summary>
        public Enums.ParameterKeyName SourceParameterKeyName { get; }

        /// <summary>
        /// Отображаемое имя параметра квартиры
        /// </summary>
        public string SourceParameterDisplayName
        {
            get
            {
                // The first map entry with this key wins. The map is fetched again on every read,
                // so the result follows the current configuration.
                if (App.GetOrCreateParametersMap(App.Configuration).FirstOrDefault(e => e.KeyName == SourceParameterKeyName) is {} entry)
                {
                    // A parameter that is actually in use overrides the entry's own name.
                    return entry.UsedParameter is not null
                        ? entry.UsedParameter.Name
                        : entry.Name;
                }

                // This is reached only when the map has no entry for the key.
                return DefinedData.DefinedParameters.GetParameter(SourceParameterKeyName).Name;
            }
        }

        /// <summary>
        /// Имя параметра, куда будет записано значение
        /// </summary>
        public string TargetParameterName
        {
            get => _targetParameterName;
            set
            {
                if (_targetParameterName == value) return;
                _targetParameterName = value;
                OnPropertyChanged();
            }
        }
    }
}
