/*
 * Holds the numbering settings shared by schedule and view configurations as bindable properties,
 * and each setter raises change notification only when the value actually differs. Each parameter
 * slot has two members: an ExtParameter object that XML serialization skips, and a name string
 * that is written out. Assigning a non-null parameter copies its Name into that string, so the
 * name is stored while the object is not. Several setters also notify computed properties, such as
 * prefix/suffix visibility, alphabet name and editability, and alphabet enablement, so bound
 * controls refresh together. Whether alphabetic numbering applies is decided from StartValue
 * alone.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Xml.Serialization;
using mprNumbering.Enums;
using mprNumbering.Services;
using ModPlusAPI.Mvvm;

namespace mprNumbering.Models
{
    /// <summary>
    /// The XmlInclude attributes let XmlSerializer write and read the two derived configuration
    /// types wherever a BaseConfiguration is declared.
    /// </summary>
    [XmlInclude(typeof(InScheduleConfiguration))]
    [XmlInclude(typeof(InViewConfiguration))]
    public abstract class BaseConfiguration : ObservableObject
    {
        private string _name;
        private ExtParameter _parameter;
        private string _parameterName;
        private ExtParameter _parameterForPrefix;
        private string _prefixParameterName;
        private ExtParameter _parameterForSuffix;
        private string _suffixParameterName;
        private PrefixSuffixSource _prefixSuffixSource;
        private string _prefix;
        private string _prefixParameterDelimiter;
        private string _suffix;
        private string _suffixParameterDelimiter;
        private Alphabet _currentAlphabet;
        /// <summary>
        /// Defaults: numbering starts at "1", advances by 1 and runs in ascending order.
        /// </summary>
        private string _startValue = "1";
        private double _step = 1;
        private OrderDirection _orderDirection = OrderDirection.Ascending;
        private bool _groupByParameter;
        private ExtParameter _parameterForGrouping;
        private string _parameterForGroupingName;
        private InGroupBehaviour _inGroupBehaviour;

        protected BaseConfiguration()
        {
            // The starting alphabet is taken from AlphabetUtils rather than left at the enum's
            // default value.
            _currentAlphabet = AlphabetUtils.GetInitAlphabet();
        }

        public string Name
        {
            get => _name;
            set
            {
                if (_name == value) return;
                _name = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Not serialized; ParameterName is the stored form. Assigning null leaves ParameterName as
        /// it was, so the last name remains after the parameter is cleared.
        /// </summary>
        [XmlIgnore]
        public ExtParameter Parameter
        {
            get => _parameter;
            set
            {
                if (_parameter == value) return;
                _parameter = value;
                if (value is not null)
                {
                    OnPropertyChanged(nameof(IsEnabledPrefixAndSuffix));
                    ParameterName = value.Name;
                }

                OnPropertyChanged();
            }
        }

        public string ParameterName
        {
            get => _parameterName;
            set
            {
                if (_parameterName == value) return;
                _parameterName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Prefix and suffix are offered only when a parameter is chosen and it is not numeric;
        /// with no parameter this is false.
        /// </summary>
        public bool IsEnabledPrefixAndSuffix
        {
            get
            {
                if (Parameter is null) return false;
                return !Parameter.IsNumeric;
            }
        }

        [XmlIgnore]
        public ExtParameter ParameterForPrefix
        {
            get => _parameterForPrefix;
            set
            {
                if (_parameterForPrefix == value) return;
                _parameterForPrefix = value;
                if (value is not null)
                    PrefixParameterName = value.Name;
                OnPropertyChanged();
            }
        }

        public string PrefixParameterName
        {
            get => _prefixParameterName;
            set
            {
                if (_prefixParameterName == value) return;
                _prefixParameterName = value;
                OnPropertyChanged();
            }
        }

        [XmlIgnore]
        public ExtParameter ParameterForSuffix
        {
            get => _parameterForSuffix;
            set
            {
                if (_parameterForSuffix == value) return;
                _parameterForSuffix = value;
                if (value is not null)
                    SuffixParameterName = value.Name;
                OnPropertyChanged();
            }
        }

        public string SuffixParameterName
        {
            get => _suffixParameterName;
            set
            {
                if (_suffixParameterName == value) return;
                _suffixParameterName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Both visibility flags read this one value and are mutually exclusive, so both are
        /// notified whenever the source changes.
        /// </summary>
        public PrefixSuffixSource PrefixSuffixSource
        {
            get => _prefixSuffixSource;
            set
            {
                if (_prefixSuffixSource == value) return;
                _prefixSuffixSource = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsVisibleStringPrefixSuffix));
                OnPropertyChanged(nameof(IsVisibleParameterPrefixSuffix));
            }
        }

        public bool IsVisibleStringPrefixSuffix => PrefixSuffixSource == PrefixSuffixSource.String;

        public bool IsVisibleParameterPrefixSuffix => PrefixSuffixSource == PrefixSuffixSource.Parameter;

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

        public string PrefixParameterDelimiter
        {
            get => _prefixParameterDelimiter;
            set
            {
                if (_prefixParameterDelimiter == value) return;
                _prefixParameterDelimiter = value;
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

        public string SuffixParameterDelimiter
        {
            get => _suffixParameterDelimiter;
            set
            {
                if (_suffixParameterDelimiter == value) return;
                _suffixParameterDelimiter = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// IsAlphabetNumeration inspects StartValue, so IsEnabledAlphabet is notified along with
        /// it.
        /// </summary>
        public string StartValue
        {
            get => _startValue;
            set
            {
                if (_startValue == value) return;
                _startValue = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsEnabledAlphabet));
            }
        }

        public double Step
        {
            get => _step;
            set
            {
                // Values within 0.0001 of the current step count as unchanged. For example, going
                // from 1 to 1.00005 is ignored and sends no notification.
                if (Math.Abs(_step - value) < 0.0001) return;
                _step = value;
                OnPropertyChanged();
            }
        }

        public OrderDirection OrderDirection
        {
            get => _orderDirection;
            set
            {
                if (_orderDirection == value) return;
                _orderDirection = value;
                OnPropertyChanged();
            }
        }

        public Alphabet CurrentAlphabet
        {
            get => _currentAlphabet;
            set
            {
                if (_currentAlphabet == value) return;
                // AlphabetDisplayName and CabEditAlphabet are derived from this value, so they are
                // notified with it.
                _currentAlphabet = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(AlphabetDisplayName));
                OnPropertyChanged(nameof(CabEditAlphabet));

            }
        }

        public string AlphabetDisplayName => CurrentAlphabet.GetAlphabetDisplayName();

        /// <summary>
        /// True only for the user-defined alphabet.
        /// </summary>
        public bool CabEditAlphabet => CurrentAlphabet == Alphabet.User;

        /// <summary>
        /// Each read builds a new command, and the command parameter is the alphabet to switch to.
        /// </summary>
        public ICommand SetAlphabetCommand => new RelayCommand<Alphabet>(alphabet => CurrentAlphabet = alphabet);

        public bool IsEnabledAlphabet => IsAlphabetNumeration();

        public bool GroupByParameter
        {
            get => _groupByParameter;
            set
            {
                if (_groupByParameter == value) return;
                _groupByParameter = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// As with the other parameter slots, only ParameterForGroupingName is persisted, and it is
        /// updated only for non-null values.
        /// </summary>
        [XmlIgnore]
        public ExtParameter ParameterForGrouping
        {
            get => _parameterForGrouping;
            set
            {
                if (_parameterForGrouping == value) return;
                _parameterForGrouping = value;
                if (value is not null) ParameterForGroupingName = value.Name;
                OnPropertyChanged();
            }
        }

        public string ParameterForGroupingName
        {
            get => _parameterForGroupingName;
            set
            {
                if (_parameterForGroupingName == value) return;
                _parameterForGroupingName = value;
                OnPropertyChanged();
            }
        }

        public InGroupBehaviour InGroupBehaviour
        {
            get => _inGroupBehaviour;
            set
            {
                if (_inGroupBehaviour == value) return;
                _inGroupBehaviour = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// True only when StartValue is non-empty and made entirely of letters. "AB" gives true,
        /// while "A1" and "12" give false, and null or empty also gives false.
        /// </summary>
        public bool IsAlphabetNumeration()
        {
            if (string.IsNullOrEmpty(StartValue)) return false;
            return StartValue.All(char.IsLetter);
        }
    }
}
