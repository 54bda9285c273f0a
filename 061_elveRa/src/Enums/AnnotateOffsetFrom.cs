namespace elveRa.Enums
{
    /// <summary>
    /// Offset from
    /// </summary>
    public enum AnnotateOffsetFrom
    {
        /// <summary>
        /// Defers to the offset set in the parent state rather than choosing an origin itself.
        /// </summary>
        ByMainConfiguration = 0,
        
        /// <summary>
        /// From element
        /// </summary>
        FromElement = 1,
        
        /// <summary>
        /// Numbers are explicit, so existing members must keep their values; renumbering changes
        /// what already stored settings mean.
        /// </summary>
        FromOutline = 2,
        
        FromCropBox = 3
    }
}
