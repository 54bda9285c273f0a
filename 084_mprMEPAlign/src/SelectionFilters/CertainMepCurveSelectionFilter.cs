/*
 * Selection filter that accepts exactly the elements whose ids are in the given collection, and
 * never accepts references.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace mprMEPAlign.SelectionFilters
{
    /// <summary>
    /// Allows only the given elements.
    /// </summary>
    public class CertainMepCurveSelectionFilter : ISelectionFilter
    {
        private readonly ICollection<ElementId> _ids;

        public CertainMepCurveSelectionFilter(ICollection<ElementId> ids) => _ids = ids;

        /// <summary>
        /// Checked against the stored collection on each call, so its contents at pick time decide.
        /// </summary>
        public bool AllowElement(Element elem) => _ids.Contains(elem.Id);

        public bool AllowReference(Reference reference, XYZ position) => false;
    }
}
