using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using RenbeRia.Utils;

namespace mprNumbering
{
    /// <summary>
    /// Фильтр выбора модельных элементов
    /// </summary>
    public class ModelElementsSelectionFilter : ISelectionFilter
    {
        private readonly ElementApplyFilter _elementApplyFilter;
        private readonly HashSet<ElementId> _excludedIds;
        private readonly bool _onlyNestedFamilies;

        /// <summary>
        /// Фильтр выбора модельных элементов
        /// </summary>
        /// <param name="elementApplyFilter">Фильтр, применяемый к выбору</param>
        public ModelElementsSelectionFilter(ElementApplyFilter elementApplyFilter)
            : this(elementApplyFilter, null)
        {
        }

        /// <summary>
        /// Фильтр выбора модельных элементов
        /// </summary>
        /// <param name="elementApplyFilter">Фильтр, применяемый к выбору</param>
        /// <param name="excludedIds">Список исключаемых ид</param>
        public ModelElementsSelectionFilter(ElementApplyFilter elementApplyFilter, IEnumerable<ElementId> excludedIds)
            : this(elementApplyFilter, excludedIds, false)
        {
        }

        /// <summary>
        /// Фильтр выбора модельных элементов
        /// </summary>
        /// <param name="elementApplyFilter">Фильтр, применяемый к выбору</param>
        /// <param name="excludedIds">Список исключаемых ид</param>
        /// <param name="onlyNestedFamilies">Запретить выбор элементов, не являющихся вложенными в другие семейства</param>
        public ModelElementsSelectionFilter(ElementApplyFilter elementApplyFilter, IEnumerable<ElementId> excludedIds, bool onlyNestedFamilies)
        {
            _elementApplyFilter = elementApplyFilter;
            // A null list means nothing is excluded; null and invalid ids are dropped.
            _excludedIds = excludedIds == null
                ? new HashSet<ElementId>()
                : new HashSet<ElementId>(excludedIds.Where(id => id != null && id != ElementId.InvalidElementId));
            _onlyNestedFamilies = onlyNestedFamilies;
        }

        /// <inheritdoc />
        public bool AllowElement(Element elem)
        {
            return IsValid(elem);
        }

        /// <inheritdoc />
        public bool AllowReference(Reference reference, XYZ position)
        {
            return false;
        }

        private bool IsValid(Element e)
        {
            // Excluded ids are checked before the category filter, so an excluded element is
            // refused even if the filter matches it.
            if (e == null || _excludedIds.Contains(e.Id))
                return false;

            // Запрет выбору элементов, не являющихся вложеннными в другие семейства
            if (_onlyNestedFamilies
                && !(e is FamilyInstance fi && fi.SuperComponent != null))
                return false;

            // An empty filter accepts every element that passed the checks above.
            return _elementApplyFilter.IsEmpty() ||_elementApplyFilter.IsMatch(e);
        }
    }
}
