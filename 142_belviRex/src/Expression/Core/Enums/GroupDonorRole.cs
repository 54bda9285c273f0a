namespace Expression.Core.Enums
{
    /// <summary>
    /// Role of a selected group expression in a source-target pair.
    /// </summary>
    public enum GroupDonorRole
    {
        /// <summary>
        /// The expression contains an explicit source element reference.
        /// </summary>
        Auto,

        /// <summary>
        /// The expression should be evaluated against source elements.
        /// </summary>
        Source,

        /// <summary>
        /// The expression should be evaluated against target elements.
        /// </summary>
        Target,

        /// <summary>
        /// The expression relates a source element to a target element.
        /// </summary>
        Pair
    }
}
