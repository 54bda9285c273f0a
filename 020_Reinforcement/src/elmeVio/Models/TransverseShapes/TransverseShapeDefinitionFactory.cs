/*
 * Chooses which transverse shape definitions the user may pick for a given working-rod layout. The
 * definitions are read from the base class's Definitions table. For a rectangular layout, the
 * choice depends on which rod groups exist and whether their counts are odd. A circular layout
 * gets a fixed pair. Any other layout, or a null one, gets an empty list. A single lazily created
 * instance is exposed through Instance.
 */
namespace elmeVio.Models.TransverseShapes
{
    using System.Collections.Generic;
    using System.Linq;
    using elmeVio.Models.WorkRebarsPosition;
    using Reinforcement.Common.Models.TransverseShapes;
    using Reinforcement.Common.Models.WorkRebarsPosition;

    /// <inheritdoc />
    public class TransverseShapeDefinitionFactory : BaseTransverseShapeDefinitionFactory
    {
        /// <summary>
        /// Holds the single instance, created the first time Instance is read.
        /// </summary>
        private static TransverseShapeDefinitionFactory _factory;

        /// <summary>
        /// Статический экземпляр класса <see cref="TransverseShapeDefinitionFactory"/>
        /// </summary>
        public static TransverseShapeDefinitionFactory Instance => _factory ?? (_factory = new TransverseShapeDefinitionFactory());

        /// <summary>
        /// Получает доступные определения поперечных стержней для указанного <paramref name="workRebarsPosition"/>
        /// </summary>
        /// <param name="workRebarsPosition">Расположение рабочих стержней</param>
        /// <returns>Список определений типов поперечных стержней</returns>
        public List<TransverseShapeDefinition> GetDefinitions(BaseWorkRebarsPosition workRebarsPosition)
        {
            var definitions = new List<TransverseShapeDefinition>();
            // A new empty list is returned for null, so callers never receive null.
            if (workRebarsPosition == null)
                return definitions;

            var rectangular = workRebarsPosition as RectangularRebarsPosition;

            if (rectangular != null)
            {
                // Any rod flagged IsTopRebar enables the three two-rod horizontal variants:
                // straight, C-shaped and S-shaped.
                if (rectangular.RebarsData.Any(r => r.IsTopRebar))
                {
                    definitions.Add(Definitions[TransverseShapeImageName.Horizontal_Two_Straight]);
                    definitions.Add(Definitions[TransverseShapeImageName.Horizontal_Two_Cshaped]);
                    definitions.Add(Definitions[TransverseShapeImageName.Horizontal_Two_Sshaped]);
                }

                if (rectangular.RebarsData.Any(r => r.IsLeftRebar))
                {
                    definitions.Add(Definitions[TransverseShapeImageName.Vertical_Two_Straight]);
                    definitions.Add(Definitions[TransverseShapeImageName.Vertical_Two_Cshaped]);
                    definitions.Add(Definitions[TransverseShapeImageName.Vertical_Two_Sshaped]);
                }

                // These three-rod and 45-degree options need intermediate rods on both a top side
                // and a left side.
                if (rectangular.RebarsData.Any(r => r.RelativeWorkRebarPosition == RelativeWorkRebarPosition.Top) &&
                    rectangular.RebarsData.Any(r => r.RelativeWorkRebarPosition == RelativeWorkRebarPosition.Left))
                {
                    // In RectangularRebarsPosition, Left rods are created in pairs with Right
                    // rods, one per inner height gap. For example, four height gaps give three
                    // Left rods, an odd count, so Horizontal_Three is offered.
                    if (rectangular.RebarsData.Count(r => r.RelativeWorkRebarPosition == RelativeWorkRebarPosition.Left) % 2 != 0)
                    {
                        definitions.Add(Definitions[TransverseShapeImageName.Horizontal_Three]);
                    }

                    // Bottom rods are created one per Top rod, so this count follows the number of
                    // inner width gaps.
                    if (rectangular.RebarsData.Count(r => r.RelativeWorkRebarPosition == RelativeWorkRebarPosition.Bottom) % 2 != 0)
                    {
                        definitions.Add(Definitions[TransverseShapeImageName.Vertical_Three]);
                    }

                    // Horizontal_Girth45 needs both counts to be odd. For example, 3 Left and 1
                    // Bottom rods add all three definitions.
                    if (rectangular.RebarsData.Count(r => r.RelativeWorkRebarPosition == RelativeWorkRebarPosition.Left) % 2 != 0 &&
                        rectangular.RebarsData.Count(r => r.RelativeWorkRebarPosition == RelativeWorkRebarPosition.Bottom) % 2 != 0)
                    {
                        definitions.Add(Definitions[TransverseShapeImageName.Horizontal_Girth45]);
                    }
                }

                // Both girth definitions are added for every rectangular layout, whatever its
                // rods.
                definitions.Add(Definitions[TransverseShapeImageName.Horizontal_Girth]);
                definitions.Add(Definitions[TransverseShapeImageName.Vertical_Girth]);
            }
            else if (workRebarsPosition is CircleRebarsPosition)
            {
                // A circular layout always gets the circle girth and the spiral, in that order.
                definitions.Add(Definitions[TransverseShapeImageName.Circle_Girth]);
                definitions.Add(Definitions[TransverseShapeImageName.Circle_Spiral]);
            }

            return definitions;
        }
    }
}
