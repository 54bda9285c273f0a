namespace RenbeRia.Enums
{
    /// <summary>
    /// Зона раскраски вкладки документа
    /// </summary>
    public enum TabColorizeZone
    {
        /// <summary>Фон</summary>
        Background,

        /// <summary>Левая граница</summary>
        BorderLeft,

        /// <summary>Верхняя граница</summary>
        BorderTop,

        /// <summary>Правая граница</summary>
        BorderRight,

        /// <summary>Нижняя граница</summary>
        BorderBottom,

        /// <summary>Все границы</summary>
        BorderAll
    }
}
