using Autodesk.Revit.DB;
using ModPlusAPI.Mvvm;

namespace mprEqualCurtainWalls.Model
{
    /// <summary>
    /// Элемент совмещённой стены для диалога
    /// </summary>
    public class FoundCurtainWall : ObservableObject
    {
        /// <summary>
        /// Создание экземпляра <see cref="FoundCurtainWall"/>
        /// </summary>
        /// <param name="wall"></param>
        public FoundCurtainWall(Wall wall) => Wall = wall;
        
        /// <summary>
        /// Элемент совмещённой стены
        /// </summary>
        public Wall Wall { get; }
        
        /// <summary>
        /// Marks whether this wall will be processed.
        /// </summary>
        private bool _isChecked;

        /// <summary>
        /// True - элемент должен быть обработан
        /// </summary>
        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                // Setting the same value raises no change notification.
                if (_isChecked == value)
                    return;
                _isChecked = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Имя для отображения
        /// </summary>
        public string Name => $"{Wall.Name} ({Wall.Id})";
    }
}
