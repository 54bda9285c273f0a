/*
 * Holds the settings for reinforcing a monolithic column in advanced mode and serves as the WPF
 * view model over them. Most setters store a value only when it differs from the current one. They
 * then raise PropertyChanged for the property itself and for the computed description, visibility
 * and warning properties that read it, and some also adjust a linked setting. Assigning
 * ColumnGeometry chooses a rectangular or circular working-bar layout and creates a
 * transverse-shape layout bound to this object; the working-bar layout reports back through its
 * PropertyChanged and Recalculated events, which refresh the reinforcement percentage and the
 * transverse definition lists. SetFrom restores a saved configuration in a fixed order: plain
 * properties, geometry, working-bar positions, then transverse shapes matched against the restored
 * bars. The anchoring commands ask Command.GetAnchoringWithChangeTopMost for a length and write
 * it, sometimes doubled, into the matching lap property.
 */
namespace elmeVio.Models.ReinforcementAdvancedData
{
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using System.Xml.Serialization;
    using Application;
    using Enums;
    using ModPlusAPI;
    using ModPlusAPI.Mvvm;
    using ModPlusAPI.Windows;
    using ModPlusStyle.Controls;
    using Reinforcement.Common.Enums;
    using Reinforcement.Common.Models;
    using Reinforcement.Common.Models.ReinforcementAdvancedData;
    using Reinforcement.Common.Models.SaveDataObjects;
    using Reinforcement.Common.Models.TransverseShapes;
    using Reinforcement.Common.Models.WorkRebarsPosition;
    using Reinforcement.Common.Utils;
    using TransverseShapes;
    using Views.Windows;
    using WorkRebarsPosition;

    /// <summary>
    /// Данные для расчета Монолитной железобетонной колонны (с расширенным конфигурированием)
    /// </summary>
    public class ColumnReinforcementData : BaseBeamColumnReinforcementData
    {
        /// <summary>
        /// Starts as SetToZero; like most fields here it is changed only through its property,
        /// which raises PropertyChanged only when a different value arrives.
        /// </summary>
        private Reinforcement.Common.Enums.CoverBehavior _coverBehavior = Reinforcement.Common.Enums.CoverBehavior.SetToZero;
        private RebarBarTypeWrapper _workingRebarBarType;
        /// <summary>
        /// Working-bar cover, default 20. WrongWorkingRebarCoverMessageVisibility compares it with
        /// the bar's nominal diameter, and WorkingRebarCenterBind adds half the model diameter to
        /// it.
        /// </summary>
        private double _workingRebarCover = 20;
        private BaseWorkRebarsPosition _workRebarsPosition;
        private bool _workingRebarCombineToSets = true;
        /// <summary>
        /// Last computed ratio of summed bar area to column cross-section area, in percent; it
        /// becomes NaN when any bar diameter is missing from the reinforcement tables.
        /// </summary>
        private double _reinforcementPercentage;

        // Стыки рабочей арматуры со сменой диаметра
        private WorkRebarsJointsMiddleSmallDifference _jointsMiddleSmallDifference = WorkRebarsJointsMiddleSmallDifference.Bottle;
        /// <summary>
        /// Couplers and bending the lower part exclude each other: setting either flag to true
        /// clears the other through its setter, so after any setter call at most one of the two is
        /// true.
        /// </summary>
        private bool _jointsMiddleSmallDifferenceUseCouplers;
        private bool _jointsMiddleSmallDifferenceBendLowerPartOfWorkRebars;
        private BottleBendDirectionType _jointsMiddleSmallDifferenceBottleBendDirectionType = BottleBendDirectionType.TypeA;
        private int _jointsMiddleSmallDifferenceEndsCover = 20;
        private int _jointsMiddleSmallDifferenceStraightAnchoring = 1000; // lv = 40d
        private int _jointsMiddleSmallDifferenceBottleAnchoring = 1000; // l1v = 40d
        private int _jointsMiddleSmallDifferenceBendLowerPartOfWorkRebarsOffset = 50;
        private int _jointsMiddleSmallDifferenceBendLowerPartOfWorkRebarsLength = 200;

        // Стыки нижней арматуры с арматурой более высокого диаметра
        private WorkRebarsJointsMiddleLargeDifference _jointsMiddleLargeDifference = WorkRebarsJointsMiddleLargeDifference.AdditionalRods;
        private int _jointsMiddleLargeDifferenceEndsCover = 20;
        private int _jointsMiddleLargeDifferenceStraightAnchoring = 1000; // lv = 40d
        /// <summary>
        /// Bar type for the extra rods at large diameter changes; the constructor replaces it with
        /// a default wrapper that enables only the straight shape.
        /// </summary>
        private RebarBarTypeWrapper _jointsMiddleLargeDifferenceAdditionalRebarBarType;
        private int _jointsMiddleLargeDifferenceAdditionalAnchoring = 500; // lv = 20d
        private int _jointsMiddleLargeDifferenceAdditionalOverlyingAnchoring = 1000; // lv = 40d

        // Стыки вверху
        private WorkRebarsJointsTop _jointsTop = WorkRebarsJointsTop.None;
        private int _jointsTopEndsCover = 20;
        private int _jointsTopStraightAnchoring = 1000; // lv = 40d
        private bool _jointsTopStraightIgnoreUpperFloor;
        private int _jointsTopBendInFloorAnchoring = 500; // lv = 25d
        /// <summary>
        /// Chooses what a BendsInPlate top joint does when no floor is found. Together with
        /// _jointsTop it decides which top-joint inputs the visibility properties show.
        /// </summary>
        private BendInFloorTopJointsNoFloorAction _jointsTopNoFloorAction = BendInFloorTopJointsNoFloorAction.CreateNoneJoints;
        private int _jointsTopFloorThickness = 300;
        /// <summary>
        /// The two floor binding flags both start true. Their setters keep at least one of them
        /// true, because clearing either one sets the other.
        /// </summary>
        private bool _jointsBindToFloorTop = true;
        private int _jointsTopBendInFloorTopOffset = 50;
        private bool _jointsBindToFloorBottom = true;
        private int _jointsTopBendInFloorBottomOffset = 50;

        // Стык с фундаментом или отделкой пола
        private bool _needPlateJoints;
        private bool _plateJointsOnlyFromStructuralFoundation = true;
        /// <summary>
        /// Default TypeE is also the value that PlateJointsType forces for circular columns when
        /// another type is requested, so a new object already satisfies that rule.
        /// </summary>
        private PlateJointsType _plateJointsType = PlateJointsType.TypeE;
        private RebarBarTypeWrapper _plateJointsRebarBarType;
        private int _plateJointsFromPlateBottomOffset = 50;
        private int _plateJointsFirstAnchoring = 500; // lv = 20d
        private int _plateJointsSecondAnchoring = 500;
        private int _plateJointsInPlateAnchoring = 500;

        // Поперечная армировка
        private int _transverseLayoutMainStep = 250;
        private bool _transverseLayoutConsiderIndentFromColumnBottom;
        private int _transverseLayoutIndentFromColumnBottom = 150;
        private bool _transverseLayoutConsiderIndentFromColumnTop = true;
        private int _transverseLayoutIndentFromColumnTop = 50;
        private bool _transverseLayoutTopZoneThickening;
        private int _transverseLayoutThickeningStep = 150;
        private int _transverseLayoutTopZoneThickeningMm = 1000;
        /// <summary>
        /// Top-zone thickening length can be given in millimetres or as the numerator/denominator
        /// pair below; the defaults select the fraction form, 1/3.
        /// </summary>
        private bool _transverseLayoutTopZoneThickeningSetInMm;
        private bool _transverseLayoutTopZoneThickeningSetInFraction = true;
        private int _transverseLayoutTopZoneThickeningFractionNumerator = 1;
        private int _transverseLayoutTopZoneThickeningFractionDenominator = 3;
        private bool _transverseLayoutBottomZoneThickening = true;
        /// <summary>
        /// NaN marks that no separate bottom-zone step has been set; the property getter then
        /// returns _transverseLayoutThickeningStep, which is 150 by default.
        /// </summary>
        private double _transverseLayoutBottomThickeningStep = double.NaN;
        private int _transverseLayoutBottomZoneThickeningMm = 1000;
        /// <summary>
        /// Bottom-zone thickening is on by default, given as the fraction 1/3 and refined by
        /// joints, while the top zone starts with thickening off.
        /// </summary>
        private bool _transverseLayoutBottomZoneThickeningSetInFraction = true;
        private bool _transverseLayoutBottomZoneThickeningSetInMm;
        private int _transverseLayoutBottomZoneThickeningFractionNumerator = 1;
        private int _transverseLayoutBottomZoneThickeningFractionDenominator = 3;
        private bool _transverseLayoutBottomZoneThickeningSetByJoints = true;

        // Поперечные стержни
        private TransverseShapesPosition _transverseShapesPosition;
        private TransverseShapeHookType _transverseShapeDefaultHookType = TransverseShapeHookType.InSketch;
        private AdvancedColumnGeometry _columnGeometry;
        private TransverseShapesPositionSdo _transverseShapesPositionSdo;
        private BaseWorkRebarsPositionSdo _baseWorkRebarsPositionSdo;
        private ColumnProfileType _columnProfileType;
        /// <summary>
        /// Current choices in the three definition lists; FillTransverseShapeDefinitions resets
        /// each to the first entry of its list, or null for an empty list.
        /// </summary>
        private TransverseShapeDefinition _selectedHorizontalTransverseShapeDefinition;
        private TransverseShapeDefinition _selectedVerticalTransverseShapeDefinition;
        private TransverseShapeDefinition _selectedCircleTransverseShapeDefinition;
        /// <summary>
        /// Starts visible; nothing in this class changes it, only the property setter when called
        /// from outside.
        /// </summary>
        private bool _isDefaultEditControlsVisible = true;

