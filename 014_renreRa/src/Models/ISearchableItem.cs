namespace renreRa.Models
{
    /// <summary>
    /// Элемент списка, который показывает или скрывает поиск контрола выбора с поиском
    /// </summary>
    public interface ISearchableItem
    {
        /// <summary>Заголовок, по которому ищется элемент</summary>
        string Title { get; }

        /// <summary>Для элемента не найден соответствующий тип: он скрыт при любом поиске</summary>
        bool IsNotFound { get; }

        /// <summary>Видим ли элемент в списке (задаётся поиском)</summary>
        bool IsVisible { get; set; }
    }
}
