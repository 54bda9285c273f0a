namespace dorsaNix.Enums
{
    /// <summary>
    /// Направление сортировки
    /// </summary>
    public enum SortDirection
    {
        /// <summary>По возрастанию</summary>
        Asc,

        /// <summary>По убыванию</summary>
        Desc
    }
}
