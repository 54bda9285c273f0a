using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace mprNumbering
{
    /// <summary>
    /// Фильтр выбора по списку ид
    /// </summary>
    public class ElementIdsSelectionFilter : ISelectionFilter
    {
        private readonly HashSet<ElementId> _allowedIds;
        /// <summary>
        /// Фильтр выбора по списку ид
        /// </summary>
        /// <param name="allowedIds">Список разрешенных ид</param>
        public ElementIdsSelectionFilter(IEnumerable<ElementId> allowedIds)
        {
            // Copied into a set, so later changes to the given list have no effect and lookups by
            // id stay fast.
            _allowedIds = new HashSet<ElementId>(allowedIds);
        }

        /// <inheritdoc />
        public bool AllowElement(Element elem)
        {
            // An element passes only if its id was in the list given to the constructor.
            return elem != null && _allowedIds.Contains(elem.Id);
        }

        /// <inheritdoc />
        public bool AllowReference(Reference reference, XYZ position)
        {
            return false;
        }
    }
}
