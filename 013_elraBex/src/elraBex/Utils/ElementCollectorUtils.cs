/*
 * Collects the beams the plugin can reinforce, in one of three scopes: the user's pick, the active
 * view, or the whole model. All three use BeamsSelectionFilter, as a pick filter or through its
 * IsAllowableElement predicate. The active document is read at each call.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using elraBex.Revit;
using static RenbeRia.ModPlus;

namespace elraBex.Utils
{
    /// <summary>
    /// Выбор балок, которые плагин может армировать (<see cref="BeamsSelectionFilter"/>)
    /// </summary>
    public static class ElementCollectorUtils
    {
        /// <summary>
        /// Выбор балок пользователем в активном документе
        /// </summary>
        public static List<Element> PickBeams()
        {
            // The filter limits which elements the user can pick.
            var pickedElements = UiApplication.ActiveUIDocument.Selection.PickObjects(
                Autodesk.Revit.UI.Selection.ObjectType.Element,
                new BeamsSelectionFilter(),
                ModPlusAPI.Language.GetItem("msg1"));
            // Picked references are resolved to elements in the same active document.
            return pickedElements.Select(UiApplication.ActiveUIDocument.Document.GetElement).ToList();
        }

        /// <summary>
        /// Все балки, видимые на активном виде
        /// </summary>
        public static List<Element> GetAllBeamsInView()
        {
            // Passing the view id limits the collector to elements visible in that view.
            return new FilteredElementCollector(
                    UiApplication.ActiveUIDocument.Document,
                    UiApplication.ActiveUIDocument.ActiveGraphicalView.Id)
                .WhereElementIsNotElementType()
                .Where(BeamsSelectionFilter.IsAllowableElement)
                .ToList();
        }

        /// <summary>
        /// Все балки модели
        /// </summary>
        public static List<Element> GetAllBeamsInModel()
        {
            // The predicate matches the view variant, but the scope is every instance in the
            // document.
            return new FilteredElementCollector(UiApplication.ActiveUIDocument.Document)
                .WhereElementIsNotElementType()
                .Where(BeamsSelectionFilter.IsAllowableElement)
                .ToList();
        }
    }
}
