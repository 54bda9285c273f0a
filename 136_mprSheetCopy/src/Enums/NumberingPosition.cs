namespace mprSheetCopy.Enums
{
    /// <summary> Numbering position in new view name </summary>
    public enum NumberingPosition
    {
        /// <summary>
        /// Number placed before the new view name.
        /// </summary>
        Start,

        /// <summary>
        /// Number placed after the new view name.
        /// </summary>
        End
    }
}
