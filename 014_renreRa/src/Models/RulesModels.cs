/*
 * Defines two observable rule models for bound UI: a parameter copy rule and a parameter value
 * rule. Each setter raises change notifications only when the value actually changes. The derived
 * Valid flag checks for the required names, and each class offers Clone to make a separate copy.
 */
namespace renreRa.Models
{
    using ModPlusAPI.Mvvm;

    public class ParameterCopyRule : ObservableObject
    {
        private string _from;
        private string _to;
        private bool _isRemoveFloorCopyRulesButtonVisible;
        private bool _isRemoveWallCopyRulesButtonVisible;
        private bool _isRemoveBaseboardCopyRulesButtonVisible;
        private bool _isRemoveCeilingCopyRulesButtonVisible;
        private bool _generateRange;

        public string From
        {
            get => _from;
            set
            {
                // Assigning the same value returns early, so no notification is raised and bound
                // views do not refresh for nothing.
                if (_from == value)
                    return;
                _from = value;
                OnPropertyChanged();
                // Valid is computed from From and To, so its change has to be raised explicitly
                // here, or bound controls would keep showing the old validity.
                OnPropertyChanged(nameof(Valid));
            }
        }

        public string To
        {
            get => _to;
            set
            {
                if (_to == value)
                    return;
                _to = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(Valid));
            }
        }

        /// <summary>
        /// XmlIgnore keeps these UI visibility flags out of XmlSerializer output, so after
        /// deserialization they read false until they are set again.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool IsRemoveFloorCopyRulesButtonVisible
        {
            get => _isRemoveFloorCopyRulesButtonVisible;
            set
            {
                if (value == _isRemoveFloorCopyRulesButtonVisible) return;
                _isRemoveFloorCopyRulesButtonVisible = value;
                OnPropertyChanged();
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool IsRemoveWallCopyRulesButtonVisible
        {
            get => _isRemoveWallCopyRulesButtonVisible;
            set
            {
                if (value == _isRemoveWallCopyRulesButtonVisible) return;
                _isRemoveWallCopyRulesButtonVisible = value;
                OnPropertyChanged();
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool IsRemoveBaseboardCopyRulesButtonVisible
        {
            get => _isRemoveBaseboardCopyRulesButtonVisible;
            set
            {
                if (value == _isRemoveBaseboardCopyRulesButtonVisible) return;
                _isRemoveBaseboardCopyRulesButtonVisible = value;
                OnPropertyChanged();
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool IsRemoveCeilingCopyRulesButtonVisible
        {
            get => _isRemoveCeilingCopyRulesButtonVisible;
            set
            {
                if (value == _isRemoveCeilingCopyRulesButtonVisible) return;
                _isRemoveCeilingCopyRulesButtonVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Unlike the visibility flags, this setting has no XmlIgnore, so it is saved and restored
        /// along with From and To.
        /// </summary>
        public bool GenerateRange
        {
            get => _generateRange;
            set
            {
                if (value == _generateRange) return;
                _generateRange = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Both names must be non-null and non-empty; a string of only whitespace still counts as
        /// valid.
        /// </summary>
        public bool Valid => !string.IsNullOrEmpty(From) &&
                             !string.IsNullOrEmpty(To);

        /// <summary>
        /// All seven values are copied, including the flags excluded from XML. The initializer runs
        /// the setters on the new object, which has no listeners yet.
        /// </summary>
        public ParameterCopyRule Clone()
        {
            return new ParameterCopyRule
            {
                From = From,
                To = To,
                IsRemoveFloorCopyRulesButtonVisible = IsRemoveFloorCopyRulesButtonVisible,
                IsRemoveWallCopyRulesButtonVisible = IsRemoveWallCopyRulesButtonVisible,
                IsRemoveBaseboardCopyRulesButtonVisible = IsRemoveBaseboardCopyRulesButtonVisible,
                IsRemoveCeilingCopyRulesButtonVisible = IsRemoveCeilingCopyRulesButtonVisible,
                GenerateRange = GenerateRange
            };
        }
    }

    public class ParameterValueRule : ObservableObject
    {
        private string _parameterName;
        private string _value;

        public string ParameterName
        {
            get => _parameterName;
            set
            {
                if (_parameterName == value)
                    return;
                _parameterName = value;
                OnPropertyChanged();
            }
        }

        public string Value
        {
            get => _value;
            set
            {
                if (_value == value)
                    return;
                _value = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Only a parameter name is required; Value may be null or empty and the rule is still
        /// valid.
        /// </summary>
        public bool Valid => !string.IsNullOrEmpty(ParameterName);

        /// <summary>
        /// Strings are immutable, so sharing them between the original and the copy is enough to
        /// make the clone independent.
        /// </summary>
        public ParameterValueRule Clone()
        {
            return new ParameterValueRule
            {
                ParameterName = ParameterName,
                Value = Value
            };
        }
    }
}
