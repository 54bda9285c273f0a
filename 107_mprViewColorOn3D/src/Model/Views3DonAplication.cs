using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace mprViewColorOn3D.Model
{
    /// <summary>
    /// 3D-виды на данном плане
    /// </summary>
    public class Views3DonAplication
    {
        /// <summary>
        /// Records the document and the active view id at construction, and starts the list with
        /// the given item.
        /// </summary>
        public Views3DonAplication(UIDocument uidoc, ViewItem viewItem)
        {
            this.Doc = uidoc.Document;
            // Whatever view is active at this moment is stored, whether or not it is 3D.
            this.View3Did = uidoc.ActiveView.Id;
            // The list is initialized inline, so it exists before this call.
            ViewItems.Add(viewItem);
        }

        /// <summary>
        /// Текущий документ
        /// </summary>
        public Document Doc { get; }

        /// <summary>
        /// ElementId 3D вида
        /// </summary>
        public ElementId View3Did { get; }

        /// <summary>
        /// Элементы видов
        /// </summary>
        public List<ViewItem> ViewItems { get; } = new List<ViewItem>();
    }
}
