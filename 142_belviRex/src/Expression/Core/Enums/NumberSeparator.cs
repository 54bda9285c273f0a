namespace Expression.Core.Enums
{
    /// <summary>
    /// Named separator consumed by expression writers.
    /// </summary>
    public enum NumberSeparator
    {
        /// <summary>
        /// Use <see cref="System.Globalization.CultureInfo.CurrentCulture"/>.
        /// </summary>
        System,

        /// <summary>
        /// Use an invariant period as the decimal separator.
        /// </summary>
        Dot,

        /// <summary>
        /// Use an invariant comma as the decimal separator.
        /// </summary>
        Comma
    }
}
