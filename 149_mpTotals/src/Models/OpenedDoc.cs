using Autodesk.AutoCAD.ApplicationServices;

namespace mpTotals.Models
{
    /// <summary>
    /// Открытый документ с чертежами
    /// </summary>
    public class OpenedDoc
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OpenedDoc"/> class.
        /// </summary>
        /// <param name="document">Объект CAD чертежа</param>
        public OpenedDoc(Document document)
        {
            // Name is copied once here, so it does not follow later changes of the document's
            // name.
            Document = document;
            Name = document.Name;
        }

        /// <summary>
        /// Объект CAD чертежа
        /// </summary>
        public Document Document { get; }

        /// <summary>
        /// Имя
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Указывает, выбран ли элемент
        /// </summary>
        public bool Selected { get; set; }
    }
}
