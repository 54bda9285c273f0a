namespace mpTotals.Models
{
    /// <summary>
    /// Норм. документ
    /// </summary>
    public class NormDoc
    {
        /// <summary>
        /// Наименование
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Обозначение
        /// </summary>
        public string Number { get; set; }
    }
}
