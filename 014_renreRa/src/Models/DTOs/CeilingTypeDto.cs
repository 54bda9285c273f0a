namespace renreRa.Models.DTOs
{
    /// <summary>
    /// Тип потолка для записи в Json
    /// </summary>
    public class CeilingTypeDto
    {
        /// <summary>Имя типа</summary>
        public string TypeName { get; set; }

        /// <summary>Имя семейства</summary>
        public string FamilyName { get; set; }

        /// <summary>Точка отсчета высоты</summary>
        public int OffsetOrigin { get; set; }

        /// <summary>Смещение от уровня, мм</summary>
        public double LevelOffsetMm { get; set; }

        /// <summary>Смещение от верха помещения, мм</summary>
        public double TopOffsetMm { get; set; }

        /// <summary>Смещение от границы, мм</summary>
        public double BoundaryOffsetMm { get; set; }
    }
}
