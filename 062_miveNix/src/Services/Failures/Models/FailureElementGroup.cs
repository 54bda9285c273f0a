namespace miveNix.Services.Failures.Models
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;

    /// <summary>
    /// Представляет группу элементов одной категории с информацией об общем количестве
    /// и делегатом для выполнения операции над этими элементами
    /// </summary>
    public sealed class FailureElementGroup
    {
        /// <summary>
        /// Null values are replaced by "Unknown" and an empty collection, so the properties are
        /// never null.
        /// </summary>
        private FailureElementGroup(string categoryName, IReadOnlyCollection<ElementId> elementIds)
        {
            CategoryName = categoryName ?? "Unknown";
            ElementIds = elementIds ?? Array.Empty<ElementId>();
        }

        /// <summary>
        /// Имя категории
        /// </summary>
        public string CategoryName { get; }

        /// <summary>
        /// Идентификаторы элементов модели
        /// </summary>
        public IReadOnlyCollection<ElementId> ElementIds { get; }

        /// <summary>
        /// Количество элементов
        /// </summary>
        public int Count => ElementIds.Count;

        /// <summary>
        /// Создает список объектов <see cref="FailureElementGroup"/>
        /// из переданной коллекции элементов, сгруппированных по категориям.
        /// </summary>
        public static List<FailureElementGroup> BuildGroups(Document document, IReadOnlyCollection<ElementId> elementIds)
        {
            if (document == null) throw new ArgumentNullException(nameof(document));
            if (elementIds == null) throw new ArgumentNullException(nameof(elementIds));

            if (elementIds.Count == 0)
                return new List<FailureElementGroup>();

            // Elements that are missing from the document or have no category fall into the
            // "Unknown" group. Groups are ordered by category name using the default string
            // comparison.
            var failureElementGroupList = elementIds
                .GroupBy(elementId => document.GetElement(elementId)?.Category?.Name ?? "Unknown")
                .OrderBy(categoryGroup => categoryGroup.Key)
                .Select(categoryGroup =>
                    new FailureElementGroup(categoryGroup.Key, categoryGroup.ToList()))
                .ToList();
            return failureElementGroupList;
        }
    }
}
