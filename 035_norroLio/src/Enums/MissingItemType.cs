namespace norroLio.Enums
{
    /// <summary>
    /// <see cref="norroLio.Models.Rows.RowBase"/> missing item type
    /// </summary>
    public enum MissingItemType
    {
        /// <summary>
        /// Phase filter <see cref="norroLio.Models.Rows.PhaseFilterRow"/>
        /// </summary>
        PhaseFilter = 0,

        /// <summary>
        /// Workset <see cref="norroLio.Models.Rows.WorkSetRow"/>
        /// </summary>
        WorkSet = 1,

        /// <summary>
        /// Filter <see cref="norroLio.Models.Rows.FilterRow"/>
        /// </summary>
        Filter = 2,

        /// <summary>
        /// Material <see cref="norroLio.Models.Rows.MaterialRow"/>
        /// </summary>
        Material = 3,

        /// <summary>
        /// View template <see cref="norroLio.Models.Rows.ViewTemplateRow"/>
        /// </summary>
        ViewTemplate = 4
    }
}
