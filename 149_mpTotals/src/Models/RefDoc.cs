namespace mpTotals.Models
{
    /// <summary>
    /// Ссылочный документ
    /// </summary>
    public class RefDoc
    {
        /// <summary>
        /// Номер документа
        /// </summary>
        public string DocNumber { get; set; }

        /// <summary>
        /// Наименование документа
        /// </summary>
        public string DocName { get; set; }

        /// <summary>
        /// Примечание
        /// </summary>
        public string DocNote { get; set; }
    }
}
