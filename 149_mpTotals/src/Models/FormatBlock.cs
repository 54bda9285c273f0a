using ModPlusAPI.Mvvm;

namespace mpTotals.Models
{
    /// <summary>
    /// Блок формата
    /// </summary>
    public class FormatBlock : ObservableObject
    {
        private bool _selected;

        /// <summary>
        /// Initializes a new instance of the <see cref="FormatBlock"/> class.
        /// </summary>
        /// <param name="name">Имя блока формата</param>
        public FormatBlock(string name)
        {
            Name = name;
        }
        
        /// <summary>
        /// Имя
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Указывает, выбран ли элемент
        /// </summary>
        public bool Selected
        {
            get => _selected;

            set
            {
                // Skipping equal values avoids raising PropertyChanged when a check box reassigns
                // the same state.
                if (_selected == value)
                    return;
                _selected = value;
                // The Selected flag is what the settings dialog checks to require at least one
                // block.
                OnPropertyChanged("Selected");
            }
        }
    }
}
