/*
 * Base for settings rows tied to a view parameter. The parameter object is left out of XML
 * serialization, while its key and name are kept as plain properties that do serialize.
 */
using System.Xml.Serialization;
using ModPlusAPI.Mvvm;

namespace mprSheetCopy.Models
{
    /// <summary> Base parameter class </summary>
    public abstract class ParameterBase : ObservableObject
    {
        private ViewParameter _parameter;

        [XmlIgnore]
        public ViewParameter Parameter
        {
            get => _parameter;
            set
            {
                if (_parameter == value) return;
                _parameter = value;
                OnPropertyChanged();
                // Key and name refresh only for a parameter marked existing. Setting null or a
                // missing parameter keeps the previous key and name.
                if (_parameter is { Exists: true })
                {
                    ParameterKey = _parameter.Key;
                    ParameterName = _parameter.Name;
                }
            }
        }

        public string ParameterKey { get; set; }

        public string ParameterName { get; set; }
    }
}
