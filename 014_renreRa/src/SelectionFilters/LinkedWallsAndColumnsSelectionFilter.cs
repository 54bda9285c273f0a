/*
 * Selection filter for picking walls and columns inside linked models. At element level it admits
 * only link instances whose linked document is loaded. For a picked reference it resolves the
 * element through the given document and defers to the plain wall and column filter.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using renreRa.Helpers;

namespace renreRa.SelectionFilters
{
    /// <summary>
    ///     Выборка ссылочных стен и колонн
    /// </summary>
    public class LinkedWallsAndColumnsSelectionFilter : ISelectionFilter
    {
        private readonly Document _document;
        private readonly WallsAndColumnsSelectionFilter _wallsAndColumnsSelectionFilter = new WallsAndColumnsSelectionFilter();

        /// <summary>
        ///     Выборка ссылочных стен и колонн
        /// </summary>
        /// <param name="document">Текущий документ</param>
        public LinkedWallsAndColumnsSelectionFilter(Document document)
        {
            _document = document;
        }

        /// <inheritdoc />
        public bool AllowElement(Element elem)
        {
            // GetLinkDocument returns null for an unloaded link, so such links cannot be picked
            // into.
            if (elem is RevitLinkInstance link && link.GetLinkDocument() != null)
                return true;
            return false;
        }

        /// <inheritdoc />
        public bool AllowReference(Reference reference, XYZ position)
        {
            // A reference that does not resolve to an element is rejected before the wall and
            // column test.
            var element = RevitUtils.GetElement(_document, reference);
            return element != null && _wallsAndColumnsSelectionFilter.AllowElement(element);
        }
    }
}
