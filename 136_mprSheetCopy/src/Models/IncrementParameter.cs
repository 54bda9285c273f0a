/*
 * Pairs a selected view parameter from ParameterBase with prefix and suffix strings. Setters
 * notify only when a value actually changes. Clone also clones the parameter.
 */
using ModPlusAPI.Abstractions;

namespace mprSheetCopy.Models
{
    public class IncrementParameter : ParameterBase, ICloneable<IncrementParameter>
    {
        private string _prefix = string.Empty;
        private string _suffix = string.Empty;

        public string Prefix
        {
            get => _prefix;
            set
            {
                if (_prefix == value) return;
                _prefix = value;
                OnPropertyChanged();
            }
        }

        public string Suffix
        {
            get => _suffix;
            set
            {
                if (_suffix == value) return;
                _suffix = value;
                OnPropertyChanged();
            }
        }

        /// <summary> If parameter is selected </summary>
        public bool Valid => Parameter != null;

        /// <summary>
        /// ParameterKey and ParameterName are copied explicitly after Parameter, overriding
        /// whatever the Parameter setter wrote. A parameter not marked as existing therefore still
        /// keeps its saved key and name.
        /// </summary>
        public IncrementParameter Clone() => new()
        {
            Parameter = Parameter?.Clone(),
            ParameterKey = ParameterKey,
            ParameterName = ParameterName,
            Prefix = Prefix,
            Suffix = Suffix
        };
    }
}
