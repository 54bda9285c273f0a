/*
 * Records the document and the active view's id at construction and starts the view item list with
 * the given item; the list stays open for more additions.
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

        public Document Doc { get; }

        public ElementId View3Did { get; }

        public List<ViewItem> ViewItems { get; } = new List<ViewItem>();
    }
}
