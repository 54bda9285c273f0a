/*
 * Holds the settings for reinforcing plate joints, as two parallel groups of properties: one for
 * joints at middle walls and one for joints at outer walls. Each setter ignores a value equal to
 * the current one and otherwise raises change notification. For joint types A and C, the first and
 * second anchoring lengths in a group are kept equal, and changing the joint type re-notifies the
 * derived flag for separate second anchoring. Four commands fetch computed lengths from
 * Application.Command.GetAnchoringWithChangeTopMost and write them back through the setters, so
 * the same coupling applies. SetFrom fills an instance from another one and attaches the parent
 * plate.
 */
using System.Xml.Serialization;
using jalviTec.Enums;
using Reinforcement.Common.Models;
using Reinforcement.Common.Models.ReinforcementAdvancedData;

namespace jalviTec.Models.ReinforcementAdvancedData
{
    /// <summary>Схема армирования плит в стыках</summary>
    public class PlateJointsReinforcementData : BaseReinforcementData
    {
        /// <summary>
        /// Backing fields for the middle-wall group with their initial values. The default joint
        /// type TypeC couples the two anchorings, and their defaults of 500 already agree.
        /// </summary>
        private bool _needJointsByMiddleWalls = true;
        private PlateJointsType _byMiddleWallsJointsType = PlateJointsType.TypeC;
        private RebarBarTypeWrapper _byMiddleWallsRebarBarType;
        private int _byMiddleWallsFromPlateBottomOffset = 50;
        private int _byMiddleWallsFirstAnchoring = 500;
        private int _byMiddleWallsSecondAnchoring = 500;
        private int _byMiddleWallsInPlateAnchoring = 500;
        private bool _byMiddleWallsTrimJointsByWallSolid = true;
        private int _byMiddleWallsEndsCover = 20;
        /// <summary>
        /// No initializer, so this starts as false; the outer-wall counterpart below does the same.
        /// </summary>
        private bool _byMiddleWallsJointsForAdditionalVerticalRebars;

        /// <summary>
        /// Backing fields for the outer-wall group, which mirror the middle-wall fields and
        /// defaults one to one.
        /// </summary>
        private bool _needJointsByOuterWalls = true;
        /// <summary>
        /// This class only stores this flag and raises notification for it; nothing here switches
        /// the outer group to the middle values.
        /// </summary>
        private bool _useMiddleForOuter = true;
        /// <summary>
        /// This line declares two fields: the joint type with default TypeC and the bar type, which
        /// the constructor fills.
        /// </summary>
        private PlateJointsType _byOuterWallsJointsType = PlateJointsType.TypeC; private RebarBarTypeWrapper _byOuterWallsRebarBarType;
        private int _byOuterWallsFromPlateBottomOffset = 50;
        private int _byOuterWallsFirstAnchoring = 500;
        private int _byOuterWallsSecondAnchoring = 500;
        private int _byOuterWallsInPlateAnchoring = 500;
        private bool _byOuterWallsTrimJointsByWallSolid = true;
        private int _byOuterWallsEndsCover = 20;
        private bool _byOuterWallsJointsForAdditionalVerticalRebars;

