namespace renreRa.Models {

    /// <summary>
    /// Слой отделки для таблицы перечня отделкий
    /// </summary>
    public class WallLayerItem {
        /// <summary>
        /// Получает или задает данные о типе отделки
        /// </summary>
        public TypeNameItem FinishingTypeNameItem { get; set; }

        /// <summary>
        /// Получает или задает размер смещения для верхней точки
        /// </summary>
        public double TopOffset { get; set; }

        /// <summary>
        /// Получает или задает размер смещения для нижней точки
        /// </summary>
        public double BottomOffset { get; set; }

        /// <summary>
        /// Получает или задает высоту стены
        /// </summary>
        public double WallHeight { get; set; }

        /// <summary>
        /// Получает или задает значение, определяющее 
        /// необходимо ли рассчитывать смещение для верхней точки 
        /// (Иначе значение смещения будет равно нулю)
        /// </summary>
        public bool TopOffsetVisible { get; set; } = true;

        /// <summary>
        /// Получает или задает номер слоя
        /// </summary>
        public int NumberLayer { get; set; } = 1;

        /// <summary>
        /// Получает или задает значение, определяющее, является ли слой
        /// граничным для текущей отделки (первый слой в каждой отделке!)
        /// </summary>
        public bool IsBorderRoom { get; set; } = true;
    }
}
