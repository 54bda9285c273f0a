/*
 * Groups view items with their document and the id of the view that was active at creation; the
 * constructor seeds the list with one item.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace mprViewColorOn3D.Model
{
    public class Views3DonAplication
    {
        public Views3DonAplication(UIDocument uidoc, ViewItem viewItem)
        {
            Doc = uidoc.Document;
            View3Did = uidoc.ActiveView.Id;
            ViewItems.Add(viewItem);
        }

        public List<ViewItem> ViewItems { get; } = new List<ViewItem>();

        public Document Doc { get; }

        public ElementId View3Did { get; }
    }
}
