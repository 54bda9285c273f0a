/*
 * Pairs one source parameter, fixed at construction by its key, with a target parameter name that
 * the user can edit. The target name notifies on change. The source display name is looked up
 * again on each read: first in the parameter map built from the current App.Configuration, then in
 * the predefined parameters.
 */
using System.Diagnostics;
using System.Linq;
using dorsaNix.DefinedData;
using dorsaNix.Enums;
using ModPlusAPI.Mvvm;

namespace dorsaNix.Models.SettingsParts
{
    /// <summary>
    /// Параметр единицы планировки на этаже
    /// </summary>
    public class FlatByLevelParameter : ObservableObject
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _targetParameterName;

        /// <summary>
        /// The key cannot change afterwards, so the source parameter of an entry stays fixed.
        /// </summary>
        public FlatByLevelParameter(ParameterKeyName sourceParameterKeyName)
        {
            SourceParameterKeyName = sourceParameterKeyName;
        }

        public ParameterKeyName SourceParameterKeyName { get; }

        public string SourceParameterDisplayName
        {
            get
            {
                // Nothing is cached, so the name follows configuration changes. FirstOrDefault
                // yields null when the map has no entry for this key.
                var parameterName = App.GetOrCreateParametersMap(App.Configuration)
                    .FirstOrDefault(e => e.KeyName == SourceParameterKeyName);

                if (parameterName != null)
                {
                    // A mapped entry with a chosen parameter shows that parameter's name.
                    // Otherwise it shows the entry's own name.
                    return parameterName.UsedParameter != null ? parameterName.UsedParameter.Name : parameterName.Name;
                }

                // Reached only when the map lacks the key.
                return DefinedParameters.GetParameter(SourceParameterKeyName).Name;
            }
        }
        public string TargetParameterName
        {
            get => _targetParameterName;
            set
            {
                if (_targetParameterName == value)
                    return;

                _targetParameterName = value;
                OnPropertyChanged();
            }
        }
    }
}
