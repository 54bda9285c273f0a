namespace mprToposolidFloorConverter
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI.Selection;

    /// <summary>
    /// Выбор перекрытий и топотел
    /// </summary>
    public class FloorAndToposolidSelectionFilter : ISelectionFilter
    {
        /// <inheritdoc />
        public bool AllowElement(Element elem) => elem is Floor || elem is Toposolid;

        /// <inheritdoc />
        public bool AllowReference(Reference reference, XYZ position) => false;
    }
}
