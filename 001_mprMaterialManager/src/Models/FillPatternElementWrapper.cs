/*
 * Wraps a Revit fill pattern element so it can be displayed and compared, and can also stand in as
 * an "empty" entry that has no pattern. The element constructor copies the pattern, id, name and
 * solid flag up front. The parameterless constructor builds the placeholder: its id is
 * InvalidElementId, its name is a localized string, and its FillPattern stays null. Fill grids are
 * read once on first access and then cached.
 */
namespace mprMaterialManager.Models
{
    using System.Collections.Generic;
    using Autodesk.Revit.DB;
    using ModPlusAPI;

    /// <summary>Обертка для FillPatternElement</summary>
    public class FillPatternElementWrapper
    {
        /// <summary>
        /// Stays null until FillGrids is first read, then holds the grids. For the placeholder it
        /// holds an empty list, because FillPattern is null.
        /// </summary>
        private IList<FillGrid> _fillGrids;

        /// <summary>Обертка для FillPatternElement</summary>
        /// <param name="fillPatternElement">FillPatternElement</param>
        public FillPatternElementWrapper(FillPatternElement fillPatternElement)
        {
            FillPattern = fillPatternElement.GetFillPattern();
            ElementId = fillPatternElement.Id;
            Name = fillPatternElement.Name;
            IsSolid = FillPattern.IsSolidFill;
        }

        /// <summary>
        /// Placeholder constructor, leaving FillPattern null and IsSolid false. RevitService
        /// inserts one of these at index 0 of its pattern list.
        /// </summary>
        public FillPatternElementWrapper()
        {
            IsEmpty = true;
            ElementId = ElementId.InvalidElementId;
            Name = Language.GetItem("t5");
        }

        /// <summary>FillPattern</summary>
        public FillPattern FillPattern { get; }

        /// <summary>Контуры для паттерна std</summary>
        public IList<FillGrid> FillGrids => _fillGrids ?? (_fillGrids = FillPattern?.GetFillGrids() ?? new List<FillGrid>());

        /// <summary>Id</summary>
        public ElementId ElementId { get; }

        /// <summary>Наименование (задаётся соответствующим конструктором)</summary>
        public string Name { get; }

        /// <summary>Является ли сплошной заливкой</summary>
        public bool IsSolid { get; }

        /// <summary>Является элементом "Нет изображения"</summary>
        public bool IsEmpty { get; }

        /// <summary>Проверка эквивалентности</summary>
        /// <param name="fillPatternElementWrapper">Элемент</param>
        /// <returns></returns>
        public bool IsEqual(FillPatternElementWrapper fillPatternElementWrapper)
        {
            // Two placeholders count as equal even though neither has a pattern to compare.
            if (fillPatternElementWrapper.IsEmpty && IsEmpty)
                return true;

            if (fillPatternElementWrapper.IsEmpty || IsEmpty)
                return false;

            // Reached only when neither side is the placeholder, so the comparison is handed to
            // Revit's FillPattern.IsEqual.
            return fillPatternElementWrapper.FillPattern.IsEqual(FillPattern);
        }
    }
}
