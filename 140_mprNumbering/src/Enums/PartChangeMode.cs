namespace mprNumbering.Enums
{
    /// <summary>
    /// Правило изменения части составного номера
    /// </summary>
    public enum PartChangeMode
    {
        /// <summary>После достижения лимита следующей частью</summary>
        AfterNextPartLimit,

        /// <summary>С каждым номером</summary>
        EachNumber,
    }
}
