namespace dalnoRex.Enums
{
    /// <summary>
    /// Наличие параметра в файле общих параметров
    /// </summary>
    public enum StatusBySpf
    {
        NotFound,
        Found,
        /// <summary>
        /// Matched by GUID only.
        /// </summary>
        FoundByGuid,
        FoundByName,
        SpfNotSpecified
    }
}