        /// <summary>
        /// Создает экземпляр
        /// </summary>
        public ColumnReinforcementData()
        {
            // Default working-bar wrapper with straight, bottle and L shapes enabled. It is
            // assigned through the property, so PropertyChanged and the three dependent
            // notifications fire already in the constructor.
            WorkingRebarBarType = new RebarBarTypeWrapper("16 A400", 16)
            {
                StraightShapeAndHook = { HasShape = true },
                BottleShapeAndHook = { HasShape = true },
                LShapedShapeAndHook = { HasShape = true }
            };
            WorkingRebarParameters = new RebarParameters();

            // The extra rods for large diameter changes get a wrapper of their own with only the
            // straight shape enabled.
            JointsMiddleLargeDifferenceAdditionalRebarBarType = new RebarBarTypeWrapper("16 A400", 16)
            {
                StraightShapeAndHook = { HasShape = true }
            };
            JointsMiddleLargeDifferenceAdditionalRebarParameters = new RebarParameters();

            // Plate-joint bars get the L, L with big bend and U shapes enabled, each as a separate
            // wrapper from the working bars.
            PlateJointsRebarBarType = new RebarBarTypeWrapper("16 A400", 16)
            {
                LShapedShapeAndHook = { HasShape = true },
                LShapedWithBigBendShapeAndHook = { HasShape = true },
                UShapedShapeAndHook = { HasShape = true }
            };
            PlateJointsRebarParameters = new RebarParameters();

            // The transverse default wrapper is created without enabling any shape flags here.
            TransverseShapesDefaultRebarBarType = new RebarBarTypeWrapper("8 A240", 8);
            TransverseShapeDefaultParameters = new RebarParameters();

            // Must run after WorkingRebarBarType is assigned, because the method reads that
            // wrapper to attach the diameter-change handler.
            SubscribeWorkingRebarBarTypeChanges();
        }

        /// <inheritdoc />
        public override string Note { get; set; }

        /// <summary>
        /// Геометрия колонны
        /// </summary>
        [XmlIgnore]
        public AdvancedColumnGeometry ColumnGeometry
        {
            // The setter is private and, within this class, only SetFrom assigns it; the property
            // is excluded from XML, so geometry always arrives from the caller rather than from a
            // saved file.
            get => _columnGeometry;
            private set
            {
                // The field is stored before the layouts are created, so ColumnGeometry already
                // returns the new value while the new layout objects are constructed with this.
                _columnGeometry = value;
                // A null geometry is stored but leaves WorkRebarsPosition and
                // TransverseShapesPosition as they were.
                if (value != null)
                {
                    // Rectangle and HollowRectangle share the rectangular layout and Circle gets
                    // the circular one; any other profile type matches no case, keeps the previous
                    // WorkRebarsPosition and Note, and still gets a new transverse layout below.
                    switch (value.ProfileType)
                    {
                        case ColumnProfileType.Rectangle:
                        case ColumnProfileType.HollowRectangle:
                        {
                            // Assigning through the property detaches handlers from the old
                            // layout, attaches them to the new one and recomputes the percentage.
                            WorkRebarsPosition = new RectangularRebarsPosition(this);
                            // Note receives a fixed label naming the chosen layout kind.
                            Note = "Rectangular";
                            break;
                        }

                        case ColumnProfileType.Circle:
                        {
                            WorkRebarsPosition = new CircleRebarsPosition(this);
                            Note = "Circle";
                            break;
                        }
                    }

                    // Every non-null geometry gets a fresh transverse layout, so shapes added
                    // earlier are gone unless restored afterwards, as SetFrom does with
                    // TrySetTransverseShapesPosition.
                    TransverseShapesPosition = new TransverseShapesPosition(this);
                }
            }
        }

        /// <summary>
        /// Значение защитного слоя
        /// </summary>
        public Reinforcement.Common.Enums.CoverBehavior CoverBehavior
        {
            get => _coverBehavior;
            set
            {
                if (_coverBehavior == value) return;
                _coverBehavior = value;
                OnPropertyChanged();
            }
        }

        #region Рабочая арматура

        /// <summary>
        /// Обертка типа арматурного стержня для рабочей арматуры
        /// </summary>
        public RebarBarTypeWrapper WorkingRebarBarType
        {
            get => _workingRebarBarType;
            set
            {
                // Equals, not ReferenceEquals, decides whether the wrapper changed, so the outcome
                // depends on how the wrapper defines equality. A new wrapper refreshes the cover
                // warning, the diameter warning and the centre distance, all of which read its
                // diameters.
                if (Equals(value, _workingRebarBarType)) return;
                _workingRebarBarType = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(WrongWorkingRebarCoverMessageVisibility));
                OnPropertyChanged(nameof(WrongWorkingRebarDiameterMessageVisibility));
                OnPropertyChanged(nameof(WorkingRebarCenterBind));
            }
        }

