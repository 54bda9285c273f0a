namespace obmeRio.Enums
{
    /// <summary>
    /// Rewrite mode
    /// </summary>
    public enum RewriteMode
    {
        /// <summary>
        /// Normal
        /// </summary>
        Normal,

        /// <summary>
        /// Mask
        /// </summary>
        Mask
    }
}
