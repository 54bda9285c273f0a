using norbeRa;
using ModPlusAPI.Annotations;
using ModPlusAPI.Mvvm;

namespace mpProductInsert.Models
{
    /// <summary> Документ для отображения в таблице связанных документов </summary>
    public class DocToShow : ObservableObject
    {
        private bool _show;

        /// <summary> Документ для отображения в таблице связанных документов </summary>
        public DocToShow(DbDocument document, bool show)
        {
            Document = document;
            // Name is built once here; later changes to Document or its fields do not update it.
            Name = Document.DocumentType + " " + Document.DocumentNumber + ". " + Document.DocumentName;
            _show = show;
        }

        public DbDocument Document { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Raises change notification so the related-documents list reflects toggling.
        /// </summary>
        public bool Show
        {
            get => _show;
            set
            {
                _show = value;
                OnPropertyChanged("Show");
            }
        }
    }
}
