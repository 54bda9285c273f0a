namespace norroLio.Enums
{
    /// <summary>
    /// <see cref="Autodesk.Revit.DB.Parameter"/> type
    /// </summary>
    public enum ParamType
    {
        /// <summary>
        /// Shared
        /// </summary>
        Shared = 0,

        /// <summary>
        /// Project
        /// </summary>
        Project = 1,

        /// <summary>
        /// Built-in
        /// </summary>
        Built = 2
    }
}
