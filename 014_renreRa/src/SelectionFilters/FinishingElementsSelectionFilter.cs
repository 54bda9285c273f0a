/*
 * Limits interactive picking. A non-empty allowed-id list wins; otherwise a non-empty
 * disallowed-id list excludes ids; otherwise only walls without a curtain grid, floors and
 * ceilings pass. References are never accepted.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace renreRa.SelectionFilters
{
    public class FinishingElementsSelectionFilter : ISelectionFilter
    {
        public List<ElementId> AllowedElementIds { get; init; }
        public List<ElementId> DisallowedElementIds { get; init; }
        
        public bool AllowElement(Element elem)
        {
            // When a non-empty allow list is set, the disallow list is ignored.
            if (AllowedElementIds is not null && AllowedElementIds.Any())
                return AllowedElementIds.Contains(elem.Id);
            
            if (DisallowedElementIds is not null && DisallowedElementIds.Any())
                return !DisallowedElementIds.Contains(elem.Id);
            
            return elem is Wall { CurtainGrid: null } or Floor or Ceiling;
        }

        public bool AllowReference(Reference reference, XYZ position)
        {
            return false;
        }
    }
}
