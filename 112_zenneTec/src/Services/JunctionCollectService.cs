using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using zenneTec.SelectionFilters;
using System.Collections.Generic;
using System.Linq;

namespace zenneTec.Services
{
    /// <summary>
    /// Сбор выбранных пользователем тройников и ответвлений для дальнейшей обработки
    /// </summary>
    public class JunctionCollectService : BaseService
    {
        private readonly JunctionSelectionFilter _selectionFilter = new JunctionSelectionFilter();

        /// <summary>
        /// Получить предварительно выбранные пользователем тройники и ответвления
        /// </summary>
        /// <param name="uiDocument">Интерфейс активного документа</param>
        public List<FamilyInstance> GetPreSelected(UIDocument uiDocument)
        {
            // The same filter used for interactive picking is applied, so the pre-selection can
            // hold only tees or taps.
            var preSelectedElements = uiDocument.Selection.GetElementIds()
                .Select(id => uiDocument.Document.GetElement(id))
                .Where(e => _selectionFilter.AllowElement(e))
                .OfType<FamilyInstance>()
                .ToList();

            return preSelectedElements;
        }
    }
}