        public PlateJointsReinforcementData()
        {
            // Each command wraps one of the private calculation methods at the end of the class;
            // the command properties are get-only, so these are their only assignments.
            CalculateByMiddleWallsAnchoringCommand = new ModPlusAPI.Mvvm.RelayCommand(CalculateByMiddleWallsAnchoring);
            CalculateByOuterWallsAnchoringCommand = new ModPlusAPI.Mvvm.RelayCommand(CalculateByOuterWallsAnchoring);
            CalculateByMiddleWallsInPlateAnchoringCommand = new ModPlusAPI.Mvvm.RelayCommand(CalculateByMiddleWallsInPlateAnchoring);
            CalculateByOuterWallsInPlateAnchoringCommand = new ModPlusAPI.Mvvm.RelayCommand(CalculateByOuterWallsInPlateAnchoring);

            // The nested initializers set HasShape on the shape objects the wrapper already holds
            // rather than replacing them. All four shapes start enabled for a "16 A400" bar with
            // diameter 16.
            ByMiddleWallsRebarBarType = new RebarBarTypeWrapper("16 A400", 16)
            {
                StraightShapeAndHook = { HasShape = true },
                UShapedShapeAndHook = { HasShape = true },
                LShapedShapeAndHook = { HasShape = true },
                LShapedWithBigBendShapeAndHook = { HasShape = true }
            };

            // Plain auto-property, so replacing this object raises no change notification, unlike
            // the properties with backing fields.
            ByMiddleWallsParameters = new RebarParameters();

            // A second wrapper is created rather than reusing the middle-wall one, so editing one
            // group's bar type leaves the other unchanged.
            ByOuterWallsRebarBarType = new RebarBarTypeWrapper("16 A400", 16)
            {
                StraightShapeAndHook = { HasShape = true },
                UShapedShapeAndHook = { HasShape = true },
                LShapedShapeAndHook = { HasShape = true },
                LShapedWithBigBendShapeAndHook = { HasShape = true }
            };

            ByOuterWallsParameters = new RebarParameters();
        }

        /// <summary>
        /// Plain override with no notification; changes to it are not reported to bindings.
        /// </summary>
        public override string Note { get; set; }

        /// <summary>
        /// Excluded from XML serialization; its private setter means only SetFrom assigns it.
        /// </summary>
        [XmlIgnore]
        public AdvancedPlate ParentAdvancedPlate { get; private set; }

        public bool NeedJointsByMiddleWalls
        {
            get => _needJointsByMiddleWalls;
            set
            {
                // Same pattern in every setter: an equal value returns early, so no notification
                // fires for a no-op assignment.
                if (Equals(value, _needJointsByMiddleWalls)) return;
                _needJointsByMiddleWalls = value;
                OnPropertyChanged();
            }
        }

        public PlateJointsType ByMiddleWallsJointsType
        {
            get => _byMiddleWallsJointsType;
            set
            {
                if (Equals(value, _byMiddleWallsJointsType)) return;
                _byMiddleWallsJointsType = value;
                OnPropertyChanged();
                // The enable flag is computed from the joint type, so it must be re-announced here
                // or bound views would keep the old state.
                OnPropertyChanged(nameof(IsEnabledByMiddleWallsSecondAnchoring));
            }
        }

        public RebarBarTypeWrapper ByMiddleWallsRebarBarType
        {
            get => _byMiddleWallsRebarBarType;
            set
            {
                if (Equals(value, _byMiddleWallsRebarBarType)) return;
                _byMiddleWallsRebarBarType = value;
                OnPropertyChanged();
            }
        }

        public RebarParameters ByMiddleWallsParameters { get; set; }

