using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using ModPlusAPI;
using mprMEPRotate.SelectionFilters;
using System;
using System.Collections.Generic;
using System.Linq;

namespace mprMEPRotate.Services
{
    /// <summary>
    /// Turns cable trays on edge: each turn rotates them a quarter about their own axes
    /// </summary>
    public class EdgeTrayService : BaseMepRotateService
    {
        /// <summary>
        /// The cable trays selected before the command, else picked
        /// </summary>
        public List<MEPCurve> GetRotateToEdgeMepCurves()
        {
            var filter = new CableTraySelectionFilter();
            var selected = UiDocument.Selection.GetElementIds().Select(Document.GetElement).Where(filter.AllowElement).OfType<MEPCurve>().ToList();
            if (selected.Count > 0)
                return selected;

            return UiDocument.Selection.PickObjects(ObjectType.Element, filter, Language.GetItem("t8"))
                .Select(Document.GetElement)
                .OfType<MEPCurve>()
                .ToList();
        }

        /// <summary>
        /// Rotate each tray a quarter about its axis
        /// </summary>
        /// <param name="mepCurves">Trays</param>
        /// <param name="isClockwise">Clockwise looking along the tray</param>
        public void ProcessRotateToEdgeMepCurve(List<MEPCurve> mepCurves, bool isClockwise)
        {
            using (var t = new Transaction(Document, Language.GetItem("tr1")))
            {
                t.Start();
                foreach (var mepCurve in mepCurves)
                {
                    if (mepCurve.Location is not LocationCurve { Curve: Line line })
                        continue;
                    var axis = Line.CreateBound(line.GetEndPoint(0), line.GetEndPoint(1));
                    ElementTransformUtils.RotateElement(Document, mepCurve.Id, axis, (isClockwise ? -1 : 1) * Math.PI / 2);
                }

                t.Commit();
            }

            IsActiveAcceptButton = true;
        }
    }
}
