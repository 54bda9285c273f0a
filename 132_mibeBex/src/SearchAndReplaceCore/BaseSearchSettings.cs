namespace SearchAndReplaceCore
{
    using Enum;
    using ModPlusAPI.Models;

    /// <summary>
    /// Общие настройки поиска: искомое значение и способ сравнения
    /// </summary>
    public abstract class BaseSearchSettings : BaseConfiguration
    {
        private bool _caseSensitive;
        private bool _wholeWord;
        private ComparisonMode _comparisonMode;
        private string _currentSearchValue;

        /// <summary>
        /// Учитывать регистр
        /// </summary>
        public bool CaseSensitive
        {
            get => _caseSensitive;
            set
            {
                if (_caseSensitive == value)
                    return;
                _caseSensitive = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Только слово целиком (для обычного поиска и регулярных выражений)
        /// </summary>
        public bool WholeWord
        {
            get => _wholeWord;
            set
            {
                if (_wholeWord == value)
                    return;
                _wholeWord = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Способ сравнения
        /// </summary>
        public ComparisonMode ComparisonMode
        {
            get => _comparisonMode;
            set
            {
                if (_comparisonMode == value)
                    return;
                _comparisonMode = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Искомое значение текущего поиска (искомая часть пары поиска и замены). Пустое значение
        /// находит только пустые значения
        /// </summary>
        public string CurrentSearchValue
        {
            get => _currentSearchValue;
            set
            {
                if (_currentSearchValue == value)
                    return;
                _currentSearchValue = value;
                OnPropertyChanged();
            }
        }
    }
}
