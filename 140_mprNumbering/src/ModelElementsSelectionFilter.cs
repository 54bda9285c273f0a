/*
 * Picking filter for model elements. An element passes when it is not excluded, when it is a
 * nested family instance if that is required, and when it matches the ElementApplyFilter or that
 * filter is empty. References are always refused, so only whole elements can be picked. The
 * shorter constructors chain to the full one with no exclusions and with nesting not required.
 */
namespace mprNumbering
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI.Selection;
    using RenbeRia.Utils;

    /// <inheritdoc />
    public class ModelElementsSelectionFilter : ISelectionFilter
    {
        private readonly ElementApplyFilter _elementApplyFilter;
        private readonly HashSet<ElementId> _excludedIds;
        private readonly bool _onlyNestedFamilies;

        /// <inheritdoc />
        public ModelElementsSelectionFilter(ElementApplyFilter elementApplyFilter)
            : this(elementApplyFilter, null)
        {
        }

        /// <inheritdoc />
        public ModelElementsSelectionFilter(
            ElementApplyFilter elementApplyFilter, IEnumerable<ElementId>? excludedIds)
            : this(elementApplyFilter, excludedIds, false)
        {
        }

        /// <inheritdoc />
        public ModelElementsSelectionFilter(
            ElementApplyFilter elementApplyFilter, IEnumerable<ElementId>? excludedIds, bool onlyNestedFamilies)
        {
            _elementApplyFilter = elementApplyFilter;
            // Null and invalid ids are dropped up front, and a null argument gives an empty set,
            // so nothing is excluded.
            _excludedIds = excludedIds is null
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

        private bool IsValid(Element? e)
        {
            if (e is null || _excludedIds.Contains(e.Id))
                return false;

            // With the flag on, only family instances whose SuperComponent is set pass, so
            // top-level instances and non-family elements are refused.
            if (_onlyNestedFamilies && e is not FamilyInstance { SuperComponent: not null })
                return false;

            // An empty filter means no restriction, so any element that survives the checks above
            // is accepted.
            return _elementApplyFilter.IsEmpty() || _elementApplyFilter.IsMatch(e);
        }
    }
}
