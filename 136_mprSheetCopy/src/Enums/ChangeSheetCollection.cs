namespace mprSheetCopy.Enums
{
    /// <summary>
    /// How new sheets are placed into sheet collections.
    /// </summary>
    public enum ChangeSheetCollection
    {
        /// <summary>
        /// No change
        /// </summary>
        NoChange,
        /// <summary>
        /// Distribute
        /// </summary>
        Distribute,

        /// <summary>
        /// Put in one
        /// </summary>
        PutInOne
    }
}
