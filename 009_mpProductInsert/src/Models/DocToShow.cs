using norbeRa;
using ModPlusAPI.Mvvm;

namespace mpProductInsert.Models
{
    /// <summary>
    /// Документ для просмотра на палитре изделия
    /// </summary>
    public class DocToShow : ObservableObject
    {
        private bool _show;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="DocToShow"/> 
        /// </summary>
        /// <param name="document">Документ</param>
        /// <param name="show">Отображать</param>
        public DocToShow(DbDocument document, bool show)
        {
            Document = document;
            // Name is built once from the document; later changes to Document or its fields do not
            // update it. Example: type "GOST", number "8509", name "Angles" gives "GOST 8509.
            // Angles".
            Name = $"{Document.DocumentType} {Document.DocumentNumber}. {Document.DocumentName}";
            // Sets the field directly so construction raises no change notification.
            _show = show;
        }

        /// <summary>
        /// Документ
        /// </summary>
        public DbDocument Document { get; set; }

        /// <summary>
        /// Название
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Отображать
        /// </summary>
        public bool Show
        {
            get => _show;
            set
            {
                _show = value;
                // Raised on every assignment, even when the value is unchanged.
                OnPropertyChanged();
            }
        }
    }
}
