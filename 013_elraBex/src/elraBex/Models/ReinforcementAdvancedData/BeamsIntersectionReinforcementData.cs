/*
 * Holds the default reinforcement settings for beam intersections. Each intersection type (corner,
 * T-shaped, cross) gets a "10 A400" bar type of diameter 10 for its first and its second bar, with
 * flags that turn on the allowed shapes, and a fresh RebarParameters object. The save name comes
 * from a language key, and the anchoring length comes from the interactive dialog in Command.
 */
using Reinforcement.Common.Models;
using Reinforcement.Common.Models.ReinforcementAdvancedData;
using Reinforcement.Common.Models.SaveDataObjects;

namespace elraBex.Models.ReinforcementAdvancedData
{
    /// <summary>
    /// Данные армирования пересечений балок
    /// </summary>
    public class BeamsIntersectionReinforcementData : BaseIntersectionReinforcementData
    {
        /// <summary>
        /// Создание экземпляра класса 
        /// </summary>
        public BeamsIntersectionReinforcementData()
        {
            // The first corner bar allows the L and U shapes. The second corner bar allows
            // straight, L, U and knot shapes.
            CornerFirstBarRebarBarType = new RebarBarTypeWrapper("10 A400", 10) { LShapedShapeAndHook = { HasShape = true }, UShapedShapeAndHook = { HasShape = true } };
            CornerFirstParameters = new RebarParameters();

            CornerSecondBarRebarBarType = new RebarBarTypeWrapper("10 A400", 10)
            {
                StraightShapeAndHook = { HasShape = true },
                LShapedShapeAndHook = { HasShape = true },
                UShapedShapeAndHook = { HasShape = true },
                KnotShapeAndHook = { HasShape = true }
            };
            CornerSecondParameters = new RebarParameters();

            // The first T-shaped bar allows U and L shapes. The second T-shaped bar and both cross
            // bars allow only the straight shape.
            TshapedFirstBarRebarBarType = new RebarBarTypeWrapper("10 A400", 10) { UShapedShapeAndHook = { HasShape = true }, LShapedShapeAndHook = { HasShape = true } };
            TshapedFirstParameters = new RebarParameters();

            TshapedSecondBarRebarBarType = new RebarBarTypeWrapper("10 A400", 10) { StraightShapeAndHook = { HasShape = true } };
            TshapedSecondParameters = new RebarParameters();

            CrossFirstBarRebarBarType = new RebarBarTypeWrapper("10 A400", 10) { StraightShapeAndHook = { HasShape = true } };
            CrossFirstParameters = new RebarParameters();

            CrossSecondBarRebarBarType = new RebarBarTypeWrapper("10 A400", 10) { StraightShapeAndHook = { HasShape = true } };
            CrossSecondParameters = new RebarParameters();
        }

        /// <summary>
        /// Note is a plain auto-property with no extra logic.
        /// </summary>
        public override string Note { get; set; }

        public override string GetSaveName()
        {
            return ModPlusAPI.Language.GetItem("h244"); // Пересечения балок
        }

        /// <summary>
        /// The anchoring value comes from the dialog with anchoring included and overlap left out.
        /// </summary>
        protected override double GetAnchoring(RebarBarTypeWrapper rebarBarTypeWrapper)
        {
            return Application.Command.GetAnchoringWithChangeTopMost(true, false, rebarBarTypeWrapper);
        }
    }
}
