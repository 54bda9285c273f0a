namespace renreRa.Models.DTOs
{
    /// <summary>
    /// Плинтус для записи в Json
    /// </summary>
    public class BaseboardTypeDto
    {
        /// <summary>Имя типа</summary>
        public string TypeName { get; set; }

        /// <summary>Имя семейства</summary>
        public string FamilyName { get; set; }

        /// <summary>Высота, мм</summary>
        public double Height { get; set; }

        /// <summary>Точка отсчета высоты</summary>
        public int OffsetOrigin { get; set; }

        /// <summary>Смещение, мм</summary>
        public double OffsetMm { get; set; }
    }
}
