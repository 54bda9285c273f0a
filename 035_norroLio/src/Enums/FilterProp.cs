namespace norroLio.Enums
{
    /// <summary>
    /// <see cref="Autodesk.Revit.DB.ParameterFilterElement"/> properties
    /// </summary>
    public enum FilterProp
    {
        /// <summary>
        /// <see cref="Autodesk.Revit.DB.ParameterFilterElement.GetCategories"/>
        /// </summary>
        Categories = 0,

        /// <summary>
        /// <see cref="Autodesk.Revit.DB.ParameterFilterElement.GetElementFilter"/>
        /// </summary>
        Rules = 1,

        /// <summary>
        /// Rules count
        /// </summary>
        RulCount = 2
    }
}
