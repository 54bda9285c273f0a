/*
 * Base for the alignment services. The constructor captures the active UI document, its document
 * and a curve selection filter once, so a service works on the document that was active when it
 * was created.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using mprMEPAlign.SelectionFilters;
using RenbeRia;

namespace mprMEPAlign.Services
{
    internal abstract class BaseMepAlignService
    {
        protected BaseMepAlignService()
        {
            UiDocument = ModPlus.UiApplication.ActiveUIDocument;
            Document = UiDocument.Document;
            SelectionFilter = new MepCurveSelectionFilter();
        }

        protected UIDocument UiDocument { get; }

        protected Document Document { get; }

        public MepCurveSelectionFilter SelectionFilter { get; }

        /// <summary>
        /// Read anew on each access, so it follows the view that is active at that moment.
        /// </summary>
        protected View ActiveView => UiDocument.ActiveView;

        protected XYZ ViewDirection => ActiveView.ViewDirection;
    }
}
