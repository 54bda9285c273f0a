/*
 * Holds the editable settings for reinforcing walls: background vertical and horizontal bars,
 * extra bars at ends and intersections, bar joints, stirrups and U-shaped bars, each bar kind
 * paired with a bar type wrapper and a parameter set. Most setters return on an unchanged value,
 * store it, raise a change notification and, where other members depend on it, notify those too or
 * adjust linked flags. Get-only properties turn the joint, hook and layout enums into visibility
 * flags, headers and tooltips for a bound view. Stirrup step lists are rebuilt from the bar steps,
 * and a command writes computed anchoring lengths back into settings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Xml.Serialization;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Windows;
using jalviTec.Application;
using jalviTec.Enums;
using Reinforcement.Common.Models;
using Reinforcement.Common.Models.ReinforcementAdvancedData;

namespace jalviTec.Models.ReinforcementAdvancedData
{
    /// <summary>
    /// Данные для армирования стен (начальные стержни)
    /// </summary>
    public class WallReinforcementData : BaseReinforcementData
    {
        /// <summary>
        /// The constructor assigns this through its property rather than through an initializer, so
        /// it is null until the constructor body reaches that assignment; the two stirrup step
        /// fills run before that point and read only step and layout fields, never a bar type.
        /// </summary>
        private RebarBarTypeWrapper _verticalRebarBarType;
        /// <summary>
        /// No initializer, so it starts at 0, the first entry of
        /// AboveOpeningForVerticalReinforcementHeights (0 to 1250 in steps of 25); the setter does
        /// no range check, so a value outside that list is stored as given.
        /// </summary>
        private int _heightAboveOpeningForVerticalReinforcement;
        /// <summary>
        /// This and the other booleans without an initializer start as false; flags meant to start
        /// enabled, such as _verticalCreate and _horizontalCreate, carry an explicit true further
        /// down.
        /// </summary>
        private bool _excludeVerticalReinforcementUnderOpeningByCondition;
        private bool _verticalNotCutBySmallOpenings;
        private bool _considerEndCoverAtWallBottom;
        private RebarBarTypeWrapper _verticalInIntersectionsRebarBarType;
        /// <summary>
        /// Backs a property whose setter compares by reference and notifies, while the main
        /// VerticalParameters and most other parameter sets are plain auto-properties that raise no
        /// notification when replaced.
        /// </summary>
        private RebarParameters _verticalInIntersectionsParameters;
        private bool _endVerticalAdditionalBarsCreate;
        private RebarBarTypeWrapper _endVerticalAdditionalBarRebarBarType;
        private bool _nearIntersectionsAdditionalBarsCreate;
        private RebarBarTypeWrapper _nearIntersectionsAdditionalBarRebarBarType;
        private RebarBarTypeWrapper _horizontalRebarBarType;
        private bool _horizontalTopThickening;
        private bool _horizontalTopThickeningSetInFraction;
        private bool _horizontalBottomThickening;
        private bool _horizontalBottomThickeningSetInFraction;
        private bool _horizontalNotCutBySmallOpenings;
        /// <summary>
        /// _horizontalTiedStirrupsCreate and _horizontalUShapedCreate exclude each other: each
        /// setter clears the other field when set to true, so after any setter call at most one of
        /// them is true, and both may be false.
        /// </summary>
        private bool _horizontalTiedStirrupsCreate;
        private RebarBarTypeWrapper _horizontalTiedStirrupsRebarBarType;
        private bool _horizontalUShapedCreate;
        private RebarBarTypeWrapper _horizontalUShapedRebarBarType;
        private RebarParameters _horizontalUShapedParameters;
        private RebarBarTypeWrapper _backgroundVerticalSingleLShapedBendBarsRebarBarType;
        private RebarBarTypeWrapper _backgroundVerticalSingleUShapedBarsRebarBarType;
        /// <summary>
        /// The breaking-in flag also feeds IsEnableBackgroundVerticalJointsSecondAnchoring, which
        /// is why its setter raises that extra notification; the by-offset flag beside it feeds no
        /// derived member in this class.
        /// </summary>
        private bool _backgroundVerticalJointsBreakingIn;
        private bool _backgroundVerticalJointsBreakingInByOffset;
        private bool _backgroundVerticalStraightDifferentJointsSideAlternate;
        private bool _backgroundVerticalStraightJointsAdditionalLShapedBar;
        private RebarBarTypeWrapper _backgroundVerticalStraightJointsAdditionalLShapedBarBarType;
        private bool _ushapedVerticalCreate;
        private RebarBarTypeWrapper _ushapedVerticalRebarBarType;
        private bool _uShapedVerticalMoveBackgroundIfHitBend;
        /// <summary>
        /// False by default, so GetDisplayData leaves out the stirrup segment until this is turned
        /// on.
        /// </summary>
        private bool _stirrupsCreate;
        private RebarBarTypeWrapper _stirrupRebarBarType;
        /// <summary>
        /// Can hold true only while StirrupHookType is not RevitHook: the StirrupRotate setter ANDs
        /// the request with that check, and the hook setter clears rotation when RevitHook is
        /// chosen.
        /// </summary>
        private bool _stirrupRotate;
        private bool _stirrupCreateEachDetailWithSeparateRebar;
        /// <summary>
        /// Written from the separate-rebar flag on every StirrupRotate change and read right after
        /// in the same setter; no other member reads it.
        /// </summary>
        private bool _cachedStirrupCreateEachDetailWithSeparateRebar;
        private bool _topEndUshapedRebarsCreate;
        private RebarBarTypeWrapper _topEndUshapedRebarBarType;
        private bool _topEndUShapedByFreeEnds;
        private bool _bottomEndUshapedRebarsCreate;
        private RebarBarTypeWrapper _bottomEndUshapedRebarBarType;
        /// <summary>
        /// Default width and height limits of 300 for small openings; the setters only store and
        /// notify, with no check that the values are positive.
        /// </summary>
        private int _backgroundSmallOpeningsMaxWidth = 300;
        private int _backgroundSmallOpeningsMaxHeight = 300;
        private bool _verticalCreate = true;
        /// <summary>
        /// Default vertical bar spacing of 200; FillStirrupHorizontalSteps offers multiples of it,
        /// so under the default chess layout the constructor offers 400, 800 and 1200, the
        /// multiples of 400 within 25 to 1500.
        /// </summary>
        private int _verticalStep = 200;
        /// <summary>
        /// Defaults of 45 for binding, 20 for the surface cover and 50 for the wall-end offset; 50
        /// is the first entry of VerticalFromWallEndOffsets (50 to 400 in steps of 25).
        /// </summary>
        private int _verticalBinding = 45;
        private int _verticalEndCover = 20;
        private int _verticalFromWallEndOffset = 50;
        private AdditionalStepPosition _verticalAdditionalStepPosition = AdditionalStepPosition.OnEnd;
        /// <summary>
        /// True by default, so intersection bars start out sharing the main vertical settings,
        /// although the constructor still gives VerticalInIntersectionsRebarBarType its own
        /// wrapper.
        /// </summary>
        private bool _verticalInIntersectionsUseMainVerticalSettings = true;
        /// <summary>
        /// Additional-bar defaults: one pair at a step of 200, offset 50 from the extreme bar or
        /// the wall edge; the setters accept any int, including zero or negative pair counts.
        /// </summary>
        private int _endVerticalAdditionalBarExtremeRebarIndent = 50;
        private int _endVerticalAdditionalBarPairNumber = 1;
        private int _endVerticalAdditionalBarStep = 200;
        private int _nearIntersectionsAdditionalBarWallEdgeOffset = 50;
        private int _nearIntersectionsAdditionalBarPairNumber = 1;
        private int _nearIntersectionsAdditionalBarStep = 200;
        private bool _horizontalCreate = true;
        /// <summary>
        /// Default horizontal spacing of 200; FillStirrupVerticalSteps offers its multiples,
        /// doubled under chess order, so the default StirrupVerticalStep of 400 survives the first
        /// fill.
        /// </summary>
        private int _horizontalStep = 200;
        /// <summary>
        /// Top and bottom thickening defaults: extra bars at a step of 100 over a zone given either
        /// as 1000 in millimetres or as the fraction 1 over 3, with the millimetre form selected by
        /// default.
        /// </summary>
        private int _horizontalTopThickeningStep = 100;
        private bool _horizontalTopThickeningSetInMm = true;
        private int _horizontalTopThickeningMm = 1000;
        private int _horizontalTopThickeningFractionNumerator = 1;
        private int _horizontalTopThickeningFractionDenominator = 3;
        private int _horizontalBottomThickeningStep = 100;
        private bool _horizontalBottomThickeningSetInMm = true;
        private int _horizontalBottomThickeningMm = 1000;
        private int _horizontalBottomThickeningFractionNumerator = 1;
        /// <summary>
        /// The denominators default to 3 and their setters accept zero; this class stores the
        /// fraction parts but never divides by them.
        /// </summary>
        private int _horizontalBottomThickeningFractionDenominator = 3;
        /// <summary>
        /// Outside by default, which sends GetDisplayData to its else branch; any value other than
        /// Inside takes that branch as well.
        /// </summary>
        private BackgroundHorizontalRebarsLocation _horizontalLocation = BackgroundHorizontalRebarsLocation.Outside;
        /// <summary>
        /// First and last horizontal bar offsets of 50 and 100, each paired with an enabling flag
        /// that starts true.
        /// </summary>
        private bool _horizontalSetFirstRebarOffset = true;
        private int _horizontalFirstRebarOffset = 50;
        private bool _horizontalSetLastRebarOffset = true;
        private int _horizontalLastRebarOffset = 100;
        private int _horizontalEndCover = 20;
        /// <summary>
        /// Stirrup defaults for free edges: only walls with free ends, only walls up to 4000 long,
        /// no plain horizontal bars where they are placed, and three covered bar pairs.
        /// </summary>
        private bool _horizontalTiedStirrupsOnlyFreeEndsWalls = true;
        private bool _horizontalTiedStirrupsSortWithWallLengthLimit = true;
        private int _horizontalTiedStirrupsMaxWallLength = 4000;
        private bool _horizontalTiedStirrupsNotCreateHorizontalRebars = true;
        private int _horizontalTiedStirrupsNumberOfCoveredRodPairs = 3;
        /// <summary>
        /// U-shaped horizontal defaults mirror the stirrup ones, plus an end length of 800 under
        /// OneByWallLength, a type for which IsVisibleHorizontalUShapedEndsLength is true.
        /// </summary>
        private bool _horizontalUShapedOnlyFreeEndsWalls = true;
        private bool _horizontalUShapedSortWithWallLengthLimit = true;
        private int _horizontalUShapedMaxWallLength = 4000;
        private bool _horizontalUShapedNotCreateHorizontalRebars = true;
        private HorizontalUShapedEndsType _horizontalUShapedEndsType = HorizontalUShapedEndsType.OneByWallLength;
        private int _horizontalUShapedEndsLength = 800;
        /// <summary>
        /// None by default, which hides first and second anchoring, the no-plate block, opening
        /// handling and every per-type joint setting until another type is chosen.
        /// </summary>
        private BackgroundVerticalJointsType _backgroundVerticalJointsType = BackgroundVerticalJointsType.None;
        private int _backgroundVerticalJointsFirstAnchoring = 500;
        private int _backgroundVerticalJointsStickOut = 100;
        private int _backgroundVerticalJointsSecondAnchoring = 200;
        /// <summary>
        /// NotCreateJoints by default, which selects tooltip key oa1 and keeps the floor binding
        /// boxes hidden for Straight, StraightDifferentTails and Bottle joints.
        /// </summary>
        private BackgroundVerticalJointsIfOpeningAction _backgroundVerticalJointsIfOpeningAction = BackgroundVerticalJointsIfOpeningAction.NotCreateJoints;
        private bool _backgroundVerticalJointsExcludeUnderOpeningsByCondition = true;
        private int _backgroundVerticalJointsFloorThickness = 300;
        private int _backgroundVerticalJointBindToFloorTop = 50;
        private int _backgroundVerticalJointsBindToFloorBottom = 50;
        /// <summary>
        /// ConsiderFloorConventionallyExistent by default, the only value for which the floor
        /// thickness box can show; the joint type setter also falls back to it when
        /// CalculateAnchoringFromWallTop stops being offered.
        /// </summary>
        private BackgroundVerticalJointsNoPlateAction _backgroundVerticalJointsNoPlateAction = BackgroundVerticalJointsNoPlateAction.ConsiderFloorConventionallyExistent;
        private int _backgroundVerticalBottleJointsOffsetFromWallTop = 50;
        private int _backgroundVerticalBottleJointsOffsetFromFloorTop = 50;
        /// <summary>
        /// Bend height 12 is stored next to a flag, true by default, for taking the working bar
        /// diameter as the bend height instead.
        /// </summary>
        private bool _backgroundVerticalBottleJointsUseDiameterAsBendHeight = true;
        private int _backgroundVerticalBottleJointsBendHeight = 12;
        private int _backgroundVerticalSingleUShapedBarsLength = 800;
        private int _backgroundVerticalStraightJointsAdditionalLShapedBarInWallAnchoring = 500;
        private int _backgroundVerticalStraightJointsAdditionalLShapedBarInSlabAnchoring = 500;
        /// <summary>
        /// Intersection joint defaults: no joints, conditional floor, anchoring 500, stick-out 100
        /// and floor thickness 300, mirroring the background joint values of the same kind.
        /// </summary>
        private IntersectionVerticalJointsType _intersectionVerticalJointsType = IntersectionVerticalJointsType.None;
        private BackgroundVerticalJointsNoPlateAction _intersectionVerticalJointsNoPlateAction = BackgroundVerticalJointsNoPlateAction.ConsiderFloorConventionallyExistent;
        private int _intersectionVerticalJointsAnchoring = 500;
        private int _intersectionVerticalJointsStickOut = 100;
        private int _intersectionVerticalJointsFloorThickness = 300;
        /// <summary>
        /// U-shaped vertical branch length 500; the UshapedVertical anchoring tag overwrites it
        /// with a computed value.
        /// </summary>
        private int _ushapedVerticalLength = 500;
        private StirrupType _stirrupType = StirrupType.Cshaped;
        private StirrupLayoutType _stirrupLayoutType = StirrupLayoutType.ChessOrder;
        private StirrupGirthType _stirrupGirthType = StirrupGirthType.HorizontalBars;
        /// <summary>
        /// Both stirrup steps start at 400, a value the first fills keep because 400 is a multiple
        /// of twice the default bar steps of 200.
        /// </summary>
        private int _stirrupVerticalStep = 400;
        private int _stirrupHorizontalStep = 400;
        /// <summary>
        /// RevitHook by default, so IsEnabledStirrupRotate, true only for InSketch, starts false
        /// and rotation stays off.
        /// </summary>
        private StirrupHookType _stirrupHookType = StirrupHookType.RevitHook;
        private bool _stirrupConsiderDetailsAtEndsAndIntersections = true;
        private int _topEndUshapedRebarLength = 500;
        private int _bottomEndUshapedRebarLength = 500;

        /// <summary>Initializes a new instance of the <see cref="WallReinforcementData"/> class.</summary>
        public WallReinforcementData()
        {
            // The command parameter is the string tag that CalculateAnchoring switches on; a tag
            // that matches no case does nothing.
            CalculateAnchoringCommand =
                new RelayCommand<string>(CalculateAnchoring);
            // Both step lists are filled here from the default steps and layout, and are refilled
            // whenever VerticalStep, HorizontalStep or StirrupLayoutType is set.
            StirrupVerticalSteps = new ObservableCollection<int>();
            // Both collections must exist before the fills below, since each fill clears its
            // collection and adds to it; as get-only auto-properties they can be assigned only
            // here in the constructor.
            StirrupHorizontalSteps = new ObservableCollection<int>();
            // The fills run before any bar type is assigned and read only step and layout fields,
            // whose initializers have already run; with steps 200 and 200 and ChessOrder each list
            // becomes 400, 800, 1200 and both stirrup steps stay 400.
            FillStirrupVerticalSteps();
            FillStirrupHorizontalSteps();
            // Nested object initializers such as StraightShapeAndHook = { HasShape = true } set
            // members on the objects the wrapper already holds rather than assigning new ones, so
            // those members must be non-null once the wrapper constructor has run; assigning
            // through the property also raises the change notification.
            VerticalRebarBarType = new RebarBarTypeWrapper("12 A400", 12)
            {
                StraightShapeAndHook = { HasShape = true },
                BottleShapeAndHook = { HasShape = true },
                LShapedShapeAndHook = { HasShape = true }
            };
            // Each bar kind gets its own RebarParameters instance, so editing one parameter set
            // never alters another.
            VerticalParameters = new RebarParameters();
            VerticalInIntersectionsRebarBarType = new RebarBarTypeWrapper("16 A400", 16)
            {
                StraightShapeAndHook = { HasShape = true },
                BottleShapeAndHook = { HasShape = true }
            };
            VerticalInIntersectionsParameters = new RebarParameters();
            EndVerticalAdditionalBarRebarBarType = new RebarBarTypeWrapper("16 A400", 16)
            {
                StraightShapeAndHook = { HasShape = true },
                BottleShapeAndHook = { HasShape = true }
            };
            EndVerticalAdditionalBarParameters = new RebarParameters();
            NearIntersectionsAdditionalBarRebarBarType = new RebarBarTypeWrapper("16 A400", 16)
            {
                StraightShapeAndHook = { HasShape = true },
                BottleShapeAndHook = { HasShape = true }
            };
            NearIntersectionsAdditionalBarParameters = new RebarParameters();
            HorizontalRebarBarType = new RebarBarTypeWrapper("12 A400", 12)
            {
                StraightShapeAndHook = { HasShape = true }
            };
            HorizontalParameters = new RebarParameters();
            // The stirrup wrappers here and below are the only ones that also set HasHook; of the
            // four stirrup entries further down, only the two whose names contain RevitHook get
            // it.
            HorizontalTiedStirrupsRebarBarType = new RebarBarTypeWrapper("8 A240", 8)
            {
                GirthShapeAndHook = { HasShape = true, HasHook = true }
            };
            HorizontalTiedStirrupsParameters = new RebarParameters();
            HorizontalUShapedRebarBarType = new RebarBarTypeWrapper("12 A400", 12)
            {
                UShapedShapeAndHook = { HasShape = true }
            };
            HorizontalUShapedParameters = new RebarParameters();
            BackgroundVerticalSingleLShapedBendBarsRebarBarType = new RebarBarTypeWrapper("12 A400", 12)
            {
                LShapedShapeAndHook = { HasShape = true }
            };
            BackgroundVerticalLShapedBendBarsParameters = new RebarParameters();
            BackgroundVerticalSingleUShapedBarsRebarBarType = new RebarBarTypeWrapper("12 A400", 12)
            {
                UShapedShapeAndHook = { HasShape = true }
            };
            BackgroundVerticalSingleUShapedBarsParameters = new RebarParameters();
            BackgroundVerticalStraightJointsAdditionalLShapedBarBarType = new RebarBarTypeWrapper("12 A400", 12)
            {
                LShapedShapeAndHook = { HasShape = true }
            };
            BackgroundVerticalStraightJointsAdditionalLShapedBarParameters = new RebarParameters();
            UshapedVerticalRebarBarType = new RebarBarTypeWrapper("12 A240", 12)
            {
                UShapedShapeAndHook = { HasShape = true }
            };
            UShapedVerticalParameters = new RebarParameters();
            StirrupRebarBarType = new RebarBarTypeWrapper("8 A240", 8)
            {
                CShapedHookInSketchShapeAndHook = { HasShape = true },
                CShapedRevitHookShapeAndHook = { HasShape = true, HasHook = true },
                SShapedHookInSketchShapeAndHook = { HasShape = true },
                SShapedRevitHookShapeAndHook = { HasShape = true, HasHook = true }
            };
            StirrupParameters = new RebarParameters();
            TopEndUshapedRebarBarType = new RebarBarTypeWrapper("12 A240", 12)
            {
                UShapedShapeAndHook = { HasShape = true }
            };
            TopUShapedParameters = new RebarParameters();
            BottomEndUshapedRebarBarType = new RebarBarTypeWrapper("12 A240", 12)
            {
                UShapedShapeAndHook = { HasShape = true }
            };
            BottomUShapedParameters = new RebarParameters();
        }

        /// <inheritdoc />
        public override string Note { get; set; }

        /// <summary>
        /// Максимальная ширина отверстия, разрывающего стерженьз фоновой арматуры
        /// </summary>
        public int BackgroundSmallOpeningsMaxWidth
        {
            get => _backgroundSmallOpeningsMaxWidth;
            set
            {
                // Returning on an equal value avoids a redundant notification; nearly every setter
                // below repeats this guard, so the few that lack it notify on every assignment.
                if (_backgroundSmallOpeningsMaxWidth == value)
                    return;
                _backgroundSmallOpeningsMaxWidth = value;
                OnPropertyChanged(nameof(BackgroundSmallOpeningsMaxWidth));
            }
        }

        /// <summary>
        /// Максимальная высота отверстия, разрывающего стерженьз фоновой арматуры
        /// </summary>
        public int BackgroundSmallOpeningsMaxHeight
        {
            get => _backgroundSmallOpeningsMaxHeight;
            set
            {
                if (_backgroundSmallOpeningsMaxHeight == value)
                    return;
                _backgroundSmallOpeningsMaxHeight = value;
                OnPropertyChanged(nameof(BackgroundSmallOpeningsMaxHeight));
            }
        }

        /// <summary>
        /// Создавать вертикальные фоновые стержни
        /// </summary>
        public bool VerticalCreate
        {
            get => _verticalCreate;
            set
            {
                if (value == _verticalCreate)
                    return;
                _verticalCreate = value;
                OnPropertyChanged(nameof(VerticalCreate));
            }
        }

        /// <summary>
        /// Тип стержней для вертикального армирования
        /// </summary>
        public RebarBarTypeWrapper VerticalRebarBarType
        {
            get => _verticalRebarBarType;
            set
            {
                // The static object.Equals treats two nulls as equal and otherwise defers to the
                // wrapper's own Equals, so whether an equal-looking wrapper counts as unchanged
                // depends on how RebarBarTypeWrapper defines equality.
                if (Equals(value, _verticalRebarBarType))
                    return;
                _verticalRebarBarType = value;
                OnPropertyChanged(nameof(VerticalRebarBarType));
            }
        }

        /// <summary>
        /// Параметры вертикальных стержней
        /// </summary>
        public RebarParameters VerticalParameters { get; set; }

        /// <summary>
        /// Шаг вертикальной установки
        /// </summary>
        public int VerticalStep
        {
            get => _verticalStep;
            set
            {
                if (value == _verticalStep)
                    return;
                // The field is stored before the fill because FillStirrupHorizontalSteps reads
                // VerticalStep to build its divisor.
                _verticalStep = value;
                OnPropertyChanged(nameof(VerticalStep));
                // Refills the horizontal stirrup steps, which are multiples of this vertical bar
                // spacing; example: setting 150 under chess order offers 300, 600, 900, 1200,
                // 1500, and a previous step of 400 is not among them, so StirrupHorizontalStep
                // becomes 300.
                FillStirrupHorizontalSteps();
            }
        }

        /// <summary>
        /// Привязка к вертикальным стерженьам
        /// </summary>
        public int VerticalBinding
        {
            get => _verticalBinding;
            set
            {
                if (value == _verticalBinding)
                    return;
                _verticalBinding = value;
                OnPropertyChanged(nameof(VerticalBinding));
            }
        }

        /// <summary>
        /// Отступ от поверхности стены | Защитный слой
        /// </summary>
        public int VerticalEndCover
        {
            get => _verticalEndCover;
            set
            {
                if (value == _verticalEndCover)
                    return;
                _verticalEndCover = value;
                OnPropertyChanged(nameof(VerticalEndCover));
            }
        }

        /// <summary>
        /// Отступ от торца стены
        /// </summary>
        public int VerticalFromWallEndOffset
        {
            get => _verticalFromWallEndOffset;
            set
            {
                // Equals on two ints boxes both and compares their values, so it behaves like ==;
                // the values offered for this setting come from VerticalFromWallEndOffsets, but
                // any int is stored.
                if (Equals(value, _verticalFromWallEndOffset))
                    return;
                _verticalFromWallEndOffset = value;
                OnPropertyChanged(nameof(VerticalFromWallEndOffset));
            }
        }

        /// <summary>
        /// Расположение дополнительного шага
        /// </summary>
        public AdditionalStepPosition VerticalAdditionalStepPosition
        {
            get => _verticalAdditionalStepPosition;
            set
            {
                if (Equals(value, _verticalAdditionalStepPosition))
                    return;
                _verticalAdditionalStepPosition = value;
                OnPropertyChanged(nameof(VerticalAdditionalStepPosition));
            }
        }

        /// <summary>
        /// Высота выше нижнего края отверстия над перекрытием для возможности учета вертикальной арматуры.
        /// </summary>
        public int HeightAboveOpeningForVerticalReinforcement
        {
            get => _heightAboveOpeningForVerticalReinforcement;
            set
            {
                // Any int is stored; the 0 to 1250 list in
                // AboveOpeningForVerticalReinforcementHeights only limits what a view built on it
                // offers.
                if (value == _heightAboveOpeningForVerticalReinforcement)
                    return;
                _heightAboveOpeningForVerticalReinforcement = value;
                OnPropertyChanged(nameof(HeightAboveOpeningForVerticalReinforcement));
            }
        }

        /// <summary>
        /// Исключать вертикальную арматуру под отверстиями по условию
        /// </summary>
        public bool ExcludeVerticalReinforcementUnderOpeningByCondition
        {
            get => _excludeVerticalReinforcementUnderOpeningByCondition;
            set
            {
                if (value == _excludeVerticalReinforcementUnderOpeningByCondition)
                    return;
                _excludeVerticalReinforcementUnderOpeningByCondition = value;
                OnPropertyChanged(nameof(ExcludeVerticalReinforcementUnderOpeningByCondition));
            }
        }

        /// <summary>
        /// Вертикальную арматуру не разрывать малыми отверстиями
        /// </summary>
        public bool VerticalNotCutBySmallOpenings
        {
            get => _verticalNotCutBySmallOpenings;
            set
            {
                if (_verticalNotCutBySmallOpenings == value)
                    return;
                _verticalNotCutBySmallOpenings = value;
                OnPropertyChanged(nameof(VerticalNotCutBySmallOpenings));
            }
        }

        /// <summary>
        /// Учитывать отступ у торца стены при расположении от пола
        /// </summary>
        public bool ConsiderEndCoverAtWallBottom
        {
            get => _considerEndCoverAtWallBottom;
            set
            {
                if (_considerEndCoverAtWallBottom == value)
                    return;
                _considerEndCoverAtWallBottom = value;
                OnPropertyChanged(nameof(ConsiderEndCoverAtWallBottom));
            }
        }

        /// <summary>
        /// Использовать настройки для основного вертикального армирования
        /// </summary>
        public bool VerticalInIntersectionsUseMainVerticalSettings
        {
            get => _verticalInIntersectionsUseMainVerticalSettings;
            set
            {
                if (_verticalInIntersectionsUseMainVerticalSettings == value)
                    return;
                _verticalInIntersectionsUseMainVerticalSettings = value;
                OnPropertyChanged(nameof(VerticalInIntersectionsUseMainVerticalSettings));
            }
        }

        /// <summary>
        /// Тип стержней для вертикального армирования (В примыканиях и пересечениях)
        /// </summary>
        public RebarBarTypeWrapper VerticalInIntersectionsRebarBarType
        {
            get => _verticalInIntersectionsRebarBarType;
            set
            {
                if (Equals(value, _verticalInIntersectionsRebarBarType))
                    return;
                _verticalInIntersectionsRebarBarType = value;
                OnPropertyChanged(nameof(VerticalInIntersectionsRebarBarType));
            }
        }

        /// <summary>
        /// Параметры вертикальных стержней (В примыканиях и пересечениях)
        /// </summary>
        public RebarParameters VerticalInIntersectionsParameters
        {
            get => _verticalInIntersectionsParameters;
            set
            {
                // ReferenceEquals treats only the same instance as unchanged, so any other
                // RebarParameters object, even one with equal contents, replaces the field and
                // notifies.
                if (ReferenceEquals(_verticalInIntersectionsParameters, value))
                    return;
                _verticalInIntersectionsParameters = value;
                OnPropertyChanged(nameof(VerticalInIntersectionsParameters));
            }
        }

        /// <summary>
        /// Создавать дополнительные вертикальные стержни у торцов стен и простенков
        /// </summary>
        public bool EndVerticalAdditionalBarsCreate
        {
            get => _endVerticalAdditionalBarsCreate;
            set
            {
                if (Equals(value, _endVerticalAdditionalBarsCreate))
                    return;
                _endVerticalAdditionalBarsCreate = value;
                OnPropertyChanged(nameof(EndVerticalAdditionalBarsCreate));
            }
        }

        /// <summary>
        /// Тип стержней дополнительных вертикальных стержней у торцов стен и простенков
        /// </summary>
        public RebarBarTypeWrapper EndVerticalAdditionalBarRebarBarType
        {
            get => _endVerticalAdditionalBarRebarBarType;
            set
            {
                if (Equals(value, _endVerticalAdditionalBarRebarBarType))
                    return;
                _endVerticalAdditionalBarRebarBarType = value;
                OnPropertyChanged(nameof(EndVerticalAdditionalBarRebarBarType));
            }
        }

        /// <summary>
        /// Параметры дополнительных вертикальных стержней у торцов стен и простенков
        /// </summary>
        public RebarParameters EndVerticalAdditionalBarParameters { get; set; }

        /// <summary>
        /// Величина отступа (как за крайний вертикальный стержень (за защитным слоем)) 
        /// </summary>
        public int EndVerticalAdditionalBarExtremeRebarIndent
        {
            get => _endVerticalAdditionalBarExtremeRebarIndent;
            set
            {
                if (Equals(value, _endVerticalAdditionalBarExtremeRebarIndent))
                    return;
                _endVerticalAdditionalBarExtremeRebarIndent = value;
                OnPropertyChanged(nameof(EndVerticalAdditionalBarExtremeRebarIndent));
            }
        }

        /// <summary>
        /// Количество пар дополнительных стержней у торца
        /// </summary>
        public int EndVerticalAdditionalBarPairNumber
        {
            get => _endVerticalAdditionalBarPairNumber;
            set
            {
                if (Equals(value, _endVerticalAdditionalBarPairNumber))
                    return;
                _endVerticalAdditionalBarPairNumber = value;
                OnPropertyChanged(nameof(EndVerticalAdditionalBarPairNumber));
            }
        }

        /// <summary>
        /// Величина шага дополнительных стержней у торца
        /// </summary>
        public int EndVerticalAdditionalBarStep
        {
            get => _endVerticalAdditionalBarStep;
            set
            {
                if (Equals(value, _endVerticalAdditionalBarStep))
                    return;
                _endVerticalAdditionalBarStep = value;
                OnPropertyChanged(nameof(EndVerticalAdditionalBarStep));
            }
        }

        /// <summary>
        /// Создавать дополнительные вертикальные стержни около узлов примыкания и пересечения стен
        /// </summary>
        public bool NearIntersectionsAdditionalBarsCreate
        {
            get => _nearIntersectionsAdditionalBarsCreate;
            set
            {
                if (_nearIntersectionsAdditionalBarsCreate == value)
                    return;
                _nearIntersectionsAdditionalBarsCreate = value;
                OnPropertyChanged(nameof(NearIntersectionsAdditionalBarsCreate));
            }
        }

        /// <summary>
        /// Тип стержней дополнительных вертикальных стержней около узлов примыкания и пересечения стен
        /// </summary>
        public RebarBarTypeWrapper NearIntersectionsAdditionalBarRebarBarType
        {
            get => _nearIntersectionsAdditionalBarRebarBarType;
            set
            {
                if (Equals(value, _nearIntersectionsAdditionalBarRebarBarType))
                    return;
                _nearIntersectionsAdditionalBarRebarBarType = value;
                OnPropertyChanged(nameof(NearIntersectionsAdditionalBarRebarBarType));
            }
        }

        /// <summary>
        /// Параметры дополнительных вертикальных стержней около узлов примыкания и пересечения стен
        /// </summary>
        public RebarParameters NearIntersectionsAdditionalBarParameters { get; set; }

        /// <summary>
        /// Отступ от примыкающего ребра стены
        /// </summary>
        public int NearIntersectionsAdditionalBarWallEdgeOffset
        {
            get => _nearIntersectionsAdditionalBarWallEdgeOffset;
            set
            {
                if (_nearIntersectionsAdditionalBarWallEdgeOffset == value)
                    return;
                _nearIntersectionsAdditionalBarWallEdgeOffset = value;
                OnPropertyChanged(nameof(NearIntersectionsAdditionalBarWallEdgeOffset));
            }
        }

        /// <summary>
        /// Количество пар стержней у ребра
        /// </summary>
        public int NearIntersectionsAdditionalBarPairNumber
        {
            get => _nearIntersectionsAdditionalBarPairNumber;
            set
            {
                if (_nearIntersectionsAdditionalBarPairNumber == value)
                    return;
                _nearIntersectionsAdditionalBarPairNumber = value;
                OnPropertyChanged(nameof(NearIntersectionsAdditionalBarPairNumber));
            }
        }

        /// <summary>
        /// Величина шага дополнительных стержней у ребра
        /// </summary>
        public int NearIntersectionsAdditionalBarStep
        {
            get => _nearIntersectionsAdditionalBarStep;
            set
            {
                if (_nearIntersectionsAdditionalBarStep == value)
                    return;
                _nearIntersectionsAdditionalBarStep = value;
                OnPropertyChanged(nameof(NearIntersectionsAdditionalBarStep));
            }
        }

        /// <summary>
        /// Создавать горизонтальные фоновые стержни
        /// </summary>
        public bool HorizontalCreate
        {
            get => _horizontalCreate;
            set
            {
                if (value == _horizontalCreate)
                    return;
                _horizontalCreate = value;
                OnPropertyChanged(nameof(HorizontalCreate));
            }
        }

        /// <summary>
        /// Тип стержней для горизонтального армирования
        /// </summary>
        public RebarBarTypeWrapper HorizontalRebarBarType
        {
            get => _horizontalRebarBarType;
            set
            {
                if (Equals(value, _horizontalRebarBarType))
                    return;
                _horizontalRebarBarType = value;
                OnPropertyChanged(nameof(HorizontalRebarBarType));
            }
        }

        /// <summary>
        /// Параметры горизонтальных стержней
        /// </summary>
        public RebarParameters HorizontalParameters { get; set; }

        /// <summary>
        /// Шаг установки горизонтальных стержней
        /// </summary>
        public int HorizontalStep
        {
            get => _horizontalStep;
            set
            {
                if (value == _horizontalStep)
                    return;
                _horizontalStep = value;
                OnPropertyChanged(nameof(HorizontalStep));
                // Refills the vertical stirrup steps from this spacing; example: setting 250 under
                // direct order offers 250, 500, ..., 1500, and a previous step of 400 is not among
                // them, so StirrupVerticalStep becomes 250.
                FillStirrupVerticalSteps();
            }
        }

        /// <summary>
        /// Создавать дополнительные горизонтальные стержни при утолщении арматуры верхней или нижней зоны
        /// </summary>
        public bool HorizontalTopThickening
        {
            get => _horizontalTopThickening;
            set
            {
                if (_horizontalTopThickening == value)
                    return;
                _horizontalTopThickening = value;
                OnPropertyChanged(nameof(HorizontalTopThickening));
            }
        }

        /// <summary>
        /// Шаг дополнительных горизонтальных стержней верхней зоны
        /// </summary>
        public int HorizontalTopThickeningStep
        {
            get => _horizontalTopThickeningStep;
            set
            {
                if (_horizontalTopThickeningStep == value)
                    return;
                _horizontalTopThickeningStep = value;
                OnPropertyChanged(nameof(HorizontalTopThickeningStep));
            }
        }

        /// <summary>
        /// Верхнюю зону задавать в миллиметрах
        /// </summary>
        public bool HorizontalTopThickeningSetInMm
        {
            get => _horizontalTopThickeningSetInMm;
            set
            {
                // Setting this does not clear HorizontalTopThickeningSetInFraction; the millimetre
                // and fraction flags are stored independently, so whatever sets one decides the
                // other.
                if (_horizontalTopThickeningSetInMm == value)
                    return;
                _horizontalTopThickeningSetInMm = value;
                OnPropertyChanged(nameof(HorizontalTopThickeningSetInMm));
            }
        }

        /// <summary>
        /// Величина верхней зоны в миллиметрах
        /// </summary>
        public int HorizontalTopThickeningMm
        {
            get => _horizontalTopThickeningMm;
            set
            {
                if (_horizontalTopThickeningMm == value)
                    return;
                _horizontalTopThickeningMm = value;
                OnPropertyChanged(nameof(HorizontalTopThickeningMm));
            }
        }

        /// <summary>
        /// Верхнюю зону задавать в дробях
        /// </summary>
        public bool HorizontalTopThickeningSetInFraction
        {
            get => _horizontalTopThickeningSetInFraction;
            set
            {
                if (_horizontalTopThickeningSetInFraction == value)
                    return;
                _horizontalTopThickeningSetInFraction = value;
                OnPropertyChanged(nameof(HorizontalTopThickeningSetInFraction));
            }
        }

        /// <summary>
        /// Числитель дроби верхней зоны
        /// </summary>
        public int HorizontalTopThickeningFractionNumerator
        {
            get => _horizontalTopThickeningFractionNumerator;
            set
            {
                if (_horizontalTopThickeningFractionNumerator == value)
                    return;
                _horizontalTopThickeningFractionNumerator = value;
                OnPropertyChanged(nameof(HorizontalTopThickeningFractionNumerator));
            }
        }

        /// <summary>
        /// Знаменатель дроби верхней зоны
        /// </summary>
        public int HorizontalTopThickeningFractionDenominator
        {
            get => _horizontalTopThickeningFractionDenominator;
            set
            {
                if (_horizontalTopThickeningFractionDenominator == value)
                    return;
                _horizontalTopThickeningFractionDenominator = value;
                OnPropertyChanged(nameof(HorizontalTopThickeningFractionDenominator));
            }
        }

        /// <summary>
        /// Создавать дополнительные горизонтальные стержни при утолщении арматуры верхней или нижней зоны
        /// </summary>
        public bool HorizontalBottomThickening
        {
            get => _horizontalBottomThickening;
            set
            {
                if (_horizontalBottomThickening == value)
                    return;
                _horizontalBottomThickening = value;
                OnPropertyChanged(nameof(HorizontalBottomThickening));
            }
        }

        /// <summary>
        /// Шаг дополнительных горизонтальных стержней нижней зоны
        /// </summary>
        public int HorizontalBottomThickeningStep
        {
            get => _horizontalBottomThickeningStep;
            set
            {
                if (_horizontalBottomThickeningStep == value)
                    return;
                _horizontalBottomThickeningStep = value;
                OnPropertyChanged(nameof(HorizontalBottomThickeningStep));
            }
        }

        /// <summary>
        /// Нижнюю зону задавать в миллиметрах
        /// </summary>
        public bool HorizontalBottomThickeningSetInMm
        {
            get => _horizontalBottomThickeningSetInMm;
            set
            {
                // As with the top zone, the bottom millimetre and fraction flags do not change
                // each other.
                if (_horizontalBottomThickeningSetInMm == value)
                    return;
                _horizontalBottomThickeningSetInMm = value;
                OnPropertyChanged(nameof(HorizontalBottomThickeningSetInMm));
            }
        }

        /// <summary>
        /// Величина нижней зоны в миллиметрах
        /// </summary>
        public int HorizontalBottomThickeningMm
        {
            get => _horizontalBottomThickeningMm;
            set
            {
                if (_horizontalBottomThickeningMm == value)
                    return;
                _horizontalBottomThickeningMm = value;
                OnPropertyChanged(nameof(HorizontalBottomThickeningMm));
            }
        }

        /// <summary>
        /// Нижнюю зону задавать в дробях
        /// </summary>
        public bool HorizontalBottomThickeningSetInFraction
        {
            get => _horizontalBottomThickeningSetInFraction;
            set
            {
                if (_horizontalBottomThickeningSetInFraction == value)
                    return;
                _horizontalBottomThickeningSetInFraction = value;
                OnPropertyChanged(nameof(HorizontalBottomThickeningSetInFraction));
            }
        }

        /// <summary>
        /// Числитель дроби нижней зоны
        /// </summary>
        public int HorizontalBottomThickeningFractionNumerator
        {
            get => _horizontalBottomThickeningFractionNumerator;
            set
            {
                if (_horizontalBottomThickeningFractionNumerator == value)
                    return;
                _horizontalBottomThickeningFractionNumerator = value;
                OnPropertyChanged(nameof(HorizontalBottomThickeningFractionNumerator));
            }
        }

        /// <summary>
        /// Знаменатель дроби нижней зоны
        /// </summary>
        public int HorizontalBottomThickeningFractionDenominator
        {
            get => _horizontalBottomThickeningFractionDenominator;
            set
            {
                if (_horizontalBottomThickeningFractionDenominator == value)
                    return;
                _horizontalBottomThickeningFractionDenominator = value;
                OnPropertyChanged(nameof(HorizontalBottomThickeningFractionDenominator));
            }
        }

        /// <summary>
        /// Расположение горизонтальных стержней по высоте
        /// </summary>
        public BackgroundHorizontalRebarsLocation HorizontalLocation
        {
            get => _horizontalLocation;
            set
            {
                if (value == _horizontalLocation)
                    return;
                _horizontalLocation = value;
                OnPropertyChanged(nameof(HorizontalLocation));
            }
        }

        /// <summary>
        /// Задать отступ первого стержня
        /// </summary>
        public bool HorizontalSetFirstRebarOffset
        {
            get => _horizontalSetFirstRebarOffset;
            set
            {
                if (_horizontalSetFirstRebarOffset == value)
                    return;
                _horizontalSetFirstRebarOffset = value;
                OnPropertyChanged(nameof(HorizontalSetFirstRebarOffset));
            }
        }

        /// <summary>
        /// Отступ первого горизонтального стержня
        /// </summary>
        public int HorizontalFirstRebarOffset
        {
            get => _horizontalFirstRebarOffset;
            set
            {
                if (value == _horizontalFirstRebarOffset)
                    return;
                _horizontalFirstRebarOffset = value;
                OnPropertyChanged(nameof(HorizontalFirstRebarOffset));
            }
        }

        /// <summary>
        /// Задать отступ последнего стержня
        /// </summary>
        public bool HorizontalSetLastRebarOffset
        {
            get => _horizontalSetLastRebarOffset;
            set
            {
                if (_horizontalSetLastRebarOffset == value)
                    return;
                _horizontalSetLastRebarOffset = value;
                OnPropertyChanged(nameof(HorizontalSetLastRebarOffset));
            }
        }

        /// <summary>
        /// Отступ последнего горизонтального стержня
        /// </summary>
        public int HorizontalLastRebarOffset
        {
            get => _horizontalLastRebarOffset;
            set
            {
                if (value == _horizontalLastRebarOffset)
                    return;
                _horizontalLastRebarOffset = value;
                OnPropertyChanged(nameof(HorizontalLastRebarOffset));
            }
        }

        /// <summary>
        /// Отступ от поверхности стены | Защитный слой
        /// </summary>
        public int HorizontalEndCover
        {
            get => _horizontalEndCover;
            set
            {
                if (value == _horizontalEndCover)
                    return;
                _horizontalEndCover = value;
                OnPropertyChanged(nameof(HorizontalEndCover));
            }
        }

        /// <summary>
        /// Горизонтальную арматуру не разрывать малыми отверстиями
        /// </summary>
        public bool HorizontalNotCutBySmallOpenings
        {
            get => _horizontalNotCutBySmallOpenings;
            set
            {
                if (_horizontalNotCutBySmallOpenings == value)
                    return;
                _horizontalNotCutBySmallOpenings = value;
                OnPropertyChanged(nameof(HorizontalNotCutBySmallOpenings));
            }
        }

        /// <summary>
        /// Создавать шпильки по свободным кромкам стен
        /// </summary>
        public bool HorizontalTiedStirrupsCreate
        {
            get => _horizontalTiedStirrupsCreate;
            set
            {
                if (_horizontalTiedStirrupsCreate == value)
                    return;
                _horizontalTiedStirrupsCreate = value;
                OnPropertyChanged(nameof(HorizontalTiedStirrupsCreate));
                // Clears the U-shaped flag through its field rather than its property, so that
                // setter cannot run and clear this flag in turn; the separate notification tells
                // the view. Turning this flag off leaves the U-shaped flag as it is.
                if (value)
                {
                    _horizontalUShapedCreate = false;
                    OnPropertyChanged(nameof(HorizontalUShapedCreate));
                }
            }
        }

        /// <summary>
        /// Тип стержней шпилек по свободной кромке стен
        /// </summary>
        public RebarBarTypeWrapper HorizontalTiedStirrupsRebarBarType
        {
            get => _horizontalTiedStirrupsRebarBarType;
            set
            {
                if (Equals(value, _horizontalTiedStirrupsRebarBarType))
                    return;
                _horizontalTiedStirrupsRebarBarType = value;
                OnPropertyChanged(nameof(HorizontalTiedStirrupsRebarBarType));
            }
        }

        /// <summary>
        /// Параметры шпилек по свободной кромке стен
        /// </summary>
        public RebarParameters HorizontalTiedStirrupsParameters { get; set; }

        /// <summary>
        /// Создавать шпильки только для стен со свободными торцами (сортировка по торцам)
        /// </summary>
        public bool HorizontalTiedStirrupsOnlyFreeEndsWalls
        {
            get => _horizontalTiedStirrupsOnlyFreeEndsWalls;
            set
            {
                if (_horizontalTiedStirrupsOnlyFreeEndsWalls == value)
                    return;
                _horizontalTiedStirrupsOnlyFreeEndsWalls = value;
                OnPropertyChanged(nameof(HorizontalTiedStirrupsOnlyFreeEndsWalls));
            }
        }

        /// <summary>
        /// Использовать ограничение по длине стен (сортировка по длине стены)
        /// </summary>
        public bool HorizontalTiedStirrupsSortWithWallLengthLimit
        {
            get => _horizontalTiedStirrupsSortWithWallLengthLimit;
            set
            {
                if (_horizontalTiedStirrupsSortWithWallLengthLimit == value)
                    return;
                _horizontalTiedStirrupsSortWithWallLengthLimit = value;
                OnPropertyChanged(nameof(HorizontalTiedStirrupsSortWithWallLengthLimit));
            }
        }

        /// <summary>
        /// Наибольшая длина стены до 
        /// </summary>
        public int HorizontalTiedStirrupsMaxWallLength
        {
            get => _horizontalTiedStirrupsMaxWallLength;
            set
            {
                if (_horizontalTiedStirrupsMaxWallLength == value)
                    return;
                _horizontalTiedStirrupsMaxWallLength = value;
                OnPropertyChanged(nameof(HorizontalTiedStirrupsMaxWallLength));
            }
        }

        /// <summary>
        /// При установке шпилек не создавать горизонтальные стержни
        /// </summary>
        public bool HorizontalTiedStirrupsNotCreateHorizontalRebars
        {
            get => _horizontalTiedStirrupsNotCreateHorizontalRebars;
            set
            {
                if (_horizontalTiedStirrupsNotCreateHorizontalRebars == value)
                    return;
                _horizontalTiedStirrupsNotCreateHorizontalRebars = value;
                OnPropertyChanged(nameof(HorizontalTiedStirrupsNotCreateHorizontalRebars));
            }
        }

        /// <summary>
        /// Количество пар перекрываемых стержней
        /// </summary>
        public int HorizontalTiedStirrupsNumberOfCoveredRodPairs
        {
            get => _horizontalTiedStirrupsNumberOfCoveredRodPairs;
            set
            {
                if (_horizontalTiedStirrupsNumberOfCoveredRodPairs == value)
                    return;
                _horizontalTiedStirrupsNumberOfCoveredRodPairs = value;
                OnPropertyChanged(nameof(HorizontalTiedStirrupsNumberOfCoveredRodPairs));
            }
        }

        /// <summary>
        /// Создавать горизонтальные стержни П-образной формы
        /// </summary>
        public bool HorizontalUShapedCreate
        {
            get => _horizontalUShapedCreate;
            set
            {
                if (_horizontalUShapedCreate == value)
                    return;
                _horizontalUShapedCreate = value;
                OnPropertyChanged(nameof(HorizontalUShapedCreate));
                // Mirror of the stirrup setter: turning U-shaped bars on clears the stirrup flag
                // through its field and notifies it, while turning them off leaves the stirrup
                // flag alone.
                if (value)
                {
                    _horizontalTiedStirrupsCreate = false;
                    OnPropertyChanged(nameof(HorizontalTiedStirrupsCreate));
                }
            }
        }

        /// <summary>
        /// Тип стержней горизонтальных стержней П-образной формы
        /// </summary>
        public RebarBarTypeWrapper HorizontalUShapedRebarBarType
        {
            get => _horizontalUShapedRebarBarType;
            set
            {
                // Unlike the other bar type setters, which call Equals, this compares references,
                // so any distinct wrapper instance replaces the field and raises the notification.
                if (ReferenceEquals(_horizontalUShapedRebarBarType, value))
                    return;
                _horizontalUShapedRebarBarType = value;
                OnPropertyChanged(nameof(HorizontalUShapedRebarBarType));
            }
        }

        /// <summary>
        /// Параметры горизонтальных стержней П-образной формы
        /// </summary>
        public RebarParameters HorizontalUShapedParameters
        {
            get => _horizontalUShapedParameters;
            set
            {
                if (ReferenceEquals(_horizontalUShapedParameters, value))
                    return;
                _horizontalUShapedParameters = value;
                OnPropertyChanged(nameof(HorizontalUShapedParameters));
            }
        }

        /// <summary>
        /// Создавать горизонтальные стержни П-образной формы только для стен со свободными торцами (сортировка по торцам)
        /// </summary>
        public bool HorizontalUShapedOnlyFreeEndsWalls
        {
            get => _horizontalUShapedOnlyFreeEndsWalls;
            set
            {
                if (_horizontalUShapedOnlyFreeEndsWalls == value)
                    return;
                _horizontalUShapedOnlyFreeEndsWalls = value;
                OnPropertyChanged(nameof(HorizontalUShapedOnlyFreeEndsWalls));
            }
        }

        /// <summary>
        /// Использовать ограничение по длине стен (сортировка по длине стены)
        /// </summary>
        public bool HorizontalUShapedSortWithWallLengthLimit
        {
            get => _horizontalUShapedSortWithWallLengthLimit;
            set
            {
                if (_horizontalUShapedSortWithWallLengthLimit == value)
                    return;
                _horizontalUShapedSortWithWallLengthLimit = value;
                OnPropertyChanged(nameof(HorizontalUShapedSortWithWallLengthLimit));
            }
        }

        /// <summary>
        /// Наибольшая длина стены до 
        /// </summary>
        public int HorizontalUShapedMaxWallLength
        {
            get => _horizontalUShapedMaxWallLength;
            set
            {
                if (_horizontalUShapedMaxWallLength == value)
                    return;
                _horizontalUShapedMaxWallLength = value;
                OnPropertyChanged(nameof(HorizontalUShapedMaxWallLength));
            }
        }

        /// <summary>
        /// Для стен с горизонтальной П-образной арматурой не создавать горизонтальные стержни
        /// </summary>
        public bool HorizontalUShapedNotCreateHorizontalRebars
        {
            get => _horizontalUShapedNotCreateHorizontalRebars;
            set
            {
                if (_horizontalUShapedNotCreateHorizontalRebars == value)
                    return;
                _horizontalUShapedNotCreateHorizontalRebars = value;
                OnPropertyChanged(nameof(HorizontalUShapedNotCreateHorizontalRebars));
            }
        }

        /// <summary>
        /// Расчет длины П-образных стержней горизонтальной арматуры
        /// </summary>
        public HorizontalUShapedEndsType HorizontalUShapedEndsType
        {
            get => _horizontalUShapedEndsType;
            set
            {
                if (_horizontalUShapedEndsType == value)
                    return;
                _horizontalUShapedEndsType = value;
                OnPropertyChanged(nameof(HorizontalUShapedEndsType));
                // IsVisibleHorizontalUShapedEndsLength is true only for OneByWallLength and
                // BothByLength, so it needs its own notification whenever the ends type changes.
                OnPropertyChanged(nameof(IsVisibleHorizontalUShapedEndsLength));
            }
        }

        /// <summary>
        /// Длина от свободной кромки (воображаемый вертикальный стержень) до начала закругления
        /// </summary>
        public int HorizontalUShapedEndsLength
        {
            get => _horizontalUShapedEndsLength;
            set
            {
                if (_horizontalUShapedEndsLength == value)
                    return;
                _horizontalUShapedEndsLength = value;
                OnPropertyChanged(nameof(HorizontalUShapedEndsLength));
            }
        }

        /// <summary>
        /// Тип стыков фоновых вертикальных стержней
        /// </summary>
        public BackgroundVerticalJointsType BackgroundVerticalJointsType
        {
            get => _backgroundVerticalJointsType;
            set
            {
                if (Equals(value, _backgroundVerticalJointsType))
                    return;
                _backgroundVerticalJointsType = value;
                OnPropertyChanged(nameof(BackgroundVerticalJointsType));
                // Every member notified below reads BackgroundVerticalJointsType, so each needs a
                // notification here, or the view would keep showing labels and sections for the
                // previous joint type.
                OnPropertyChanged(nameof(BackgroundVerticalJointsDescription));
                OnPropertyChanged(nameof(IsVisibleBackgroundVerticalJointsFirstAnchoring));
                OnPropertyChanged(nameof(IsVisibleBackgroundVerticalSingleUShapedBars));
                OnPropertyChanged(nameof(FirstAnchoringHeaderByBackgroundVerticalJointsType));

                // для второго анкеража
                OnPropertyChanged(nameof(IsVisibleBackgroundVerticalJointsSecondAnchoring));
                OnPropertyChanged(nameof(IsVisibleBackgroundVerticalJointsCalculateSecondAnchoring));
                OnPropertyChanged(nameof(IsEnableBackgroundVerticalJointsSecondAnchoring));
                OnPropertyChanged(nameof(SecondAnchoringHeaderByBackgroundVerticalJointsType));
                OnPropertyChanged(nameof(JointsAnchoringToolTipByBackgroundVerticalJointsType));

                // Заламывание
                OnPropertyChanged(nameof(IsVisibleBackgroundVerticalJointsBreakingIn));

                // Чередование сторон стыков
                OnPropertyChanged(nameof(IsVisibleBackgroundVerticalStraightDifferentJointsSideAlternate));

                // Действия в местах отверстий
                OnPropertyChanged(nameof(IsVisibleBackgroundVerticalJointsIfOpeningAction));                
                OnPropertyChanged(nameof(IsVisibleBackgroundVerticalJointBindToFloorTop));
                OnPropertyChanged(nameof(BackgroundVerticalJointBindToFloorTopHeader));
                OnPropertyChanged(nameof(IsVisibleBackgroundVerticalJointBindToFloorBottom));

                // Действия если нет плиты перекрытия
                OnPropertyChanged(nameof(IsVisibleBackgroundVerticalJointsNoPlateAction));
                OnPropertyChanged(nameof(IsVisibleBackgroundNoPlateCalculateAnchoringFromWallTopAction));
                OnPropertyChanged(nameof(IsVisibleBackgroundVerticalJointsFloorThickness));

                // Настройки типов соединений
                OnPropertyChanged(nameof(IsVisibleBackgroundVerticalSingleLShapedBendBars));
                OnPropertyChanged(nameof(IsVisibleBackgroundVerticalJointsStickOut));
                OnPropertyChanged(nameof(IsVisibleBackgroundVerticalBottleJoints));
                OnPropertyChanged(nameof(IsVisibleBackgroundVerticalStraightJointsAdditionalLShapedBar));
                OnPropertyChanged(nameof(IsVisibleBackgroundVerticalStraightJointsAdditionalLShapedBarSettings));
                // CalculateAnchoringFromWallTop is offered only for Straight and
                // StraightDifferentTails, so switching to any other type while it is selected
                // falls back to ConsiderFloorConventionallyExistent; the reset goes through the
                // property so floor thickness visibility and the tooltip are notified. Example:
                // Straight with that action, then Bottle, ends with
                // ConsiderFloorConventionallyExistent.
                if (BackgroundVerticalJointsNoPlateAction == BackgroundVerticalJointsNoPlateAction.CalculateAnchoringFromWallTop
                    && value != BackgroundVerticalJointsType.Straight
                    && value != BackgroundVerticalJointsType.StraightDifferentTails)
                    BackgroundVerticalJointsNoPlateAction = BackgroundVerticalJointsNoPlateAction.ConsiderFloorConventionallyExistent;
            }
        }

        /// <summary>
        /// Тип стержней отдельных Г-образных стержней у места стыка фоновых вертикальных стержней
        /// </summary>
        public RebarBarTypeWrapper BackgroundVerticalSingleLShapedBendBarsRebarBarType
        {
            get => _backgroundVerticalSingleLShapedBendBarsRebarBarType;
            set
            {
                if (Equals(value, _backgroundVerticalSingleLShapedBendBarsRebarBarType))
                    return;
                _backgroundVerticalSingleLShapedBendBarsRebarBarType = value;
                OnPropertyChanged(nameof(BackgroundVerticalSingleLShapedBendBarsRebarBarType));
            }
        }

        /// <summary>
        /// Параметры отдельных Г-образных стержней у места стыка фоновых вертикальных стержней
        /// </summary>
        public RebarParameters BackgroundVerticalLShapedBendBarsParameters { get; set; }

        /// <summary>
        /// Тип стержней П-образных стержней фоновой вертикальной арматуры
        /// </summary>
        public RebarBarTypeWrapper BackgroundVerticalSingleUShapedBarsRebarBarType
        {
            get => _backgroundVerticalSingleUShapedBarsRebarBarType;
            set
            {
                if (Equals(value, _backgroundVerticalSingleUShapedBarsRebarBarType))
                    return;
                _backgroundVerticalSingleUShapedBarsRebarBarType = value;
                OnPropertyChanged(nameof(BackgroundVerticalSingleUShapedBarsRebarBarType));
            }
        }

        /// <summary>
        /// Параметры П-образных стержней фоновой вертикальной арматуры
        /// </summary>
        public RebarParameters BackgroundVerticalSingleUShapedBarsParameters { get; set; }

        /// <summary>
        /// Первый анкераж для стыков фоновых вертикальных стержней
        /// </summary>
        public int BackgroundVerticalJointsFirstAnchoring
        {
            get => _backgroundVerticalJointsFirstAnchoring;
            set
            {
                if (Equals(value, _backgroundVerticalJointsFirstAnchoring))
                    return;
                _backgroundVerticalJointsFirstAnchoring = value;
                OnPropertyChanged(nameof(BackgroundVerticalJointsFirstAnchoring));
            }
        }

        /// <summary>
        /// Выпуск концов фоновых вертикальных стержней при типе стыков
        /// </summary>
        public int BackgroundVerticalJointsStickOut
        {
            get => _backgroundVerticalJointsStickOut;
            set
            {
                if (_backgroundVerticalJointsStickOut == value)
                    return;
                _backgroundVerticalJointsStickOut = value;
                OnPropertyChanged(nameof(BackgroundVerticalJointsStickOut));
            }
        }

        /// <summary>
        /// Второй анкераж 
        /// </summary>
        public int BackgroundVerticalJointsSecondAnchoring
        {
            get => _backgroundVerticalJointsSecondAnchoring;
            set
            {
                if (Equals(value, _backgroundVerticalJointsSecondAnchoring))
                    return;
                _backgroundVerticalJointsSecondAnchoring = value;
                OnPropertyChanged(nameof(BackgroundVerticalJointsSecondAnchoring));
            }
        }

        /// <summary>
        /// Заламывать
        /// </summary>
        public bool BackgroundVerticalJointsBreakingIn
        {
            get => _backgroundVerticalJointsBreakingIn;
            set
            {
                if (Equals(value, _backgroundVerticalJointsBreakingIn))
                    return;
                _backgroundVerticalJointsBreakingIn = value;
                OnPropertyChanged(nameof(BackgroundVerticalJointsBreakingIn));
                // IsEnableBackgroundVerticalJointsSecondAnchoring combines this flag with the
                // joint type: Straight with breaking-in off is disabled and with it on is enabled,
                // while StraightDifferentTails and BendsInPlateLShapedBars are enabled whatever
                // this flag holds.
                OnPropertyChanged(nameof(IsEnableBackgroundVerticalJointsSecondAnchoring));
            }
        }

        /// <summary>
        /// Заламывать смещением
        /// </summary>
        public bool BackgroundVerticalJointsBreakingInByOffset
        {
            get => _backgroundVerticalJointsBreakingInByOffset;
            set
            {
                if (_backgroundVerticalJointsBreakingInByOffset == value)
                    return;
                _backgroundVerticalJointsBreakingInByOffset = value;
                OnPropertyChanged(nameof(BackgroundVerticalJointsBreakingInByOffset));
            }
        }

        /// <summary>
        /// Чередовать длину стержней с разных сторон
        /// </summary>
        public bool BackgroundVerticalStraightDifferentJointsSideAlternate
        {
            get => _backgroundVerticalStraightDifferentJointsSideAlternate;
            set
            {
                if (_backgroundVerticalStraightDifferentJointsSideAlternate == value)
                    return;
                _backgroundVerticalStraightDifferentJointsSideAlternate = value;
                OnPropertyChanged(nameof(BackgroundVerticalStraightDifferentJointsSideAlternate));
            }
        }

        /// <summary>
        /// Что делать, если в месте стыка есть отверстие
        /// </summary>
        public BackgroundVerticalJointsIfOpeningAction BackgroundVerticalJointsIfOpeningAction
        {
            get => _backgroundVerticalJointsIfOpeningAction;
            set
            {
                if (Equals(value, _backgroundVerticalJointsIfOpeningAction))
                    return;
                _backgroundVerticalJointsIfOpeningAction = value;
                OnPropertyChanged(nameof(BackgroundVerticalJointsIfOpeningAction));
                // The top floor binding reads this action for Straight, StraightDifferentTails and
                // Bottle joints and shows only under BendInFloorIfExist; the tooltip picks key oa1
                // for NotCreateJoints and oa2 for anything else.
                OnPropertyChanged(nameof(IsVisibleBackgroundVerticalJointBindToFloorTop));
                OnPropertyChanged(nameof(BackgroundVerticalJointsIfOpeningActionToolTip));
            }
        }

        /// <summary>
        /// Исключать вертикальную арматуру под отверстиями по условию
        /// </summary>
        public bool BackgroundVerticalJointsExcludeUnderOpeningsByCondition
        {
            get => _backgroundVerticalJointsExcludeUnderOpeningsByCondition;
            set
            {
                if (Equals(value, _backgroundVerticalJointsExcludeUnderOpeningsByCondition))
                    return;
                _backgroundVerticalJointsExcludeUnderOpeningsByCondition = value;
                OnPropertyChanged(nameof(BackgroundVerticalJointsExcludeUnderOpeningsByCondition));
            }
        }

        /// <summary>
        /// Толщина плиты
        /// </summary>
        public int BackgroundVerticalJointsFloorThickness
        {
            get => _backgroundVerticalJointsFloorThickness;
            set
            {
                if (Equals(value, _backgroundVerticalJointsFloorThickness))
                    return;
                _backgroundVerticalJointsFloorThickness = value;
                OnPropertyChanged(nameof(BackgroundVerticalJointsFloorThickness));
            }
        }

        /// <summary>
        /// Привязка к арматуре верхней зоны при отверстии
        /// </summary>
        public int BackgroundVerticalJointBindToFloorTop
        {
            get => _backgroundVerticalJointBindToFloorTop;
            set
            {
                if (Equals(value, _backgroundVerticalJointBindToFloorTop))
                    return;
                _backgroundVerticalJointBindToFloorTop = value;
                OnPropertyChanged(nameof(BackgroundVerticalJointBindToFloorTop));
            }
        }

        /// <summary>
        /// Привязка к арматуре нижней зоны при отверстии
        /// </summary>
        public int BackgroundVerticalJointsBindToFloorBottom
        {
            get => _backgroundVerticalJointsBindToFloorBottom;
            set
            {
                if (Equals(value, _backgroundVerticalJointsBindToFloorBottom))
                    return;
                _backgroundVerticalJointsBindToFloorBottom = value;
                OnPropertyChanged(nameof(BackgroundVerticalJointsBindToFloorBottom));
            }
        }

        /// <summary>
        /// Что делать, если стена заканчивается без плиты перекрытия
        /// </summary>
        public BackgroundVerticalJointsNoPlateAction BackgroundVerticalJointsNoPlateAction
        {
            get => _backgroundVerticalJointsNoPlateAction;
            set
            {
                if (Equals(value, _backgroundVerticalJointsNoPlateAction))
                    return;
                _backgroundVerticalJointsNoPlateAction = value;
                OnPropertyChanged(nameof(BackgroundVerticalJointsNoPlateAction));
                // Floor thickness shows only under ConsiderFloorConventionallyExistent, and the
                // tooltip switches between npa1 and npa2 on the same test, so both follow this
                // value.
                OnPropertyChanged(nameof(IsVisibleBackgroundVerticalJointsFloorThickness));
                OnPropertyChanged(nameof(BackgroundVerticalJointsNoPlateActionToolTip));
            }
        }

        /// <summary>
        /// Смещение для колбасок от верха стены
        /// </summary>
        public int BackgroundVerticalBottleJointsOffsetFromWallTop
        {
            get => _backgroundVerticalBottleJointsOffsetFromWallTop;
            set
            {
                if (_backgroundVerticalBottleJointsOffsetFromWallTop == value)
                    return;
                _backgroundVerticalBottleJointsOffsetFromWallTop = value;
                OnPropertyChanged(nameof(BackgroundVerticalBottleJointsOffsetFromWallTop));
            }
        }

        /// <summary>
        /// Смещение для колбасок от верха пола
        /// </summary>
        public int BackgroundVerticalBottleJointsOffsetFromFloorTop
        {
            get => _backgroundVerticalBottleJointsOffsetFromFloorTop;
            set
            {
                if (_backgroundVerticalBottleJointsOffsetFromFloorTop == value)
                    return;
                _backgroundVerticalBottleJointsOffsetFromFloorTop = value;
                OnPropertyChanged(nameof(BackgroundVerticalBottleJointsOffsetFromFloorTop));
            }
        }

        /// <summary>
        /// Использовать диаметр рабочей арматуры в качестве длины загиба
        /// </summary>
        public bool BackgroundVerticalBottleJointsUseDiameterAsBendHeight
        {
            get => _backgroundVerticalBottleJointsUseDiameterAsBendHeight;
            set
            {
                if (_backgroundVerticalBottleJointsUseDiameterAsBendHeight == value)
                    return;
                _backgroundVerticalBottleJointsUseDiameterAsBendHeight = value;
                OnPropertyChanged(nameof(BackgroundVerticalBottleJointsUseDiameterAsBendHeight));
            }
        }

        /// <summary>
        /// Длина загиба стержня колбасок (В своез)
        /// </summary>
        public int BackgroundVerticalBottleJointsBendHeight
        {
            get => _backgroundVerticalBottleJointsBendHeight;
            set
            {
                if (_backgroundVerticalBottleJointsBendHeight == value)
                    return;
                _backgroundVerticalBottleJointsBendHeight = value;
                OnPropertyChanged(nameof(BackgroundVerticalBottleJointsBendHeight));
            }
        }

        /// <summary>
        /// Длина П-образного однополочного стержня
        /// </summary>
        public int BackgroundVerticalSingleUShapedBarsLength
        {
            get => _backgroundVerticalSingleUShapedBarsLength;
            set
            {
                if (_backgroundVerticalSingleUShapedBarsLength == value)
                    return;
                _backgroundVerticalSingleUShapedBarsLength = value;
                OnPropertyChanged(nameof(BackgroundVerticalSingleUShapedBarsLength));
            }
        }

        /// <summary>
        /// Создавать дополнительные стержни у прямых стыков / замкнутый контур от стены к перекрытию
        /// </summary>
        public bool BackgroundVerticalStraightJointsAdditionalLShapedBar
        {
            get => _backgroundVerticalStraightJointsAdditionalLShapedBar;
            set
            {
                if (_backgroundVerticalStraightJointsAdditionalLShapedBar == value)
                    return;
                _backgroundVerticalStraightJointsAdditionalLShapedBar = value;
                OnPropertyChanged(nameof(BackgroundVerticalStraightJointsAdditionalLShapedBar));
                // The settings section for these extra L-shaped bars needs both this flag and a
                // Straight or StraightDifferentTails joint type, so it is notified from here and
                // from the joint type setter.
                OnPropertyChanged(nameof(IsVisibleBackgroundVerticalStraightJointsAdditionalLShapedBarSettings));
            }
        }

        /// <summary>
        /// Тип стержней дополнительных стержней у прямых стыков / замкнутый контур от стены к перекрытию
        /// </summary>
        public RebarBarTypeWrapper BackgroundVerticalStraightJointsAdditionalLShapedBarBarType
        {
            get => _backgroundVerticalStraightJointsAdditionalLShapedBarBarType;
            set
            {
                if (Equals(value, _backgroundVerticalStraightJointsAdditionalLShapedBarBarType))
                    return;
                _backgroundVerticalStraightJointsAdditionalLShapedBarBarType = value;
                OnPropertyChanged(nameof(BackgroundVerticalStraightJointsAdditionalLShapedBarBarType));
            }
        }

        /// <summary>
        /// Параметры дополнительных стержней у прямых стыков / замкнутый контур от стены к перекрытию
        /// </summary>
        public RebarParameters BackgroundVerticalStraightJointsAdditionalLShapedBarParameters { get; set; }

        /// <summary>
        /// Длина анкеровки в стене
        /// </summary>
        public int BackgroundVerticalStraightJointsAdditionalLShapedBarInWallAnchoring
        {
            get => _backgroundVerticalStraightJointsAdditionalLShapedBarInWallAnchoring;
            set
            {
                if (_backgroundVerticalStraightJointsAdditionalLShapedBarInWallAnchoring == value)
                    return;
                _backgroundVerticalStraightJointsAdditionalLShapedBarInWallAnchoring = value;
                OnPropertyChanged(nameof(BackgroundVerticalStraightJointsAdditionalLShapedBarInWallAnchoring));
            }
        }

        /// <summary>
        /// Длина анкеровки в плите
        /// </summary>
        public int BackgroundVerticalStraightJointsAdditionalLShapedBarInSlabAnchoring
        {
            get => _backgroundVerticalStraightJointsAdditionalLShapedBarInSlabAnchoring;
            set
            {
                if (_backgroundVerticalStraightJointsAdditionalLShapedBarInSlabAnchoring == value)
                    return;
                _backgroundVerticalStraightJointsAdditionalLShapedBarInSlabAnchoring = value;
                OnPropertyChanged(nameof(BackgroundVerticalStraightJointsAdditionalLShapedBarInSlabAnchoring));
            }
        }

        /// <summary>
        /// Тип стыков стержней фоновой вертикальной арматуры у пересечения стен
        /// </summary>
        public IntersectionVerticalJointsType IntersectionVerticalJointsType
        {
            get => _intersectionVerticalJointsType;
            set
            {
                if (Equals(value, _intersectionVerticalJointsType))
                    return;
                _intersectionVerticalJointsType = value;
                OnPropertyChanged(nameof(IntersectionVerticalJointsType));
                // All members notified here derive from the intersection joint type, just as the
                // background joint members derive from BackgroundVerticalJointsType.
                OnPropertyChanged(nameof(IntersectionVerticalJointsDescription));
                OnPropertyChanged(nameof(IntersectionVerticalJointsToolTipByIntersectionVerticalJointsType));
                OnPropertyChanged(nameof(IsVisibleIntersectionVerticalJointsAnchoring));
                OnPropertyChanged(nameof(IsVisibleIntersectionVerticalJointsStickOut));
                OnPropertyChanged(nameof(IsVisibleIntersectionVerticalJointsNoPlateAction));
                OnPropertyChanged(nameof(IsVisibleIntersectionVerticalJointsFloorThickness));
                OnPropertyChanged(nameof(IsVisibleIntersectionNoPlateCalculateAnchoringFromWallTopAction));
                // Intersections offer CalculateAnchoringFromWallTop only for Straight, so any
                // other intersection joint type falls back to ConsiderFloorConventionallyExistent;
                // going through the property also notifies thickness visibility and the tooltip.
                if (IntersectionVerticalJointsNoPlateAction == BackgroundVerticalJointsNoPlateAction.CalculateAnchoringFromWallTop
                    && value != IntersectionVerticalJointsType.Straight)
                    IntersectionVerticalJointsNoPlateAction = BackgroundVerticalJointsNoPlateAction.ConsiderFloorConventionallyExistent;
            }
        }

        /// <summary>
        /// Что делать, если стена заканчивается без плиты перекрытия
        /// </summary>
        public BackgroundVerticalJointsNoPlateAction IntersectionVerticalJointsNoPlateAction
        {
            get => _intersectionVerticalJointsNoPlateAction;
            set
            {
                if (Equals(value, _intersectionVerticalJointsNoPlateAction))
                    return;
                _intersectionVerticalJointsNoPlateAction = value;
                OnPropertyChanged(nameof(IntersectionVerticalJointsNoPlateAction));
                // Floor thickness at intersections shows only when the no-plate block is visible
                // and ConsiderFloorConventionallyExistent is chosen, so it changes with this
                // action.
                OnPropertyChanged(nameof(IsVisibleIntersectionVerticalJointsFloorThickness));
                OnPropertyChanged(nameof(IntersectionVerticalJointsNoPlateActionToolTip));
            }
        }

        /// <summary>
        /// Первый Анкераж
        /// </summary>
        public int IntersectionVerticalJointsAnchoring
        {
            get => _intersectionVerticalJointsAnchoring;
            set
            {
                if (Equals(value, _intersectionVerticalJointsAnchoring))
                    return;
                _intersectionVerticalJointsAnchoring = value;
                OnPropertyChanged(nameof(IntersectionVerticalJointsAnchoring));
            }
        }

        /// <summary>
        /// Выпуск концов фоновых вертикальных стержней при типе стыков
        /// </summary>
        public int IntersectionVerticalJointsStickOut
        {
            get => _intersectionVerticalJointsStickOut;
            set
            {
                if (_intersectionVerticalJointsStickOut == value)
                    return;
                _intersectionVerticalJointsStickOut = value;
                OnPropertyChanged(nameof(IntersectionVerticalJointsStickOut));
            }
        }

        /// <summary>
        /// Фиксированная толщина перекрытия
        /// </summary>
        public int IntersectionVerticalJointsFloorThickness
        {
            get => _intersectionVerticalJointsFloorThickness;
            set
            {
                if (Equals(value, _intersectionVerticalJointsFloorThickness))
                    return;
                _intersectionVerticalJointsFloorThickness = value;
                OnPropertyChanged(nameof(IntersectionVerticalJointsFloorThickness));
            }
        }

        /// <summary>
        /// Создавать U-образные фоновые вертикальные стержни
        /// </summary>
        public bool UshapedVerticalCreate
        {
            get => _ushapedVerticalCreate;
            set
            {
                // Unlike its neighbours this setter has no equality guard, so every assignment,
                // even of the same value, raises the notification.
                _ushapedVerticalCreate = value;
                OnPropertyChanged(nameof(UshapedVerticalCreate));
            }
        }

        /// <summary>
        /// Тип стержней U-образных фоновых вертикальных стержней
        /// </summary>
        public RebarBarTypeWrapper UshapedVerticalRebarBarType
        {
            get => _ushapedVerticalRebarBarType;
            set
            {
                if (Equals(value, _ushapedVerticalRebarBarType))
                    return;
                _ushapedVerticalRebarBarType = value;
                OnPropertyChanged(nameof(UshapedVerticalRebarBarType));
            }
        }

        /// <summary>
        /// Параметры отдельных Г-образных стержней у места пересечения стен
        /// </summary>
        public RebarParameters UShapedVerticalParameters { get; set; }

        /// <summary>
        /// Длина ветви U-образных с перепуском
        /// </summary>
        public int UshapedVerticalLength
        {
            get => _ushapedVerticalLength;
            set
            {
                if (Equals(value, _ushapedVerticalLength))
                    return;
                _ushapedVerticalLength = value;
                OnPropertyChanged(nameof(UshapedVerticalLength));
            }
        }

        /// <summary>
        /// При малом расстоянии от стороны ветви данного стержня
        /// до грани круга или закругления данного стержня
        /// перемещать точку привязки основной арматуры
        /// </summary>
        public bool UShapedVerticalMoveBackgroundIfHitBend
        {
            get => _uShapedVerticalMoveBackgroundIfHitBend;
            set
            {
                if (_uShapedVerticalMoveBackgroundIfHitBend == value)
                    return;
                _uShapedVerticalMoveBackgroundIfHitBend = value;
                OnPropertyChanged(nameof(UShapedVerticalMoveBackgroundIfHitBend));
            }
        }

        /// <summary>
        /// Создавать каркасы противоподъемных шпилек
        /// </summary>
        public bool StirrupsCreate
        {
            get => _stirrupsCreate;
            set
            {
                if (value == _stirrupsCreate)
                    return;
                _stirrupsCreate = value;
                OnPropertyChanged(nameof(StirrupsCreate));
            }
        }

        /// <summary>
        /// Тип стержней противоподъемных шпилек
        /// </summary>
        public RebarBarTypeWrapper StirrupRebarBarType
        {
            get => _stirrupRebarBarType;
            set
            {
                if (Equals(value, _stirrupRebarBarType))
                    return;
                _stirrupRebarBarType = value;
                OnPropertyChanged(nameof(StirrupRebarBarType));
            }
        }

        /// <summary>
        /// Параметры стержней противоподъемных шпилек
        /// </summary>
        public RebarParameters StirrupParameters { get; set; }

        /// <summary>
        /// Тип противоподъемных шпилек
        /// </summary>
        public StirrupType StirrupType
        {
            get => _stirrupType;
            set
            {
                if (value == _stirrupType)
                    return;
                _stirrupType = value;
                OnPropertyChanged(nameof(StirrupType));
            }
        }

        /// <summary>
        /// Порядок кладки
        /// </summary>
        public StirrupLayoutType StirrupLayoutType
        {
            get => _stirrupLayoutType;
            set
            {
                // No equality guard, so setting the same layout again still rebuilds both lists
                // and reassigns both stirrup steps; the field is stored first because both fills
                // read StirrupLayoutType, and since neither fill reads the other's list, their
                // order does not change the result.
                _stirrupLayoutType = value;
                OnPropertyChanged(nameof(StirrupLayoutType));
                FillStirrupHorizontalSteps();
                FillStirrupVerticalSteps();
            }
        }

        /// <summary>
        /// Охват шпильки
        /// </summary>
        public StirrupGirthType StirrupGirthType
        {
            get => _stirrupGirthType;
            set
            {
                if (_stirrupGirthType == value)
                    return;
                _stirrupGirthType = value;
                OnPropertyChanged(nameof(StirrupGirthType));
            }
        }

        /// <summary>
        /// Величина шага установки по вертикали
        /// </summary>
        public int StirrupVerticalStep
        {
            get => _stirrupVerticalStep;
            set
            {
                // No guard here, so the reassignment at the end of FillStirrupVerticalSteps always
                // notifies, even when the fill keeps the same step; values outside
                // StirrupVerticalSteps are still stored as given.
                _stirrupVerticalStep = value;
                OnPropertyChanged(nameof(StirrupVerticalStep));
            }
        }

        /// <summary>
        /// Величина шага установки по горизонтали
        /// </summary>
        public int StirrupHorizontalStep
        {
            get => _stirrupHorizontalStep;
            set
            {
                // Same as the vertical stirrup step: no guard, so each fill's final assignment
                // notifies, and any int is accepted.
                _stirrupHorizontalStep = value;
                OnPropertyChanged(nameof(StirrupHorizontalStep));
            }
        }

        /// <summary>
        /// Загиб шпильки
        /// </summary>
        public StirrupHookType StirrupHookType
        {
            get => _stirrupHookType;
            set
            {
                if (_stirrupHookType == value)
                    return;
                _stirrupHookType = value;
                OnPropertyChanged(nameof(StirrupHookType));
                OnPropertyChanged(nameof(IsEnabledStirrupRotate));
                // Only InSketch enables rotation, and choosing RevitHook clears a rotation left on
                // from another hook type; going through the property also runs the separate-rebar
                // update inside StirrupRotate.
                if (value == StirrupHookType.RevitHook)
                    StirrupRotate = false;
            }
        }

        /// <summary>
        /// Разворачивать крайние стержни в противоположную сторону для граничных элементов
        /// </summary>
        public bool StirrupRotate
        {
            get => _stirrupRotate;
            set
            {
                if (value == _stirrupRotate)
                    return;
                // The stored value is the request ANDed with the hook not being RevitHook;
                // example: under RevitHook a request of true passes the guard because the field is
                // false, the field stays false, and the notifications still fire.
                _stirrupRotate = StirrupHookType != StirrupHookType.RevitHook && value;
                OnPropertyChanged(nameof(StirrupRotate));
                OnPropertyChanged(nameof(IsEnabledStirrupCreateEachDetailWithSeparateRebar));
                // The separate-rebar flag is cached and then reassigned as !value && cached: a
                // request of true sets it to false, even when the hook kept rotation off, while a
                // request of false writes back the value just cached, leaving it as it is.
                _cachedStirrupCreateEachDetailWithSeparateRebar = StirrupCreateEachDetailWithSeparateRebar;
                StirrupCreateEachDetailWithSeparateRebar = !value && _cachedStirrupCreateEachDetailWithSeparateRebar;
            }
        }

        /// <summary>
        /// Учитывать деталь у торца и пересечения
        /// </summary>
        public bool StirrupConsiderDetailsAtEndsAndIntersections
        {
            get => _stirrupConsiderDetailsAtEndsAndIntersections;
            set
            {
                if (_stirrupConsiderDetailsAtEndsAndIntersections == value)
                    return;
                _stirrupConsiderDetailsAtEndsAndIntersections = value;
                OnPropertyChanged(nameof(StirrupConsiderDetailsAtEndsAndIntersections));
            }
        }

        /// <summary>
        /// Каждую деталь шпильки создавать отдельным стержнем
        /// </summary>
        public bool StirrupCreateEachDetailWithSeparateRebar
        {
            get => _stirrupCreateEachDetailWithSeparateRebar;
            set
            {
                if (_stirrupCreateEachDetailWithSeparateRebar == value)
                    return;
                _stirrupCreateEachDetailWithSeparateRebar = value;
                OnPropertyChanged(nameof(StirrupCreateEachDetailWithSeparateRebar));
            }
        }

        /// <summary>
        /// Создавать U-образные стержни верхней зоны
        /// </summary>
        public bool TopEndUshapedRebarsCreate
        {
            get => _topEndUshapedRebarsCreate;
            set
            {
                if (Equals(value, _topEndUshapedRebarsCreate))
                    return;
                _topEndUshapedRebarsCreate = value;
                OnPropertyChanged(nameof(TopEndUshapedRebarsCreate));
            }
        }

        /// <summary>
        /// Тип стержней U-образных стержней верхней зоны
        /// </summary>
        public RebarBarTypeWrapper TopEndUshapedRebarBarType
        {
            get => _topEndUshapedRebarBarType;
            set
            {
                if (Equals(value, _topEndUshapedRebarBarType))
                    return;
                _topEndUshapedRebarBarType = value;
                OnPropertyChanged(nameof(TopEndUshapedRebarBarType));
            }
        }

        /// <summary>
        /// Параметры U-образных стержней верхней зоны
        /// </summary>
        public RebarParameters TopUShapedParameters { get; set; }

        /// <summary>
        /// Длина U-образных стержней
        /// </summary>
        public int TopEndUshapedRebarLength
        {
            get => _topEndUshapedRebarLength;
            set
            {
                if (Equals(value, _topEndUshapedRebarLength))
                    return;
                _topEndUshapedRebarLength = value;
                OnPropertyChanged(nameof(TopEndUshapedRebarLength));
            }
        }

        /// <summary>
        /// Создавать только для стен со свободными торцами.
        /// </summary>
        public bool TopEndUShapedByFreeEnds
        {
            get => _topEndUShapedByFreeEnds;
            set
            {
                if (_topEndUShapedByFreeEnds == value)
                    return;
                _topEndUShapedByFreeEnds = value;
                OnPropertyChanged(nameof(TopEndUShapedByFreeEnds));
            }
        }

        /// <summary>
        /// Создавать U-образные стержни нижней зоны
        /// </summary>
        public bool BottomEndUshapedRebarsCreate
        {
            get => _bottomEndUshapedRebarsCreate;
            set
            {
                if (Equals(value, _bottomEndUshapedRebarsCreate))
                    return;
                _bottomEndUshapedRebarsCreate = value;
                OnPropertyChanged(nameof(BottomEndUshapedRebarsCreate));
            }
        }

        /// <summary>
        /// Тип стержней U-образных стержней нижней зоны
        /// </summary>
        public RebarBarTypeWrapper BottomEndUshapedRebarBarType
        {
            get => _bottomEndUshapedRebarBarType;
            set
            {
                if (Equals(value, _bottomEndUshapedRebarBarType))
                    return;
                _bottomEndUshapedRebarBarType = value;
                OnPropertyChanged(nameof(BottomEndUshapedRebarBarType));
            }
        }

        /// <summary>
        /// Параметры U-образных стержней нижней зоны
        /// </summary>
        public RebarParameters BottomUShapedParameters { get; set; }

        /// <summary>
        /// Длина U-образных стержней
        /// </summary>
        public int BottomEndUshapedRebarLength
        {
            get => _bottomEndUshapedRebarLength;
            set
            {
                if (Equals(value, _bottomEndUshapedRebarLength))
                    return;
                _bottomEndUshapedRebarLength = value;
                OnPropertyChanged(nameof(BottomEndUshapedRebarLength));
            }
        }

        /// <summary>
        /// Команда расчета анкеровки
        /// </summary>
        public ICommand CalculateAnchoringCommand { get; }

        /// <summary>
        /// Строка с краткими данными армирования для отображения
        /// </summary>
        /// <returns></returns>
        public string GetDisplayData()
        {
            // Builds a one-line summary and needs VerticalRebarBarType and HorizontalRebarBarType
            // to be non-null, which the constructor provides. With defaults and wrappers reporting
            // 12 as NominalDiameterMm it reads: dd1 text, ": Ø12-200 | ", dd2 text, ": Ø12-200 (",
            // dd4 text, ")".
            string result = string.Empty;
            result += $"{Language.GetItem("dd1")}: Ø{VerticalRebarBarType.NominalDiameterMm}-{VerticalStep}"
                      + $" | {Language.GetItem("dd2")}: Ø{HorizontalRebarBarType.NominalDiameterMm}-{HorizontalStep}";
            // Inside gets the dd3 text; every other location, including the default Outside, gets
            // dd4.
            if (HorizontalLocation == BackgroundHorizontalRebarsLocation.Inside)
            {
                result += " (" + Language.GetItem("dd3") + ")";
            }
            else
            {
                result += " (" + Language.GetItem("dd4") + ")";
            }

            // The stirrup and U-shaped vertical segments are appended only when their create flags
            // are on, and each reads its own wrapper's diameter, so those wrappers must be
            // non-null only in that case.
            if (StirrupsCreate)
            {
                result += $" | {Language.GetItem("dd5")}:Ø{StirrupRebarBarType.NominalDiameterMm}";
            }

            if (UshapedVerticalCreate)
            {
                result += $" | {Language.GetItem("dd6")}:Ø{UshapedVerticalRebarBarType.NominalDiameterMm}";
            }

            return result;
        }

        /// <inheritdoc />
        public override string GetSaveName()
        {
            // The save name is one fixed text from Language.GetItem and does not depend on any
            // setting.
            return Language.GetItem("h8");
        }

        /// <summary>
        /// Handles CalculateAnchoringCommand: each case asks Command.GetAnchoringWithChangeTopMost
        /// for a value for one bar type and writes it, cast to int, into the matching length
        /// through its property so the view is notified. The cast truncates, so 487.9 becomes 487;
        /// a NaN result leaves the length as it was.
        /// </summary>
        private void CalculateAnchoring(string tag)
        {
            // Any exception from the calculation or from a setter goes to ShowInExceptionBox
            // instead of propagating out of the command.
            try
            {
                double anchoring;
                switch (tag)
                {
                    // The U-shaped and end-bar cases pass (true, false), the pair GetAnchoring
                    // uses; the joint and intersection cases further down mostly pass (false,
                    // true), the pair GetOverlapAnchoring uses.
                    case "UshapedVertical":
                        anchoring = Command.GetAnchoringWithChangeTopMost(true, false, UshapedVerticalRebarBarType);
                        if (!double.IsNaN(anchoring)) UshapedVerticalLength = (int)anchoring;
                        break;
                    case "UshapedHorizontal":
                        anchoring = Command.GetAnchoringWithChangeTopMost(true, false, HorizontalUShapedRebarBarType);
                        if (!double.IsNaN(anchoring)) HorizontalUShapedEndsLength = (int)anchoring;
                        break;
                    case "TopEndUshaped":
                        anchoring = Command.GetAnchoringWithChangeTopMost(true, false, TopEndUshapedRebarBarType);
                        if (!double.IsNaN(anchoring)) TopEndUshapedRebarLength = (int) anchoring;
                        break;
                    case "BottomEndUshaped":
                        anchoring = Command.GetAnchoringWithChangeTopMost(true, false, BottomEndUshapedRebarBarType);
                        if (!double.IsNaN(anchoring)) BottomEndUshapedRebarLength = (int) anchoring;
                        break;
                    case "BackgroundVerticalJointsFirstAnchoring":
                        // The argument pair depends on the joint type: Straight and
                        // StraightDifferentTails use (false, true), every other type (true,
                        // false). This case, the second anchoring and the intersection case all
                        // read VerticalRebarBarType, not the intersection bar type.
                        anchoring = BackgroundVerticalJointsType == BackgroundVerticalJointsType.Straight
                                    || BackgroundVerticalJointsType == BackgroundVerticalJointsType.StraightDifferentTails
                            ? Command.GetAnchoringWithChangeTopMost(false, true, VerticalRebarBarType)
                            : Command.GetAnchoringWithChangeTopMost(true, false, VerticalRebarBarType);
                        if (!double.IsNaN(anchoring)) BackgroundVerticalJointsFirstAnchoring = (int) anchoring;
                        break;
                    case "BackgroundVerticalJointsSecondAnchoring":
                        anchoring = Command.GetAnchoringWithChangeTopMost(false, true, VerticalRebarBarType);
                        if (!double.IsNaN(anchoring)) BackgroundVerticalJointsSecondAnchoring = (int) anchoring;
                        break;
                    case "IntersectionVerticalJoints":
                        anchoring = Command.GetAnchoringWithChangeTopMost(false, true, VerticalRebarBarType);
                        if (!double.IsNaN(anchoring)) IntersectionVerticalJointsAnchoring = (int)anchoring;
                        break;
                    // The in-wall and in-slab tags make the same call with the same bar type, so
                    // for a given wrapper both produce the same length.
                    case "BackgroundVerticalStraightJointsAdditionalLShapedBarInWallAnchoring":
                        anchoring = Command.GetAnchoringWithChangeTopMost(true, false, BackgroundVerticalStraightJointsAdditionalLShapedBarBarType);
                        if (!double.IsNaN(anchoring)) BackgroundVerticalStraightJointsAdditionalLShapedBarInWallAnchoring = (int)anchoring;
                        break;
                    case "BackgroundVerticalStraightJointsAdditionalLShapedBarInSlabAnchoring":
                        anchoring = Command.GetAnchoringWithChangeTopMost(true, false, BackgroundVerticalStraightJointsAdditionalLShapedBarBarType);
                        if (!double.IsNaN(anchoring)) BackgroundVerticalStraightJointsAdditionalLShapedBarInSlabAnchoring = (int)anchoring;
                        break;
                }
            }
            catch (Exception exception)
            {
                exception.ShowInExceptionBox();
            }
        }

        /// <summary>
        /// Значения для высот выше нижнего края отверстия над перекрытием для возможности учета вертикальной арматуры
        /// </summary>
        [XmlIgnore]
        public List<int> AboveOpeningForVerticalReinforcementHeights
        {
            get
            {
                var result = new List<int>();
                // Builds a new list on every read: i from 0 to 50 gives 0, 25, ..., 1250, 51
                // values. XmlIgnore matters here because XmlSerializer also writes public get-only
                // collection properties.
                for (int i = 0; i < 51; i++) result.Add(i * 25);
                return result;
            }
        }

        /// <summary>
        /// Величина отступа от торца 
        /// </summary>
        [XmlIgnore]
        public List<int> VerticalFromWallEndOffsets
        {
            get
            {
                var result = new List<int>();
                // i from 2 to 16 gives 50, 75, ..., 400, 15 values; the first one equals the
                // default wall-end offset.
                for (int i = 2; i < 17; i++) result.Add(i * 25);
                return result;
            }
        }

        /// <summary>
        /// Доступно отображать размер закругления П-образности горизонтальной арматуры
        /// </summary>
        public bool IsVisibleHorizontalUShapedEndsLength => HorizontalUShapedEndsType == HorizontalUShapedEndsType.OneByWallLength
                                                            || HorizontalUShapedEndsType == HorizontalUShapedEndsType.BothByLength;

        /// <summary>
        /// Описание
        /// </summary>
        [XmlIgnore]
        public string BackgroundVerticalJointsDescription
        {
            get
            {
                // Maps each joint type to a text key and returns an empty string for a value not
                // listed; StickOut shares key jtd8 with the intersection description.
                switch (BackgroundVerticalJointsType)
                {
                    case BackgroundVerticalJointsType.None: return Language.GetItem("jtd1");
                    case BackgroundVerticalJointsType.Straight: return Language.GetItem("jtd2");
                    case BackgroundVerticalJointsType.StraightDifferentTails: return Language.GetItem("jtd3");
                    case BackgroundVerticalJointsType.BendsInPlate: return Language.GetItem("jtd4");
                    case BackgroundVerticalJointsType.BendsInPlateLShapedBars: return Language.GetItem("jtd7");
                    case BackgroundVerticalJointsType.StickOut: return Language.GetItem("jtd8");
                    case BackgroundVerticalJointsType.Bottle: return Language.GetItem("jtd9");
                    case BackgroundVerticalJointsType.SingleUShaped: return Language.GetItem("jtd10");
                    default: return string.Empty;
                }
            }
        }

        /// <summary>
        /// Описание
        /// </summary>
        [XmlIgnore]
        public string IntersectionVerticalJointsDescription
        {
            get
            {
                // Intersections use a smaller set of joint types; None and StickOut reuse the same
                // keys as the background joints, jtd1 and jtd8.
                switch (IntersectionVerticalJointsType)
                {
                    case IntersectionVerticalJointsType.None: return Language.GetItem("jtd1");
                    case IntersectionVerticalJointsType.Straight: return Language.GetItem("jtd5");
                    case IntersectionVerticalJointsType.Bottle: return Language.GetItem("jtd6");
                    case IntersectionVerticalJointsType.StickOut: return Language.GetItem("jtd8");
                    default: return string.Empty;
                }
            }
        }

        /// <summary>
        /// Доступно отображать первый анкеровку
        /// </summary>
        [XmlIgnore]
        public bool IsVisibleBackgroundVerticalJointsFirstAnchoring
        {
            get
            {
                // First anchoring is hidden for None, StickOut and SingleUShaped; every other type
                // shows it, with the header chosen by
                // FirstAnchoringHeaderByBackgroundVerticalJointsType.
                switch (BackgroundVerticalJointsType)
                {
                    case BackgroundVerticalJointsType.None:
                    case BackgroundVerticalJointsType.StickOut:
                    case BackgroundVerticalJointsType.SingleUShaped:
                        return false;
                    default: return true;
                }
            }
        }

        /// <summary>
        /// Заголовок первого анкеража
        /// </summary>
        [XmlIgnore]
        public string FirstAnchoringHeaderByBackgroundVerticalJointsType
        {
            get
            {
                // Straight and StraightDifferentTails share key h193, BendsInPlate and Bottle have
                // their own keys, and every other type, including BendsInPlateLShapedBars, falls
                // to h145.
                switch (BackgroundVerticalJointsType)
                {
                    case BackgroundVerticalJointsType.Straight:
                    case BackgroundVerticalJointsType.StraightDifferentTails:
                        return Language.GetItem("h193");
                    case BackgroundVerticalJointsType.BendsInPlate:
                        return Language.GetItem("h148");
                    case BackgroundVerticalJointsType.Bottle:
                        return Language.GetItem("h196");
                    default:
                        return Language.GetItem("h145");
                }
            }
        }

        /// <summary>
        /// Доступно отображать второй анкеровку
        /// </summary>
        public bool IsVisibleBackgroundVerticalJointsSecondAnchoring
        {
            get
            {
                // Second anchoring shows only for types outside this list; of the joint types
                // named in this class that leaves Straight, StraightDifferentTails and
                // BendsInPlateLShapedBars.
                switch (BackgroundVerticalJointsType)
                {
                    case BackgroundVerticalJointsType.None:
                    case BackgroundVerticalJointsType.BendsInPlate:
                    case BackgroundVerticalJointsType.StickOut:
                    case BackgroundVerticalJointsType.Bottle:
                    case BackgroundVerticalJointsType.SingleUShaped:
                        return false;
                    default: return true;
                }
            }
        }

        /// <summary>
        /// Доступно отображать второй анкеровку
        /// </summary>
        [XmlIgnore]
        public bool IsVisibleBackgroundVerticalJointsCalculateSecondAnchoring =>
            IsVisibleBackgroundVerticalJointsSecondAnchoring && BackgroundVerticalJointsType != BackgroundVerticalJointsType.StickOut;

        /// <summary>
        /// Доступен ли для редактирования второй анкеровку
        /// </summary>
        [XmlIgnore]
        public bool IsEnableBackgroundVerticalJointsSecondAnchoring =>
            (IsVisibleBackgroundVerticalJointsSecondAnchoring && BackgroundVerticalJointsBreakingIn)
            || BackgroundVerticalJointsType == BackgroundVerticalJointsType.StraightDifferentTails
            || BackgroundVerticalJointsType == BackgroundVerticalJointsType.BendsInPlateLShapedBars;

        /// <summary>
        /// Заголовок второго анкеража
        /// </summary>
        [XmlIgnore]
        public string SecondAnchoringHeaderByBackgroundVerticalJointsType
        {
            get
            {
                // Straight and StraightDifferentTails get h194; every other type, including
                // BendsInPlateLShapedBars, gets h146.
                switch (BackgroundVerticalJointsType)
                {
                    case BackgroundVerticalJointsType.Straight:
                    case BackgroundVerticalJointsType.StraightDifferentTails:
                        return Language.GetItem("h194");
                    default:
                        return Language.GetItem("h146");
                }
            }
        }

        /// <summary>
        /// Описание соединений
        /// </summary>
        [XmlIgnore]
        public string JointsAnchoringToolTipByBackgroundVerticalJointsType
        {
            get
            {
                // The tooltip follows the same split as the second header: h195 for the two
                // straight types, h105 for the rest.
                switch (BackgroundVerticalJointsType)
                {
                    case BackgroundVerticalJointsType.Straight:
                    case BackgroundVerticalJointsType.StraightDifferentTails:
                        return Language.GetItem("h195");
                    default:
                        return Language.GetItem("h105");
                }
            }
        }

        /// <summary>
        /// Описание против заведения колбасок
        /// </summary>
        [XmlIgnore]
        public string IntersectionVerticalJointsToolTipByIntersectionVerticalJointsType =>
            Language.GetItem(IntersectionVerticalJointsType == IntersectionVerticalJointsType.StickOut ? "h216" : "h196");

        /// <summary>
        /// Доступно отображать признак необходимости чередования сторон стыков
        /// </summary>
        [XmlIgnore]
        public bool IsVisibleBackgroundVerticalJointsBreakingIn => BackgroundVerticalJointsType == BackgroundVerticalJointsType.Straight;

        /// <summary>
        /// Доступно отображать параметры заламывания
        /// </summary>
        [XmlIgnore]
        public bool IsVisibleBackgroundVerticalStraightDifferentJointsSideAlternate
        {
            // Side alternation applies to StraightDifferentTails alone, so only that type shows
            // it.
            get => BackgroundVerticalJointsType == BackgroundVerticalJointsType.StraightDifferentTails;
        }

        /// <summary>
        /// Доступно отображать блок обработки отверстий
        /// </summary>
        [XmlIgnore]
        public bool IsVisibleBackgroundVerticalJointsIfOpeningAction
        {
            get
            {
                // Opening handling applies to Straight, StraightDifferentTails and Bottle; the
                // floor binding visibilities below consult this for the types they do not list
                // themselves.
                switch (BackgroundVerticalJointsType)
                {
                    case BackgroundVerticalJointsType.Straight:
                    case BackgroundVerticalJointsType.StraightDifferentTails:
                    case BackgroundVerticalJointsType.Bottle:
                        return true;
                    default: return false;
                }
            }
        }

        /// <summary>
        /// Описание действия если в месте стыка есть отверстие
        /// </summary>
        [XmlIgnore]
        public string BackgroundVerticalJointsIfOpeningActionToolTip =>
            Language.GetItem(BackgroundVerticalJointsIfOpeningAction == BackgroundVerticalJointsIfOpeningAction.NotCreateJoints ? "oa1" : "oa2");

        /// <summary>
        /// Доступно отображать привязку к арматуре верхней зоны при отверстии
        /// </summary>
        [XmlIgnore]
        public bool IsVisibleBackgroundVerticalJointBindToFloorTop
        {
            get
            {
                // BendsInPlate, BendsInPlateLShapedBars and SingleUShaped always show the top
                // binding; other types show it only when opening handling is visible and
                // BendInFloorIfExist is chosen. Example: Bottle with NotCreateJoints hides it,
                // Bottle with BendInFloorIfExist shows it, and None never shows it.
                switch (BackgroundVerticalJointsType)
                {
                    case BackgroundVerticalJointsType.BendsInPlate:
                    case BackgroundVerticalJointsType.BendsInPlateLShapedBars:
                    case BackgroundVerticalJointsType.SingleUShaped:
                        return true;
                    default:
                        return IsVisibleBackgroundVerticalJointsIfOpeningAction
                               && BackgroundVerticalJointsIfOpeningAction == BackgroundVerticalJointsIfOpeningAction.BendInFloorIfExist;
                }
            }
        }

        /// <summary>
        /// Заголовок для привязки к арматуре верхней зоны при отверстии
        /// </summary>
        [XmlIgnore]
        public string BackgroundVerticalJointBindToFloorTopHeader =>
            Language.GetItem(BackgroundVerticalJointsType == BackgroundVerticalJointsType.SingleUShaped ? "h235" : "h166");

        /// <summary>
        /// Доступно отображать привязку к арматуре нижней зоны при отверстии
        /// </summary>
        [XmlIgnore]
        public bool IsVisibleBackgroundVerticalJointBindToFloorBottom
        {
            get
            {
                // Same rule as the top binding, except that SingleUShaped is not in the
                // always-visible list; it falls to the default branch and is hidden, since opening
                // handling is not offered for it.
                switch (BackgroundVerticalJointsType)
                {
                    case BackgroundVerticalJointsType.BendsInPlate:
                    case BackgroundVerticalJointsType.BendsInPlateLShapedBars:
                        return true;
                    default:
                        return IsVisibleBackgroundVerticalJointsIfOpeningAction
                               && BackgroundVerticalJointsIfOpeningAction == BackgroundVerticalJointsIfOpeningAction.BendInFloorIfExist;
                }
            }
        }

        /// <summary>
        /// Доступно отображать блок обработки, если нет плиты перекрытия
        /// </summary>
        [XmlIgnore]
        public bool IsVisibleBackgroundVerticalJointsNoPlateAction
        {
            get
            {
                // The no-plate block is hidden only for None and StickOut; every other type shows
                // it, and its floor thickness box then follows the chosen action.
                switch (BackgroundVerticalJointsType)
                {
                    case BackgroundVerticalJointsType.None:
                    case BackgroundVerticalJointsType.StickOut:
                        return false;
                    default:
                        return true;
                }
            }
        }

        /// <summary>
        /// Доступно отображать определение анкеровки от верха стены
        /// </summary>
        [XmlIgnore]
        public bool IsVisibleBackgroundNoPlateCalculateAnchoringFromWallTopAction
        {
            get
            {
                // Matches the reset in the joint type setter: only the two straight types may keep
                // CalculateAnchoringFromWallTop, so only they show that option.
                switch (BackgroundVerticalJointsType)
                {
                    case BackgroundVerticalJointsType.Straight:
                    case BackgroundVerticalJointsType.StraightDifferentTails:
                        return true;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Доступно отображать толщину плиты перекрытия при определенных условиях
        /// </summary>
        [XmlIgnore]
        public bool IsVisibleBackgroundVerticalJointsFloorThickness =>
            IsVisibleBackgroundVerticalJointsNoPlateAction
            && BackgroundVerticalJointsNoPlateAction == BackgroundVerticalJointsNoPlateAction.ConsiderFloorConventionallyExistent;

        /// <summary>
        /// Описание действия, если нет плиты перекрытия
        /// </summary>
        [XmlIgnore]
        public string BackgroundVerticalJointsNoPlateActionToolTip =>
            Language.GetItem(BackgroundVerticalJointsNoPlateAction == BackgroundVerticalJointsNoPlateAction.ConsiderFloorConventionallyExistent ? "npa1" : "npa2");

        /// <summary>
        /// Доступно отображать признак заламывать стержни колбасок
        /// </summary>
        [XmlIgnore]
        public bool IsVisibleBackgroundVerticalSingleLShapedBendBars => BackgroundVerticalJointsType == BackgroundVerticalJointsType.BendsInPlateLShapedBars;

        /// <summary>
        /// Доступно отображать признак использования отдельных П-образных стержней в тыкую
        /// </summary>
        [XmlIgnore]
        public bool IsVisibleBackgroundVerticalSingleUShapedBars => BackgroundVerticalJointsType == BackgroundVerticalJointsType.SingleUShaped;

        /// <summary>
        /// Доступно отображать признак выпуска стержней при типе стыков
        /// </summary>
        [XmlIgnore]
        public bool IsVisibleBackgroundVerticalJointsStickOut => BackgroundVerticalJointsType == BackgroundVerticalJointsType.StickOut;

        /// <summary>Доступно отображать смещения стержней колбасок</summary>
        [XmlIgnore]
        public bool IsVisibleBackgroundVerticalBottleJoints => BackgroundVerticalJointsType == BackgroundVerticalJointsType.Bottle;

        /// <summary>
        /// Доступно отображать возможность создавать дополнительные стержни у прямых стыков / замкнутый контур от стены к перекрытию
        /// </summary>
        [XmlIgnore]
        public bool IsVisibleBackgroundVerticalStraightJointsAdditionalLShapedBar
        {
            get
            {
                // The extra L-shaped bars are offered only with the two straight joint types;
                // their settings also need the flag itself to be on.
                switch (BackgroundVerticalJointsType)
                {
                    case BackgroundVerticalJointsType.Straight:
                    case BackgroundVerticalJointsType.StraightDifferentTails:
                        return true;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Доступно отображать параметры дополнительных стержней у прямых стыков / замкнутый контур от стены к перекрытию
        /// </summary>
        [XmlIgnore]
        public bool IsVisibleBackgroundVerticalStraightJointsAdditionalLShapedBarSettings =>
            IsVisibleBackgroundVerticalStraightJointsAdditionalLShapedBar && BackgroundVerticalStraightJointsAdditionalLShapedBar;

        /// <summary>
        /// Доступно отображать первый анкеровку
        /// </summary>
        [XmlIgnore]
        public bool IsVisibleIntersectionVerticalJointsAnchoring
        {
            get
            {
                // Intersection anchoring is hidden for None and StickOut, the two types that also
                // hide the intersection no-plate block below.
                switch (IntersectionVerticalJointsType)
                {
                    case IntersectionVerticalJointsType.None:
                    case IntersectionVerticalJointsType.StickOut:
                        return false;
                    default: return true;
                }
            }
        }

        /// <summary>
        /// Доступно отображать признак выпуска стержней при типе стыков
        /// </summary>
        [XmlIgnore]
        public bool IsVisibleIntersectionVerticalJointsStickOut => IntersectionVerticalJointsType == IntersectionVerticalJointsType.StickOut;

        /// <summary>
        /// Доступно отображать блок обработки, если нет плиты перекрытия
        /// </summary>
        [XmlIgnore]
        public bool IsVisibleIntersectionVerticalJointsNoPlateAction
        {
            get
            {
                // Same split as intersection anchoring; floor thickness at intersections
                // additionally needs ConsiderFloorConventionallyExistent.
                switch (IntersectionVerticalJointsType)
                {
                    case IntersectionVerticalJointsType.None:
                    case IntersectionVerticalJointsType.StickOut:
                        return false;
                    default:
                        return true;
                }
            }
        }

        /// <summary>
        /// Доступно отображать определение анкеровки от верха стены
        /// </summary>
        [XmlIgnore]
        public bool IsVisibleIntersectionNoPlateCalculateAnchoringFromWallTopAction => IntersectionVerticalJointsType == IntersectionVerticalJointsType.Straight;

        /// <summary>
        /// Доступно отображать толщину плиты перекрытия при определенных условиях
        /// </summary>
        [XmlIgnore]
        public bool IsVisibleIntersectionVerticalJointsFloorThickness =>
            IsVisibleIntersectionVerticalJointsNoPlateAction
            && IntersectionVerticalJointsNoPlateAction == BackgroundVerticalJointsNoPlateAction.ConsiderFloorConventionallyExistent;

        /// <summary>
        /// Описание действия, если нет плиты перекрытия
        /// </summary>
        [XmlIgnore]
        public string IntersectionVerticalJointsNoPlateActionToolTip =>
            Language.GetItem(IntersectionVerticalJointsNoPlateAction == BackgroundVerticalJointsNoPlateAction.ConsiderFloorConventionallyExistent ? "npa1" : "npa2");

        /// <summary>
        /// Доступно для редактирования поворачивание противоподъемных шпилек
        /// </summary>
        public bool IsEnabledStirrupRotate => StirrupHookType == StirrupHookType.InSketch;

        /// <summary>
        /// Доступно для редактирования если не выполняется проверка на граничные условия
        /// </summary>
        public bool IsEnabledStirrupCreateEachDetailWithSeparateRebar => !StirrupRotate;

        /// <summary>
        /// Rebuilt by FillStirrupVerticalSteps; XmlIgnore keeps the generated values out of saved
        /// settings, and being get-only the collection is created once, so bindings keep the same
        /// instance across refills.
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<int> StirrupVerticalSteps { get; }

        /// <summary>
        /// Rebuilt by FillStirrupHorizontalSteps from VerticalStep, under the same rules as the
        /// vertical list.
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<int> StirrupHorizontalSteps { get; }

        /// <summary>
        /// Rebuilds the offered vertical stirrup steps from HorizontalStep and the layout, then
        /// reselects a step from the new list.
        /// </summary>
        private void FillStirrupVerticalSteps()
        {
            // Reads the current step before the list is cleared so it can be kept if it is still
            // offered after the rebuild.
            int current = StirrupVerticalStep;
            StirrupVerticalSteps.Clear();
            // Scans 25 through 1500 and keeps multiples of HorizontalStep under DirectOrder or of
            // twice HorizontalStep under ChessOrder; any other layout adds nothing. HorizontalStep
            // must be nonzero, or the modulo throws DivideByZeroException. Example: HorizontalStep
            // 200 under DirectOrder gives 200, 400, ..., 1400, seven values.
            for (int i = 25; i < 1501; i++)
            {
                if (StirrupLayoutType == StirrupLayoutType.DirectOrder)
                {
                    if (i % HorizontalStep == 0)
                        StirrupVerticalSteps.Add(i);
                }
                else if (StirrupLayoutType == StirrupLayoutType.ChessOrder)
                {
                    if (i % (HorizontalStep * 2) == 0)
                        StirrupVerticalSteps.Add(i);
                }
            }

            // First() throws InvalidOperationException if nothing was added, for example
            // ChessOrder with HorizontalStep 800, since 1600 exceeds 1500. Otherwise the old step
            // is kept if offered, else the smallest offered value is used: 400 becomes 300 when
            // HorizontalStep changes to 150 under chess order.
            int first = StirrupVerticalSteps.First();
            StirrupVerticalStep = StirrupVerticalSteps.Contains(current) ? current : first;
        }

        /// <summary>
        /// Mirror of FillStirrupVerticalSteps for the horizontal stirrup spacing, driven by
        /// VerticalStep instead of HorizontalStep.
        /// </summary>
        private void FillStirrupHorizontalSteps()
        {
            int current = StirrupHorizontalStep;
            StirrupHorizontalSteps.Clear();
            // Keeps multiples of VerticalStep, or of twice VerticalStep under ChessOrder, within
            // 25 to 1500; VerticalStep must be nonzero. Example: VerticalStep 300 under
            // DirectOrder gives 300, 600, 900, 1200, 1500.
            for (int i = 25; i < 1501; i++)
            {
                if (StirrupLayoutType == StirrupLayoutType.DirectOrder)
                {
                    if (i % VerticalStep == 0)
                        StirrupHorizontalSteps.Add(i);
                }
                else if (StirrupLayoutType == StirrupLayoutType.ChessOrder)
                {
                    if (i % (VerticalStep * 2) == 0)
                        StirrupHorizontalSteps.Add(i);
                }
            }

            // As in the vertical fill, an empty list makes First() throw; otherwise the previous
            // step survives only if it is still a listed multiple, and the setter always notifies.
            int first = StirrupHorizontalSteps.First();
            StirrupHorizontalStep = StirrupHorizontalSteps.Contains(current) ? current : first;
        }

        /// <summary>
        /// Static shortcut with the (true, false) argument pair used by the U-shaped and end-bar
        /// anchoring cases; it reads no instance state.
        /// </summary>
        internal static double GetAnchoring(RebarBarTypeWrapper rebarBarTypeWrapper)
        {
            return Command.GetAnchoringWithChangeTopMost(true, false, rebarBarTypeWrapper);
        }

        /// <summary>
        /// Static shortcut with the (false, true) pair used by the overlap-style joint anchoring
        /// cases in CalculateAnchoring.
        /// </summary>
        internal static double GetOverlapAnchoring(RebarBarTypeWrapper rebarBarTypeWrapper)
        {
            return Command.GetAnchoringWithChangeTopMost(false, true, rebarBarTypeWrapper);
        }
    }
}
