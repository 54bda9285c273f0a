using HostMgd.ApplicationServices;

namespace solnoriaTotals.Models
{
    /// <summary>
    /// Открытый чертёж, в котором можно искать
    /// </summary>
    public class OpenedDoc
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OpenedDoc"/> class.
        /// </summary>
        /// <param name="document">Чертёж</param>
        public OpenedDoc(Document document)
        {
            Document = document;
            Name = document.Name;
        }

        /// <summary>
        /// Чертёж
        /// </summary>
        public Document Document { get; }

        /// <summary>
        /// Имя чертежа (на момент открытия окна)
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Выбран для поиска
        /// </summary>
        public bool Selected { get; set; }
    }
}
