using Teigha.Colors;
using Teigha.DatabaseServices;

namespace peldeNia.Models
{
    /// <summary>
    /// Слой
    /// </summary>
    public class LayerData
    {
        /// <summary>
        /// Имя слоя
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Описание
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Заморожен
        /// </summary>
        public bool IsFrozen { get; set; }

        /// <summary>
        /// Скрыт
        /// </summary>
        public bool IsHidden { get; set; }

        /// <summary>
        /// Заблокирован
        /// </summary>
        public bool IsLocked { get; set; }

        /// <summary>
        /// Выключен
        /// </summary>
        public bool IsOff { get; set; }

        /// <summary>
        /// Выводится на печать
        /// </summary>
        public bool IsPlottable { get; set; }

        /// <summary>
        /// Заморожен в новых видовых экранах
        /// </summary>
        public bool ViewportVisibilityDefault { get; set; }

        /// <summary>
        /// Цвет
        /// </summary>
        public Color Color { get; set; }

        /// <summary>
        /// Тип линий
        /// </summary>
        public ObjectId LinetypeObjectId { get; set; }

        /// <summary>
        /// Вес линий
        /// </summary>
        public LineWeight LineWeight { get; set; }
    }
}
