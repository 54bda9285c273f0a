/*
 * Pairs a view parameter, inherited from ParameterBase, with find and replace strings. Setters
 * notify only on real changes. Valid requires all three to be set before use. Clone copies the
 * parameter too, so an edited copy does not touch the source row.
 */
using ModPlusAPI.Abstractions;

namespace mprSheetCopy.Models
{
    public class FindAndReplaceParameter : ParameterBase, ICloneable<FindAndReplaceParameter>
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

        /// <summary> If parameter is selected and to find is not empty and to replace is not null </summary>
        public bool Valid => Parameter != null && !string.IsNullOrEmpty(ToFind) && ToReplace != null;

        /// <summary>
        /// Key and name are assigned after Parameter because that setter fills them only for an
        /// existing parameter. So the clone keeps the stored values even when the cloned parameter
        /// has Exists false or is null.
        /// </summary>
        public FindAndReplaceParameter Clone() => new()
        {
            Parameter = Parameter?.Clone(),
            ParameterKey = ParameterKey,
            ParameterName = ParameterName,
            ToFind = ToFind,
            ToReplace = ToReplace
        };
    }
}
