namespace pelleLia.Enums
{
    /// <summary>
    /// Условие снятия отметки с отверстий по размеру
    /// </summary>
    public enum UncheckHolesCondition
    {
        /// <summary>
        /// Любая сторона меньше заданного размера
        /// </summary>
        AnySide = 0,

        /// <summary>
        /// Обе стороны меньше заданного размера
        /// </summary>
        BothSides = 1
    }
}
