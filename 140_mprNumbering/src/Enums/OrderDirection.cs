namespace mprNumbering.Enums
{
    /// <summary>
    /// Направление нумерации
    /// </summary>
    public enum OrderDirection
    {
        /// <summary>По возрастанию (от первого элемента)</summary>
        Ascending,

        /// <summary>По убыванию (от последнего элемента)</summary>
        Descending,
    }
}
