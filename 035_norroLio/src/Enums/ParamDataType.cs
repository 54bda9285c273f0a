namespace norroLio.Enums
{
    /// <summary>
    /// Parameters of type <see cref="Autodesk.Revit.DB.Parameter"/>
    /// </summary>
    public enum ParamDataType
    {
        /// <summary>
        /// Int32
        /// </summary>
        Integer = 0,

        /// <summary>
        /// Double
        /// </summary>
        Double = 1,

        /// <summary>
        /// String
        /// </summary>
        String = 2,

        /// <summary>
        /// Bool
        /// </summary>
        Bool = 3,

        /// <summary>
        /// ElementId
        /// </summary>
        Reference = 4,

        /// <summary>
        /// Workset
        /// </summary>
        WorkSet = 5
    }
}
