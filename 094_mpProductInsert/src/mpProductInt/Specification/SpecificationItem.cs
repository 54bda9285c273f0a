namespace mpProductInt.Specification
{
    /// <summary>
    /// Строка спецификации
    /// </summary>
    public class SpecificationItem
    {
        /// <summary>
        /// Позиция
        /// </summary>
        public string Position { get; set; }

        /// <summary>
        /// Обозначение
        /// </summary>
        public string Designation { get; set; }

        /// <summary>
        /// Наименование
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Количество
        /// </summary>
        public string Count { get; set; }

        /// <summary>
        /// Масса единицы
        /// </summary>
        public string Mass { get; set; }

        /// <summary>
        /// Примечание
        /// </summary>
        public string Note { get; set; }
    }
}
