using ModPlusAPI.Mvvm;

namespace solnoriaTotals.Models
{
    /// <summary>
    /// Блок, который можно выбрать как форматку
    /// </summary>
    public class FormatBlock : ObservableObject
    {
        private bool _selected;

        /// <summary>
        /// Initializes a new instance of the <see cref="FormatBlock"/> class.
        /// </summary>
        /// <param name="name">Имя блока</param>
        public FormatBlock(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Имя блока
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Выбран для поиска
        /// </summary>
        public bool Selected
        {
            get => _selected;
            set
            {
                if (_selected == value)
                    return;
                _selected = value;
                OnPropertyChanged();
            }
        }
    }
}
