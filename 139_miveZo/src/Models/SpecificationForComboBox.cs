namespace miveZo.Models
{
    /// <summary>
    /// Спецификация в списке выбора: имя и идентификатор чертежа
    /// </summary>
    public class SpecificationForComboBox
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SpecificationForComboBox"/> class.
        /// </summary>
        public SpecificationForComboBox(string name, string dwgId)
        {
            Name = name;
            DwgId = dwgId;
        }

        /// <summary>
        /// Имя спецификации
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Идентификатор чертежа
        /// </summary>
        public string DwgId { get; }

        /// <summary>
        /// Спецификация сохранена в файле данных пользователя
        /// </summary>
        public bool IsSaved { get; set; }
    }
}
