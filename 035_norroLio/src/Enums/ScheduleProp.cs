namespace norroLio.Enums
{
    /// <summary>
    /// <see cref="Autodesk.Revit.DB.ViewSchedule"/> property
    /// </summary>
    public enum ScheduleProp
    {
        /// <summary>
        /// Phase filter <see cref="Autodesk.Revit.DB.BuiltInParameter.VIEW_PHASE_FILTER"/>
        /// </summary>
        PhaseFilter = 0,

        /// <summary>
        /// Show title
        /// </summary>
        ShowTitle = 1,

        /// <summary>
        /// Show headers
        /// </summary>
        ShowHeaders = 2,

        /// <summary>
        /// Show grid lines
        /// </summary>
        ShowGridLines = 3,

        /// <summary>
        /// Title text type
        /// </summary>
        TitleTextType = 4,

        /// <summary>
        /// Header text type
        /// </summary>
        HeaderTextType = 5,

        /// <summary>
        /// Body text type
        /// </summary>
        BodyTextType = 6,

        /// <summary>
        /// Has striped rows
        /// </summary>
        HasStripedRows = 7,

        /// <summary>
        /// Stripe rows
        /// </summary>
        StripeRows = 8,

        /// <summary>
        /// Stripe first row color
        /// </summary>
        StripeFirstRowColor = 9,

        /// <summary>
        /// Stripe second row color
        /// </summary>
        StripeSecondRowColor = 10
    }
}
