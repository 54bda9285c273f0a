namespace renreRa.Models.DTOs
{
    /// <summary>
    /// Слой отделки стены для записи в Json
    /// </summary>
    public class WallLayerDto
    {
        /// <summary>Номер слоя</summary>
        public int NumberLayer { get; set; }

        /// <summary>Имя типа отделочной стены</summary>
        public string FinishingWallTypeName { get; set; }

        /// <summary>Имя семейства отделочной стены</summary>
        public string FinishingWallFamilyName { get; set; }

        /// <summary>Граница помещения</summary>
        public bool IsBorderRoom { get; set; }

        /// <summary>Смещение низа, мм</summary>
        public double BottomOffsetMm { get; set; }

        /// <summary>Смещение верха, мм</summary>
        public double TopOffsetMm { get; set; }

        /// <summary>Высота стены</summary>
        public double WallHeight { get; set; }

        /// <summary>Показывать смещение верха</summary>
        public bool TopOffsetVisible { get; set; }
    }
}
