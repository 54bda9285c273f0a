namespace peldeNia.Models
{
    using Teigha.LayerManager;

    /// <summary>
    /// Базовый класс для моделей
    /// </summary>
    public abstract class BaseStandardItem
    {
        /// <summary>
        /// Gets Идентификатор элемента стандарта.
        /// </summary>
        public abstract string Name { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether Selected
        /// </summary>
        public bool Selected { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether Можно ли удалить
        /// </summary>
        public bool CanDelete { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether Элемент добавлен из стандарта ModPlus
        /// </summary>
        public bool IsMPStandard { get; set; }
    }
}
