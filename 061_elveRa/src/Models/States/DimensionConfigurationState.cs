/*
 * Holds the dimension settings: the base state's proceed flag, offset origin and per-category
 * list, plus a selected type name and a merge flag. Clone copies the plain values and builds a new
 * category list.
 */
using System.Collections.Generic;
using System.Linq;
using ModPlusAPI.Abstractions;

namespace elveRa.Models.States
{
    public class DimensionConfigurationState : AnnotationConfigurationState, ICloneable<DimensionConfigurationState>
    {
        public DimensionConfigurationState()
        {
            SelectedElementType = string.Empty;
        }

        /// <summary>
        /// Выбранный тип <see cref="ElementType"/>
        /// </summary>
        public string SelectedElementType { get; set; }

        /// <summary>
        /// Объединять ли размеры
        /// </summary>
        public bool MergeDimension { get; set; }

        public DimensionConfigurationState Clone()
        {
            // OfType keeps only DimensionCategoryConfigurationState entries, each copied by its
            // own Clone; two dimension entries and one tag entry clone to two.
            return new DimensionConfigurationState
            {
                Proceed = Proceed,
                OffsetFrom = OffsetFrom,
                CategoryConfigurationStates = new List<CategoryConfigurationState>(
                    CategoryConfigurationStates.OfType<DimensionCategoryConfigurationState>().Select(s => s.Clone())),
                SelectedElementType = SelectedElementType,
                MergeDimension = MergeDimension
            };
        }
    }
}
