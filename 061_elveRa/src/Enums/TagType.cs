namespace elveRa.Enums
{
    /// <summary>
    /// Тип марки
    /// </summary>
    public enum TagType
    {
        /// <summary>
        /// Free is the default that TagCategoryConfigurationState sets in its constructor.
        /// </summary>
        Attached,
        Free,
        NoLeader
    }
}
