/*
 * Supplies the transverse shape definitions that can be offered for a given working rebar layout,
 * picking entries by image name from the inherited Definitions lookup. Only a
 * RectangularRebarsPosition yields entries. Checks on which rebar positions exist, and on whether
 * their counts are odd, decide which doubled, triple and 45-degree shapes are added. Every
 * rectangular layout also gets the horizontal and vertical girth shapes. Entries are appended in a
 * fixed order, which is the order callers receive them in.
 */
namespace elraBex.Models.TransverseShapes
{
    using System.Collections.Generic;
    using System.Linq;
    using Reinforcement.Common.Models.TransverseShapes;
    using Reinforcement.Common.Models.WorkRebarsPosition;
    using WorkRebarsPosition;
    using static Reinforcement.Common.Models.TransverseShapes.TransverseShapeImageName;

    /// <summary>
    /// Transverse shape factory
    /// </summary>
    public class TransverseShapeDefinitionFactory : BaseTransverseShapeDefinitionFactory
    {
        /// <summary>
        /// The factory is created on the first access to Instance and reused on every later access.
        /// </summary>
        private static TransverseShapeDefinitionFactory _factory;

        /// <summary>
        /// Gets instance of <see cref="TransverseShapeDefinitionFactory"/> class
        /// </summary>
        public static TransverseShapeDefinitionFactory Instance => _factory ??= new TransverseShapeDefinitionFactory();

        /// <summary>
        /// Get definitions for work rebars position data
        /// </summary>
        /// <param name="workRebarsPosition">Working rebars position</param>
        /// <returns>List of transverse shapes definitions</returns>
        public List<TransverseShapeDefinition> GetDefinitions(BaseWorkRebarsPosition workRebarsPosition)
        {
            var result = new List<TransverseShapeDefinition>();

            // A null layout, like any layout that is not rectangular, yields an empty list rather
            // than null.
            if (workRebarsPosition is null)
                return result;

            if (workRebarsPosition is RectangularRebarsPosition rectangular)
            {
                if (rectangular.RebarsData.Any(r => r.IsTopRebar))
                {
                    // одиночный горизонтальный стержень
                    result.Add(Definitions[Horizontal_Two_Straight]);
                    // удвоенный С-образный
                    result.Add(Definitions[Horizontal_Two_Cshaped]);
                    // удвоенный S-образный
                    result.Add(Definitions[Horizontal_Two_Sshaped]);
                }

                if (rectangular.RebarsData.Any(r => r.IsLeftRebar))
                {
                    // одиночный вертикальный стержень
                    result.Add(Definitions[Vertical_Two_Straight]);
                    // удвоенный С-образный
                    result.Add(Definitions[Vertical_Two_Cshaped]);
                    // удвоенный S-образный
                    result.Add(Definitions[Vertical_Two_Sshaped]);
                }

                // In RectangularRebarsPosition, the Top and Left positions are given only to
                // interior bars, while corners use TopLeft and the like. This block therefore runs
                // only when both the width and the height carry interior bars.
                if (rectangular.RebarsData.Any(r => r.RelativeWorkRebarPosition == RelativeWorkRebarPosition.Top)
                    && rectangular.RebarsData.Any(r => r.RelativeWorkRebarPosition == RelativeWorkRebarPosition.Left))
                {
                    // The number of Left bars is one less than the number of height spaces. For
                    // example, 3 Left bars give 3 % 2 = 1 and add the triple horizontal shape,
                    // while 2 give 0 and do not.
                    if (rectangular.RebarsData.Count(r => r.RelativeWorkRebarPosition == RelativeWorkRebarPosition.Left) % 2 != 0)
                    {
                        // тройной горизонтальный
                        result.Add(Definitions[Horizontal_Three]);
                    }

                    // The number of Bottom bars is one less than the number of width spaces, and
                    // the same odd test applies.
                    if (rectangular.RebarsData.Count(r => r.RelativeWorkRebarPosition == RelativeWorkRebarPosition.Bottom) % 2 != 0)
                    {
                        // тройной вертикальный
                        result.Add(Definitions[Vertical_Three]);
                    }

                    // This repeats the two odd checks above, so the 45-degree girth is added only
                    // when both triple shapes were added.
                    if (rectangular.RebarsData.Count(r => r.RelativeWorkRebarPosition == RelativeWorkRebarPosition.Left) % 2 != 0
                        && rectangular.RebarsData.Count(r => r.RelativeWorkRebarPosition == RelativeWorkRebarPosition.Bottom) % 2 != 0)
                    {
                        // горизонтальный хомут 45
                        result.Add(Definitions[Horizontal_Girth45]);
                    }
                }

                // горизонтальный хомут
                result.Add(Definitions[Horizontal_Girth]);
                // вертикальный хомут
                result.Add(Definitions[Vertical_Girth]);
            }

            // The horizontal and vertical girths are always last for a rectangular layout.
            return result;
        }
    }
}
