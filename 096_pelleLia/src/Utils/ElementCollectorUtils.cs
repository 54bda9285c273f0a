using System.Collections.Generic;
using pelleLia.Revit;
using pelleLia.Models;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI.Selection;
using RenbeRia;
using ModPlusAPI;
using System.Linq;

namespace pelleLia.Utils
{
    /// <summary>
    /// Класс, содержащий методы для выполнения выборки элементов из документа
    /// </summary>
    public static class ElementCollectorUtils
    {
        /// <summary>
        /// Выполняет интерактивный выбор плоских конструкций, относящихся к категории перекрытий
        /// </summary>
        /// <returns>Коллекция выбранных элементов</returns>
        public static List<Element> PickSlab()
        {
            var uidoc = ModPlus.UiApplication.ActiveUIDocument;
            var doc = uidoc.Document;
            var sel = uidoc.Selection;
            
            // PickObjects throws OperationCanceledException when the user presses Escape, so
            // callers must handle cancellation; only elements accepted by SlabsSelectionFilter can
            // be picked.
            return sel.PickObjects(
                    ObjectType.Element,
                    new SlabsSelectionFilter(),
                    ModPlusAPI.Language.GetItem("msg1"))
                .Select(r => doc.GetElement(r))
                .ToList();
        }

        /// <summary>
        /// Выполняет выборку всех плоских конструкций, относящихся к категории перекрытий, из активного вида
        /// </summary>
        /// <returns>Коллекция выбранных элементов</returns>
        public static List<Element> GetAllSlabsInView()
        {
            // Passing the view id limits the collector to elements visible in the active graphical
            // view; the filter predicate runs in memory after collection, not as a Revit quick
            // filter.
            return new FilteredElementCollector(ModPlus.UiApplication.ActiveUIDocument.Document, ModPlus.UiApplication.ActiveUIDocument.ActiveGraphicalView.Id)
                .WhereElementIsNotElementType()
                .Where(SlabsSelectionFilter.IsAllowableElement)
                .ToList();
        }
        
        /// <summary>
        /// Выполняет выборку всех плоских конструкций, относящихся к категории перекрытий, из документа
        /// </summary>
        /// <returns>Коллекция выбранных элементов</returns>
        public static List<Element> GetAllSlabsInModel()
        {
            // Same predicate as the view variant but over the whole document, so hidden slabs and
            // slabs in other views are included.
            return new FilteredElementCollector(ModPlus.UiApplication.ActiveUIDocument.Document)
                .WhereElementIsNotElementType()
                .Where(SlabsSelectionFilter.IsAllowableElement)
                .ToList();
        }
        
        /// <summary>
        /// Выполняет получение коллекции имен типов сеток армирования площадей
        /// </summary>
        /// <returns>Коллекция имен типов сеток</returns>
        public static List<string> GetAreaReinforcementTypeNames()
        {
            // Names are not deduplicated; the list follows the collector's order.
            return new FilteredElementCollector(ModPlus.UiApplication.ActiveUIDocument.Document)
                .WhereElementIsElementType()
                .OfClass(typeof(AreaReinforcementType))
                .Where(t => t.IsValidObject)
                .Select(t => t.Name)
                .ToList();
        }        
        
        /// <summary>
        /// Выполняет получение типа сетки армирования площадей с определенным именем
        /// </summary>
        /// <param name="name">Имя типа</param>
        /// <returns>Тип сетки армирования площадей с определенным именем</returns>
        public static AreaReinforcementType GetAreaReinforcementType(string name)
        {
            // Returns null when no type has the given name; the first match wins if names repeat.
            return new FilteredElementCollector(ModPlus.UiApplication.ActiveUIDocument.Document)
                .WhereElementIsElementType()
                .OfClass(typeof(AreaReinforcementType))
                .OfType<AreaReinforcementType>()
                .FirstOrDefault(t => t.IsValidObject && t.Name == name);
        }
    }
}
