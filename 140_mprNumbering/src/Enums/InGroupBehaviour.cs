namespace mprNumbering.Enums
{
    /// <summary>
    /// Нумерация внутри групп
    /// </summary>
    public enum InGroupBehaviour
    {
        /// <summary>Нумерация в каждой группе начинается заново</summary>
        Reset,

        /// <summary>Один номер на группу</summary>
        OneNumberPerGroup,

        /// <summary>Сквозная нумерация, группы по возрастанию значения</summary>
        ThroughWithSortingAscending,

        /// <summary>Сквозная нумерация, группы по убыванию значения</summary>
        ThroughWithSortingDescending,

        /// <summary>Номера повторяются в каждой группе спецификации</summary>
        Repeat,

        /// <summary>Сквозная нумерация групп спецификации (номера не повторяются)</summary>
        Unique,
    }
}
