using Autodesk.AutoCAD.DatabaseServices;
using ModPlusAPI.Mvvm;

namespace mpTotals.Models
{
    /// <summary>
    /// Листы вкладок для поиска
    /// </summary>
    public class LayoutToSearch : ObservableObject
    {
        private bool _selected;

        /// <summary>
        /// Initializes a new instance of the <see cref="LayoutToSearch"/> class.
        /// </summary>
        /// <param name="layout">Вкладка для поиска</param>
        public LayoutToSearch(Layout layout)
        {
            Layout = layout;
        }

        /// <summary>
        /// Лист вкладок
        /// </summary>
        public Layout Layout { get; }

        /// <summary>
        /// Указывает, выбран ли элемент
        /// </summary>
        public bool Selected
        {
            get => _selected;

            set
            {
                // Raises PropertyChanged on every assignment, even when the value does not change.
                _selected = value;
                OnPropertyChanged("Selected");
            }
        }
    }
}