        /// <summary>
        /// Защитный слой
        /// </summary>
        public double WorkingRebarCover
        {
            get => _workingRebarCover;
            set
            {
                // Changes smaller than 0.1 are ignored: going from 20 to 20.05 keeps 20 and raises
                // nothing, while 20 to 20.1 is stored. The cover feeds the cover warning and
                // WorkingRebarCenterBind, so both are refreshed.
                if (Math.Abs(value - _workingRebarCover) < 0.1) return;
                _workingRebarCover = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(WrongWorkingRebarCoverMessageVisibility));
                OnPropertyChanged(nameof(WorkingRebarCenterBind));
            }
        }

        /// <summary>
        /// Параметры формы рабочей арматуры
        /// </summary>
        public RebarParameters WorkingRebarParameters { get; set; }

        /// <summary>
        /// Позиция рабочей арматуры
        /// </summary>
        [XmlIgnore]
        public BaseWorkRebarsPosition WorkRebarsPosition
        {
            get => _workRebarsPosition;
            set
            {
                // The old layout's handlers are removed before the swap, so a replaced layout can
                // no longer trigger percentage recalculation or definition refills on this object.
                if (Equals(value, _workRebarsPosition)) return;

                if (_workRebarsPosition != null)
                {
                    _workRebarsPosition.PropertyChanged -= WorkRebarsPositionOnPropertyChanged;
                    _workRebarsPosition.Recalculated -= WorkRebarsPositionOnRecalculated;
                }

                _workRebarsPosition = value;
                // PropertyChanged is raised before the new layout is hooked up, and the percentage
                // is recomputed last; with a null layout CalculateReinforcementPercentage returns
                // at once and the old percentage stays.
                OnPropertyChanged();

                if (_workRebarsPosition != null)
                {
                    _workRebarsPosition.PropertyChanged += WorkRebarsPositionOnPropertyChanged;
                    _workRebarsPosition.Recalculated += WorkRebarsPositionOnRecalculated;
                }

                CalculateReinforcementPercentage();
            }
        }

        /// <summary>
        /// Sdo для сохранения позиций рабочей арматуры
        /// </summary>
        public BaseWorkRebarsPositionSdo BaseWorkRebarsPositionSdo
        {
            // Returns the assigned snapshot when there is one, otherwise builds one from the live
            // layout, and null when neither exists. The property is not excluded from XML, so
            // XmlSerializer writes whatever this getter returns.
            get => _baseWorkRebarsPositionSdo ?? WorkRebarsPosition?.GetSaveDataObject();
            set => _baseWorkRebarsPositionSdo = value;
        }

        /// <summary>
        /// Объединять в комплекты
        /// </summary>
        public bool WorkingRebarCombineToSets
        {
            get => _workingRebarCombineToSets;
            set
            {
                if (_workingRebarCombineToSets == value) return;
                _workingRebarCombineToSets = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Стыки рабочей арматуры со сменой диаметра

        /// <summary>
        /// Тип стыка
        /// </summary>
        public WorkRebarsJointsMiddleSmallDifference JointsMiddleSmallDifference
        {
            get => _jointsMiddleSmallDifference;
            set
            {
                // The description, the three input visibilities and the two option visibilities
                // are all computed from this joint type, so each is refreshed when it changes.
                if (_jointsMiddleSmallDifference == value) return;
                _jointsMiddleSmallDifference = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(JointsMiddleSmallDifferenceDescription));
                OnPropertyChanged(nameof(JointsMiddleSmallDifferenceEndsCoverVisibility));
                OnPropertyChanged(nameof(JointsMiddleSmallDifferenceStraightAnchoringVisibility));
                OnPropertyChanged(nameof(JointsMiddleSmallDifferenceBottleAnchoringVisibility));
                OnPropertyChanged(nameof(IsVisibleJointsMiddleSmallDifferenceCouplersOrBend));
                OnPropertyChanged(nameof(IsVisibleJointsMiddleSmallDifferenceBottleBendDirectionType));
            }
        }

        /// <summary>
        /// Тип перегиба нижней части рабочей арматуры верхнего этажа
        /// </summary>
        public BottleBendDirectionType JointsMiddleSmallDifferenceBottleBendDirectionType
        {
            get => _jointsMiddleSmallDifferenceBottleBendDirectionType;
            set
            {
                // Only the description text depends on the bend direction, so it is the single
                // extra notification.
                if (_jointsMiddleSmallDifferenceBottleBendDirectionType == value) return;
                _jointsMiddleSmallDifferenceBottleBendDirectionType = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(JointsMiddleSmallDifferenceBottleBendDirectionTypeDescription));
            }
        }

        /// <summary>
        /// Защитный слой торцов
        /// </summary>
        public int JointsMiddleSmallDifferenceEndsCover
        {
            get => _jointsMiddleSmallDifferenceEndsCover;
            set
            {
                // Plain value holder; like the other numeric joint fields it accepts any int, and
                // no range is checked here.
                if (_jointsMiddleSmallDifferenceEndsCover == value) return;
                _jointsMiddleSmallDifferenceEndsCover = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Прямой перепуск, мм (было: lv = 40d)
        /// </summary>
        public int JointsMiddleSmallDifferenceStraightAnchoring // lv = 40d
        {
            get => _jointsMiddleSmallDifferenceStraightAnchoring;
            set
            {
                // Filled by CalculateAnchoring with twice the L1v length for the working bar, or
                // typed in directly.
                if (_jointsMiddleSmallDifferenceStraightAnchoring == value) return;
                _jointsMiddleSmallDifferenceStraightAnchoring = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Перепуск с перегибом, мм  (было: l1v = 40d)
        /// </summary>
        public int JointsMiddleSmallDifferenceBottleAnchoring // l1v = 40d
        {
            get => _jointsMiddleSmallDifferenceBottleAnchoring;
            set
            {
                // Also filled by CalculateAnchoring with twice the L1v length for the working bar.
                if (_jointsMiddleSmallDifferenceBottleAnchoring == value) return;
                _jointsMiddleSmallDifferenceBottleAnchoring = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Использовать соединительные муфты
        /// </summary>
        public bool JointsMiddleSmallDifferenceUseCouplers
        {
            get => _jointsMiddleSmallDifferenceUseCouplers;
            set
            {
                if (_jointsMiddleSmallDifferenceUseCouplers == value) return;
                _jointsMiddleSmallDifferenceUseCouplers = value;
                OnPropertyChanged();
                // Turning couplers on switches the lower-part bend off through its setter; that
                // setter sees false and leaves couplers alone, so the pair cannot call each other
                // in a loop.
                if (value)
                    JointsMiddleSmallDifferenceBendLowerPartOfWorkRebars = false;
            }
        }

        /// <summary>
        /// Отгибать нижнюю часть рабочей арматуры
        /// </summary>
        public bool JointsMiddleSmallDifferenceBendLowerPartOfWorkRebars
        {
            get => _jointsMiddleSmallDifferenceBendLowerPartOfWorkRebars;
            set
            {
                if (_jointsMiddleSmallDifferenceBendLowerPartOfWorkRebars == value) return;
                _jointsMiddleSmallDifferenceBendLowerPartOfWorkRebars = value;
                OnPropertyChanged();
                // Mirror of the couplers rule: turning the bend on clears couplers, while turning
                // it off changes nothing else.
                if (value)
                    JointsMiddleSmallDifferenceUseCouplers = false;
            }
        }

        /// <summary>
        /// Отступ
        /// </summary>
        public int JointsMiddleSmallDifferenceBendLowerPartOfWorkRebarsOffset
        {
            get => _jointsMiddleSmallDifferenceBendLowerPartOfWorkRebarsOffset;
            set
            {
                if (_jointsMiddleSmallDifferenceBendLowerPartOfWorkRebarsOffset == value) return;
                _jointsMiddleSmallDifferenceBendLowerPartOfWorkRebarsOffset = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Длина отгиба
        /// </summary>
        public int JointsMiddleSmallDifferenceBendLowerPartOfWorkRebarsLength
        {
            get => _jointsMiddleSmallDifferenceBendLowerPartOfWorkRebarsLength;
            set
            {
                if (_jointsMiddleSmallDifferenceBendLowerPartOfWorkRebarsLength == value) return;
                _jointsMiddleSmallDifferenceBendLowerPartOfWorkRebarsLength = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Стыки нижней арматуры с арматурой более высокого диаметра

        /// <summary>
        /// Стыки нижней арматуры с арматурой более высокого диаметра
        /// </summary>
        public WorkRebarsJointsMiddleLargeDifference JointsMiddleLargeDifference
        {
            get => _jointsMiddleLargeDifference;
            set
            {
                // The description and three visibility flags read this joint type, so all are
                // refreshed together.
                if (_jointsMiddleLargeDifference == value) return;
                _jointsMiddleLargeDifference = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(JointsMiddleLargeDifferenceDescription));
                OnPropertyChanged(nameof(JointsMiddleLargeDifferenceEndsCoverVisibility));
                OnPropertyChanged(nameof(JointsMiddleLargeDifferenceStraightAnchoringVisibility));
                OnPropertyChanged(nameof(JointsMiddleLargeDifferenceAdditionalRebarsVisibility));
            }
        }

        /// <summary>
        /// Защитный слой торцов
        /// </summary>
        public int JointsMiddleLargeDifferenceEndsCover
        {
            get => _jointsMiddleLargeDifferenceEndsCover;
            set
            {
                if (_jointsMiddleLargeDifferenceEndsCover == value) return;
                _jointsMiddleLargeDifferenceEndsCover = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Прямой перепуск, мм (было: lv = 40d)
        /// </summary>
        public int JointsMiddleLargeDifferenceStraightAnchoring // lv = 40d
        {
            get => _jointsMiddleLargeDifferenceStraightAnchoring;
            set
            {
                // Filled by CalculateAnchoring with twice the working bar's L1v length.
                if (_jointsMiddleLargeDifferenceStraightAnchoring == value) return;
                _jointsMiddleLargeDifferenceStraightAnchoring = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Обертка типа стержня для дополнительной арматуры
        /// </summary>
        public RebarBarTypeWrapper JointsMiddleLargeDifferenceAdditionalRebarBarType
        {
            get => _jointsMiddleLargeDifferenceAdditionalRebarBarType;
            set
            {
                // Compared with Equals like the other wrappers; no dependent properties are raised
                // for this one.
                if (Equals(value, _jointsMiddleLargeDifferenceAdditionalRebarBarType)) return;
                _jointsMiddleLargeDifferenceAdditionalRebarBarType = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Параметры дополнительной арматуры
        /// </summary>
        public RebarParameters JointsMiddleLargeDifferenceAdditionalRebarParameters { get; set; }

        /// <summary>
        /// Перепуск нижней арматуры, мм (было: lv = 20d)
        /// </summary>
        public int JointsMiddleLargeDifferenceAdditionalAnchoring // lv = 20d
        {
            get => _jointsMiddleLargeDifferenceAdditionalAnchoring;
            set
            {
                // The only lap computed from the extra-rod bar type, using the Lv length once
                // rather than doubled.
                if (_jointsMiddleLargeDifferenceAdditionalAnchoring == value) return;
                _jointsMiddleLargeDifferenceAdditionalAnchoring = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Перепуск верхней арматуры, мм  (было: lv = 40d)
        /// </summary>
        public int JointsMiddleLargeDifferenceAdditionalOverlyingAnchoring // lv = 40d
        {
            get => _jointsMiddleLargeDifferenceAdditionalOverlyingAnchoring;
            set
            {
                // Despite belonging to the extra-rod joint, CalculateAnchoring fills it from the
                // working bar's L1v length, doubled.
                if (_jointsMiddleLargeDifferenceAdditionalOverlyingAnchoring == value) return;
                _jointsMiddleLargeDifferenceAdditionalOverlyingAnchoring = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Стыки вверху

        /// <summary>
        /// Тип стыка
        /// </summary>
        public WorkRebarsJointsTop JointsTop
        {
            get => _jointsTop;
            set
            {
                // The description and four visibility flags are computed from the top joint type,
                // so they are refreshed here.
                if (_jointsTop == value) return;
                _jointsTop = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(JointsTopDescription));
                OnPropertyChanged(nameof(JointsTopEndsCoverVisibility));
                OnPropertyChanged(nameof(JointsTopStraightAnchoringVisibility));
                OnPropertyChanged(nameof(JointsTopBendInFloorSettingsVisibility));
                OnPropertyChanged(nameof(JointsTopFloorThicknessVisibility));
            }
        }

        /// <summary>
        /// Защитный слой торцов
        /// </summary>
        public int JointsTopEndsCover
        {
            get => _jointsTopEndsCover;
            set
            {
                if (_jointsTopEndsCover == value) return;
                _jointsTopEndsCover = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Длина верхней прямой части, мм  (было: lv = 40d)
        /// </summary>
        public int JointsTopStraightAnchoring // lv = 40d
        {
            get => _jointsTopStraightAnchoring;
            set
            {
                // Filled by CalculateAnchoring with the working bar's L1v length taken once, not
                // doubled like the middle-joint laps.
                if (_jointsTopStraightAnchoring == value) return;
                _jointsTopStraightAnchoring = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Игнорировать плиту сверху
        /// </summary>
        public bool JointsTopStraightIgnoreUpperFloor
        {
            get => _jointsTopStraightIgnoreUpperFloor;
            set
            {
                if (_jointsTopStraightIgnoreUpperFloor == value) return;
                _jointsTopStraightIgnoreUpperFloor = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Величина загиба на сжатой зоне плиты перекрытия, мм (было: lv = 25d)
        /// </summary>
        public int JointsTopBendInFloorAnchoring // lv = 25d
        {
            get => _jointsTopBendInFloorAnchoring;
            set
            {
                // Filled by CalculateAnchoring with the working bar's Lv length.
                if (_jointsTopBendInFloorAnchoring == value) return;
                _jointsTopBendInFloorAnchoring = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Действие на случай, если в стыке не обнаружена плита перекрытия
        /// </summary>
        public BendInFloorTopJointsNoFloorAction JointsTopNoFloorAction
        {
            get => _jointsTopNoFloorAction;
            set
            {
                // Three top visibility flags depend on both the joint type and this no-floor
                // action, so both setters raise them; the description and the bend-in-floor
                // settings depend on JointsTop alone.
                if (_jointsTopNoFloorAction == value) return;
                _jointsTopNoFloorAction = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(JointsTopEndsCoverVisibility));
                OnPropertyChanged(nameof(JointsTopStraightAnchoringVisibility));
                OnPropertyChanged(nameof(JointsTopFloorThicknessVisibility));
            }
        }

        /// <summary>
        /// Условная толщина плиты перекрытия
        /// </summary>
        public int JointsTopFloorThickness
        {
            get => _jointsTopFloorThickness;
            set
            {
                // Only consulted by the view when JointsTopFloorThicknessVisibility is Visible,
                // that is BendsInPlate with ConsiderFloorConventionallyExistent.
                if (_jointsTopFloorThickness == value) return;
                _jointsTopFloorThickness = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Привязывать ко "Верх плиты"
        /// </summary>
        public bool JointsBindToFloorTop
        {
            get => _jointsBindToFloorTop;
            set
            {
                if (_jointsBindToFloorTop == value) return;
                _jointsBindToFloorTop = value;
                OnPropertyChanged();
                // Clearing the top binding forces the bottom one on. Example: both true, set top
                // false → bottom stays true; then set bottom false → top is switched back on,
                // leaving top true and bottom false.
                if (!value) JointsBindToFloorBottom = true;
            }
        }

        /// <summary>
        /// Отступ от верха плиты перекрытия
        /// </summary>
        public int JointsTopBendInFloorTopOffset
        {
            get => _jointsTopBendInFloorTopOffset;
            set
            {
                if (_jointsTopBendInFloorTopOffset == value) return;
                _jointsTopBendInFloorTopOffset = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Привязывать ко "Низ плиты"
        /// </summary>
        public bool JointsBindToFloorBottom
        {
            get => _jointsBindToFloorBottom;
            set
            {
                if (_jointsBindToFloorBottom == value) return;
                _jointsBindToFloorBottom = value;
                OnPropertyChanged();
                // Mirror of the top binding rule, so the two flags can never both end up false
                // through these setters.
                if (!value) JointsBindToFloorTop = true;
            }
        }

        /// <summary>
        /// Заглубление в плиту перекрытия
        /// </summary>
        public int JointsTopBendInFloorBottomOffset
        {
            get => _jointsTopBendInFloorBottomOffset;
            set
            {
                if (_jointsTopBendInFloorBottomOffset == value) return;
                _jointsTopBendInFloorBottomOffset = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Стык с фундаментом или отделкой пола

        /// <summary>
        /// Для колонны нужно делать специальный стык со стыковочным элементов
        /// </summary>
        public bool NeedPlateJoints
        {
            get => _needPlateJoints;
            set
            {
                if (_needPlateJoints == value) return;
                _needPlateJoints = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Плита стыка только из конструкции фундамента
        /// </summary>
        public bool PlateJointsOnlyFromStructuralFoundation
        {
            get => _plateJointsOnlyFromStructuralFoundation;
            set
            {
                if (_plateJointsOnlyFromStructuralFoundation == value) return;
                _plateJointsOnlyFromStructuralFoundation = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Тип плиты стыка
        /// </summary>
        public PlateJointsType PlateJointsType
        {
            get => _plateJointsType;
            set
            {
                // The equality test runs before the coercion: on a circular column a request for
                // TypeA passes the test, becomes TypeE and still raises PropertyChanged even if
                // TypeE was already stored, which lets a bound selector snap back to TypeE. The
                // coercion reads ColumnProfileType, not ColumnGeometry.
                if (_plateJointsType == value) return;
                if (ColumnProfileType == ColumnProfileType.Circle &&
                    value != PlateJointsType.TypeE &&
                    value != PlateJointsType.TypeF)
                    value = PlateJointsType.TypeE;

                _plateJointsType = value;
                OnPropertyChanged();
                // Whether the second lap is editable depends on the type (B, D or F), so it is
                // refreshed with every change.
                OnPropertyChanged(nameof(IsEnabledPlateJointsSecondAnchoring));
            }
        }

        /// <summary>
        /// Обертка типа стержня для стыка арматуры с фундаментом и полом
        /// </summary>
        public RebarBarTypeWrapper PlateJointsRebarBarType
        {
            get => _plateJointsRebarBarType;
            set
            {
                // The two plate-joint commands are rebuilt on each read, so raising their names
                // makes bindings fetch commands that will read the new bar type.
                if (Equals(value, _plateJointsRebarBarType)) return;
                _plateJointsRebarBarType = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(CalculatePlateJointsAnchoringCommand));
                OnPropertyChanged(nameof(CalculatePlateJointsInPlateAnchoringCommand));
            }
        }

        /// <summary>
        /// Параметры формы арматуры по умолчанию для стыка арматуры с фундаментом и отделкой пола
        /// </summary>
        public RebarParameters PlateJointsRebarParameters { get; set; }

        /// <summary>
        /// Отступ от плиты стыка
        /// </summary>
        public int PlateJointsFromPlateBottomOffset
        {
            get => _plateJointsFromPlateBottomOffset;
            set
            {
                if (_plateJointsFromPlateBottomOffset == value) return;
                _plateJointsFromPlateBottomOffset = value;
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// Перепуск от нижней точки стыкового элемента, мм  (было: lv = 20d)
        /// </summary>
        /// <remarks>lv = 20d</remarks>
        public int PlateJointsFirstAnchoring
        {
            get => _plateJointsFirstAnchoring;
            set
            {
                // For TypeA and TypeC the first and second laps are kept equal. The other backing
                // field is written directly instead of through its setter, so the two setters do
                // not call each other, and its notification is raised by hand before this
                // property's own.
                if (_plateJointsFirstAnchoring == value) return;
                _plateJointsFirstAnchoring = value;
                // Example: type A, first set to 600 → second also becomes 600; with type B the
                // second lap keeps its own value.
                if ((PlateJointsType == PlateJointsType.TypeA || PlateJointsType == PlateJointsType.TypeC) &&
                    _plateJointsSecondAnchoring != value)
                {
                    _plateJointsSecondAnchoring = value;
                    OnPropertyChanged(nameof(PlateJointsSecondAnchoring));
                }

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Перепуск для типов стыка: A, B, C, D, F, мм 
        /// </summary>
        /// <remarks>А (было: lv = 40d), B (было: lv = 40d) - в стыке, C (было: lv = 20d), D (было: lv = 20d),
        /// F (было: lv = 20d) - в стыковочном элементе </remarks>
        public int PlateJointsSecondAnchoring
        {
            get => _plateJointsSecondAnchoring;
            set
            {
                if (_plateJointsSecondAnchoring == value) return;
                // Mirror of the rule in PlateJointsFirstAnchoring: for TypeA and TypeC writing the
                // second lap also writes the first.
                _plateJointsSecondAnchoring = value;
                if ((PlateJointsType == PlateJointsType.TypeA || PlateJointsType == PlateJointsType.TypeC) &&
                    _plateJointsFirstAnchoring != value)
                {
                    _plateJointsFirstAnchoring = value;
                    OnPropertyChanged(nameof(PlateJointsFirstAnchoring));
                }

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Перепуск изгиба в теле плиты, мм  (было: lv = 20d)
        /// </summary>
        public int PlateJointsInPlateAnchoring
        {
            get => _plateJointsInPlateAnchoring;
            set
            {
                if (_plateJointsInPlateAnchoring == value) return;
                // Filled by CalculatePlateJointsInPlateAnchoringCommand with the Lv length of the
                // plate-joint bar type.
                _plateJointsInPlateAnchoring = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Поперечная армировка

        /// <summary>
        /// Основной шаг
        /// </summary>
        public int TransverseLayoutMainStep
        {
            get => _transverseLayoutMainStep;
            set
            {
                // The main step is a plain value; the thickening steps and zone lengths below are
                // stored beside it without any cross-checks.
                if (_transverseLayoutMainStep == value) return;
                _transverseLayoutMainStep = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Учитывать отступ поперечных стержней от низа колонны
        /// Если значение флага равно False, то поперечные стержни устанавливать на уровне защитного слоя. В этом случае поперечные стержни, поставленные
        /// на основной плите фундамента, будут ориентированы также, как и остальные хомуты.
        /// Если же значение равно True, то поперечные стержни в основной плите должны быть сориентированы:
        /// а) горизональные - на уровне верхней грани основной плиты;
        /// б) вертикальные - вдоль грани подколонника.
        /// </summary>
        public bool TransverseLayoutConsiderIndentFromColumnBottom
        {
            get => _transverseLayoutConsiderIndentFromColumnBottom;
            set
            {
                if (_transverseLayoutConsiderIndentFromColumnBottom == value) return;
                // Only the flag is stored here; the orientation rules described above are applied
                // by code that reads it.
                _transverseLayoutConsiderIndentFromColumnBottom = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Отступ поперечных стержней от низа колонны
        /// </summary>
        public int TransverseLayoutIndentFromColumnBottom
        {
            get => _transverseLayoutIndentFromColumnBottom;
            set
            {
                if (_transverseLayoutIndentFromColumnBottom == value) return;
                _transverseLayoutIndentFromColumnBottom = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Учитывать отступ поперечных стержней от верха колонны
        /// </summary>
        public bool TransverseLayoutConsiderIndentFromColumnTop
        {
            get => _transverseLayoutConsiderIndentFromColumnTop;
            set
            {
                if (_transverseLayoutConsiderIndentFromColumnTop == value) return;
                _transverseLayoutConsiderIndentFromColumnTop = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Отступ поперечных стержней от верха колонны, мм
        /// </summary>
        public int TransverseLayoutIndentFromColumnTop
        {
            get => _transverseLayoutIndentFromColumnTop;
            set
            {
                if (_transverseLayoutIndentFromColumnTop == value) return;
                _transverseLayoutIndentFromColumnTop = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Сгущение поперечных стержней в верхней зоне колонны
        /// </summary>
        public bool TransverseLayoutTopZoneThickening
        {
            get => _transverseLayoutTopZoneThickening;
            set
            {
                // Turning thickening on or off does not touch the step or zone length, which keep
                // their values for when it is turned back on.
                if (_transverseLayoutTopZoneThickening == value) return;
                _transverseLayoutTopZoneThickening = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Шаг сгущения (шаг стержней в сгущениях стержней)
        /// </summary>
        public int TransverseLayoutThickeningStep
        {
            get => _transverseLayoutThickeningStep;
            set
            {
                if (_transverseLayoutThickeningStep == value) return;
                _transverseLayoutThickeningStep = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Верхняя часть колонны: размер в мм
        /// </summary>
        public bool TransverseLayoutTopZoneThickeningSetInMm
        {
            get => _transverseLayoutTopZoneThickeningSetInMm;
            set
            {
                if (_transverseLayoutTopZoneThickeningSetInMm == value) return;
                // The display text shows millimetres when this flag is true and the fraction
                // otherwise, so it is refreshed here as well as for the value fields.
                _transverseLayoutTopZoneThickeningSetInMm = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(DisplayTransverseTopThickeningDimensionText));
            }
        }

        /// <summary>
        /// Верхняя часть колонны: размер в мм
        /// </summary>
        public int TransverseLayoutTopZoneThickeningMm
        {
            get => _transverseLayoutTopZoneThickeningMm;
            set
            {
                if (_transverseLayoutTopZoneThickeningMm == value) return;
                _transverseLayoutTopZoneThickeningMm = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(DisplayTransverseTopThickeningDimensionText));
            }
        }

        /// <summary>
        /// Верхняя часть колонны: размер в долях
        /// </summary>
        public bool TransverseLayoutTopZoneThickeningSetInFraction
        {
            get => _transverseLayoutTopZoneThickeningSetInFraction;
            set
            {
                if (_transverseLayoutTopZoneThickeningSetInFraction == value) return;
                // Only this flag's own notification is raised; the display text is chosen from
                // TransverseLayoutTopZoneThickeningSetInMm alone.
                _transverseLayoutTopZoneThickeningSetInFraction = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Верхняя часть колонны: размер в долях
        /// </summary>
        public int TransverseLayoutTopZoneThickeningFractionNumerator
        {
            get => _transverseLayoutTopZoneThickeningFractionNumerator;
            set
            {
                // Numerator and denominator are stored as typed; they form the n/d display text,
                // 1/3 with the defaults.
                if (_transverseLayoutTopZoneThickeningFractionNumerator == value) return;
                _transverseLayoutTopZoneThickeningFractionNumerator = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(DisplayTransverseTopThickeningDimensionText));
            }
        }

        /// <summary>
        /// Верхняя часть колонны: размер в долях
        /// </summary>
        public int TransverseLayoutTopZoneThickeningFractionDenominator
        {
            get => _transverseLayoutTopZoneThickeningFractionDenominator;
            set
            {
                if (_transverseLayoutTopZoneThickeningFractionDenominator == value) return;
                _transverseLayoutTopZoneThickeningFractionDenominator = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(DisplayTransverseTopThickeningDimensionText));
            }
        }


        /// <summary>
        /// Сгущение поперечных стержней в нижней зоне колонны
        /// </summary>
        public bool TransverseLayoutBottomZoneThickening
        {
            get => _transverseLayoutBottomZoneThickening;
            set
            {
                if (_transverseLayoutBottomZoneThickening == value) return;
                _transverseLayoutBottomZoneThickening = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Шаг для нижней зоны
        /// </summary>
        public double TransverseLayoutBottomThickeningStep
        {
            // With the NaN default the bottom step reads the shared thickening step, 150
            // initially. After an explicit value is set, the bottom zone has its own step and no
            // longer follows the shared one.
            get => double.IsNaN(_transverseLayoutBottomThickeningStep)
                ? _transverseLayoutThickeningStep
                : _transverseLayoutBottomThickeningStep;
            set
            {
                // Changes under 1.0 are ignored. While the field is NaN the difference is NaN, the
                // comparison is false and the first value is always stored; assigning NaN again is
                // stored the same way and brings back the fallback.
                if (Math.Abs(_transverseLayoutBottomThickeningStep - value) < 1.0) return;
                _transverseLayoutBottomThickeningStep = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Нижняя часть колонны: размер в мм
        /// </summary>
        public bool TransverseLayoutBottomZoneThickeningSetInMm
        {
            get => _transverseLayoutBottomZoneThickeningSetInMm;
            set
            {
                // Switching between millimetres and fraction changes the bottom display text, so
                // it is refreshed together with this flag.
                if (_transverseLayoutBottomZoneThickeningSetInMm == value) return;
                _transverseLayoutBottomZoneThickeningSetInMm = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(DisplayTransverseBottomThickeningDimensionText));
            }
        }

        /// <summary>
        /// Нижняя часть колонны: размер в мм
        /// </summary>
        public int TransverseLayoutBottomZoneThickeningMm
        {
            get => _transverseLayoutBottomZoneThickeningMm;
            set
            {
                if (_transverseLayoutBottomZoneThickeningMm == value) return;
                _transverseLayoutBottomZoneThickeningMm = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(DisplayTransverseBottomThickeningDimensionText));
            }
        }

        /// <summary>
        /// Нижняя часть колонны: размер в долях
        /// </summary>
        public bool TransverseLayoutBottomZoneThickeningSetInFraction
        {
            get => _transverseLayoutBottomZoneThickeningSetInFraction;
            set
            {
                if (_transverseLayoutBottomZoneThickeningSetInFraction == value) return;
                _transverseLayoutBottomZoneThickeningSetInFraction = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Нижняя часть колонны: размер в долях
        /// </summary>
        public int TransverseLayoutBottomZoneThickeningFractionNumerator
        {
            get => _transverseLayoutBottomZoneThickeningFractionNumerator;
            set
            {
                // Numerator and denominator form the bottom display text, 1/3 with the defaults.
                if (_transverseLayoutBottomZoneThickeningFractionNumerator == value) return;
                _transverseLayoutBottomZoneThickeningFractionNumerator = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(DisplayTransverseBottomThickeningDimensionText));
            }
        }

        /// <summary>
        /// Нижняя часть колонны: размер в долях
        /// </summary>
        public int TransverseLayoutBottomZoneThickeningFractionDenominator
        {
            get => _transverseLayoutBottomZoneThickeningFractionDenominator;
            set
            {
                if (_transverseLayoutBottomZoneThickeningFractionDenominator == value) return;
                _transverseLayoutBottomZoneThickeningFractionDenominator = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(DisplayTransverseBottomThickeningDimensionText));
            }
        }

        /// <summary>
        /// Уточнить длину сгущения в нижней зоне в зависимости от стыка нижней арматуры с арматурой более высокого диаметра
        /// </summary>
        public bool TransverseLayoutBottomZoneThickeningSetByJoints
        {
            get => _transverseLayoutBottomZoneThickeningSetByJoints;
            set
            {
                if (_transverseLayoutBottomZoneThickeningSetByJoints == value) return;
                _transverseLayoutBottomZoneThickeningSetByJoints = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Поперечные стержни

        /// <summary>
        /// Обертка типа образмерной арматуры
        /// </summary>
        public RebarBarTypeWrapper TransverseShapesDefaultRebarBarType { get; set; }

        /// <summary>
        /// Вид крюков
        /// </summary>
        public TransverseShapeHookType TransverseShapeDefaultHookType
        {
            get => _transverseShapeDefaultHookType;
            set
            {
                if (_transverseShapeDefaultHookType == value) return;
                _transverseShapeDefaultHookType = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Параметры формы поперечных стержней
        /// </summary>
        public RebarParameters TransverseShapeDefaultParameters { get; set; }

        /// <summary>
        /// Заголовок свойства "Параметры поперечных стержней"
        /// </summary>
        public string TransverseShapeDefaultParametersHeader => Language.GetItem("h83");

        /// <summary>
        /// Позиция поперечных стержней
        /// </summary>
        [XmlIgnore]
        public TransverseShapesPosition TransverseShapesPosition
        {
            get => _transverseShapesPosition;
            set
            {
                // Compared by reference; this object does not subscribe to the layout's events, so
                // nothing has to be detached on replacement.
                if (ReferenceEquals(_transverseShapesPosition, value)) return;
                _transverseShapesPosition = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Sdo для сохранения позиций поперечных стержней
        /// </summary>
        public TransverseShapesPositionSdo TransverseShapesPositionSdo
        {
            // Same pattern as BaseWorkRebarsPositionSdo: an assigned snapshot wins, otherwise one
            // is built from the live layout, null if there is none.
            get => _transverseShapesPositionSdo ?? TransverseShapesPosition?.GetSaveDataObject();
            set => _transverseShapesPositionSdo = value;
        }

        /// <summary>
        /// Добавление горизонтального поперечного стержня
        /// </summary>
        public ICommand AddHorizontalTransverseShapeCommand => new RelayCommand(() =>
            SafeExecute.Execute(() => TransverseShapesPosition.AddShape(SelectedHorizontalTransverseShapeDefinition)));

        /// <summary>
        /// Добавление кольцевого поперечного стержня
        /// </summary>
        public ICommand AddCircleTransverseShapeCommand => new RelayCommand(() =>
            SafeExecute.Execute(() => TransverseShapesPosition.AddShape(SelectedCircleTransverseShapeDefinition)));

        /// <summary>
        /// Добавление вертикального поперечного стержня
        /// </summary>
        public ICommand AddVerticalTransverseShapeCommand => new RelayCommand(() =>
            SafeExecute.Execute(() => TransverseShapesPosition.AddShape(SelectedVerticalTransverseShapeDefinition)));
        #endregion

        #region Commands

        /// <summary>
        /// Вычисление перепуска
        /// </summary>
        public ICommand CalculateAnchoringCommand => new RelayCommand<string>(CalculateAnchoring);

        /// <summary>
        /// Вычисление длины перепуска для стыка с фундаментом и полом
        /// </summary>
        public ICommand CalculatePlateJointsAnchoringCommand => new RelayCommand(() =>
        {
            // Each read of the property builds a new RelayCommand. The body uses the same flag
            // pair as GetAnchoringAsL1v, with the plate-joint bar type instead of the working bar.
            try
            {
                var a = Command.GetAnchoringWithChangeTopMost(false, true, PlateJointsRebarBarType);
                // NaN means no length was produced, and both laps keep their values.
                if (!double.IsNaN(a))
                {
                    PlateJointsFirstAnchoring = (int)a;
                    // The cast comes before doubling. Example: a = 512.7 → first lap 512; for
                    // types B, D or F the second lap is 1024, otherwise 512. For A and C the first
                    // setter has already mirrored 512, so the second assignment changes nothing.
                    if (IsEnabledPlateJointsSecondAnchoring)
                        PlateJointsSecondAnchoring = (int)a * 2;
                    else
                        PlateJointsSecondAnchoring = (int)a;
                }
            }
            catch (Exception exception)
            {
                // Errors are shown to the user and not rethrown, so the binding that invoked the
                // command is not interrupted.
                ExceptionBox.ShowInExceptionBox(exception);
            }
        });

        /// <summary>
        /// Вычисление длины перепуска внутри плиты стыкового элемента
        /// </summary>
        public ICommand CalculatePlateJointsInPlateAnchoringCommand => new RelayCommand(() =>
        {
            try
            {
                // Uses the Lv flag pair and writes only the in-plate lap.
                var a = Command.GetAnchoringWithChangeTopMost(true, false, PlateJointsRebarBarType);
                if (!double.IsNaN(a))
                {
                    PlateJointsInPlateAnchoring = (int)a;
                }
            }
            catch (Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
            }
        });
        #endregion

        /// <summary>
        /// Устанавливает значения свойств
        /// </summary>
        /// <param name="rd"><see cref="ColumnReinforcementData"/></param>
        /// <param name="columnGeometry"><see cref="AdvancedColumnGeometry"/></param>
        public void SetFrom(ColumnReinforcementData rd, AdvancedColumnGeometry columnGeometry)
        {
            // CopyPropertiesFrom runs first and the geometry second, so the geometry setter builds
            // fresh layouts with the copied settings already in place.
            CopyPropertiesFrom(rd);
            // With a null geometry the current geometry and its layouts stay.
            if (columnGeometry != null)
                ColumnGeometry = columnGeometry;

            // Work bars are restored before transverse shapes because
            // TrySetTransverseShapesPosition resolves each saved covered-bar number against
            // WorkRebarsPosition.RebarsData. The snapshots come from rd's getters, so when rd
            // holds no assigned snapshot they are built from rd's own layouts.
            TrySetWorkRebarPositions(rd.BaseWorkRebarsPositionSdo);
            TrySetTransverseShapesPosition(rd.TransverseShapesPositionSdo);
            // Recomputed last so the percentage reflects the restored bars.
            CalculateReinforcementPercentage();
        }

        /// <summary>
        /// Расчет коэффициента армирования
        /// </summary>
        public void CalculateReinforcementPercentage()
        {
            // Without a layout both the area and the percentage keep their previous values.
            if (WorkRebarsPosition is null) return;
            double area = 0;
            foreach (WorkRebarData rebarData in WorkRebarsPosition.RebarsData)
            {
                // Each bar's diameter is looked up first among model diameters, then among nominal
                // ones. The index found selects the area from ReinforcementAreas, so the three
                // tables are tied together by position.
                int index = ReinforcementConstants.ReinforcementModelDiameters.IndexOf(rebarData.Diameter);
                if (index == -1)
                    index = ReinforcementConstants.ReinforcementDiameters.IndexOf(rebarData.Diameter);

                // A single unknown diameter makes both values NaN and ends the method. NaN keeps
                // the over-5 warning hidden, since any comparison with NaN is false.
                if (index == -1)
                {
                    CrossSectionSumArea = double.NaN;
                    ReinforcementPercentage = double.NaN;
                    return;
                }

                area += ReinforcementConstants.ReinforcementAreas[index];
            }

            // An empty bar list gives area 0 and percentage 0.
            CrossSectionSumArea = area;
            OnPropertyChanged(nameof(CrossSectionSumArea));
            // Example: areas adding up to 804 over a cross-section of 160000 give 804 * 100 /
            // 160000 = 0.5025, rounded to 0.5.
            ReinforcementPercentage = Math.Round(CrossSectionSumArea * 100 / ColumnGeometry.CrossSectionArea, 2);
        }

        /// <summary>
        /// Handler for the layout's PropertyChanged. It reacts only to a change named
        /// CrossSectionSumArea and recomputes the percentage from the layout's current bars.
        /// </summary>
        private void WorkRebarsPositionOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(CrossSectionSumArea))
            {
                CalculateReinforcementPercentage();
            }
        }

        /// <summary>
        /// After the layout recalculates, the valid transverse definitions depend on the new bar
        /// set, so all three lists and their selections are rebuilt.
        /// </summary>
        private void WorkRebarsPositionOnRecalculated(object sender, EventArgs e)
        {
            FillTransverseShapeDefinitions();
        }

        #region Расчеты перепусков
        /// <summary>
        /// The tag is a property name matched with nameof, so the command parameter must spell it
        /// exactly, and an unknown tag does nothing. The three middle-joint laps and the overlying
        /// lap take twice the L1v length, the top straight lap takes it once, and bend-in-floor and
        /// the extra-rod lap use Lv.
        /// </summary>
        private void CalculateAnchoring(string tag)
        {
            try
            {
                switch (tag)
                {
                    case nameof(JointsMiddleSmallDifferenceStraightAnchoring):
                    {
                        var a = GetAnchoringAsL1v(WorkingRebarBarType);
                        // Example: a = 487.6 → (int)a = 487 → lap 974. The cast truncates before
                        // doubling, so the fraction is not doubled.
                        if (!double.IsNaN(a)) JointsMiddleSmallDifferenceStraightAnchoring = (int)a * 2;
                        break;
                    }

                    case nameof(JointsMiddleSmallDifferenceBottleAnchoring):
                    {
                        var a = GetAnchoringAsL1v(WorkingRebarBarType);
                        if (!double.IsNaN(a)) JointsMiddleSmallDifferenceBottleAnchoring = (int)a * 2;
                        break;
                    }

                    case nameof(JointsMiddleLargeDifferenceStraightAnchoring):
                    {
                        var a = GetAnchoringAsL1v(WorkingRebarBarType);
                        if (!double.IsNaN(a)) JointsMiddleLargeDifferenceStraightAnchoring = (int)a * 2;
                        break;
                    }

                    case nameof(JointsTopStraightAnchoring): // lv = 40d
                    {
                        var a = GetAnchoringAsL1v(WorkingRebarBarType);
                        if (!double.IsNaN(a)) JointsTopStraightAnchoring = (int)a;
                        break;
                    }

                    case nameof(JointsTopBendInFloorAnchoring): // lv = 25d
                    {
                        var a = GetAnchoringAsLv(WorkingRebarBarType);
                        if (!double.IsNaN(a)) JointsTopBendInFloorAnchoring = (int)a;
                        break;
                    }

                    case nameof(JointsMiddleLargeDifferenceAdditionalAnchoring): // lv = 20d
                    {
                        var a = GetAnchoringAsLv(JointsMiddleLargeDifferenceAdditionalRebarBarType);
                        if (!double.IsNaN(a)) JointsMiddleLargeDifferenceAdditionalAnchoring = (int)a;
                        break;
                    }

                    case nameof(JointsMiddleLargeDifferenceAdditionalOverlyingAnchoring): // lv = 40d
                    {
                        var a = GetAnchoringAsL1v(WorkingRebarBarType);
                        if (!double.IsNaN(a)) JointsMiddleLargeDifferenceAdditionalOverlyingAnchoring = (int)a * 2;
                        break;
                    }
                }
            }
            catch (Exception exception)
            {
                // Any exception from the anchoring request is shown in a dialog instead of
                // propagating out of the command.
                ExceptionBox.ShowInExceptionBox(exception);
            }
        }

        /// <summary>
        /// The two helpers differ only in the flag pair passed to
        /// Command.GetAnchoringWithChangeTopMost: (true, false) here and (false, true) in
        /// GetAnchoringAsL1v. Callers treat a NaN result as no length.
        /// </summary>
        internal static double GetAnchoringAsLv(RebarBarTypeWrapper rebarBarTypeWrapper)
        {
            return Command.GetAnchoringWithChangeTopMost(true, false, rebarBarTypeWrapper);
        }

        internal static double GetAnchoringAsL1v(RebarBarTypeWrapper rebarBarTypeWrapper)
        {
            return Command.GetAnchoringWithChangeTopMost(false, true, rebarBarTypeWrapper);
        }

        #endregion

        #region ChangeValuesByRebarBarType
        /// <summary>
        /// Removing before adding keeps at most one copy of this handler on the wrapper, even if
        /// the method runs more than once for the same wrapper.
        /// </summary>
        private void SubscribeWorkingRebarBarTypeChanges()
        {
            WorkingRebarBarType.DiameterChanged -= WorkingRebarBarTypeDiameterChanged;
            WorkingRebarBarType.DiameterChanged += WorkingRebarBarTypeDiameterChanged;
        }

        /// <summary>
        /// A diameter change inside the same wrapper does not go through the WorkingRebarBarType
        /// setter, so the warnings, the centre distance and the percentage are refreshed here
        /// instead.
        /// </summary>
        private void WorkingRebarBarTypeDiameterChanged(object sender, double e)
        {
            OnPropertyChanged(nameof(WrongWorkingRebarCoverMessageVisibility));
            OnPropertyChanged(nameof(WrongWorkingRebarDiameterMessageVisibility));
            OnPropertyChanged(nameof(WorkingRebarCenterBind));
            CalculateReinforcementPercentage();
        }
        #endregion

        /// <inheritdoc />
        public override string GetSaveName()
        {
            // Builds a label from a localized prefix, the geometry's display size, then d with the
            // nominal diameter and x with the bar count, so eight bars of nominal diameter 16 end
            // the name with d16x8.
            return $"{Language.GetItem("h76")} {ColumnGeometry.DisplaySize} d{WorkingRebarBarType.NominalDiameterMm}x{WorkRebarsPosition.RebarsData.Count}";
        }

        /// <summary>
        /// Попытка установить положение рабочей арматуры
        /// </summary>
        /// <param name="sdo"></param>
        protected override void TrySetWorkRebarPositions(BaseWorkRebarsPositionSdo sdo)
        {
            // Saved positions apply only while geometry exists and the snapshot's DisplaySize
            // equals the current one, so a snapshot taken from a differently sized column is
            // ignored.
            if (ColumnGeometry is null || sdo is null) return;
            if (sdo.DisplaySize != ColumnGeometry.DisplaySize) return;

            WorkRebarsPosition.TrySetFromSdo(sdo);
            // The layout object is updated in place, so its own setter never runs and the
            // notification is raised here.
            OnPropertyChanged(nameof(WorkRebarsPosition));
        }

        /// <summary>
        /// Попытка установить позиции поперечных стержней
        /// </summary>
        /// <param name="sdo"></param>
        protected override void TrySetTransverseShapesPosition(TransverseShapesPositionSdo sdo)
        {
            // Without a layout or a snapshot nothing changes. Otherwise all current shapes are
            // removed, even when none of the saved ones can be restored.
            if (TransverseShapesPosition == null || sdo is null)
                return;

            TransverseShapesPosition.RemoveAllShapes();

            // Definitions are rebuilt from the current bars so that the lookups below search only
            // what the layout can offer now.
            FillTransverseShapeDefinitions();
            foreach (TransverseShapeSdo transverseShapeSdo in sdo.Shapes)
            {
                TransverseShapeDefinition definition;
                // Circle and Horizontal have lists of their own; any other orientation is looked
                // up among the vertical definitions.
                switch (transverseShapeSdo.Definition.ShapeOrientation)
                {
                    case TransverseShapeOrientation.Circle:
                        definition = CircleTransverseShapeDefinitions
                            .FirstOrDefault(CreateTransverseDefinitionCondition(transverseShapeSdo));
                        break;
                    case TransverseShapeOrientation.Horizontal:
                        definition = HorizontalTransverseShapeDefinitions
                            .FirstOrDefault(CreateTransverseDefinitionCondition(transverseShapeSdo));
                        break;
                    default:
                        definition = VerticalTransverseShapeDefinitions
                            .FirstOrDefault(CreateTransverseDefinitionCondition(transverseShapeSdo));
                        break;
                }

                // A saved shape whose definition no longer exists is skipped.
                if (definition is null)
                    continue;

                var rebarNumbers = new System.Collections.Generic.List<WorkRebarNumber>();
                // Saved bar numbers are display strings. Each is resolved to the live bar with the
                // same DisplayNumber, and numbers that no longer exist are dropped.
                foreach (string coveredRodNumber in transverseShapeSdo.CoveredRodsNumbers)
                {
                    // использую здесь коллекцию WorkRebarsPosition.RebarsData, а не WorkRebarsPosition.RebarsGroups.SelectMany(g => g.RebarsData), 
                    // потому что следует проверить, что все позиции арматуры, ранее объединенные в комплекты, успешно расставились
                    var workRebarData = WorkRebarsPosition.RebarsData.FirstOrDefault(r => r.Number.DisplayNumber == coveredRodNumber);
                    if (workRebarData is not null)
                        rebarNumbers.Add(workRebarData.Number);
                }

                // A shape that covers none of the current bars is skipped.
                if (rebarNumbers.Count < 1)
                    continue;

                // The shape is added first and checked afterwards; the saved settings are applied
                // only if it survives the count test below.
                var shape = TransverseShapesPosition.AddShape(definition, false);
                if (shape != null)
                {
                    // The new shape must cover as many bars as were restored. Example: the added
                    // shape covers 4 bars but only 3 saved numbers were found, so 4 ≠ 3 and the
                    // shape is removed again.
                    if (shape.CoveredRodsNumbers.Count == rebarNumbers.Count)
                    {
                        shape.HookType = transverseShapeSdo.HookType;
                        shape.RebarBarTypeWrapper.SetFrom(transverseShapeSdo.RebarBarTypeWrapper);
                        shape.Parameters = transverseShapeSdo.Parameters.Clone();
                        shape.SpiralPitch = transverseShapeSdo.SpiralPitch;
                        // The saved radius constraint name is applied only if the shape lists it
                        // among its spiral parameters; otherwise the shape keeps its own.
                        if (shape.SpiralRebarShapeParameters.Contains(transverseShapeSdo.SpiralRebarRadiusConstraintParameterName))
                            shape.SpiralRebarRadiusConstraintParameterName = transverseShapeSdo.SpiralRebarRadiusConstraintParameterName;
                        // The bar numbers chosen by AddShape are replaced with the restored ones,
                        // and the shape is recalculated afterwards so the drawing, and a circular
                        // girth's hook bars, match the new set.
                        shape.CoveredRodsNumbers.Clear();
                        rebarNumbers.ForEach(shape.CoveredRodsNumbers.Add);
                        shape.TryRecalculateConstraints();
                    }
                    else
                    {
                        TransverseShapesPosition.RemoveShape(shape);
                    }
                }
            }

            // Shapes were changed inside the existing layout object, so the notification is raised
            // by hand.
            OnPropertyChanged(nameof(TransverseShapesPosition));
        }

        /// <summary>
        /// Тип колонны
        /// </summary>
        [XmlIgnore]
        public ColumnProfileType ColumnProfileType
        {
            get => _columnProfileType;
            set
            {
                // There is no equality check, so every assignment raises the U-shape visibility.
                // This value is kept apart from ColumnGeometry.ProfileType and drives the
                // plate-joint type coercion and the bottle-bend option visibility.
                _columnProfileType = value;
                OnPropertyChanged(nameof(IsVisibleUShapedJointsFromPlate));
            }
        }

        #region Visibility controls

        /// <summary>
        /// Видимость "группового" блока редактирования
        /// </summary>
        [XmlIgnore]
        public bool IsDefaultEditControlsVisible
        {
            get => _isDefaultEditControlsVisible;
            set
            {
                if (_isDefaultEditControlsVisible == value) return;
                _isDefaultEditControlsVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Вывести сообщение о том, что укажан неверный защитный слой
        /// </summary>
        [XmlIgnore]
        public Visibility WrongWorkingRebarCoverMessageVisibility =>
            WorkingRebarCover < WorkingRebarBarType.NominalDiameterMm
                ? Visibility.Visible
                : Visibility.Collapsed;

        /// <summary>
        /// Вывести сообщение о том, что укажан неверный диаметр рабочей арматуры
        /// </summary>
        [XmlIgnore]
        public Visibility WrongWorkingRebarDiameterMessageVisibility =>
            WorkingRebarBarType.NominalDiameterMm < 16
                ? Visibility.Visible
                : Visibility.Collapsed;

        /// <summary>
        /// Коэффициент армирования
        /// </summary>
        [XmlIgnore]
        public double ReinforcementPercentage
        {
            get => _reinforcementPercentage;
            set
            {
                // Equals on boxed doubles treats NaN as equal to NaN, so repeated NaN results
                // raise nothing. A real change also refreshes the warning, which appears only
                // above 5.
                if (Equals(value, _reinforcementPercentage)) return;
                _reinforcementPercentage = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(WrongReinforcementPercentageMessageVisibility));
            }
        }

        /// <summary>
        /// Вывести сообщение о том, что превышен коэффициент армирования
        /// </summary>
        [XmlIgnore]
        public Visibility WrongReinforcementPercentageMessageVisibility =>
            ReinforcementPercentage > 5
                ? Visibility.Visible
                : Visibility.Collapsed;

        /// <summary>
        /// Сумма таблетированных значений арматуры
        /// </summary>
        [XmlIgnore]
        public double CrossSectionSumArea { get; private set; }

        /// <summary>
        /// Расстояние от края колонны до центра рабочей арматуры
        /// </summary>
        [XmlIgnore]
        public double WorkingRebarCenterBind => Math.Round(WorkingRebarCover + (WorkingRebarBarType.ModelDiameterMm / 2), 1);

        /// <summary>
        /// Описание типа стыка рабочей арматуры с измяющимся диаметром
        /// </summary>
        [XmlIgnore]
        public string JointsMiddleSmallDifferenceDescription
        {
            get
            {
                // Maps each joint type to a localized text by key; any value not listed gives an
                // empty string.
                switch (JointsMiddleSmallDifference)
                {
                    case WorkRebarsJointsMiddleSmallDifference.None:
                        return Language.GetItem("jt1");
                    case WorkRebarsJointsMiddleSmallDifference.Straight:
                        return Language.GetItem("jt2");
                    case WorkRebarsJointsMiddleSmallDifference.Bottle:
                        return Language.GetItem("jt3");
                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// Видимость защитного слоя торцов для типа стыка рабочей арматуры с измяющимся диаметром
        /// </summary>
        [XmlIgnore]
        public Visibility JointsMiddleSmallDifferenceEndsCoverVisibility =>
            JointsMiddleSmallDifference == WorkRebarsJointsMiddleSmallDifference.None ||
            JointsMiddleSmallDifference == WorkRebarsJointsMiddleSmallDifference.Bottle
                ? Visibility.Visible
                : Visibility.Collapsed;

        /// <summary>
        /// Видимость прямого перепуска для типа стыка рабочей арматуры с измяющимся диаметром
        /// </summary>
        [XmlIgnore]
        public Visibility JointsMiddleSmallDifferenceStraightAnchoringVisibility =>
            JointsMiddleSmallDifference == WorkRebarsJointsMiddleSmallDifference.Straight
                ? Visibility.Visible
                : Visibility.Collapsed;

        /// <summary>
        /// Видимость перепуска с загиб ом для типа стыка рабочей арматуры с измяющимся диаметром
        /// </summary>
        [XmlIgnore]
        public Visibility JointsMiddleSmallDifferenceBottleAnchoringVisibility =>
            JointsMiddleSmallDifference == WorkRebarsJointsMiddleSmallDifference.Bottle
                ? Visibility.Visible
                : Visibility.Collapsed;

        /// <summary>
        /// Видимость опций "Использовать соединительные муфты" и "Отгибать нижнюю часть рабочей арматуры"
        /// </summary>
        [XmlIgnore]
        public bool IsVisibleJointsMiddleSmallDifferenceCouplersOrBend =>
            JointsMiddleSmallDifference == WorkRebarsJointsMiddleSmallDifference.Straight;

        /// <summary>
        /// Видимость опции типа перегиба нижней части рабочей арматуры верхнего этажа
        /// </summary>
        [XmlIgnore]
        public bool IsVisibleJointsMiddleSmallDifferenceBottleBendDirectionType =>
            JointsMiddleSmallDifference == WorkRebarsJointsMiddleSmallDifference.Bottle &&
            (ColumnProfileType == ColumnProfileType.Rectangle || ColumnProfileType == ColumnProfileType.HollowRectangle);

        /// <summary>
        /// Описание типа перегиба нижней части рабочей арматуры верхнего этажа
        /// </summary>
        [XmlIgnore]
        public string JointsMiddleSmallDifferenceBottleBendDirectionTypeDescription
        {
            get
            {
                // Each bend direction maps to its own localized text; any other value gives an
                // empty string.
                switch (JointsMiddleSmallDifferenceBottleBendDirectionType)
                {
                    case BottleBendDirectionType.TypeA:
                        return Language.GetItem("bbd1");
                    case BottleBendDirectionType.TypeB:
                        return Language.GetItem("bbd2");
                    case BottleBendDirectionType.TypeC:
                        return Language.GetItem("bbd3");
                    case BottleBendDirectionType.TypeD:
                        return Language.GetItem("bbd4");
                    case BottleBendDirectionType.TypeE:
                        return Language.GetItem("bbd5");
                    case BottleBendDirectionType.TypeF:
                        return Language.GetItem("bbd6");
                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// Открыть диалоговое окно для редактирования карты размещения соединительных муфт
        /// </summary>
        [XmlIgnore]
        public ICommand OpenCouplerMapEditor => new RelayCommand<ModPlusWindow>(mainWindow =>
        {
            // Я не могу это реализовать в единой модели, потому что модель предназначена также для настройки перестыковки нижней арматуры с арматурой более высокого диаметра, но ""окно настройки карты стыков муфт"" уникально для диалогового окна MainWindow
            try
            {
                // The overlay is shown before the modal editor and hidden after it closes. The
                // catch also hides it, so a failure while opening or running the editor does not
                // leave the main window covered.
                mainWindow.ShowOverlay();
                // The owner ties the dialog to the main window, and ShowDialog blocks until the
                // editor is closed.
                var w = new CouplerMapEditor { Owner = mainWindow };
                w.ShowDialog();
                mainWindow.HideOverlay();
            }
            catch (Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
                mainWindow.HideOverlay();
            }
        });

        /// <summary>
        /// Описание типа перестыковки нижней арматуры с арматурой более высокого диаметра
        /// </summary>
        [XmlIgnore]
        public string JointsMiddleLargeDifferenceDescription
        {
            get
            {
                // Same mapping pattern as the middle small-difference description; None shares its
                // key with that list.
                switch (JointsMiddleLargeDifference)
                {
                    case WorkRebarsJointsMiddleLargeDifference.None:
                        return Language.GetItem("jt1");
                    case WorkRebarsJointsMiddleLargeDifference.Straight:
                        return Language.GetItem("jt5");
                    case WorkRebarsJointsMiddleLargeDifference.AdditionalRods:
                        return Language.GetItem("jt4");
                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// Видимость защитного слоя торцов для типа перестыковки нижней арматуры с арматурой более высокого диаметра
        /// </summary>
        [XmlIgnore]
        public Visibility JointsMiddleLargeDifferenceEndsCoverVisibility =>
            JointsMiddleLargeDifference == WorkRebarsJointsMiddleLargeDifference.None ||
            JointsMiddleLargeDifference == WorkRebarsJointsMiddleLargeDifference.AdditionalRods
                ? Visibility.Visible
                : Visibility.Collapsed;

        /// <summary>
        /// Видимость прямого перепуска для типа перестыковки нижней арматуры с арматурой более высокого диаметра
        /// </summary>
        [XmlIgnore]
        public Visibility JointsMiddleLargeDifferenceStraightAnchoringVisibility =>
            JointsMiddleLargeDifference == WorkRebarsJointsMiddleLargeDifference.Straight
                ? Visibility.Visible
                : Visibility.Collapsed;

        /// <summary>
        /// Видимость опций для перепуска нижней арматуры с арматурой более высокого диаметра
        /// </summary>
        [XmlIgnore]
        public Visibility JointsMiddleLargeDifferenceAdditionalRebarsVisibility =>
            JointsMiddleLargeDifference == WorkRebarsJointsMiddleLargeDifference.AdditionalRods
                ? Visibility.Visible
                : Visibility.Collapsed;

        /// <summary>
        /// Описание типа стыка верхней арматуры
        /// </summary>
        [XmlIgnore]
        public string JointsTopDescription
        {
            get
            {
                // Maps the top joint type to a localized text; Straight shares its key with the
                // large-difference Straight case.
                switch (JointsTop)
                {
                    case WorkRebarsJointsTop.None:
                        return Language.GetItem("jt1");
                    case WorkRebarsJointsTop.Straight:
                        return Language.GetItem("jt5");
                    case WorkRebarsJointsTop.BendsInPlate:
                        return Language.GetItem("jt6");
                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// Видимость защитного слоя торцов для типа стыка верхней арматуры
        /// </summary>
        [XmlIgnore]
        public Visibility JointsTopEndsCoverVisibility =>
            JointsTop == WorkRebarsJointsTop.None
                ? Visibility.Visible
                : JointsTop == WorkRebarsJointsTop.BendsInPlate &&
                  JointsTopNoFloorAction == BendInFloorTopJointsNoFloorAction.CreateNoneJoints
                    ? Visibility.Visible
                    : Visibility.Collapsed;

        /// <summary>
        /// Видимость прямого перепуска для типа стыка верхней арматуры
        /// </summary>
        [XmlIgnore]
        public Visibility JointsTopStraightAnchoringVisibility =>
            JointsTop == WorkRebarsJointsTop.Straight
                ? Visibility.Visible
                : JointsTop == WorkRebarsJointsTop.BendsInPlate &&
                  JointsTopNoFloorAction == BendInFloorTopJointsNoFloorAction.CreateStraightJoints
                    ? Visibility.Visible
                    : Visibility.Collapsed;

        /// <summary>
        /// Видимость опций для загибов нижней арматуры в плите
        /// </summary>
        [XmlIgnore]
        public Visibility JointsTopBendInFloorSettingsVisibility =>
            JointsTop == WorkRebarsJointsTop.BendsInPlate
                ? Visibility.Visible
                : Visibility.Collapsed;

        /// <summary>
        /// Видимость условной толщины плиты для типа верхнего стыка арматуры, если не найдена плита перекрытия
        /// </summary>
        [XmlIgnore]
        public Visibility JointsTopFloorThicknessVisibility =>
            JointsTop == WorkRebarsJointsTop.BendsInPlate &&
            JointsTopNoFloorAction == BendInFloorTopJointsNoFloorAction.ConsiderFloorConventionallyExistent
                ? Visibility.Visible
                : Visibility.Collapsed;

        /// <summary>
        /// Включить вторую длину анкерирования
        /// </summary>
        [XmlIgnore]
        public bool IsEnabledPlateJointsSecondAnchoring =>
            PlateJointsType == PlateJointsType.TypeB ||
            PlateJointsType == PlateJointsType.TypeD ||
            PlateJointsType == PlateJointsType.TypeF;

        /// <summary>
        /// Видимость опций для U-образных стыковых стержней
        /// </summary>
        [XmlIgnore]
        public bool IsVisibleUShapedJointsFromPlate => ColumnProfileType != ColumnProfileType.Circle;

        /// <summary>
        /// Текст размера сгущения нижней зоны
        /// </summary>
        [XmlIgnore]
        public string DisplayTransverseBottomThickeningDimensionText =>
            TransverseLayoutBottomZoneThickeningSetInMm
                ? TransverseLayoutBottomZoneThickeningMm.ToString()
                : $"{TransverseLayoutBottomZoneThickeningFractionNumerator}/{TransverseLayoutBottomZoneThickeningFractionDenominator}";

        /// <summary>
        /// Текст размера сгущения верхней зоны
        /// </summary>
        [XmlIgnore]
        public string DisplayTransverseTopThickeningDimensionText =>
            TransverseLayoutTopZoneThickeningSetInMm
                ? TransverseLayoutTopZoneThickeningMm.ToString()
                : $"{TransverseLayoutTopZoneThickeningFractionNumerator}/{TransverseLayoutTopZoneThickeningFractionDenominator}";

        /// <summary>
        /// Видимость списка определений горизонтальных поперечных стержней
        /// </summary>
        [XmlIgnore]
        public Visibility HorizontalTransverseShapeDefinitionsVisibility =>
            ColumnGeometry is { ProfileType: ColumnProfileType.Rectangle or ColumnProfileType.HollowRectangle }
                ? Visibility.Visible
                : Visibility.Hidden;

        /// <summary>
        /// Выбранное определение горизонтального поперечного стержня
        /// </summary>
        [XmlIgnore]
        public TransverseShapeDefinition SelectedHorizontalTransverseShapeDefinition
        {
            get => _selectedHorizontalTransverseShapeDefinition;
            set
            {
                // Compared by reference, so re-selecting an equal but different definition
                // instance still raises PropertyChanged.
                if (ReferenceEquals(_selectedHorizontalTransverseShapeDefinition, value)) return;
                _selectedHorizontalTransverseShapeDefinition = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Видимость списка определений вертикальных поперечных стержней
        /// </summary>
        [XmlIgnore]
        public Visibility VerticalTransverseShapeDefinitionsVisibility =>
            ColumnGeometry is { ProfileType: ColumnProfileType.Rectangle or ColumnProfileType.HollowRectangle }
                ? Visibility.Visible
                : Visibility.Hidden;

        /// <summary>
        /// Выбранное определение вертикального поперечного стержня
        /// </summary>
        [XmlIgnore]
        public TransverseShapeDefinition SelectedVerticalTransverseShapeDefinition
        {
            get => _selectedVerticalTransverseShapeDefinition;
            set
            {
                if (ReferenceEquals(_selectedVerticalTransverseShapeDefinition, value)) return;
                _selectedVerticalTransverseShapeDefinition = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Видимость списка определений кольцевых поперечных стержней
        /// </summary>
        [XmlIgnore]
        public Visibility CircleTransverseShapeDefinitionsVisibility =>
            ColumnGeometry is { ProfileType: ColumnProfileType.Circle }
                ? Visibility.Visible
                : Visibility.Hidden;

        /// <summary>
        /// Выбранное определение кольцевого поперечного стержня
        /// </summary>
        [XmlIgnore]
        public TransverseShapeDefinition SelectedCircleTransverseShapeDefinition
        {
            get => _selectedCircleTransverseShapeDefinition;
            set
            {
                // The add-circle command passes this selection to AddShape as it is at the moment
                // the command runs.
                if (ReferenceEquals(_selectedCircleTransverseShapeDefinition, value)) return;
                _selectedCircleTransverseShapeDefinition = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Определения горизонтальных поперечных стержней
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<TransverseShapeDefinition> HorizontalTransverseShapeDefinitions { get; } = new();

        /// <summary>
        /// Определения вертикальных поперечных стержней
        /// </summary>

        [XmlIgnore]
        public ObservableCollection<TransverseShapeDefinition> VerticalTransverseShapeDefinitions { get; } = new();

        /// <summary>
        /// Определения круговых поперечных стержней
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<TransverseShapeDefinition> CircleTransverseShapeDefinitions { get; } = new();

        /// <summary>
        /// Заполнить определения поперечных стержней
        /// </summary>
        public void FillTransverseShapeDefinitions()
        {
            // Clears all three lists, asks the factory for every definition valid for the current
            // layout, sorts them by the integer value of Coverage (OrderBy keeps factory order for
            // ties) and files each under its orientation.
            try
            {
                HorizontalTransverseShapeDefinitions.Clear();
                VerticalTransverseShapeDefinitions.Clear();
                CircleTransverseShapeDefinitions.Clear();
                // The factory receives the current WorkRebarsPosition, so the definitions offered
                // follow the present bar layout.
                var allDefinitions = TransverseShapeDefinitionFactory.Instance.GetDefinitions(WorkRebarsPosition).OrderBy(d => (int)d.Coverage);
                foreach (var d in allDefinitions)
                {
                    switch (d.ShapeOrientation)
                    {
                        case TransverseShapeOrientation.Horizontal:
                            HorizontalTransverseShapeDefinitions.Add(d);
                            break;
                        case TransverseShapeOrientation.Vertical:
                            VerticalTransverseShapeDefinitions.Add(d);
                            break;
                        case TransverseShapeOrientation.Circle:
                            CircleTransverseShapeDefinitions.Add(d);
                            break;
                        default:
                            // An unknown orientation throws. The catch below shows the error,
                            // leaving the lists with whatever was added so far and the selections
                            // unchanged.
                            throw new ArgumentOutOfRangeException();
                    }
                }

                // Each list's first definition, which has the lowest Coverage, is preselected, or
                // null when that list is empty.
                SelectedHorizontalTransverseShapeDefinition = HorizontalTransverseShapeDefinitions.FirstOrDefault();
                SelectedVerticalTransverseShapeDefinition = VerticalTransverseShapeDefinitions.FirstOrDefault();
                SelectedCircleTransverseShapeDefinition = CircleTransverseShapeDefinitions.FirstOrDefault();
            }
            catch (Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
            }
        }

        /// <summary>
        /// Treats two definitions as the same when image name, coverage and the in-sketch hook flag
        /// all agree; with FirstOrDefault the first match in list order wins.
        /// </summary>
        internal static Func<TransverseShapeDefinition, bool> CreateTransverseDefinitionCondition(TransverseShapeSdo shapeSdo)
        {
            return d =>
                d.ImageName == shapeSdo.Definition.ImageName &&
                d.Coverage == shapeSdo.Definition.Coverage &&
                d.CanSetHookInSketch == shapeSdo.Definition.CanSetHookInSketch;
        }
        #endregion
    }
}
