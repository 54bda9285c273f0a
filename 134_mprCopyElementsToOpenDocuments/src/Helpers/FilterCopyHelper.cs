using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using mprCopyElementsToOpenDocuments.Copying.Strategies;

namespace mprCopyElementsToOpenDocuments.Helpers
{
    /// <summary>
    /// Копирование фильтров видов и их замена на видах
    /// </summary>
    public static class FilterCopyHelper
    {
        /// <summary>
        /// Фильтры вида в порядке их следования
        /// </summary>
        /// <param name="view">Вид или шаблон вида</param>
        public static IList<ElementId> GetOrderedFilterIds(View view) => view.GetFilters().ToList();

        /// <summary>
        /// Копирует фильтр в целевой документ под исходным именем
        /// </summary>
        /// <returns>Id скопированного фильтра или <see cref="ElementId.InvalidElementId"/>, если скопировать не
        /// удалось</returns>
        public static ElementId CopyFilter(
            Document sourceDocument,
            ElementId filterId,
            string name,
            Document targetDocument,
            CopyPasteOptions copyPasteOptions)
        {
            try
            {
                var copied = ElementTransformUtils.CopyElements(
                        sourceDocument, new List<ElementId> { filterId }, targetDocument, null, copyPasteOptions)
                    .Select(targetDocument.GetElement)
                    .OfType<FilterElement>()
                    .FirstOrDefault();
                if (copied == null)
                    return ElementId.InvalidElementId;

                // Revit gives a copy a new name while the name is taken
                if (copied.Name != name && ParameterFilterElement.IsNameUnique(targetDocument, name))
                    copied.Name = name;
                return copied.Id;
            }
            catch
            {
                return ElementId.InvalidElementId;
            }
        }

        /// <summary>
        /// На всех видах и шаблонах документа заменяет фильтры (ключи) их заменами (значения) с теми же
        /// видимостью, переопределениями и включенностью, в прежнем порядке; замененные фильтры удаляются
        /// </summary>
        /// <param name="document">Документ</param>
        /// <param name="replacements">Замены фильтров</param>
        public static void ReplaceFiltersInViews(Document document, Dictionary<ElementId, ElementId> replacements)
        {
            foreach (var viewFiltersInfo in GetViewFiltersInfos(document, replacements.Keys).Where(i => i.HasMatch))
            {
                var view = viewFiltersInfo.View;
                foreach (var filterInfo in viewFiltersInfo.FilterInfos)
                    view.RemoveFilter(filterInfo.FilterElement.Id);

                foreach (var filterInfo in viewFiltersInfo.FilterInfos)
                {
                    var filterId = replacements.TryGetValue(filterInfo.FilterElement.Id, out var newId)
                        ? newId
                        : filterInfo.FilterElement.Id;
                    if (view.GetFilters().Contains(filterId))
                        continue;

                    view.AddFilter(filterId);
                    view.SetFilterVisibility(filterId, filterInfo.IsVisible);
                    view.SetFilterOverrides(filterId, filterInfo.OverrideGraphicSettings);
                    view.SetIsFilterEnabled(filterId, filterInfo.IsEnabled);
                }
            }

            var replaced = replacements.Keys.Where(id => document.GetElement(id) != null).ToList();
            if (replaced.Any())
                document.Delete(replaced);
        }

        /// <summary>
        /// Переопределения графики фильтра для целевого документа: образцы линий и штриховок берутся из целевого
        /// документа по имени (нет такого - без образца)
        /// </summary>
        public static OverrideGraphicSettings RemapFilterOverrides(
            Document sourceDocument,
            Document targetDocument,
            OverrideGraphicSettings overrides)
        {
            return new OverrideGraphicSettings(overrides)
                .SetProjectionLinePatternId(Remap<LinePatternElement>(sourceDocument, targetDocument, overrides.ProjectionLinePatternId))
                .SetCutLinePatternId(Remap<LinePatternElement>(sourceDocument, targetDocument, overrides.CutLinePatternId))
                .SetSurfaceForegroundPatternId(Remap<FillPatternElement>(sourceDocument, targetDocument, overrides.SurfaceForegroundPatternId))
                .SetSurfaceBackgroundPatternId(Remap<FillPatternElement>(sourceDocument, targetDocument, overrides.SurfaceBackgroundPatternId))
                .SetCutForegroundPatternId(Remap<FillPatternElement>(sourceDocument, targetDocument, overrides.CutForegroundPatternId))
                .SetCutBackgroundPatternId(Remap<FillPatternElement>(sourceDocument, targetDocument, overrides.CutBackgroundPatternId));
        }

        /// <summary>
        /// Фильтры видов и шаблонов документа, с отметкой видов, на которых есть один из искомых фильтров
        /// </summary>
        private static IEnumerable<ViewFiltersInfo> GetViewFiltersInfos(Document document, ICollection<ElementId> filterIds)
        {
            foreach (var view in new FilteredElementCollector(document).OfClass(typeof(View)).Cast<View>())
            {
                if (!view.AreGraphicsOverridesAllowed())
                    continue;

                var info = new ViewFiltersInfo { View = view };
                foreach (var filterId in GetOrderedFilterIds(view))
                {
                    info.HasMatch |= filterIds.Contains(filterId);
                    info.FilterInfos.Add(new FilterInfo
                    {
                        FilterElement = (FilterElement)document.GetElement(filterId),
                        IsVisible = view.GetFilterVisibility(filterId),
                        IsEnabled = view.GetIsFilterEnabled(filterId),
                        OverrideGraphicSettings = view.GetFilterOverrides(filterId)
                    });
                }

                yield return info;
            }
        }

        private static ElementId Remap<T>(Document sourceDocument, Document targetDocument, ElementId id)
            where T : Element
        {
            if (id == ElementId.InvalidElementId || !(sourceDocument.GetElement(id) is T source))
                return id;

            return new FilteredElementCollector(targetDocument).OfClass(typeof(T))
                .FirstOrDefault(e => e.Name == source.Name)?.Id ?? ElementId.InvalidElementId;
        }
    }
}
