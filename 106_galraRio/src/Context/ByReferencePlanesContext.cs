/*
 * Context for splitting by reference planes. PickElements prompts through a filter for planes,
 * resolves each reference in the current document and wraps it, and each call replaces the
 * previous list.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using galraRio.Enums;
using galraRio.SelectionFilters;
using galraRio.Wrappers;
using ModPlusAPI;

namespace galraRio.Context
{
    /// <summary>
    /// Разрезание по выбранным опорным плоскостям
    /// </summary>
    public class ByReferencePlanesContext : PartContextBase
    {
        /// <inheritdoc />
        public override SplitMethod SplitMethod => SplitMethod.ByReferencePlanes;

        /// <summary>Выбранные опорные плоскости</summary>
        public List<ReferencePlaneWrapper> ReferencePlanes { get; private set; } = new List<ReferencePlaneWrapper>();

        /// <inheritdoc />
        public override void PickElements(Selection selection)
        {
            var doc = RenbeRia.ModPlus.GetCurrentDocument();
            // The cast to ReferencePlane depends on the filter; cancelling the prompt throws from
            // PickObjects and leaves the old list in place.
            ReferencePlanes = selection
                .PickObjects(ObjectType.Element, new ReferencePlaneSelectionFilter(), Language.GetItem("h2"))
                .Select(r => new ReferencePlaneWrapper((ReferencePlane)doc.GetElement(r)))
                .ToList();
        }
    }
}
