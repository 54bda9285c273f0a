/*
 * Holds the reinforcement settings for wall intersections on top of
 * BaseIntersectionReinforcementData. The constructor gives the first and second bars of corner,
 * T-shaped and cross intersections each a "10 A400" bar-type wrapper of diameter 10 with its own
 * set of allowed shapes, plus new RebarParameters. Three step-by choices raise change
 * notifications, and the anchoring length comes from the box that
 * Command.GetAnchoringWithChangeTopMost shows.
 */
using jalviTec.Enums;
using Reinforcement.Common.Models;
using Reinforcement.Common.Models.ReinforcementAdvancedData;

namespace jalviTec.Models.ReinforcementAdvancedData
{
    public class WallsIntersectionReinforcementData : BaseIntersectionReinforcementData
    {
        /// <summary>
        /// All three step choices start at ByMinStep.
        /// </summary>
        private IntersectionDetailStepBy _cornerStepBy = IntersectionDetailStepBy.ByMinStep;
        private IntersectionDetailStepBy _tshapedStepBy = IntersectionDetailStepBy.ByMinStep;
        private IntersectionDetailStepBy _crossStepBy = IntersectionDetailStepBy.ByMinStep;
        public WallsIntersectionReinforcementData()
        {
            // The nested initializers set HasShape on the objects the wrapper's properties already
            // return, without replacing them. The corner first bar allows L and U shapes; the
            // corner second bar adds straight and knot.
            CornerFirstBarRebarBarType = new RebarBarTypeWrapper("10 A400", 10)
            {
                                               LShapedShapeAndHook = { HasShape = true },
                                               UShapedShapeAndHook = { HasShape = true }
                                           };
            CornerFirstParameters = new RebarParameters();

            CornerSecondBarRebarBarType = new RebarBarTypeWrapper("10 A400", 10)
            {
                                                StraightShapeAndHook = { HasShape = true },
                                                LShapedShapeAndHook = { HasShape = true },
                                                UShapedShapeAndHook = { HasShape = true },
                                                KnotShapeAndHook = { HasShape = true }
                                            };
            CornerSecondParameters = new RebarParameters();

            // The T-shaped first bar allows U and L; the T-shaped second bar and both cross bars
            // allow only straight.
            TshapedFirstBarRebarBarType = new RebarBarTypeWrapper("10 A400", 10)
            {
                                                  UShapedShapeAndHook = { HasShape = true },
                                                  LShapedShapeAndHook = { HasShape = true }
                                              };
            TshapedFirstParameters = new RebarParameters();

            TshapedSecondBarRebarBarType = new RebarBarTypeWrapper("10 A400", 10)
            {
                                                   StraightShapeAndHook = { HasShape = true }
                                               };
            TshapedSecondParameters = new RebarParameters();

            CrossFirstBarRebarBarType = new RebarBarTypeWrapper("10 A400", 10)
            {
                                                StraightShapeAndHook = { HasShape = true }
                                            };
            CrossFirstParameters = new RebarParameters();

            CrossSecondBarRebarBarType = new RebarBarTypeWrapper("10 A400", 10)
            {
                                                 StraightShapeAndHook = { HasShape = true }
                                             };
            CrossSecondParameters = new RebarParameters();
        }
        /// <summary>
        /// Plain auto-property with no change notification, unlike the step-by properties.
        /// </summary>
        public override string Note { get; set; }
        /// <summary>
        /// An equal value returns early, so OnPropertyChanged runs only on a real change;
        /// TshapedStepBy and CrossStepBy follow the same pattern.
        /// </summary>
        public IntersectionDetailStepBy CornerStepBy
        {
            get => _cornerStepBy;
            set
            {
                if (value == _cornerStepBy)
                    return;
                _cornerStepBy = value;
                OnPropertyChanged();
            }
        }

        public IntersectionDetailStepBy TshapedStepBy
        {
            get => _tshapedStepBy;
            set
            {
                if (value == _tshapedStepBy)
                    return;
                _tshapedStepBy = value;
                OnPropertyChanged();
            }
        }

        public IntersectionDetailStepBy CrossStepBy
        {
            get => _crossStepBy;
            set
            {
                if (value == _crossStepBy)
                    return;
                _crossStepBy = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The name is looked up by key in the language resources on each call.
        /// </summary>
        public override string GetSaveName()
        {
            return ModPlusAPI.Language.GetItem("h9");
        }

        /// <summary>
        /// Asks for the length through the overlap box with anchoring on and overlap off and
        /// returns its value as is.
        /// </summary>
        protected override double GetAnchoring(RebarBarTypeWrapper rebarBarTypeWrapper)
        {
            return Application.Command.GetAnchoringWithChangeTopMost(
                true, 
                false,
                rebarBarTypeWrapper);
        }
    }
}
