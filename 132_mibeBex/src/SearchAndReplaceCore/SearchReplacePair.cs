namespace SearchAndReplaceCore
{
    using System.Xml.Serialization;
    using ModPlusAPI.Mvvm;

    /// <summary>
    /// Пара Искать/Заменить
    /// </summary>
    public class SearchReplacePair : ObservableObject
    {
        private string _toFind;
        private string _toReplace;
        private bool _hasDuplicate;
        private string _invalidCounterPlaceholder;

        /// <summary>
        /// Пустая пара
        /// </summary>
        public SearchReplacePair()
        {
        }

        /// <summary>
        /// Пара с заданными значениями
        /// </summary>
        public SearchReplacePair(string toFind, string toReplace)
        {
            _toFind = toFind;
            _toReplace = toReplace;
        }

        /// <summary>
        /// Что искать
        /// </summary>
        public string ToFind
        {
            get => _toFind;
            set
            {
                if (_toFind == value)
                    return;
                _toFind = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsValid));
            }
        }

        /// <summary>
        /// На что заменить (может содержать счетчики, см. <see cref="Counters.CounterExpander"/>)
        /// </summary>
        public string ToReplace
        {
            get => _toReplace;
            set
            {
                if (_toReplace == value)
                    return;
                _toReplace = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Пара участвует в поиске: задано, что искать
        /// </summary>
        [XmlIgnore]
        public bool IsValid => !string.IsNullOrEmpty(ToFind);

        /// <summary>
        /// Есть другая пара с тем же искомым значением (без учета регистра)
        /// </summary>
        [XmlIgnore]
        public bool HasDuplicate
        {
            get => _hasDuplicate;
            set
            {
                if (_hasDuplicate == value)
                    return;
                _hasDuplicate = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Первый некорректный счетчик в значении замены или null
        /// </summary>
        [XmlIgnore]
        public string InvalidCounterPlaceholder
        {
            get => _invalidCounterPlaceholder;
            set
            {
                if (_invalidCounterPlaceholder == value)
                    return;
                _invalidCounterPlaceholder = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(HasInvalidCounterPlaceholder));
            }
        }

        /// <summary>
        /// В значении замены есть некорректный счетчик
        /// </summary>
        [XmlIgnore]
        public bool HasInvalidCounterPlaceholder => !string.IsNullOrEmpty(InvalidCounterPlaceholder);
    }
}
