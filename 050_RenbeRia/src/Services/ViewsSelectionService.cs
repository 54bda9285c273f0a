using System.Collections.Generic;
using Autodesk.Revit.DB;
using RenbeRia.View.Internal;
using RenbeRia.ViewModels.Internal;

namespace RenbeRia.Services
{
    /// <summary>
    /// Выбор видов активного документа в окне выбора видов: виды по организации диспетчера проекта, с зависимыми
    /// видами (не шаблоны, не листы и спецификации)
    /// </summary>
    public static class ViewsSelectionService
    {
        /// <summary>
        /// Отмеченные виды или null, если выбор отменен (или документа нет)
        /// </summary>
        public static IList<ElementId> SelectViews()
        {
            if (ModPlus.GetCurrentDocument() == null)
                return null;
            var context = new ViewsSelectionContext(true, false, false, true, null);
            var window = new ViewsSelectionWindow { DataContext = context };

            return ModPlus.ShowModal(window) == true ? context.SelectedViewIds : null;
        }
    }
}
