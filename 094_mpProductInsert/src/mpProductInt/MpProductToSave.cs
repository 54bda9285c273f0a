namespace mpProductInt
{
    /// <summary>
    /// Данные изделия, сохраняемые в объекте чертежа
    /// </summary>
    public class MpProductToSave
    {
        /// <summary>
        /// Имя раздела базы данных
        /// </summary>
        public string BaseName { get; set; }

        /// <summary>
        /// Идентификатор документа в разделе
        /// </summary>
        public int DocumentId { get; set; }

        /// <summary>
        /// Значение первого свойства элемента документа
        /// </summary>
        public string ItemName { get; set; }

        public double? Length { get; set; }

        public double? Diameter { get; set; }

        public double? Width { get; set; }

        public double? Height { get; set; }

        public double? Mass { get; set; }
    }
}
