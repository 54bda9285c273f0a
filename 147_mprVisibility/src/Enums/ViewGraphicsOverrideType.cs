namespace mprVisibility.Enums
{
    /// <summary>
    /// Selects which visibility group of a view is read or written, and which of them a view
    /// template can control.
    /// </summary>
    internal enum ViewGraphicsOverrideType
    {
        /// <summary>
        /// Model category visibility
        /// </summary>
        Model,
        /// <summary>
        /// Annotation category visibility
        /// </summary>
        Annotation,
        /// <summary>
        /// Analytical model category visibility
        /// </summary>
        AnalyticalModel,
        /// <summary>
        /// Import category visibility
        /// </summary>
        Import,
        /// <summary>
        /// Filters visibility
        /// </summary>
        Filters,
        /// <summary>
        /// Links visibility
        /// </summary>
        RvtLinks,
        /// <summary>
        /// Worksets visibility
        /// </summary>
        Worksets,
        /// <summary>
        /// Point cloud visibility
        /// </summary>
        PointClouds
    }
}
