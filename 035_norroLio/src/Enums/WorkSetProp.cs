namespace norroLio.Enums
{
    /// <summary>
    /// <see cref="Autodesk.Revit.DB.Workset"/> property
    /// </summary>
    public enum WorkSetProp
    {
        /// <summary>
        /// See <see cref="Autodesk.Revit.DB.Workset.IsEditable"/>
        /// </summary>
        Editable = 0,

        /// <summary>
        /// See <see cref="Autodesk.Revit.DB.Workset.Owner"/>
        /// </summary>
        Owner = 1,

        /// <summary>
        /// Borrowers
        /// </summary>
        Borrowers = 2,

        /// <summary>
        /// See <see cref="Autodesk.Revit.DB.Workset.IsOpen"/>
        /// </summary>
        Opened = 3,

        /// <summary>
        /// See <see cref="Autodesk.Revit.DB.WorksetVisibility"/>
        /// </summary>
        VisibleInAllViews = 4
    }
}
