namespace renreRa.Models.DTOs
{
    /// <summary>
    /// Тип пола для записи в Json
    /// </summary>
    public class FloorTypeDto
    {
        /// <summary>Имя типа</summary>
        public string TypeName { get; set; }

        /// <summary>Имя семейства</summary>
        public string FamilyName { get; set; }

        /// <summary>Смещение от уровня, мм</summary>
        public double LevelOffsetMm { get; set; }

        /// <summary>Пол под отделочными стенами</summary>
        public bool IsUnderWalls { get; set; }
    }
}
