namespace selraLia.Models
{
    using System.Xml.Serialization;
    using Enums;
    using ModPlusAPI.Mvvm;
    using RenbeRia.Utils;

    /// <summary>
    /// Правило: элементы по фильтру переносятся на уровень и верхний уровень
    /// </summary>
    public class SettingModel : ObservableObject
    {
        private string _selectedLevelName;
        private string _selectedTopLevelName;
        private LevelType _selectedTopLevelType;

        /// <summary>
        /// Имя уровня
        /// </summary>
        public string SelectedLevelName
        {
            get => _selectedLevelName;
            set
            {
                _selectedLevelName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Тип уровня
        /// </summary>
        public LevelType SelectedLevelType { get; set; }

        /// <summary>
        /// Имя верхнего уровня
        /// </summary>
        public string SelectedTopLevelName
        {
            get => _selectedTopLevelName;
            set
            {
                _selectedTopLevelName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Тип верхнего уровня
        /// </summary>
        public LevelType SelectedTopLevelType
        {
            get => _selectedTopLevelType;
            set
            {
                _selectedTopLevelType = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsSelectedTopLevelAvailable));
            }
        }

        /// <summary>
        /// Правило меняет верхний уровень
        /// </summary>
        [XmlIgnore]
        public bool IsSelectedTopLevelAvailable => SelectedTopLevelType != LevelType.Fake;

        /// <summary>
        /// Фильтр элементов
        /// </summary>
        public ElementApplyFilter Filter { get; set; } = new ElementApplyFilter();

        /// <summary>
        /// Уровень (в старых настройках)
        /// </summary>
        public LevelModel SelectedLevel { get; set; }

        /// <summary>
        /// Верхний уровень (в старых настройках)
        /// </summary>
        public LevelModel SelectedTopLevel { get; set; }
    }
}
