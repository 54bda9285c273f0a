/*
 * Holds a prefix and suffix used for string increments. Setters notify bindings only on an actual
 * change, and Clone returns a separate instance with the same strings. ScheduleFilterIncrementData
 * reuses both properties through inheritance.
 */
using ModPlusAPI.Abstractions;
using ModPlusAPI.Mvvm;

namespace mprSheetCopy.Models
{
    /// <summary>
    /// String increment data
    /// </summary>
    public class StringIncrementData : ObservableObject, ICloneable<StringIncrementData>
    {
        /// <summary>
        /// Both start empty rather than null, so an unset prefix or suffix reads as an empty
        /// string.
        /// </summary>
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

        /// <inheritdoc />
        public StringIncrementData Clone() => new()
        {
            Prefix = Prefix,
            Suffix = Suffix
        };
    }
}
