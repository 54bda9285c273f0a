namespace jalviTec.Enums
{
    /// <summary>
    /// Тип выпусков вертикальных стержней в пересечениях
    /// </summary>
    public enum IntersectionVerticalJointsType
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
        /// Выпуск стержней за верх стены
        /// </summary>
        StickOut,

        /// <summary>
        /// Бутылочные (с отгибом)
        /// </summary>
        Bottle
    }
}
