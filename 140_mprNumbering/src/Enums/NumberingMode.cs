namespace mprNumbering.Enums
{
    /// <summary>
    /// Режим нумерации
    /// </summary>
    public enum NumberingMode
    {
        /// <summary>Нумерация элементов в виде</summary>
        InView,

        /// <summary>Нумерация строк спецификации</summary>
        InSchedule,
    }
}
