using RenbeRia.Utils;

namespace renreRa.Models.DTOs
{
    /// <summary>
    /// Основание отделочных стен для записи в Json
    /// </summary>
    public class WallBaseDto
    {
        /// <summary>Имена выбранных типов оснований</summary>
        public string[] SelectedBaseTypeNames { get; set; }

        /// <summary>Слои отделки</summary>
        public WallLayerDto[] Layers { get; set; }

        /// <summary>Фильтр оснований</summary>
        public ElementApplyFilter BasisFilterWalls { get; set; }
    }
}
