/*
 * Holds the options for building room numbers. The prefix and suffix are each fixed text or taken
 * from a named parameter, and each has its own delimiter. The settings also hold a number length
 * and whether counting restarts per level. All ten values are plain notifying properties with no
 * validation or coupling between them; this class only stores them. Clone copies them all into a
 * new instance.
 */
using System.Diagnostics;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Mvvm;

namespace dorsaNix.Models.SettingsParts
{
    public class RoomNumberingSettings : ObservableObject, ICloneable<RoomNumberingSettings>
    {
        /// <summary>
        /// Fixed prefix text, null until assigned.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _prefix;

        /// <summary>
        /// Chooses between Prefix and PrefixParameterName. Both values are kept whichever is
        /// chosen.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _prefixFromParameter;

        /// <summary>
        /// Null until assigned. Setting it does not switch PrefixFromParameter on.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _prefixParameterName;

        /// <summary>
        /// Both delimiters start as a hyphen, while the prefix and suffix texts start null.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _prefixDelimiter = "-";

        /// <summary>
        /// Starts at 0. No range is enforced, so negative values are stored as given.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _numberLength;

        /// <summary>
        /// Fixed suffix text, null until assigned.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _suffix;

        /// <summary>
        /// Chooses between Suffix and SuffixParameterName in the same way as the prefix flag.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _suffixFromParameter;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _suffixParameterName;

        /// <summary>
        /// Kept apart from PrefixDelimiter, so the two sides can use different separators.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _suffixDelimiter = "-";

        /// <summary>
        /// Off by default.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _resetByLevel;
        
        public string Prefix
        {
            get => _prefix;
            set
            {
                // Strings are compared by value, so assigning an equal string raises nothing. Null
                // and empty differ, so switching between them notifies.
                if (_prefix == value)
                    return;

                _prefix = value;
                OnPropertyChanged();
            }
        }

        public bool PrefixFromParameter
        {
            get => _prefixFromParameter;
            set
            {
                if (_prefixFromParameter == value)
                    return;

                _prefixFromParameter = value;
                OnPropertyChanged();
            }
        }

        public string PrefixParameterName
        {
            get => _prefixParameterName;
            set
            {
                if (_prefixParameterName == value)
                    return;

                _prefixParameterName = value;
                OnPropertyChanged();
            }
        }
        
        public string PrefixDelimiter
        {
            get => _prefixDelimiter;
            set
            {
                if (_prefixDelimiter == value)
                    return;

                _prefixDelimiter = value;
                OnPropertyChanged();
            }
        }

        public int NumberLength
        {
            get => _numberLength;
            set
            {
                // Assigning the current number raises no notification.
                if (_numberLength == value)
                    return;

                _numberLength = value;
                OnPropertyChanged();
            }
        }

        public string Suffix
        {
            get => _suffix;
            set
            {
                if (_suffix == value)
                    return;

                _suffix = value;
                OnPropertyChanged();
            }
        }

        public bool SuffixFromParameter
        {
            get => _suffixFromParameter;
            set
            {
                if (_suffixFromParameter == value)
                    return;

                _suffixFromParameter = value;
                OnPropertyChanged();
            }
        }

        public string SuffixParameterName
        {
            get => _suffixParameterName;
            set
            {
                if (_suffixParameterName == value)
                    return;

                _suffixParameterName = value;
                OnPropertyChanged();
            }
        }
        
        public string SuffixDelimiter
        {
            get => _suffixDelimiter;
            set
            {
                // As with the prefix delimiter, an empty string and null count as different
                // values.
                if (_suffixDelimiter == value)
                    return;

                _suffixDelimiter = value;
                OnPropertyChanged();
            }
        }
        
        public bool ResetByLevel
        {
            get => _resetByLevel;
            set
            {
                if (_resetByLevel == value)
                    return;

                _resetByLevel = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Every field is a string, bool or int, so the copy shares no mutable state with the
        /// source.
        /// </summary>
        public RoomNumberingSettings Clone() => new RoomNumberingSettings
        {
            Prefix = Prefix,
            PrefixFromParameter = PrefixFromParameter,
            PrefixParameterName = PrefixParameterName,
            PrefixDelimiter = PrefixDelimiter,
            NumberLength = NumberLength,
            Suffix = Suffix,
            SuffixFromParameter = SuffixFromParameter,
            SuffixParameterName = SuffixParameterName,
            SuffixDelimiter = SuffixDelimiter,
            ResetByLevel = ResetByLevel
        };
    }
}
