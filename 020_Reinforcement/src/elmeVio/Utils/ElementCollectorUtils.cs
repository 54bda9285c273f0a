/*
 * Collects elements from the active document. Columns can come from an interactive pick, the
 * active view, the whole model or a list of saved ids, and each source applies
 * ColumnsSelectionFilter. It also finds coupler family types whose main and coupled bar sizes are
 * not invalid, and builds the sorted display names that CouplerMap offers.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using static RenbeRia.ModPlus;
using elmeVio.Revit;

namespace elmeVio.Utils
{
    public static class ElementCollectorUtils
    {
        public static List<Element> PickColumns()
        {
            var filter = new ColumnsSelectionFilter();
            // The filter limits which elements the user can pick, and the prompt text comes from
            // the localized item "msg1".
            var pickedElements = UiApplication.ActiveUIDocument.Selection.PickObjects(
                Autodesk.Revit.UI.Selection.ObjectType.Element,
                filter,
                ModPlusAPI.Language.GetItem("msg1"));

            return pickedElements.Select(UiApplication.ActiveUIDocument.Document.GetElement).ToList();
        }

        public static List<Element> GetAllColumnsInView()
        {
            // Passing the view id limits the collector to elements visible in the active graphical
            // view.
            return new FilteredElementCollector(
                    UiApplication.ActiveUIDocument.Document,
                    UiApplication.ActiveUIDocument.ActiveGraphicalView.Id)
                .WhereElementIsNotElementType()
                .Where(ColumnsSelectionFilter.IsAllowableElement)
                .ToList();
        }

        public static List<Element> GetAllColumnsInModel()
        {
            return new FilteredElementCollector(
                    UiApplication.ActiveUIDocument.Document)
                .WhereElementIsNotElementType()
                .Where(ColumnsSelectionFilter.IsAllowableElement)
                .ToList();
        }

        /// <summary>
        /// The columns of the active document with the given ids (those saved at the previous
        /// run); ids of deleted elements or of elements the columns filter rejects are skipped.
        /// </summary>
        public static List<Element> GetColumnsFromSource(IEnumerable<long> ids)
        {
            var doc = UiApplication.ActiveUIDocument.Document;
            return ids
                .Select(id => doc.GetElement(new ElementId(id)))
                .Where(e => e != null && ColumnsSelectionFilter.IsAllowableElement(e))
                .ToList();
        }

        /// <summary>
        /// Each name is "Family. Type"; for example, family "Coupler" with type "D20" gives
        /// "Coupler. D20". The names are sorted with the default string comparer.
        /// </summary>
        public static IEnumerable<string> GetCouplerNames()
        {
            return GetCouplerTypes()
                .Select(c => $"{c.FamilyName}. {c.Name}")
                .OrderBy(n => n);
        }

        /// <summary>
        /// The result is lazy, so every enumeration runs the collector again on whatever document
        /// is active then.
        /// </summary>
        public static IEnumerable<FamilySymbol> GetCouplerTypes()
        {
            return new FilteredElementCollector(UiApplication.ActiveUIDocument.Document)
                .OfCategory(BuiltInCategory.OST_Coupler)
                .WhereElementIsElementType()
                .OfType<FamilySymbol>()
                .Where(IsValidCouplerType);
        }

        private static bool IsValidCouplerType(FamilySymbol familySymbol)
        {
            // If the parameter is missing, ?. yields null, which does not equal InvalidElementId,
            // so such a type passes. A type is rejected only when a size is present but invalid.
            if (familySymbol.get_Parameter(BuiltInParameter.COUPLER_MAIN_BAR_SIZE)?.AsElementId() ==
                ElementId.InvalidElementId)
                return false;

            if (familySymbol.get_Parameter(BuiltInParameter.COUPLER_COUPLED_BAR_SIZE)?.AsElementId() ==
                ElementId.InvalidElementId)
                return false;

            return true;
        }
    }
}
