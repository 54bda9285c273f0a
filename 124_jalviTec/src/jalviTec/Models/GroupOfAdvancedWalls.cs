namespace jalviTec.Models
{
    using System.Collections.ObjectModel;
    using System.Linq;
    using ModPlusAPI.IO;
    using ModPlusAPI.Mvvm;

    /// <summary>
    /// Группа усиленных стен
    /// </summary>
    public class GroupOfAdvancedWalls : ObservableObject
    {
        private readonly ObservableCollection<AdvancedWall> _advancedWalls;

        private bool _selected = true;

        /// <summary>
        /// Инициализация нового экземпляра <see cref="GroupOfAdvancedWalls"/>
        /// </summary>
        /// <param name="defaultReinforcementData">Данные об усилении по умолчанию</param>
        public GroupOfAdvancedWalls(ReinforcementAdvancedData.WallReinforcementData defaultReinforcementData)
        {
            _advancedWalls = new ObservableCollection<AdvancedWall>();
            // The summary strings are computed from the collection, so every change re-raises them
            // for the bound view.
            _advancedWalls.CollectionChanged += (_, _) =>
            {
                OnPropertyChanged("WallLevels");
                OnPropertyChanged("WallWidths");
                OnPropertyChanged("WallHeights");
            };

            AdvancedWalls = new ReadOnlyObservableCollection<AdvancedWall>(_advancedWalls);

            ReinforcementData = new ReinforcementAdvancedData.WallReinforcementData();
            // The group holds its own copy of the defaults, so later edits do not affect the
            // default object.
            ReinforcementData.SetFrom(defaultReinforcementData);
        }

        /// <summary>
        /// Признак выбора группы
        /// </summary>
        public bool Selected
        {
            get => _selected;
            set
            {
                if (value == _selected)
                    return;
                _selected = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Стены
        /// </summary>
        public ReadOnlyObservableCollection<AdvancedWall> AdvancedWalls { get; }

        /// <summary>
        /// Данные об усилениях группы стен
        /// </summary>
        public ReinforcementAdvancedData.WallReinforcementData ReinforcementData { get; }

        /// <summary>
        /// Данные о армировании плит перекрытий и покрытий для стен, которые являются несущими и к ним примыкают плиты
        /// </summary>
        public ReinforcementAdvancedData.PlateJointsReinforcementData PlateJointsReinforcementData { get; set; }

        /// <summary>
        /// Строка уровней элементов
        /// </summary>
        public string WallLevels =>
            string.Join(
                ", ",
                _advancedWalls.Select(w => w.Level).Distinct().OrderBy(l => l, new OrdinalStringComparer()));

        /// <summary>
        /// Строка ширин стен
        /// </summary>
        public string WallWidths =>
            string.Join(", ", _advancedWalls.Select(aw => aw.WidthInMm).Distinct());

        /// <summary>
        /// Строка высот стен
        /// </summary>
        public string WallHeights =>
            string.Join(", ", _advancedWalls.SelectMany(aw => aw.HeightsInMm).Distinct());

        /// <summary>
        /// Добавление усиленной стены
        /// </summary>
        /// <param name="advancedWall">Усиленная стена</param>
        public void AddAdvancedWall(AdvancedWall advancedWall)
        {
            // All walls in the group share this one settings instance; an edit on the group
            // applies to every wall.
            advancedWall.ReinforcementData = ReinforcementData;
            _advancedWalls.Add(advancedWall);
        }

        /// <summary>
        /// Очистка
        /// </summary>
        public void Clear()
        {
            // Items are removed one by one from the end rather than cleared, so each removal
            // raises its own change event with a valid index.
            for (int i = _advancedWalls.Count - 1; i >= 0; i--)
            {
                _advancedWalls.RemoveAt(i);
            }
        }

        /// <summary>
        /// Удаление усиленной стены по индексу
        /// </summary>
        /// <param name="index">Индекс</param>
        public void RemoveAdvancedWallAt(int index)
        {
            _advancedWalls.RemoveAt(index);
        }
    }
}
