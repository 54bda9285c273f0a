namespace mprNumbering.Enums
{
    /// <summary>
    /// Источник группировки
    /// </summary>
    public enum GroupingSource
    {
        /// <summary>Значение параметра</summary>
        Parameter,

        /// <summary>Группы спецификации</summary>
        ScheduleGroups,
    }
}
