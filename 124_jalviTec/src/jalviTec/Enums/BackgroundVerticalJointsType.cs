namespace jalviTec.Enums
{
    /// <summary>
    /// Тип выпусков фоновых вертикальных стержней
    /// </summary>
    public enum BackgroundVerticalJointsType
    {
        /// <summary>
        /// Без выпусков
        /// </summary>
        None,

        /// <summary>
        /// Прямые (под нахлест)
        /// </summary>
        Straight,

        /// <summary>
        /// Прямые с разной длиной выпусков
        /// </summary>
        StraightDifferentTails,

        /// <summary>
        /// С отгибами в плите
        /// </summary>
        BendsInPlate,

        /// <summary>
        /// Г-образными стержнями с отгибами в плите
        /// </summary>
        BendsInPlateLShapedBars,

        /// <summary>
        /// Выпуск стержней за верх стены
        /// </summary>
        StickOut,

        /// <summary>
        /// Бутылочные (с отгибом)
        /// </summary>
        Bottle,

        /// <summary>
        /// Одиночными П-образными стержнями
        /// </summary>
        SingleUShaped
    }
}
