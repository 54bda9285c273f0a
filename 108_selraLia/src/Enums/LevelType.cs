namespace selraLia.Enums
{
    /// <summary>
    /// Тип уровня в списке уровней
    /// </summary>
    public enum LevelType
    {
        /// <summary>
        /// Уровень модели
        /// </summary>
        Model,

        /// <summary>
        /// Ближайший к элементу уровень
        /// </summary>
        Closest,

        /// <summary>
        /// Ближайший уровень снизу
        /// </summary>
        ClosestBelow,

        /// <summary>
        /// Ближайший уровень сверху
        /// </summary>
        ClosestAbove,

        /// <summary>
        /// Уровень не меняется
        /// </summary>
        Fake,

        /// <summary>
        /// Отключить привязку
        /// </summary>
        NoBind,

        /// <summary>
        /// Сохраненный уровень, которого нет в модели
        /// </summary>
        Invalid
    }
}
