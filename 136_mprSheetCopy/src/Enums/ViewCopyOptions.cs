namespace mprSheetCopy.Enums
{
    /// <summary> Copy options </summary>
    public enum ViewCopyOptions
    {
        /// <summary> Duplicate without detailing </summary>
        Duplicate,

        /// <summary> Duplicate with detailing </summary>
        WithDetailing,

        /// <summary> Duplicate as dependent </summary>
        AsDependent
    }
}
