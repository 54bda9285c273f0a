using ModPlusAPI.Mvvm;
using Teigha.DatabaseServices;

namespace solnoriaTotals.Models
{
    /// <summary>
    /// Лист (вкладка пространства листа), в котором можно искать
    /// </summary>
    public class LayoutToSearch : ObservableObject
    {
        private bool _selected;

        /// <summary>
        /// Initializes a new instance of the <see cref="LayoutToSearch"/> class.
        /// </summary>
        /// <param name="layout">Лист</param>
        public LayoutToSearch(Layout layout)
        {
            Layout = layout;
        }

        /// <summary>
        /// Лист
        /// </summary>
        public Layout Layout { get; }

        /// <summary>
        /// Выбран для поиска
        /// </summary>
        public bool Selected
        {
            get => _selected;
            set
            {
                _selected = value;
                OnPropertyChanged();
            }
        }
    }
}
