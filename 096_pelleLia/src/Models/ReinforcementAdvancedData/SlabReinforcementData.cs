/*
 * Holds the settings of the advanced slab reinforcement window as observable properties: covers,
 * background meshes built from individual rebars or area reinforcement, and U-shaped bars on slab
 * ends in the longitudinal and transverse directions. Each setter returns early on an unchanged
 * value. Otherwise it stores the new value and raises OnPropertyChanged for itself and for the
 * computed visibilities, limits and flags that read it, so bound views refresh. Cover and step
 * limits depend on the floor given to SetFrom and on bar diameters, and some limit getters write a
 * clamped value back. The feet-based cover methods add or subtract a cached diameter difference,
 * which ClearBackgroundTopAndBottomCoverCachedValue resets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Xml.Serialization;
using RenbeRia.Utils;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using pelleLia.Application;
using pelleLia.Enums;
using pelleLia.Utils;
using Reinforcement.Common.Enums;
using Reinforcement.Common.Models;
using Reinforcement.Common.Models.ReinforcementAdvancedData;
using ExceptionBox = ModPlusAPI.Windows.ExceptionBox;

namespace pelleLia.Models.ReinforcementAdvancedData
{
    /// <summary>
    /// Данные для расширенного окна с параметрами армирования плит
    /// </summary>
    public class SlabReinforcementData : BaseReinforcementData
    {
        /// <summary>
        /// Covers are kept in millimetres, because the Ft methods at the end convert them with
        /// MmToFt. Both start at 20.
        /// </summary>
        private int _topSlabRebarCover = 20;
        private int _bottomSlabRebarCover = 20;
        /// <summary>
        /// Null until SetFrom(rd, advancedFloor) stores it. While it is null,
        /// TopSlabRebarCoverMaxValue and BackgroundMeshMaxStep use fixed fallback limits, and the
        /// diameter-difference methods skip openings entirely.
        /// </summary>
        private AdvancedFloor _advancedFloor;
        private bool _applyTopAndBottomRebarCoverDirectlyToBackgroundMeshes;

        private int _rebarsEndCover = 20;
        private CoverBehavior _slabEndCovers = CoverBehavior.SetToZero;

        private bool _createBackgroundReinforcement = true;

        private BackgroundCreate _backgroundCreate = BackgroundCreate.LongitudinalAndTransverse;

        private BackgroundReinforcementCreationType _backgroundReinforcementCreationType =
            BackgroundReinforcementCreationType.AreaReinforcement;

        private BottomMeshOrientation _bottomMeshOrientation = BottomMeshOrientation.CoDirected;

        /// <summary>
        /// Many derived flags read this count. The code tests for exactly 1 (single mesh) and
        /// exactly 2 (a bottom mesh is added), and ChangeReinforcementDataByMeshCount adjusts
        /// dependent settings for each of these two values.
        /// </summary>
        private int _backgroundMeshCount = 2;

        private AdditionalStepPosition _additionalStepPosition = AdditionalStepPosition.Middle;

        private AreaReinforcementLayering _areaReinforcementLayering = AreaReinforcementLayering.ByDirections;

        private bool _areaReinforcementTranslateParametersToRebarInSystem;

        /// <summary>
        /// The working bar wrappers start null here. The constructor assigns them through their
        /// property setters rather than these fields, so that the DiameterChanged handlers get
        /// attached.
        /// </summary>
        private RebarBarTypeWrapper _backgroundTopMeshLongitudinalWorkingRebarBarType;
        /// <summary>
        /// BackgroundMeshMaxStep never returns less than 200, so the default step of 200 is never
        /// above the upper limit, whatever floor is later supplied.
        /// </summary>
        private int _backgroundTopMeshLongitudinalWorkingRebarStep = 200;
        private double _backgroundTopMeshLongitudinalIndent = 50;
        private RebarBarTypeWrapper _backgroundTopMeshTransverseWorkingRebarBarType;
        private int _backgroundTopMeshTransverseWorkingRebarStep = 200;
        private double _backgroundTopMeshTransverseIndent = 50;
        private bool _backgroundTopMeshEdgeFillerRod;
        private int _backgroundTopMeshEdgeFillerRodIndent = 50;
        /// <summary>
        /// The filler rod anchoring default of 500 is only a starting value.
        /// CalculateAnchoringCommand can overwrite it with a computed anchoring length.
        /// </summary>
        private int _backgroundTopMeshEdgeFillerRodAnchoring = 500;

        /// <summary>
        /// True by default. Whenever ChangeReinforcementDataByMeshCount runs with two meshes, it
        /// then overwrites every bottom mesh bar, step, indent and filler rod setting with the top
        /// mesh value.
        /// </summary>
        private bool _backgroundBottomMeshSameReinforcementAsTop = true;
        private RebarBarTypeWrapper _backgroundBottomMeshLongitudinalWorkingRebarBarType;
        private int _backgroundBottomMeshLongitudinalWorkingRebarStep = 200;
        private double _backgroundBottomMeshLongitudinalIndent = 50;
        private RebarBarTypeWrapper _backgroundBottomMeshTransverseWorkingRebarBarType;
        private int _backgroundBottomMeshTransverseWorkingRebarStep = 200;
        private double _backgroundBottomMeshTransverseIndent = 50;
        private bool _backgroundBottomMeshEdgeFillerRod;
        private int _backgroundBottomMeshEdgeFillerRodIndent = 50;
        private int _backgroundBottomMeshEdgeFillerRodAnchoring = 500;

        private RebarBarTypeWrapper _longitudinalUShapedOnEndsRebarBarType;
        private bool _longitudinalCreateUShapedOnEnds = true;
        private int _longitudinalUShapedOnEndsRebarLength = 500;
        private UShapedRebarsOnSlabEndsStepBy _longitudinalUShapedRebarsOnSlabEndsStepBy =
            UShapedRebarsOnSlabEndsStepBy.TopMeshRebars;
        private bool _longitudinalUShapedCreateEachDetailWithSeparateRebar;
        private UShapedOnEndsStepMultiplicity _longitudinalUShapedOnEndsStepMultiplicity =
            UShapedOnEndsStepMultiplicity.x1;
        private bool _longitudinalNotCreateUShapedWithShorterLength;
        private int _longitudinalUShapedMinLength = 400;
        private bool _longitudinalUShapedCutBySlabSolid = true;

        private RebarBarTypeWrapper _transverseUShapedOnEndsRebarBarType;
        /// <summary>
        /// True by default, so ChangeReinforcementDataByMeshCount copies all longitudinal U-shaped
        /// settings onto the transverse ones unless the user turns this off.
        /// </summary>
        private bool _repeatLongitudinalSettingsForTransverseUShapedOnEndsSettings = true;
        private bool _transverseCreateUShapedOnEnds = true;
        private int _transverseUShapedOnEndsRebarLength = 500;
        private UShapedRebarsOnSlabEndsStepBy _transverseUShapedRebarsOnSlabEndsStepBy =
            UShapedRebarsOnSlabEndsStepBy.TopMeshRebars;
        private bool _transverseUShapedCreateEachDetailWithSeparateRebar;
        private UShapedOnEndsStepMultiplicity _transverseUShapedOnEndsStepMultiplicity =
            UShapedOnEndsStepMultiplicity.x1;
        private bool _transverseNotCreateUShapedWithShorterLength;
        private int _transverseUShapedMinLength = 400;
        private bool _transverseUShapedCutBySlabSolid = true;
        /// <summary>
        /// Cached results of GetTopDiametersDifferenceFt and GetBottomDiametersDifferenceFt, in
        /// feet. Null means "not yet computed". Once set, a value is returned unchanged until
        /// ClearBackgroundTopAndBottomCoverCachedValue resets it.
        /// </summary>
        private double? _topDiametersDifference;
        private double? _bottomDiameterDifference;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="SlabReinforcementData"/>.
        /// </summary>
        public SlabReinforcementData()
        {
            // The list always starts with the entry from Language.GetItem("notSet"), and the type
            // names returned by ElementCollectorUtils follow it. So the first position holds that
            // entry even when the collector returns nothing.
            AreaReinforcementTypes =
                new List<string>
                {
                    Language.GetItem("notSet")
                };
            AreaReinforcementTypes.AddRange(ElementCollectorUtils.GetAreaReinforcementTypeNames());

            // Every RebarParameters group is created up front, so a newly built instance has no
            // null parameter group for bindings or for the Clone call in
            // ChangeReinforcementDataByMeshCount.
            AllBackgroundAreaReinforcementParameters = new RebarParameters();
            AreaReinforcementLongitudinalParameters = new RebarParameters();
            AreaReinforcementTransverseParameters = new RebarParameters();

            BackgroundTopMeshAreaReinforcementParameters = new RebarParameters();
            BackgroundBottomMeshAreaReinforcementParameters = new RebarParameters();

            // The default working bar is a wrapper built from "12 A400" and 12d, with its straight
            // shape flagged as present. Assigning it through the property subscribes the
            // DiameterChanged handler. The same default is repeated below for all four working
            // bars.
            BackgroundTopMeshLongitudinalWorkingRebarBarType =
                new RebarBarTypeWrapper("12 A400", 12d)
                {
                    StraightShapeAndHook = { HasShape = true }
                };
            BackgroundTopMeshLongitudinalByRebarParameters = new RebarParameters();
            BackgroundTopMeshLongitudinalByAreaReinforcementParameters = new RebarParameters();

            BackgroundTopMeshTransverseWorkingRebarBarType =
                new RebarBarTypeWrapper("12 A400", 12d)
                {
                    StraightShapeAndHook = { HasShape = true }
                };
            BackgroundTopMeshTransverseByRebarParameters = new RebarParameters();
            BackgroundTopMeshTransverseByAreaReinforcementParameters = new RebarParameters();

            BackgroundBottomMeshLongitudinalWorkingRebarBarType =
                new RebarBarTypeWrapper("12 A400", 12d)
                {
                    StraightShapeAndHook = { HasShape = true }
                };
            BackgroundBottomMeshLongitudinalByRebarParameters = new RebarParameters();
            BackgroundBottomMeshLongitudinalByAreaReinforcementParameters = new RebarParameters();

            BackgroundBottomMeshTransverseWorkingRebarBarType =
                new RebarBarTypeWrapper("12 A400", 12d)
                {
                    StraightShapeAndHook = { HasShape = true }
                };
            BackgroundBottomMeshTransverseByRebarParameters = new RebarParameters();
            BackgroundBottomMeshTransverseByAreaReinforcementParameters = new RebarParameters();

            // The U-shaped defaults use the same wrapper arguments but flag the U-shaped shape
            // instead of the straight one. Their setters attach no DiameterChanged handler.
            LongitudinalUShapedOnEndsRebarBarType =
                new RebarBarTypeWrapper("12 A400", 12d)
                {
                    UShapedShapeAndHook = { HasShape = true }
                };
            LongitudinalUShapedOnEndsParameters = new RebarParameters();

            TransverseUShapedOnEndsRebarBarType =
                new RebarBarTypeWrapper("12 A400", 12d)
                {
                    UShapedShapeAndHook = { HasShape = true }
                };
            TransverseUShapedOnEndsParameters = new RebarParameters();
        }

        /// <summary>
        /// Примечание
        /// </summary>
        public override string Note { get; set; }

        /// <summary>
        /// Защитный слой для верхней фоновой арматуры плиты
        /// </summary>
        public int TopSlabRebarCover
        {
            get => _topSlabRebarCover;
            set
            {
                // The same setter pattern is used throughout the class. An equal value returns
                // before anything is stored, so no PropertyChanged is raised and no dependent
                // property is refreshed.
                if (_topSlabRebarCover == value)
                    return;
                _topSlabRebarCover = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// This is the upper limit for the top cover, read by the view. With two meshes it is 100,
        /// and the getter also lowers a larger TopSlabRebarCover to 100, which raises that
        /// property's notification from inside a getter. With another count and a known floor, the
        /// limit is the floor thickness minus twice the top longitudinal nominal diameter,
        /// truncated. For example, thickness 200 and diameter 12 give 176. Without a floor the
        /// limit is 300.
        /// </summary>
        [XmlIgnore]
        public int TopSlabRebarCoverMaxValue
        {
            get
            {
                if (BackgroundMeshCount == 2)
                {
                    if (TopSlabRebarCover > 100)
                        TopSlabRebarCover = 100;
                    return 100;
                }

                // This branch is reached only when BackgroundMeshCount is not 2, because the
                // two-mesh case has already returned 100.
                if (_advancedFloor != null)
                {
                    return (int)(_advancedFloor.Thickness -
                                 BackgroundTopMeshLongitudinalWorkingRebarBarType.NominalDiameterMm * 2);
                }

                return 300;
            }
        }

        /// <summary>
        /// Защитный слой для нижней фоновой арматуры плиты
        /// </summary>
        public int BottomSlabRebarCover
        {
            get => _bottomSlabRebarCover;
            set
            {
                if (_bottomSlabRebarCover == value)
                    return;
                _bottomSlabRebarCover = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Применить защитные слои верхней и нижней фоновых сеток арматуры к сеткам фоновой арматуры
        /// </summary>
        public bool ApplyTopAndBottomRebarCoverDirectlyToBackgroundMeshes
        {
            // This flag decides which of the two cover readings includes the diameter difference.
            // When it is true, the entered cover goes to the meshes as is and the slab's real
            // cover is reduced. When it is false, the meshes get the entered cover plus the
            // difference.
            get => _applyTopAndBottomRebarCoverDirectlyToBackgroundMeshes;
            set
            {
                if (_applyTopAndBottomRebarCoverDirectlyToBackgroundMeshes == value)
                    return;
                _applyTopAndBottomRebarCoverDirectlyToBackgroundMeshes = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// True for any mesh count except 1. It is refreshed by the BackgroundMeshCount setter and
        /// has the same value as IsVisibleBottomMesh.
        /// </summary>
        [XmlIgnore]
        public bool IsEnabledByMeshCount => BackgroundMeshCount != 1;

        public int RebarsEndCover
        {
            get => _rebarsEndCover;
            set
            {
                if (_rebarsEndCover == value)
                    return;
                _rebarsEndCover = value;
                OnPropertyChanged();
            }
        }

        public CoverBehavior SlabEndCovers
        {
            get => _slabEndCovers;
            set
            {
                if (_slabEndCovers == value)
                    return;
                _slabEndCovers = value;
                OnPropertyChanged();
            }
        }

        #region Background reinforcement

        /// <summary>
        /// Создавать фоновую арматуру
        /// </summary>
        public bool CreateBackgroundReinforcement
        {
            // This flag is only stored and notified here. Nothing in this class reads it.
            get => _createBackgroundReinforcement;
            set
            {
                if (_createBackgroundReinforcement == value)
                    return;
                _createBackgroundReinforcement = value;
                OnPropertyChanged();
            }
        }

        public BackgroundCreate BackgroundCreate
        {
            get => _backgroundCreate;
            set
            {
                if (_backgroundCreate == value)
                    return;
                _backgroundCreate = value;
                OnPropertyChanged();
            }
        }

        public BackgroundReinforcementCreationType BackgroundReinforcementCreationType
        {
            get => _backgroundReinforcementCreationType;
            set
            {
                if (_backgroundReinforcementCreationType == value)
                    return;
                // All getters that read the creation type are notified here. A new computed
                // property that reads it must be added both to this list and to the
                // AreaReinforcementLayering setter, or the view will show stale state.
                _backgroundReinforcementCreationType = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(CanSetIndent));
                OnPropertyChanged(nameof(AllBackgroundAreaReinforcementParametersVisibility));
                OnPropertyChanged(nameof(AreaReinforcementLongitudinalParametersVisibility));
                OnPropertyChanged(nameof(AreaReinforcementTransverseParametersVisibility));
                OnPropertyChanged(nameof(BackgroundTopMeshLongitudinalByAreaReinforcementParametersVisibility));
                OnPropertyChanged(nameof(BackgroundTopMeshTransverseByAreaReinforcementParametersVisibility));
                OnPropertyChanged(nameof(BackgroundBottomMeshLongitudinalByAreaReinforcementParametersVisibility));
                OnPropertyChanged(nameof(BackgroundBottomMeshTransverseByAreaReinforcementParametersVisibility));
                OnPropertyChanged(nameof(BackgroundTopMeshAreaReinforcementParametersVisibility));
                OnPropertyChanged(nameof(BackgroundBottomMeshAreaReinforcementParametersVisibility));
                OnPropertyChanged(nameof(IsVisibleMessageAboutWrongBottomMeshOrientation));
            }
        }

        public int BackgroundMeshCount
        {
            get => _backgroundMeshCount;
            set
            {
                if (_backgroundMeshCount == value)
                    return;
                _backgroundMeshCount = value;
                // Notifying TopSlabRebarCoverMaxValue makes the view re-read it. When the count is
                // 2, that read also clamps the top cover to 100. The step limits are not among the
                // properties notified here.
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsVisibleBottomMesh));
                OnPropertyChanged(nameof(TopSlabRebarCoverMaxValue));
                OnPropertyChanged(nameof(IsEnabledByMeshCount));
                OnPropertyChanged(nameof(BackgroundBottomMeshLongitudinalByAreaReinforcementParametersVisibility));
                OnPropertyChanged(nameof(BackgroundBottomMeshTransverseByAreaReinforcementParametersVisibility));
                OnPropertyChanged(nameof(BackgroundBottomMeshAreaReinforcementParametersVisibility));
                OnPropertyChanged(nameof(IsVisibleMessageAboutWrongBottomMeshOrientation));
            }
        }

        public BottomMeshOrientation BottomMeshOrientation
        {
            get => _bottomMeshOrientation;
            set
            {
                if (_bottomMeshOrientation == value)
                    return;
                _bottomMeshOrientation = value;
                // Orientation feeds only the warning flag among the computed properties, so that
                // flag is the only extra notification.
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsVisibleMessageAboutWrongBottomMeshOrientation));
            }
        }

        /// <summary>
        /// True only for this one combination: two meshes, co-directed bottom mesh, area
        /// reinforcement and AllBackground layering. With two meshes,
        /// ChangeReinforcementDataByMeshCount sets the orientation to Mirrored for area
        /// reinforcement with AllBackground, so after that call the warning is hidden.
        /// </summary>
        public bool IsVisibleMessageAboutWrongBottomMeshOrientation =>
            BackgroundMeshCount == 2 &&
            BottomMeshOrientation == BottomMeshOrientation.CoDirected &&
            BackgroundReinforcementCreationType == BackgroundReinforcementCreationType.AreaReinforcement &&
            AreaReinforcementLayering == AreaReinforcementLayering.AllBackground;

        /// <summary>
        /// This is the upper limit applied by all four step setters. It is 400 without a floor.
        /// With a floor, a thickness of 150 or less gives 200. Otherwise it is thickness times 1.5,
        /// truncated, while that product is below 400.
        /// </summary>
        [XmlIgnore]
        public int BackgroundMeshMaxStep
        {
            get
            {
                var max = 400;
                if (_advancedFloor != null)
                {
                    // Traced values: thickness 150 gives 200, not 225, because this first branch
                    // wins. Thickness 200 gives 300, 201 gives 301 (301.5 truncated), and 266
                    // gives 399. From 267 upward the product reaches 400.5 or more, so 400 stays.
                    if (_advancedFloor.Thickness <= 150)
                        max = 200;
                    else if (_advancedFloor.Thickness * 1.5 < 400)
                        max = (int)(_advancedFloor.Thickness * 1.5);
                }

                return max;
            }
        }

        /// <summary>
        /// The bottom mesh is shown for any count except 1, including 0 or values above 2 if they
        /// were ever set.
        /// </summary>
        [XmlIgnore]
        public bool IsVisibleBottomMesh => BackgroundMeshCount != 1;

        public AdditionalStepPosition AdditionalStepPosition
        {
            get => _additionalStepPosition;
            set
            {
                if (_additionalStepPosition == value)
                    return;
                _additionalStepPosition = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Layering selects which area-reinforcement parameter groups are visible, and it enables
        /// or disables indents through CanSetIndent. The setter therefore notifies the same list as
        /// the creation type setter.
        /// </summary>
        public AreaReinforcementLayering AreaReinforcementLayering
        {
            get => _areaReinforcementLayering;
            set
            {
                if (_areaReinforcementLayering == value)
                    return;
                _areaReinforcementLayering = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(CanSetIndent));
                OnPropertyChanged(nameof(AllBackgroundAreaReinforcementParametersVisibility));
                OnPropertyChanged(nameof(AreaReinforcementLongitudinalParametersVisibility));
                OnPropertyChanged(nameof(AreaReinforcementTransverseParametersVisibility));
                OnPropertyChanged(nameof(BackgroundTopMeshLongitudinalByAreaReinforcementParametersVisibility));
                OnPropertyChanged(nameof(BackgroundTopMeshTransverseByAreaReinforcementParametersVisibility));
                OnPropertyChanged(nameof(BackgroundBottomMeshLongitudinalByAreaReinforcementParametersVisibility));
                OnPropertyChanged(nameof(BackgroundBottomMeshTransverseByAreaReinforcementParametersVisibility));
                OnPropertyChanged(nameof(BackgroundTopMeshAreaReinforcementParametersVisibility));
                OnPropertyChanged(nameof(BackgroundBottomMeshAreaReinforcementParametersVisibility));
                OnPropertyChanged(nameof(IsVisibleMessageAboutWrongBottomMeshOrientation));
            }
        }

        /// <summary>
        /// This group is used when the whole background is one area reinforcement, and it is
        /// visible only for AreaReinforcement combined with AllBackground.
        /// </summary>
        public RebarParameters AllBackgroundAreaReinforcementParameters { get; set; }
        public string AllBackgroundAreaReinforcementParametersHeader => Language.GetItem("h233");

        /// <summary>
        /// With AreaReinforcement creation, each layering has its own groups. AllBackground shows
        /// this group, ByMesh shows the per-mesh groups, ByDirections shows the longitudinal and
        /// transverse groups, and ByDirectionsInMesh shows the per-mesh, per-direction groups. Any
        /// other creation type collapses them all.
        /// </summary>
        [XmlIgnore]
        public Visibility AllBackgroundAreaReinforcementParametersVisibility
        {
            get
            {
                if (BackgroundReinforcementCreationType == BackgroundReinforcementCreationType.AreaReinforcement &&
                    AreaReinforcementLayering == AreaReinforcementLayering.AllBackground)
                    return Visibility.Visible;

                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The per-mesh group for the top mesh, visible for AreaReinforcement with ByMesh layering
        /// regardless of mesh count.
        /// </summary>
        public RebarParameters BackgroundTopMeshAreaReinforcementParameters { get; set; }
        public string BackgroundTopMeshAreaReinforcementParametersHeader => Language.GetItem("h235");

        [XmlIgnore]
        public Visibility BackgroundTopMeshAreaReinforcementParametersVisibility
        {
            get
            {
                if (BackgroundReinforcementCreationType == BackgroundReinforcementCreationType.AreaReinforcement &&
                    AreaReinforcementLayering == AreaReinforcementLayering.ByMesh)
                    return Visibility.Visible;

                return Visibility.Collapsed;
            }
        }

        public RebarParameters BackgroundBottomMeshAreaReinforcementParameters { get; set; }
        public string BackgroundBottomMeshAreaReinforcementParametersHeader => Language.GetItem("h236");

        [XmlIgnore]
        public Visibility BackgroundBottomMeshAreaReinforcementParametersVisibility
        {
            get
            {
                // The bottom counterpart also requires exactly two meshes, so with one mesh only
                // the top group appears under ByMesh.
                if (BackgroundReinforcementCreationType == BackgroundReinforcementCreationType.AreaReinforcement &&
                    AreaReinforcementLayering == AreaReinforcementLayering.ByMesh &&
                    BackgroundMeshCount == 2)
                    return Visibility.Visible;

                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The direction groups do not depend on mesh count. They appear whenever area
        /// reinforcement is laid out ByDirections.
        /// </summary>
        public RebarParameters AreaReinforcementLongitudinalParameters { get; set; }

        [XmlIgnore]
        public Visibility AreaReinforcementLongitudinalParametersVisibility
        {
            get
            {
                if (BackgroundReinforcementCreationType == BackgroundReinforcementCreationType.AreaReinforcement &&
                    AreaReinforcementLayering == AreaReinforcementLayering.ByDirections)
                    return Visibility.Visible;

                return Visibility.Collapsed;
            }
        }

        public string AreaReinforcementLongitudinalParametersHeader => Language.GetItem("h57");

        public RebarParameters AreaReinforcementTransverseParameters { get; set; }

        [XmlIgnore]
        public Visibility AreaReinforcementTransverseParametersVisibility
        {
            get
            {
                if (BackgroundReinforcementCreationType == BackgroundReinforcementCreationType.AreaReinforcement &&
                    AreaReinforcementLayering == AreaReinforcementLayering.ByDirections)
                    return Visibility.Visible;

                return Visibility.Collapsed;
            }
        }

        public string AreaReinforcementTransverseParametersHeader => Language.GetItem("h58");

        /// <summary>
        /// IndividualRebars always allows indents. Any other creation type allows them unless the
        /// layering is AllBackground. For example, AreaReinforcement with ByMesh gives true, and
        /// AreaReinforcement with AllBackground gives false.
        /// </summary>
        [XmlIgnore]
        public bool CanSetIndent
        {
            get
            {
                if (BackgroundReinforcementCreationType == BackgroundReinforcementCreationType.IndividualRebars)
                    return true;

                return AreaReinforcementLayering != AreaReinforcementLayering.AllBackground;
            }
        }

        /// <summary>
        /// This holds the chosen name, which the view presumably picks from AreaReinforcementTypes.
        /// The backing field is declared below the property and is initialised there.
        /// </summary>
        public string AreaReinforcementType
        {
            get => _areaReinforcementType;
            set
            {
                if (_areaReinforcementType == value)
                    return;
                _areaReinforcementType = value;
                OnPropertyChanged();
            }
        }

        private string _areaReinforcementType = string.Empty;

        /// <summary>
        /// Типы арматуры со всех листов
        /// </summary>
        public List<string> AreaReinforcementTypes { get; }

        /// <summary>
        /// Перенести параметры в экземпляр арматурного стержня системы
        /// </summary>
        public bool AreaReinforcementTranslateParametersToRebarInSystem
        {
            // Only stored and notified here. The class itself never reads it.
            get => _areaReinforcementTranslateParametersToRebarInSystem;
            set
            {
                if (_areaReinforcementTranslateParametersToRebarInSystem == value)
                    return;
                _areaReinforcementTranslateParametersToRebarInSystem = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The top longitudinal bar is the reference bar for the top mesh. Its nominal diameter
        /// limits TopSlabRebarCoverMaxValue and BackgroundTopMeshLongitudinalWorkingRebarMinStep,
        /// and its model diameter is the baseline in GetTopDiametersDifferenceFt.
        /// </summary>
        public RebarBarTypeWrapper BackgroundTopMeshLongitudinalWorkingRebarBarType
        {
            get => _backgroundTopMeshLongitudinalWorkingRebarBarType;
            set
            {
                // object.Equals returns early for the same reference or for a wrapper its Equals
                // treats as equal, so the existing DiameterChanged subscription stays untouched in
                // that case.
                if (Equals(value, _backgroundTopMeshLongitudinalWorkingRebarBarType))
                    return;
                // The handler is moved from the old wrapper to the new one, so only the current
                // wrapper can trigger MinStep refreshes. Null is tolerated on either side.
                if (_backgroundTopMeshLongitudinalWorkingRebarBarType != null)
                    _backgroundTopMeshLongitudinalWorkingRebarBarType.DiameterChanged -=
                        BackgroundTopMeshLongitudinalWorkingRebarBarTypeOnDiameterChanged;
                _backgroundTopMeshLongitudinalWorkingRebarBarType = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(TopSlabRebarCoverMaxValue));
                OnPropertyChanged(nameof(BackgroundTopMeshLongitudinalWorkingRebarMinStep));
                if (_backgroundTopMeshLongitudinalWorkingRebarBarType != null)
                    _backgroundTopMeshLongitudinalWorkingRebarBarType.DiameterChanged +=
                        BackgroundTopMeshLongitudinalWorkingRebarBarTypeOnDiameterChanged;
            }
        }

        /// <summary>
        /// The "by rebar" and "by area reinforcement" groups are both kept for each mesh direction,
        /// and the visibility properties decide which one the view shows.
        /// </summary>
        public RebarParameters BackgroundTopMeshLongitudinalByRebarParameters { get; set; }
        public string BackgroundTopMeshLongitudinalByRebarParametersHeader => Language.GetItem("h234");

        public RebarParameters BackgroundTopMeshLongitudinalByAreaReinforcementParameters { get; set; }
        public string BackgroundTopMeshLongitudinalByAreaReinforcementParametersHeader => Language.GetItem("h233");

        [XmlIgnore]
        public Visibility BackgroundTopMeshLongitudinalByAreaReinforcementParametersVisibility
        {
            get
            {
                if (BackgroundReinforcementCreationType == BackgroundReinforcementCreationType.AreaReinforcement &&
                    AreaReinforcementLayering == AreaReinforcementLayering.ByDirectionsInMesh)
                    return Visibility.Visible;

                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The equality test runs before clamping. A value above BackgroundMeshMaxStep is stored as
        /// that maximum, so 450 with a maximum of 300 stores 300 and notifies. The lower limit is
        /// enforced only when the MinStep getter is read.
        /// </summary>
        public int BackgroundTopMeshLongitudinalWorkingRebarStep
        {
            get => _backgroundTopMeshLongitudinalWorkingRebarStep;
            set
            {
                if (_backgroundTopMeshLongitudinalWorkingRebarStep == value)
                    return;
                if (value > BackgroundMeshMaxStep)
                    value = BackgroundMeshMaxStep;
                _backgroundTopMeshLongitudinalWorkingRebarStep = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The lower step limit is 30, or the nominal diameter truncated when it is larger, so a 32
        /// bar gives 32. Reading the limit also raises a smaller stored step to it through the
        /// setter, which then clamps to BackgroundMeshMaxStep. The DiameterChanged handler notifies
        /// this property, so a bound view re-reads it and triggers that correction after a diameter
        /// change.
        /// </summary>
        [XmlIgnore]
        public int BackgroundTopMeshLongitudinalWorkingRebarMinStep
        {
            get
            {
                var min = 30;
                if (BackgroundTopMeshLongitudinalWorkingRebarBarType.NominalDiameterMm > min)
                    min = (int)BackgroundTopMeshLongitudinalWorkingRebarBarType.NominalDiameterMm;
                if (BackgroundTopMeshLongitudinalWorkingRebarStep < min)
                    BackgroundTopMeshLongitudinalWorkingRebarStep = min;
                return min;
            }
        }

        /// <summary>
        /// Changes smaller than 0.1 are ignored. Going from 50 to 50.05 keeps 50 and raises
        /// nothing, which also applies when ChangeReinforcementDataByMeshCount copies indents.
        /// </summary>
        public double BackgroundTopMeshLongitudinalIndent
        {
            get => _backgroundTopMeshLongitudinalIndent;
            set
            {
                if (Math.Abs(_backgroundTopMeshLongitudinalIndent - value) < 0.1)
                    return;
                _backgroundTopMeshLongitudinalIndent = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The top transverse bar only feeds its own MinStep and the filler rod anchoring choice.
        /// Unlike the longitudinal bar, it does not affect the cover limit.
        /// </summary>
        public RebarBarTypeWrapper BackgroundTopMeshTransverseWorkingRebarBarType
        {
            get => _backgroundTopMeshTransverseWorkingRebarBarType;
            set
            {
                if (Equals(value, _backgroundTopMeshTransverseWorkingRebarBarType))
                    return;
                if (_backgroundTopMeshTransverseWorkingRebarBarType != null)
                    _backgroundTopMeshTransverseWorkingRebarBarType.DiameterChanged -=
                        BackgroundTopMeshTransverseWorkingRebarBarTypeOnDiameterChanged;
                _backgroundTopMeshTransverseWorkingRebarBarType = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(BackgroundTopMeshTransverseWorkingRebarMinStep));
                if (_backgroundTopMeshTransverseWorkingRebarBarType != null)
                    _backgroundTopMeshTransverseWorkingRebarBarType.DiameterChanged +=
                        BackgroundTopMeshTransverseWorkingRebarBarTypeOnDiameterChanged;
            }
        }

        public RebarParameters BackgroundTopMeshTransverseByRebarParameters { get; set; }
        public string BackgroundTopMeshTransverseByRebarParametersHeader => Language.GetItem("h234");

        public RebarParameters BackgroundTopMeshTransverseByAreaReinforcementParameters { get; set; }
        public string BackgroundTopMeshTransverseByAreaReinforcementParametersHeader => Language.GetItem("h233");

        /// <summary>
        /// The transverse group is shown or collapsed together with the longitudinal group, so both
        /// directions of the top mesh switch at once.
        /// </summary>
        [XmlIgnore]
        public Visibility BackgroundTopMeshTransverseByAreaReinforcementParametersVisibility =>
            BackgroundTopMeshLongitudinalByAreaReinforcementParametersVisibility;

        public int BackgroundTopMeshTransverseWorkingRebarStep
        {
            get => _backgroundTopMeshTransverseWorkingRebarStep;
            set
            {
                if (_backgroundTopMeshTransverseWorkingRebarStep == value)
                    return;
                if (value > BackgroundMeshMaxStep)
                    value = BackgroundMeshMaxStep;
                _backgroundTopMeshTransverseWorkingRebarStep = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Same rule as the top longitudinal limit. With a 12 bar the minimum stays 30, and a
        /// stored step of 20 becomes 30 when this is read.
        /// </summary>
        [XmlIgnore]
        public int BackgroundTopMeshTransverseWorkingRebarMinStep
        {
            get
            {
                var min = 30;
                if (BackgroundTopMeshTransverseWorkingRebarBarType.NominalDiameterMm > min)
                    min = (int)BackgroundTopMeshTransverseWorkingRebarBarType.NominalDiameterMm;
                if (BackgroundTopMeshTransverseWorkingRebarStep < min)
                    BackgroundTopMeshTransverseWorkingRebarStep = min;
                return min;
            }
        }

        public double BackgroundTopMeshTransverseIndent
        {
            get => _backgroundTopMeshTransverseIndent;
            set
            {
                if (Math.Abs(_backgroundTopMeshTransverseIndent - value) < 0.1)
                    return;
                _backgroundTopMeshTransverseIndent = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The edge filler rod flag, indent and anchoring are plain values. Their only coupling is
        /// the top-to-bottom copy in ChangeReinforcementDataByMeshCount and the anchoring command.
        /// </summary>
        public bool BackgroundTopMeshEdgeFillerRod
        {
            get => _backgroundTopMeshEdgeFillerRod;
            set
            {
                if (_backgroundTopMeshEdgeFillerRod == value)
                    return;
                _backgroundTopMeshEdgeFillerRod = value;
                OnPropertyChanged();
            }
        }

        public int BackgroundTopMeshEdgeFillerRodIndent
        {
            get => _backgroundTopMeshEdgeFillerRodIndent;
            set
            {
                if (_backgroundTopMeshEdgeFillerRodIndent == value)
                    return;
                _backgroundTopMeshEdgeFillerRodIndent = value;
                OnPropertyChanged();
            }
        }

        public int BackgroundTopMeshEdgeFillerRodAnchoring
        {
            get => _backgroundTopMeshEdgeFillerRodAnchoring;
            set
            {
                if (_backgroundTopMeshEdgeFillerRodAnchoring == value)
                    return;
                _backgroundTopMeshEdgeFillerRodAnchoring = value;
                OnPropertyChanged();
            }
        }

        public bool BackgroundBottomMeshSameReinforcementAsTop
        {
            get => _backgroundBottomMeshSameReinforcementAsTop;
            set
            {
                if (_backgroundBottomMeshSameReinforcementAsTop == value)
                    return;
                _backgroundBottomMeshSameReinforcementAsTop = value;
                OnPropertyChanged();
                // The flag controls whether the separate bottom settings are shown. The two bottom
                // area-reinforcement visibilities are notified as well, although their getters do
                // not read this flag.
                OnPropertyChanged(nameof(IsVisibleBottomMeshReinforcementSettings));
                OnPropertyChanged(
                    nameof(BackgroundBottomMeshLongitudinalByAreaReinforcementParametersVisibility));
                OnPropertyChanged(
                    nameof(BackgroundBottomMeshTransverseByAreaReinforcementParametersVisibility));
            }
        }

        /// <summary>
        /// The bottom mesh's own settings are shown only when it does not reuse the top mesh
        /// values.
        /// </summary>
        [XmlIgnore]
        public bool IsVisibleBottomMeshReinforcementSettings => !BackgroundBottomMeshSameReinforcementAsTop;

        /// <summary>
        /// This setter follows the same subscription swap as the top bars. The new diameter only
        /// refreshes the bottom longitudinal MinStep.
        /// </summary>
        public RebarBarTypeWrapper BackgroundBottomMeshLongitudinalWorkingRebarBarType
        {
            get => _backgroundBottomMeshLongitudinalWorkingRebarBarType;
            set
            {
                if (Equals(value, _backgroundBottomMeshLongitudinalWorkingRebarBarType))
                    return;
                if (_backgroundBottomMeshLongitudinalWorkingRebarBarType != null)
                    _backgroundBottomMeshLongitudinalWorkingRebarBarType.DiameterChanged -=
                        BackgroundBottomMeshLongitudinalWorkingRebarBarTypeOnDiameterChanged;
                _backgroundBottomMeshLongitudinalWorkingRebarBarType = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(BackgroundBottomMeshLongitudinalWorkingRebarMinStep));
                if (_backgroundBottomMeshLongitudinalWorkingRebarBarType != null)
                    _backgroundBottomMeshLongitudinalWorkingRebarBarType.DiameterChanged +=
                        BackgroundBottomMeshLongitudinalWorkingRebarBarTypeOnDiameterChanged;
            }
        }

        public RebarParameters BackgroundBottomMeshLongitudinalByRebarParameters { get; set; }
        public string BackgroundBottomMeshLongitudinalByRebarParametersHeader => Language.GetItem("h234");

        public RebarParameters BackgroundBottomMeshLongitudinalByAreaReinforcementParameters { get; set; }
        public string BackgroundBottomMeshLongitudinalByAreaReinforcementParametersHeader => Language.GetItem("h233");

        /// <summary>
        /// This group needs AreaReinforcement, ByDirectionsInMesh layering and exactly two meshes.
        /// With one mesh, only the top per-direction groups stay visible.
        /// </summary>
        public Visibility BackgroundBottomMeshLongitudinalByAreaReinforcementParametersVisibility
        {
            get
            {
                if (BackgroundReinforcementCreationType == BackgroundReinforcementCreationType.AreaReinforcement &&
                    AreaReinforcementLayering == AreaReinforcementLayering.ByDirectionsInMesh &&
                    BackgroundMeshCount == 2)
                    return Visibility.Visible;

                return Visibility.Collapsed;
            }
        }

        public int BackgroundBottomMeshLongitudinalWorkingRebarStep
        {
            get => _backgroundBottomMeshLongitudinalWorkingRebarStep;
            set
            {
                if (_backgroundBottomMeshLongitudinalWorkingRebarStep == value)
                    return;
                if (value > BackgroundMeshMaxStep)
                    value = BackgroundMeshMaxStep;
                _backgroundBottomMeshLongitudinalWorkingRebarStep = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The bottom limits start at 25 instead of 30 but otherwise work like the top ones. A 28
        /// bar gives 28, and a 12 bar leaves 25.
        /// </summary>
        [XmlIgnore]
        public int BackgroundBottomMeshLongitudinalWorkingRebarMinStep
        {
            get
            {
                var min = 25;
                if (BackgroundBottomMeshLongitudinalWorkingRebarBarType.NominalDiameterMm > min)
                    min = (int)BackgroundBottomMeshLongitudinalWorkingRebarBarType.NominalDiameterMm;
                if (BackgroundBottomMeshLongitudinalWorkingRebarStep < min)
                    BackgroundBottomMeshLongitudinalWorkingRebarStep = min;
                return min;
            }
        }

        public double BackgroundBottomMeshLongitudinalIndent
        {
            get => _backgroundBottomMeshLongitudinalIndent;
            set
            {
                if (Math.Abs(_backgroundBottomMeshLongitudinalIndent - value) < 0.1)
                    return;
                _backgroundBottomMeshLongitudinalIndent = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The bottom transverse bar is the baseline for GetBottomDiametersDifferenceFt, whereas
        /// the top side uses its longitudinal bar.
        /// </summary>
        public RebarBarTypeWrapper BackgroundBottomMeshTransverseWorkingRebarBarType
        {
            get => _backgroundBottomMeshTransverseWorkingRebarBarType;
            set
            {
                if (Equals(value, _backgroundBottomMeshTransverseWorkingRebarBarType))
                    return;
                if (_backgroundBottomMeshTransverseWorkingRebarBarType != null)
                    _backgroundBottomMeshTransverseWorkingRebarBarType.DiameterChanged -=
                        BackgroundBottomMeshTransverseWorkingRebarBarTypeOnDiameterChanged;
                _backgroundBottomMeshTransverseWorkingRebarBarType = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(BackgroundBottomMeshTransverseWorkingRebarMinStep));
                if (_backgroundBottomMeshTransverseWorkingRebarBarType != null)
                    _backgroundBottomMeshTransverseWorkingRebarBarType.DiameterChanged +=
                        BackgroundBottomMeshTransverseWorkingRebarBarTypeOnDiameterChanged;
            }
        }

        public RebarParameters BackgroundBottomMeshTransverseByRebarParameters { get; set; }
        public string BackgroundBottomMeshTransverseByRebarParametersHeader => Language.GetItem("h234");

        public RebarParameters BackgroundBottomMeshTransverseByAreaReinforcementParameters { get; set; }
        public string BackgroundBottomMeshTransverseByAreaReinforcementParametersHeader => Language.GetItem("h233");

        /// <summary>
        /// This mirrors the bottom longitudinal visibility, so both directions of the bottom mesh
        /// appear or collapse together.
        /// </summary>
        [XmlIgnore]
        public Visibility BackgroundBottomMeshTransverseByAreaReinforcementParametersVisibility =>
            BackgroundBottomMeshLongitudinalByAreaReinforcementParametersVisibility;

        public int BackgroundBottomMeshTransverseWorkingRebarStep
        {
            get => _backgroundBottomMeshTransverseWorkingRebarStep;
            set
            {
                if (_backgroundBottomMeshTransverseWorkingRebarStep == value)
                    return;
                if (value > BackgroundMeshMaxStep)
                    value = BackgroundMeshMaxStep;
                _backgroundBottomMeshTransverseWorkingRebarStep = value;
                OnPropertyChanged();
            }
        }

        [XmlIgnore]
        public int BackgroundBottomMeshTransverseWorkingRebarMinStep
        {
            get
            {
                var min = 25;
                if (BackgroundBottomMeshTransverseWorkingRebarBarType.NominalDiameterMm > min)
                    min = (int)BackgroundBottomMeshTransverseWorkingRebarBarType.NominalDiameterMm;
                if (BackgroundBottomMeshTransverseWorkingRebarStep < min)
                    BackgroundBottomMeshTransverseWorkingRebarStep = min;
                return min;
            }
        }

        public double BackgroundBottomMeshTransverseIndent
        {
            get => _backgroundBottomMeshTransverseIndent;
            set
            {
                if (Math.Abs(_backgroundBottomMeshTransverseIndent - value) < 0.1)
                    return;
                _backgroundBottomMeshTransverseIndent = value;
                OnPropertyChanged();
            }
        }

        public bool BackgroundBottomMeshEdgeFillerRod
        {
            get => _backgroundBottomMeshEdgeFillerRod;
            set
            {
                if (_backgroundBottomMeshEdgeFillerRod == value)
                    return;
                _backgroundBottomMeshEdgeFillerRod = value;
                OnPropertyChanged();
            }
        }

        public int BackgroundBottomMeshEdgeFillerRodIndent
        {
            get => _backgroundBottomMeshEdgeFillerRodIndent;
            set
            {
                if (_backgroundBottomMeshEdgeFillerRodIndent == value)
                    return;
                _backgroundBottomMeshEdgeFillerRodIndent = value;
                OnPropertyChanged();
            }
        }

        public int BackgroundBottomMeshEdgeFillerRodAnchoring
        {
            get => _backgroundBottomMeshEdgeFillerRodAnchoring;
            set
            {
                if (_backgroundBottomMeshEdgeFillerRodAnchoring == value)
                    return;
                _backgroundBottomMeshEdgeFillerRodAnchoring = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Raised by the current top longitudinal wrapper when its diameter changes. It only
        /// notifies MinStep, and that getter does the actual step correction when the view reads
        /// it.
        /// </summary>
        private void BackgroundTopMeshLongitudinalWorkingRebarBarTypeOnDiameterChanged(object sender, double e)
        {
            OnPropertyChanged(nameof(BackgroundTopMeshLongitudinalWorkingRebarMinStep));
        }

        private void BackgroundTopMeshTransverseWorkingRebarBarTypeOnDiameterChanged(object sender, double e)
        {
            OnPropertyChanged(nameof(BackgroundTopMeshTransverseWorkingRebarMinStep));
        }

        /// <summary>
        /// The bottom handlers work the same way. They are attached only while the corresponding
        /// wrapper is the current value of its property.
        /// </summary>
        private void BackgroundBottomMeshLongitudinalWorkingRebarBarTypeOnDiameterChanged(object sender, double e)
        {
            OnPropertyChanged(nameof(BackgroundBottomMeshLongitudinalWorkingRebarMinStep));
        }

        private void BackgroundBottomMeshTransverseWorkingRebarBarTypeOnDiameterChanged(object sender, double e)
        {
            OnPropertyChanged(nameof(BackgroundBottomMeshTransverseWorkingRebarMinStep));
        }

        #endregion

        #region Longitudinal U-shaped rebars on ends

        public bool LongitudinalCreateUShapedOnEnds
        {
            get => _longitudinalCreateUShapedOnEnds;
            set
            {
                if (_longitudinalCreateUShapedOnEnds == value)
                    return;
                _longitudinalCreateUShapedOnEnds = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Changing the U-shaped bar notifies the command property so bindings fetch a fresh
        /// command. The command reads the current bar type when it runs in any case.
        /// </summary>
        public RebarBarTypeWrapper LongitudinalUShapedOnEndsRebarBarType
        {
            get => _longitudinalUShapedOnEndsRebarBarType;
            set
            {
                if (Equals(value, _longitudinalUShapedOnEndsRebarBarType))
                    return;
                _longitudinalUShapedOnEndsRebarBarType = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(LongitudinalCalculateUShapedOnEndsAnchoring));
            }
        }

        public RebarParameters LongitudinalUShapedOnEndsParameters { get; set; }

        /// <summary>
        /// The length is set by the user or by the anchoring command below, and
        /// ChangeReinforcementDataByMeshCount copies it to the transverse side when the repeat flag
        /// is on.
        /// </summary>
        public int LongitudinalUShapedOnEndsRebarLength
        {
            get => _longitudinalUShapedOnEndsRebarLength;
            set
            {
                if (_longitudinalUShapedOnEndsRebarLength == value)
                    return;
                _longitudinalUShapedOnEndsRebarLength = value;
                OnPropertyChanged();
            }
        }

        public UShapedRebarsOnSlabEndsStepBy LongitudinalUShapedRebarsOnSlabEndsStepBy
        {
            get => _longitudinalUShapedRebarsOnSlabEndsStepBy;
            set
            {
                if (_longitudinalUShapedRebarsOnSlabEndsStepBy == value)
                    return;
                _longitudinalUShapedRebarsOnSlabEndsStepBy = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A new RelayCommand is created on every read. When run, it asks
        /// Command.GetAnchoringWithChangeTopMost for an anchoring length for the current U-shaped
        /// bar. NaN leaves the length unchanged, and any other value is truncated to int, so 512.7
        /// gives 512.
        /// </summary>
        public ICommand LongitudinalCalculateUShapedOnEndsAnchoring => new RelayCommand(() =>
        {
            try
            {
                var a = Command.GetAnchoringWithChangeTopMost(true, false, LongitudinalUShapedOnEndsRebarBarType);
                if (!double.IsNaN(a))
                    LongitudinalUShapedOnEndsRebarLength = (int)a;
            }
            catch (Exception exception)
            {
                // An exception leaves the length as it was and is reported through
                // ExceptionBox.Show instead of propagating to the view.
                ExceptionBox.Show(exception);
            }
        });

        public bool LongitudinalUShapedCreateEachDetailWithSeparateRebar
        {
            get => _longitudinalUShapedCreateEachDetailWithSeparateRebar;
            set
            {
                if (_longitudinalUShapedCreateEachDetailWithSeparateRebar == value)
                    return;
                _longitudinalUShapedCreateEachDetailWithSeparateRebar = value;
                OnPropertyChanged();
            }
        }

        public UShapedOnEndsStepMultiplicity LongitudinalUShapedOnEndsStepMultiplicity
        {
            get => _longitudinalUShapedOnEndsStepMultiplicity;
            set
            {
                if (_longitudinalUShapedOnEndsStepMultiplicity == value)
                    return;
                _longitudinalUShapedOnEndsStepMultiplicity = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// This flag works together with LongitudinalUShapedMinLength. Both are only stored here
        /// and copied to the transverse side, and nothing in this class reads them for
        /// calculations.
        /// </summary>
        public bool LongitudinalNotCreateUShapedWithShorterLength
        {
            get => _longitudinalNotCreateUShapedWithShorterLength;
            set
            {
                if (_longitudinalNotCreateUShapedWithShorterLength == value)
                    return;
                _longitudinalNotCreateUShapedWithShorterLength = value;
                OnPropertyChanged();
            }
        }

        public int LongitudinalUShapedMinLength
        {
            get => _longitudinalUShapedMinLength;
            set
            {
                if (_longitudinalUShapedMinLength == value)
                    return;
                _longitudinalUShapedMinLength = value;
                OnPropertyChanged();
            }
        }

        public bool LongitudinalUShapedCutBySlabSolid
        {
            get => _longitudinalUShapedCutBySlabSolid;
            set
            {
                if (_longitudinalUShapedCutBySlabSolid == value)
                    return;
                _longitudinalUShapedCutBySlabSolid = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Transverse U-shaped rebars on ends

        /// <summary>
        /// Turning repeat on hides the transverse settings, and ChangeReinforcementDataByMeshCount
        /// later overwrites them from the longitudinal ones.
        /// </summary>
        public bool RepeatLongitudinalSettingsForTransverseUShapedOnEndsSettings
        {
            get => _repeatLongitudinalSettingsForTransverseUShapedOnEndsSettings;
            set
            {
                if (_repeatLongitudinalSettingsForTransverseUShapedOnEndsSettings == value)
                    return;
                _repeatLongitudinalSettingsForTransverseUShapedOnEndsSettings = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsVisibleTransverseUShapedOnEndsSettings));
            }
        }

        public bool TransverseCreateUShapedOnEnds
        {
            get => _transverseCreateUShapedOnEnds;
            set
            {
                if (_transverseCreateUShapedOnEnds == value)
                    return;
                _transverseCreateUShapedOnEnds = value;
                OnPropertyChanged();
                // Creating transverse U-shaped bars also affects whether their separate settings
                // are visible, so that flag is refreshed as well.
                OnPropertyChanged(nameof(IsVisibleTransverseUShapedOnEndsSettings));
            }
        }

        /// <summary>
        /// Separate transverse settings are shown only when transverse bars are created and the
        /// longitudinal settings are not repeated.
        /// </summary>
        [XmlIgnore]
        public bool IsVisibleTransverseUShapedOnEndsSettings =>
            TransverseCreateUShapedOnEnds && !RepeatLongitudinalSettingsForTransverseUShapedOnEndsSettings;

        public RebarBarTypeWrapper TransverseUShapedOnEndsRebarBarType
        {
            get => _transverseUShapedOnEndsRebarBarType;
            set
            {
                if (Equals(value, _transverseUShapedOnEndsRebarBarType))
                    return;
                _transverseUShapedOnEndsRebarBarType = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(TransverseCalculateUShapedOnEndsAnchoring));
            }
        }

        public RebarParameters TransverseUShapedOnEndsParameters { get; set; }

        public int TransverseUShapedOnEndsRebarLength
        {
            get => _transverseUShapedOnEndsRebarLength;
            set
            {
                if (_transverseUShapedOnEndsRebarLength == value)
                    return;
                _transverseUShapedOnEndsRebarLength = value;
                OnPropertyChanged();
            }
        }

        public UShapedRebarsOnSlabEndsStepBy TransverseUShapedRebarsOnSlabEndsStepBy
        {
            get => _transverseUShapedRebarsOnSlabEndsStepBy;
            set
            {
                if (_transverseUShapedRebarsOnSlabEndsStepBy == value)
                    return;
                _transverseUShapedRebarsOnSlabEndsStepBy = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Works the same as the longitudinal command but writes TransverseUShapedOnEndsRebarLength
        /// from the transverse bar type.
        /// </summary>
        public ICommand TransverseCalculateUShapedOnEndsAnchoring => new RelayCommand(() =>
        {
            try
            {
                var a = Command.GetAnchoringWithChangeTopMost(true, false, TransverseUShapedOnEndsRebarBarType);
                if (!double.IsNaN(a))
                    TransverseUShapedOnEndsRebarLength = (int)a;
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
            }
        });

        public bool TransverseUShapedCreateEachDetailWithSeparateRebar
        {
            get => _transverseUShapedCreateEachDetailWithSeparateRebar;
            set
            {
                if (_transverseUShapedCreateEachDetailWithSeparateRebar == value)
                    return;
                _transverseUShapedCreateEachDetailWithSeparateRebar = value;
                OnPropertyChanged();
            }
        }

        public UShapedOnEndsStepMultiplicity TransverseUShapedOnEndsStepMultiplicity
        {
            get => _transverseUShapedOnEndsStepMultiplicity;
            set
            {
                if (_transverseUShapedOnEndsStepMultiplicity == value)
                    return;
                _transverseUShapedOnEndsStepMultiplicity = value;
                OnPropertyChanged();
            }
        }

        public bool TransverseNotCreateUShapedWithShorterLength
        {
            get => _transverseNotCreateUShapedWithShorterLength;
            set
            {
                if (_transverseNotCreateUShapedWithShorterLength == value)
                    return;
                _transverseNotCreateUShapedWithShorterLength = value;
                OnPropertyChanged();
            }
        }

        public int TransverseUShapedMinLength
        {
            get => _transverseUShapedMinLength;
            set
            {
                if (_transverseUShapedMinLength == value)
                    return;
                _transverseUShapedMinLength = value;
                OnPropertyChanged();
            }
        }

        public bool TransverseUShapedCutBySlabSolid
        {
            get => _transverseUShapedCutBySlabSolid;
            set
            {
                if (_transverseUShapedCutBySlabSolid == value)
                    return;
                _transverseUShapedCutBySlabSolid = value;
                OnPropertyChanged();
            }
        }

        #endregion

        /// <summary>
        /// The view passes a string tag as the command parameter, and CalculateAnchoring(string)
        /// uses it to choose which filler rod anchoring to fill. A new command is created on each
        /// read.
        /// </summary>
        public ICommand CalculateAnchoringCommand => new RelayCommand<string>(CalculateAnchoring);

        /// <summary>
        /// Заполняет значениями из переданного экземпляра 
        /// </summary>
        /// <param name="rd">Экземпляр данных, из которого будут браться копируемые значения</param>
        /// <param name="advancedFloor">Конструкция дополнительного армирования</param>
        public void SetFrom(SlabReinforcementData rd, AdvancedFloor advancedFloor)
        {
            // Copies values through the one-argument SetFrom, then stores the floor. The stored
            // floor changes what TopSlabRebarCoverMaxValue, BackgroundMeshMaxStep and the
            // diameter-difference methods compute, but these lines raise no notification. Cached
            // differences from earlier calls stay until
            // ClearBackgroundTopAndBottomCoverCachedValue runs.
            SetFrom(rd);
            _advancedFloor = advancedFloor;
        }

        /// <summary>
        /// Настройка параметров для случаев, когда создается или не создавется вторая сетка фоновой арматуры
        /// </summary>
        public void ChangeReinforcementDataByMeshCount()
        {
            // With one mesh, ByDirections layering is switched to ByDirectionsInMesh, and any
            // other layering is kept. The layering setter then refreshes all visibilities.
            if (BackgroundMeshCount == 1)
            {
                if (AreaReinforcementLayering == AreaReinforcementLayering.ByDirections)
                    AreaReinforcementLayering = AreaReinforcementLayering.ByDirectionsInMesh;
            }
            else if (BackgroundMeshCount == 2)
            {
                // When the bottom mesh reuses the top settings, every bottom value is overwritten
                // here from the top mesh. Edits made to the bottom settings earlier are lost.
                if (BackgroundBottomMeshSameReinforcementAsTop)
                {
                    // The bar types are assigned as Clone() results through the setters, so the
                    // DiameterChanged subscriptions move to the newly assigned bottom wrappers.
                    BackgroundBottomMeshLongitudinalWorkingRebarBarType =
                        BackgroundTopMeshLongitudinalWorkingRebarBarType.Clone();
                    BackgroundBottomMeshTransverseWorkingRebarBarType =
                        BackgroundTopMeshTransverseWorkingRebarBarType.Clone();
                    // Steps go through the bottom setters and are clamped to the current
                    // BackgroundMeshMaxStep. Indents go through the 0.1 tolerance, so a difference
                    // smaller than that is not copied.
                    BackgroundBottomMeshLongitudinalWorkingRebarStep = BackgroundTopMeshLongitudinalWorkingRebarStep;
                    BackgroundBottomMeshTransverseWorkingRebarStep = BackgroundTopMeshTransverseWorkingRebarStep;
                    BackgroundBottomMeshLongitudinalIndent = BackgroundTopMeshLongitudinalIndent;
                    BackgroundBottomMeshTransverseIndent = BackgroundTopMeshTransverseIndent;
                    BackgroundBottomMeshEdgeFillerRod = BackgroundTopMeshEdgeFillerRod;
                    BackgroundBottomMeshEdgeFillerRodIndent = BackgroundTopMeshEdgeFillerRodIndent;
                    BackgroundBottomMeshEdgeFillerRodAnchoring = BackgroundTopMeshEdgeFillerRodAnchoring;
                }

                // This is the same combination that shows the orientation warning. Forcing
                // Mirrored here makes IsVisibleMessageAboutWrongBottomMeshOrientation false.
                if (BackgroundReinforcementCreationType == BackgroundReinforcementCreationType.AreaReinforcement &&
                    AreaReinforcementLayering == AreaReinforcementLayering.AllBackground)
                {
                    BottomMeshOrientation = BottomMeshOrientation.Mirrored;
                }
            }

            // This copy runs for any mesh count. The bar type and the parameter group are assigned
            // as Clone() results, and the other values are copied through their setters.
            if (RepeatLongitudinalSettingsForTransverseUShapedOnEndsSettings)
            {
                TransverseUShapedOnEndsRebarBarType = LongitudinalUShapedOnEndsRebarBarType.Clone();
                TransverseUShapedOnEndsRebarLength = LongitudinalUShapedOnEndsRebarLength;
                TransverseUShapedRebarsOnSlabEndsStepBy = LongitudinalUShapedRebarsOnSlabEndsStepBy;
                TransverseUShapedCreateEachDetailWithSeparateRebar = LongitudinalUShapedCreateEachDetailWithSeparateRebar;
                TransverseUShapedOnEndsStepMultiplicity = LongitudinalUShapedOnEndsStepMultiplicity;
                TransverseUShapedOnEndsParameters = LongitudinalUShapedOnEndsParameters.Clone();
                TransverseNotCreateUShapedWithShorterLength = LongitudinalNotCreateUShapedWithShorterLength;
                TransverseUShapedMinLength = LongitudinalUShapedMinLength;
                TransverseUShapedCutBySlabSolid = LongitudinalUShapedCutBySlabSolid;
            }
        }

        /// <summary>
        /// Очищает закешированные значения дополнительного защитного слоя для сеток перекрытия
        /// </summary>
        public void ClearBackgroundTopAndBottomCoverCachedValue()
        {
            // Setting both caches to null makes the next GetTopDiametersDifferenceFt or
            // GetBottomDiametersDifferenceFt call recompute from the current meshes, bars, global
            // settings and openings. Without this reset, the first computed value keeps being
            // returned.
            _topDiametersDifference = null;
            _bottomDiameterDifference = null;
        }

        public double GetTopCoverForBackgroundReinforcementFt()
        {
            // This is the cover the background meshes are placed with. With the direct flag off, a
            // difference is added: if the largest bar collected for the top is 4 mm thicker than
            // the top longitudinal working bar, a 20 mm cover gives 24 mm, expressed in feet.
            var cover = TopSlabRebarCover.MmToFt();
            if (ApplyTopAndBottomRebarCoverDirectlyToBackgroundMeshes)
                return cover;

            cover += GetTopDiametersDifferenceFt();
            return cover;
        }

        /// <summary>
        /// This is the reverse view, the cover the slab really gets. With the direct flag on, the
        /// difference is subtracted, so 20 mm becomes 16 mm. With it off, the entered 20 mm is
        /// returned. The two readings always differ by exactly the difference.
        /// </summary>
        public double GetRealTopRebarCoverForSlabFt()
        {
            var realCover = TopSlabRebarCover.MmToFt();
            if (!ApplyTopAndBottomRebarCoverDirectlyToBackgroundMeshes)
                return realCover;
            return realCover - GetTopDiametersDifferenceFt();
        }

        /// <summary>
        /// Расчетная разница диаметров в верхней сетке, относительно рабочего стержня
        /// </summary>
        public double GetTopDiametersDifferenceFt()
        {
            // The first result is cached and reused, so later changes to bars, openings or mesh
            // count are ignored until the cache is cleared.
            if (_topDiametersDifference.HasValue)
                return _topDiametersDifference.Value;

            // The cache is stored as 0 before collecting, so the result is 0 unless a larger
            // diameter is found. With a mesh count other than 2, nothing is collected at all.
            _topDiametersDifference = 0;

            var diameters = new List<double>();
            if (BackgroundMeshCount == 2)
            {
                // U-shaped end bars count only when both the local flag and the global
                // Settings.Instance.CreateEndsReinforcement are on.
                if (LongitudinalCreateUShapedOnEnds && Settings.Instance.CreateEndsReinforcement)
                    diameters.Add(LongitudinalUShapedOnEndsRebarBarType.ModelDiameterFt);

                // Openings count only when the floor has an Openings list and the global
                // CreateFramingHoles setting is on. Within them, only openings that are valid for
                // reinforcement and selected count, and each one adds only the longitudinal-side
                // bar kinds it actually creates.
                if (_advancedFloor?.Openings != null && Settings.Instance.CreateFramingHoles)
                {
                    foreach (var framingHole in _advancedFloor.Openings
                                 .Where(o => o.IsValidForCreateReinforcement && o.Selected))
                    {
                        if (framingHole.ReinforcementData.CreateLongitudinalRebars)
                            diameters.Add(framingHole.ReinforcementData.LongitudinalRebarBarType.ModelDiameterFt);
                        if (framingHole.ReinforcementData.CreateLongUShapedRebars)
                            diameters.Add(framingHole.ReinforcementData.LongUShapedRebarBarType.ModelDiameterFt);
                        if (framingHole.ReinforcementData.CreateLongTiedStirrups)
                            diameters.Add(framingHole.ReinforcementData.LongTiedStirrupsRebarBarType.ModelDiameterFt);
                    }
                }
            }

            // An empty list gives a maximum of 0, which can never exceed the working bar, so the
            // cached 0 stays.
            var maxDiameter = diameters.Any() ? diameters.Max() : 0d;

            // Only a thicker bar raises the cover. For example, collected model diameters of 16
            // and 20 against a working 12 give 20 − 12 = 8 in feet units, while a maximum of 12 or
            // less keeps 0.
            if (maxDiameter > BackgroundTopMeshLongitudinalWorkingRebarBarType.ModelDiameterFt)
                _topDiametersDifference = maxDiameter - BackgroundTopMeshLongitudinalWorkingRebarBarType.ModelDiameterFt;

            return _topDiametersDifference.Value;
        }

        public double GetBottomCoverForBackgroundReinforcementFt()
        {
            // This mirrors the top cover method but uses BottomSlabRebarCover and the bottom
            // difference.
            var cover = BottomSlabRebarCover.MmToFt();
            if (ApplyTopAndBottomRebarCoverDirectlyToBackgroundMeshes)
                return cover;

            cover += GetBottomDiametersDifferenceFt();
            return cover;
        }

        public double GetRealBottomRebarCoverForSlabFt()
        {
            // The bottom real cover follows the same rule as the top one: the difference is
            // subtracted only when covers are applied directly to the meshes.
            var realCover = BottomSlabRebarCover.MmToFt();
            if (!ApplyTopAndBottomRebarCoverDirectlyToBackgroundMeshes)
                return realCover;
            return realCover - GetBottomDiametersDifferenceFt();
        }

        /// <summary>
        /// Расчетная разница диаметров в нижней сетке, относительно рабочего стержня
        /// </summary>
        public double GetBottomDiametersDifferenceFt()
        {
            // Cached like the top value and reset by the same clear method.
            if (_bottomDiameterDifference.HasValue)
                return _bottomDiameterDifference.Value;

            _bottomDiameterDifference = 0;

            var diameters = new List<double>();
            if (BackgroundMeshCount == 2)
            {
                // U-shaped end bars are collected for the bottom under the same conditions as for
                // the top.
                if (LongitudinalCreateUShapedOnEnds && Settings.Instance.CreateEndsReinforcement)
                    diameters.Add(LongitudinalUShapedOnEndsRebarBarType.ModelDiameterFt);

                if (_advancedFloor?.Openings != null && Settings.Instance.CreateFramingHoles)
                {
                    // Which bar kinds of an opening count depends on the layout. Area
                    // reinforcement with AllBackground uses the longitudinal-side bars, the same
                    // as the top. Every other combination uses the transverse-side bars, including
                    // stirrups gated by CanCreateTransTiedStirrups.
                    if (BackgroundReinforcementCreationType == BackgroundReinforcementCreationType.AreaReinforcement &&
                        AreaReinforcementLayering == AreaReinforcementLayering.AllBackground)
                    {
                        foreach (var framingHole in _advancedFloor.Openings
                                     .Where(o => o.IsValidForCreateReinforcement && o.Selected))
                        {
                            if (framingHole.ReinforcementData.CreateLongitudinalRebars)
                                diameters.Add(framingHole.ReinforcementData.LongitudinalRebarBarType
                                    .ModelDiameterFt);
                            if (framingHole.ReinforcementData.CreateLongUShapedRebars)
                                diameters.Add(framingHole.ReinforcementData.LongUShapedRebarBarType
                                    .ModelDiameterFt);
                            if (framingHole.ReinforcementData.CreateLongTiedStirrups)
                                diameters.Add(framingHole.ReinforcementData.LongTiedStirrupsRebarBarType
                                    .ModelDiameterFt);
                        }
                    }
                    else
                    {
                        foreach (var framingHole in _advancedFloor.Openings
                                     .Where(o => o.IsValidForCreateReinforcement && o.Selected))
                        {
                            if (framingHole.ReinforcementData.CreateTransverseRebars)
                                diameters.Add(framingHole.ReinforcementData.TransverseRebarBarType.ModelDiameterFt);
                            if (framingHole.ReinforcementData.CreateTransUShapedRebars)
                                diameters.Add(framingHole.ReinforcementData.TransUShapedRebarBarType.ModelDiameterFt);
                            if (framingHole.ReinforcementData.CanCreateTransTiedStirrups)
                                diameters.Add(framingHole.ReinforcementData.TransTiedStirrupsRebarBarType.ModelDiameterFt);
                        }
                    }
                }
            }

            // The bottom comparison uses the bottom transverse working bar. Collected 16 against a
            // transverse 10 gives 6, and against a transverse 16 it gives 0.
            var maxDiameter = diameters.Any() ? diameters.Max() : 0d;
            if (maxDiameter > BackgroundBottomMeshTransverseWorkingRebarBarType.ModelDiameterFt)
                _bottomDiameterDifference = maxDiameter - BackgroundBottomMeshTransverseWorkingRebarBarType.ModelDiameterFt;

            return _bottomDiameterDifference.Value;
        }

        /// <summary>
        /// The save name is taken from the language resources under key "h76".
        /// </summary>
        public override string GetSaveName() => Language.GetItem("h76");

        /// <summary>
        /// The tag picks which mesh's filler rod anchoring is recalculated. Tags other than the two
        /// handled ones do nothing.
        /// </summary>
        private void CalculateAnchoring(string tag)
        {
            try
            {
                switch (tag)
                {
                    case "TopFillerRodAnchoring":
                        // The larger nominal diameter of the two top working bars is used, and a
                        // tie goes to the transverse bar. For example, longitudinal 12 with
                        // transverse 16 uses transverse, 16 with 12 uses longitudinal, and 12 with
                        // 12 uses transverse.
                        var topRebarType = BackgroundTopMeshLongitudinalWorkingRebarBarType
                            .NominalDiameterMm <= BackgroundTopMeshTransverseWorkingRebarBarType.NominalDiameterMm
                            ? BackgroundTopMeshTransverseWorkingRebarBarType
                            : BackgroundTopMeshLongitudinalWorkingRebarBarType;
                        var topAnchoring = CalculateAnchoring(topRebarType);
                        // NaN leaves the anchoring unchanged, and other results are truncated to
                        // int before being stored.
                        if (!double.IsNaN(topAnchoring))
                            BackgroundTopMeshEdgeFillerRodAnchoring = (int)topAnchoring;
                        break;
                    case "BottomFillerRodAnchoring":
                        // The bottom mesh uses the same selection rule, applied to the two bottom
                        // working bars.
                        var bottomRebarType = BackgroundBottomMeshLongitudinalWorkingRebarBarType
                            .NominalDiameterMm <= BackgroundBottomMeshTransverseWorkingRebarBarType.NominalDiameterMm
                            ? BackgroundBottomMeshTransverseWorkingRebarBarType
                            : BackgroundBottomMeshLongitudinalWorkingRebarBarType;
                        var bottomAnchoring = CalculateAnchoring(bottomRebarType);
                        if (!double.IsNaN(bottomAnchoring))
                            BackgroundBottomMeshEdgeFillerRodAnchoring = (int)bottomAnchoring;
                        break;
                }
            }
            catch (Exception exception)
            {
                // Failures are shown with ExceptionBox.ShowInExceptionBox and leave both
                // anchorings unchanged.
                ExceptionBox.ShowInExceptionBox(exception);
            }
        }

        /// <summary>
        /// A static helper with the same arguments the U-shaped commands pass to
        /// Command.GetAnchoringWithChangeTopMost. Being internal, it can also be called from
        /// elsewhere in the assembly.
        /// </summary>
        internal static double CalculateAnchoring(RebarBarTypeWrapper rebarBarTypeWrapper)
        {
            return Command.GetAnchoringWithChangeTopMost(true, false, rebarBarTypeWrapper);
        }
    }
}
