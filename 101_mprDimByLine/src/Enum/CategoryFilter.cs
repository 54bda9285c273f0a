namespace mprDimByLine.Enum
{
    /// <summary>
    /// Раздел, в котором показывается категория
    /// </summary>
    public enum CategoryFilter
    {
        Architecture,
        Electrical,
        Mechanical,
        Piping,
        Structure
    }
}
