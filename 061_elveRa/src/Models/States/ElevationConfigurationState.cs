/*
 * Holds the spot elevation settings: the base state's proceed flag, offset origin and per-category
 * list, plus two type names and a minimum vertical distance. Clone copies the plain values and
 * rebuilds the category list from cloned elevation entries.
 */
using System.Collections.Generic;
using System.Linq;
using ModPlusAPI.Abstractions;

namespace elveRa.Models.States
{
    /// <summary>
    /// Сбор данных для создания отметок
    /// </summary>
    public class ElevationConfigurationState : AnnotationConfigurationState, ICloneable<ElevationConfigurationState>
    {
        public ElevationConfigurationState()
        {
            // Both type names start as empty strings rather than null; MinVerticalDistance is left
            // at 0.
            SelectedElementType = string.Empty;
            SecondarySelectedElementType = string.Empty;
        }

        /// <summary>
        /// Выбранный тип <see cref="ElementType"/>
        /// </summary>
        public string SelectedElementType { get; set; }

        /// <summary>
        /// Выбранный тип <see cref="ElementType"/> для выноски
        /// </summary>
        public string SecondarySelectedElementType { get; set; }

        /// <summary>
        /// Минимальное вертикальное расстояние отметок
        /// </summary>
        public int MinVerticalDistance { get; set; }

        public ElevationConfigurationState Clone()
        {
            // OfType keeps only ElevationCategoryConfigurationState entries, each cloned by its
            // own Clone, so the copy shares no category objects with the source and drops entries
            // of other kinds.
            return new ElevationConfigurationState
            {
                SelectedElementType = SelectedElementType,
                SecondarySelectedElementType = SecondarySelectedElementType,
                OffsetFrom = OffsetFrom,
                MinVerticalDistance = MinVerticalDistance,
                CategoryConfigurationStates =
                    new List<CategoryConfigurationState>(CategoryConfigurationStates
                        .OfType<ElevationCategoryConfigurationState>().Select(s => s.Clone())),
                Proceed = Proceed
            };
        }
    }
}
