/*
 * Holds one find-and-replace text pair. Its setters raise change notifications only when the value
 * really changes, and Clone builds a separate instance carrying the same two strings.
 */
using ModPlusAPI.Abstractions;
using ModPlusAPI.Mvvm;

namespace mprSheetCopy.Models
{
    public class FindAndReplace : ObservableObject, ICloneable<FindAndReplace>
    {
        private string _toFind = string.Empty;
        private string _toReplace = string.Empty;

        public string ToFind
        {
            get => _toFind;
            set
            {
                if (_toFind == value) return;
                _toFind = value;
                OnPropertyChanged();
            }
        }

        public string ToReplace
        {
            get => _toReplace;
            set
            {
                if (_toReplace == value) return;
                _toReplace = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// An empty ToReplace still counts as valid, so replacing with nothing is allowed; a null
        /// or empty ToFind is not.
        /// </summary>
        public bool Valid => !string.IsNullOrEmpty(ToFind) && ToReplace != null;

        public FindAndReplace Clone() => new()
        {
            ToFind = ToFind,
            ToReplace = ToReplace
        };
    }
}
