namespace elveRa.Enums
{
    /// <summary>
    /// Тип аннотации
    /// </summary>
    public enum AnnotationType
    {
        /// <summary>
        /// Declaration order fixes the implicit values 0, 1, 2, so new members belong at the end.
        /// </summary>
        Dimension,
        Elevation,
        Tag
    }
}
