using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace dorsaNix.Utils
{
    /// <summary>
    /// Curve selection filter
    /// </summary>
    public class CurveSelectionFilter : ISelectionFilter
    {
        /// <summary>
        /// Allow select element
        /// </summary>
        /// <param name="elem">Element</param>
        /// <returns>True - allow, False - not</returns>
        public bool AllowElement(Element elem) => elem is ModelCurve || elem is DetailCurve;

        /// <summary>
        /// Is not supported
        /// </summary>
        /// <param name="reference">Reference</param>
        /// <param name="position">Position</param>
        /// <returns>True - allow, False - not</returns>
        /// <exception cref="System.NotSupportedException"></exception>
        public bool AllowReference(Reference reference, XYZ position) => throw new System.NotSupportedException();
    }
}