        public int ByMiddleWallsFromPlateBottomOffset
        {
            get => _byMiddleWallsFromPlateBottomOffset;
            set
            {
                if (Equals(value, _byMiddleWallsFromPlateBottomOffset)) return;
                _byMiddleWallsFromPlateBottomOffset = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// For types A and C the first and second anchorings are one shared length. Example: with
        /// type C and both at 500, setting 600 writes 600 to the second field, notifies the second,
        /// then notifies the first. For B, D and F only the first changes.
        /// </summary>
        public int ByMiddleWallsFirstAnchoring
        {
            get => _byMiddleWallsFirstAnchoring;
            set
            {
                if (Equals(value, _byMiddleWallsFirstAnchoring)) return;
                _byMiddleWallsFirstAnchoring = value;
                if ((ByMiddleWallsJointsType == PlateJointsType.TypeA || ByMiddleWallsJointsType == PlateJointsType.TypeC)
                    && _byMiddleWallsSecondAnchoring != value)
                {
                    // Writes the field, not the property, so the second setter does not run and
                    // bounce the value back.
                    _byMiddleWallsSecondAnchoring = value;
                    OnPropertyChanged(nameof(ByMiddleWallsSecondAnchoring));
                }

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Mirror of the first anchoring: under types A and C, setting this also overwrites the
        /// first length.
        /// </summary>
        public int ByMiddleWallsSecondAnchoring
        {
            get => _byMiddleWallsSecondAnchoring;
            set
            {
                if (Equals(value, _byMiddleWallsSecondAnchoring)) return;
                _byMiddleWallsSecondAnchoring = value;
                if ((ByMiddleWallsJointsType == PlateJointsType.TypeA || ByMiddleWallsJointsType == PlateJointsType.TypeC)
                    && _byMiddleWallsFirstAnchoring != value)
                {
                    // Field write for the same reason as in the first anchoring setter: it avoids
                    // re-entering the other setter.
                    _byMiddleWallsFirstAnchoring = value;
                    OnPropertyChanged(nameof(ByMiddleWallsFirstAnchoring));
                }

                OnPropertyChanged();
            }
        }

        public int ByMiddleWallsInPlateAnchoring
        {
            get => _byMiddleWallsInPlateAnchoring;
            set
            {
                if (Equals(value, _byMiddleWallsInPlateAnchoring)) return;
                _byMiddleWallsInPlateAnchoring = value;
                OnPropertyChanged();
            }
        }

        public bool ByMiddleWallsTrimJointsByWallSolid
        {
            get => _byMiddleWallsTrimJointsByWallSolid;
            set
            {
                if (Equals(value, _byMiddleWallsTrimJointsByWallSolid)) return;
                _byMiddleWallsTrimJointsByWallSolid = value;
                OnPropertyChanged();
            }
        }

        public int ByMiddleWallsEndsCover
        {
            get => _byMiddleWallsEndsCover;
            set
            {
                if (Equals(value, _byMiddleWallsEndsCover)) return;
                _byMiddleWallsEndsCover = value;
                OnPropertyChanged();
            }
        }

        public bool ByMiddleWallsJointsForAdditionalVerticalRebars
        {
            get => _byMiddleWallsJointsForAdditionalVerticalRebars;
            set
            {
                // Compares with == instead of Equals; for a bool the result is the same.
                if (_byMiddleWallsJointsForAdditionalVerticalRebars == value) return;
                _byMiddleWallsJointsForAdditionalVerticalRebars = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Derived from the joint type and not serialized. It is true only for TypeB, TypeD and
        /// TypeF, which are also the types where the two anchorings are not coupled.
        /// </summary>
        [XmlIgnore]
        public bool IsEnabledByMiddleWallsSecondAnchoring
        {
            get
            {
                switch (ByMiddleWallsJointsType)
                {
                    case PlateJointsType.TypeB:
                    case PlateJointsType.TypeD:
                    case PlateJointsType.TypeF:
                        return true;
                    // TypeA, TypeC and any other value land here.
                    default:
                        return false;
                }
            }
        }

        public bool NeedJointsByOuterWalls
        {
            get => _needJointsByOuterWalls;
            set
            {
                if (Equals(value, _needJointsByOuterWalls)) return;
                _needJointsByOuterWalls = value;
                OnPropertyChanged();
            }
        }

        public bool UseMiddleForOuter
        {
            get => _useMiddleForOuter;
            set
            {
                if (Equals(value, _useMiddleForOuter)) return;
                _useMiddleForOuter = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Same contract as the middle-wall joint type: the outer enable flag is re-notified on
        /// every change.
        /// </summary>
        public PlateJointsType ByOuterWallsJointsType
        {
            get => _byOuterWallsJointsType;
            set
            {
                if (Equals(value, _byOuterWallsJointsType)) return;
                _byOuterWallsJointsType = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsEnabledByOuterWallsSecondAnchoring));
            }
        }

        public RebarBarTypeWrapper ByOuterWallsRebarBarType
        {
            get => _byOuterWallsRebarBarType;
            set
            {
                if (Equals(value, _byOuterWallsRebarBarType)) return;
                _byOuterWallsRebarBarType = value;
                OnPropertyChanged();
            }
        }

        public RebarParameters ByOuterWallsParameters { get; set; }

        public int ByOuterWallsFromPlateBottomOffset
        {
            get => _byOuterWallsFromPlateBottomOffset;
            set
            {
                if (Equals(value, _byOuterWallsFromPlateBottomOffset)) return;
                _byOuterWallsFromPlateBottomOffset = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Same A/C coupling as the middle-wall first anchoring, using the outer-wall fields and
        /// joint type.
        /// </summary>
        public int ByOuterWallsFirstAnchoring
        {
            get => _byOuterWallsFirstAnchoring;
            set
            {
                if (Equals(value, _byOuterWallsFirstAnchoring)) return;
                _byOuterWallsFirstAnchoring = value;
                if ((ByOuterWallsJointsType == PlateJointsType.TypeA || ByOuterWallsJointsType == PlateJointsType.TypeC)
                    && _byOuterWallsSecondAnchoring != value)
                {
                    _byOuterWallsSecondAnchoring = value;
                    OnPropertyChanged(nameof(ByOuterWallsSecondAnchoring));
                }

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Mirror of the outer first anchoring; under types A and C it overwrites the first length
        /// through the field.
        /// </summary>
        public int ByOuterWallsSecondAnchoring
        {
            get => _byOuterWallsSecondAnchoring;
            set
            {
                if (Equals(value, _byOuterWallsSecondAnchoring)) return;
                _byOuterWallsSecondAnchoring = value;
                if ((ByOuterWallsJointsType == PlateJointsType.TypeA || ByOuterWallsJointsType == PlateJointsType.TypeC)
                    && _byOuterWallsFirstAnchoring != value)
                {
                    _byOuterWallsFirstAnchoring = value;
                    OnPropertyChanged(nameof(ByOuterWallsFirstAnchoring));
                }

                OnPropertyChanged();
            }
        }

        public int ByOuterWallsInPlateAnchoring
        {
            get => _byOuterWallsInPlateAnchoring;
            set
            {
                if (Equals(value, _byOuterWallsInPlateAnchoring)) return;
                _byOuterWallsInPlateAnchoring = value;
                OnPropertyChanged();
            }
        }

        public bool ByOuterWallsTrimJointsByWallSolid
        {
            get => _byOuterWallsTrimJointsByWallSolid;
            set
            {
                if (Equals(value, _byOuterWallsTrimJointsByWallSolid)) return;
                _byOuterWallsTrimJointsByWallSolid = value;
                OnPropertyChanged();
            }
        }

        public int ByOuterWallsEndsCover
        {
            get => _byOuterWallsEndsCover;
            set
            {
                if (Equals(value, _byOuterWallsEndsCover)) return;
                _byOuterWallsEndsCover = value;
                OnPropertyChanged();
            }
        }

        public bool ByOuterWallsJointsForAdditionalVerticalRebars
        {
            get => _byOuterWallsJointsForAdditionalVerticalRebars;
            set
            {
                if (_byOuterWallsJointsForAdditionalVerticalRebars == value) return;
                _byOuterWallsJointsForAdditionalVerticalRebars = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Outer counterpart of the middle-wall flag, with the same three enabling types and no
        /// serialization.
        /// </summary>
        [XmlIgnore]
        public bool IsEnabledByOuterWallsSecondAnchoring
        {
            get
            {
                switch (ByOuterWallsJointsType)
                {
                    case PlateJointsType.TypeB:
                    case PlateJointsType.TypeD:
                    case PlateJointsType.TypeF:
                        return true;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Bound to CalculateByOuterWallsAnchoring, like its siblings below, whose targets are set
        /// in the constructor.
        /// </summary>
        public System.Windows.Input.ICommand CalculateByMiddleWallsAnchoringCommand { get; }

        public System.Windows.Input.ICommand CalculateByOuterWallsAnchoringCommand { get; }

        public System.Windows.Input.ICommand CalculateByMiddleWallsInPlateAnchoringCommand { get; }

        public System.Windows.Input.ICommand CalculateByOuterWallsInPlateAnchoringCommand { get; }

        /// <summary>
        /// Copies the properties of rd through CopyPropertiesFrom, then assigns the parent plate.
        /// Because the assignment comes second, the passed plate is what remains set.
        /// </summary>
        public void SetFrom(PlateJointsReinforcementData rd, AdvancedPlate plate)
        {
            CopyPropertiesFrom(rd);
            ParentAdvancedPlate = plate;
        }

        /// <inheritdoc />
        public override string GetSaveName()
        {
            // Returns the localized text stored under this key in the ModPlusAPI language
            // resources.
            return ModPlusAPI.Language.GetItem("h149");
        }

        /// <summary>
        /// Asks for an anchoring length with flags false and true for the middle-wall bar type. NaN
        /// leaves everything unchanged. The cast truncates: 412.8 becomes 412. With type B, D or F,
        /// first = 412 and second = 824, because the cast happens before doubling. With type A or
        /// C, setting the first already copies 412 into the second, so the later second assignment
        /// is equal and returns early.
        /// </summary>
        private void CalculateByMiddleWallsAnchoring()
        {
            var calc = Application.Command.GetAnchoringWithChangeTopMost(false, true, ByMiddleWallsRebarBarType);
            if (!double.IsNaN(calc))
            {
                ByMiddleWallsFirstAnchoring = (int)calc;
                if (IsEnabledByMiddleWallsSecondAnchoring)
                {
                    ByMiddleWallsSecondAnchoring = (int)calc * 2;
                }
                else
                {
                    ByMiddleWallsSecondAnchoring = (int)calc;
                }
            }
        }

        /// <summary>
        /// Same steps as the middle-wall calculation, applied to the outer bar type, outer joint
        /// type and outer anchoring properties.
        /// </summary>
        private void CalculateByOuterWallsAnchoring()
        {
            var calc = Application.Command.GetAnchoringWithChangeTopMost(false, true, ByOuterWallsRebarBarType);
            if (!double.IsNaN(calc))
            {
                ByOuterWallsFirstAnchoring = (int)calc;
                
                if (IsEnabledByOuterWallsSecondAnchoring)
                {
                    ByOuterWallsSecondAnchoring = (int)calc * 2;
                }
                else
                {
                    ByOuterWallsSecondAnchoring = (int)calc;
                }
            }
        }

        /// <summary>
        /// Uses the opposite flags, true and false. Only the in-plate anchoring is written,
        /// truncated to int, and it has no coupling with other lengths; NaN leaves it unchanged.
        /// </summary>
        private void CalculateByMiddleWallsInPlateAnchoring()
        {
            var calc = Application.Command.GetAnchoringWithChangeTopMost(true, false, ByMiddleWallsRebarBarType);
            if (!double.IsNaN(calc))
            {
                ByMiddleWallsInPlateAnchoring = (int)calc;
            }
        }

        /// <summary>
        /// Outer-wall counterpart: same call flags, with the result going to the outer in-plate
        /// anchoring.
        /// </summary>
        private void CalculateByOuterWallsInPlateAnchoring()
        {
            var calc = Application.Command.GetAnchoringWithChangeTopMost(true, false, ByOuterWallsRebarBarType);
            if (!double.IsNaN(calc))
            {
                ByOuterWallsInPlateAnchoring = (int)calc;
            }
        }
    }
}
