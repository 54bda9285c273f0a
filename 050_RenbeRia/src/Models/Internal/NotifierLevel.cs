namespace RenbeRia.Models.Internal
{
    /// <summary>
    /// Уровень подсказки о давности синхронизации
    /// </summary>
    public enum NotifierLevel
    {
        /// <summary>Нет подсказки</summary>
        None,

        /// <summary>Зеленая</summary>
        Green,

        /// <summary>Оранжевая</summary>
        Orange,

        /// <summary>Красная</summary>
        Red
    }
}
