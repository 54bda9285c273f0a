namespace norroLio.Enums
{
    /// <summary>
    /// Rows view filter
    /// </summary>
    public enum RowsFilter
    {
        /// <summary>
        /// Properties
        /// </summary>
        Props = 0,
        
        /// <summary>
        /// Controlled parameters
        /// </summary>
        ControlledParameters = 1,

        /// <summary>
        /// Model overrides
        /// </summary>
        ModelOverides = 2,

        /// <summary>
        /// Annotation overides
        /// </summary>
        AnnotationOverides = 3,

        /// <summary>
        /// Analytical overides
        /// </summary>
        AnaliticalOverides = 4,

        /// <summary>
        /// Filter overrides
        /// </summary>
        FilterOverrides = 5,

        /// <summary>
        /// Not overrided filters
        /// </summary>
        ExistsFilterOverrides = 6,

        /// <summary>
        /// Workset visibility 
        /// </summary>
        WorksetVisibility = 7,

        /// <summary>
        /// RevitLink override
        /// </summary>
        RevitLinkOverides = 8
    }
}
