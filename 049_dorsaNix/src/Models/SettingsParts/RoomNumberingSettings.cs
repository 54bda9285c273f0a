/*
 * Holds the options used to build flat numbers: a fixed prefix and suffix, or the name of an
 * element parameter to take each from, a delimiter for each, a number length, and whether
 * numbering resets by level. Every setter raises PropertyChanged only when the new value differs
 * from the stored one. Clone copies all ten values into a new instance through the setters, so the
 * copy is independent.
 */
using System.Diagnostics;
using ModPlusAPI;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Mvvm;

// ReSharper disable UseStringInterpolation

namespace dorsaNix.Models.SettingsParts
{
    /// <summary>
    /// Настройки нумерации квартир
    /// </summary>
    public class RoomNumberingSettings : ObservableObject, ICloneable<RoomNumberingSettings>
    {
        /// <summary>
        /// The prefix starts as null until it is set or loaded. The same holds for the suffix and
        /// both parameter names.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _prefix;
        /// <summary>
        /// When true, the prefix comes from the parameter named by PrefixParameterName. This flag
        /// and the fixed Prefix are stored independently.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _prefixFromParameter;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _prefixParameterName;
        /// <summary>
        /// Both delimiters default to "-", while prefix and suffix start empty.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _prefixDelimiter = "-";
        /// <summary>
        /// The number length starts at 0, and no range is enforced, so zero or negative values are
        /// kept as given.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _numberLength;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _suffix;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _suffixFromParameter;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _suffixParameterName;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _suffixDelimiter = "-";
        /// <summary>
        /// Resetting by level starts as false.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _resetByLevel;

        /// <summary>
        /// Префикс
        /// </summary>
        public string Prefix
        {
            get => _prefix;
            set
            {
                // String == compares values ordinally, so changing null to an empty string still
                // counts as a change and notifies.
                if (_prefix == value)
                    return;
                _prefix = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Использовать префикс из параметра элемента
        /// </summary>
        public bool PrefixFromParameter
        {
            get => _prefixFromParameter;
            set
            {
                // Boolean flags notify only on an actual toggle.
                if (_prefixFromParameter == value)
                    return;
                _prefixFromParameter = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Наименование параметра, из которого будет получено значение для префикса
        /// </summary>
        public string PrefixParameterName
        {
            get => _prefixParameterName;
            set
            {
                // The name is stored as given, whitespace or case included, and it is not checked
                // against any element.
                if (_prefixParameterName == value)
                    return;
                _prefixParameterName = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Разделитель префикса
        /// </summary>
        public string PrefixDelimiter
        {
            get => _prefixDelimiter;
            set
            {
                // An empty delimiter is accepted and stored, and it differs from null.
                if (_prefixDelimiter == value)
                    return;
                _prefixDelimiter = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Длина номера
        /// </summary>
        public int NumberLength
        {
            get => _numberLength;
            set
            {
                // NumberLength has no lower or upper bound check.
                if (_numberLength == value)
                    return;
                _numberLength = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Суффикс
        /// </summary>
        public string Suffix
        {
            get => _suffix;
            set
            {
                // Changing null to an empty string counts as a change here as well.
                if (_suffix == value)
                    return;
                _suffix = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Использовать суффикс из параметра элемента
        /// </summary>
        public bool SuffixFromParameter
        {
            get => _suffixFromParameter;
            set
            {
                // When true, the suffix comes from the parameter named by SuffixParameterName. The
                // fixed Suffix value is kept separately.
                if (_suffixFromParameter == value)
                    return;
                _suffixFromParameter = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Наименование параметра, из которого будет получено значение для суффикса
        /// </summary>
        public string SuffixParameterName
        {
            get => _suffixParameterName;
            set
            {
                // The name is stored exactly as given.
                if (_suffixParameterName == value)
                    return;
                _suffixParameterName = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Разделитель суффикса
        /// </summary>
        public string SuffixDelimiter
        {
            get => _suffixDelimiter;
            set
            {
                // The delimiter defaults to "-" and may be set to empty or null.
                if (_suffixDelimiter == value)
                    return;
                _suffixDelimiter = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Сбрасывать нумерацию при переключении этажа
        /// </summary>
        public bool ResetByLevel
        {
            get => _resetByLevel;
            set
            {
                // Notification fires only when the flag actually flips.
                if (_resetByLevel == value)
                    return;
                _resetByLevel = value;
                OnPropertyChanged();
            }
        }

        /// <inheritdoc />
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
