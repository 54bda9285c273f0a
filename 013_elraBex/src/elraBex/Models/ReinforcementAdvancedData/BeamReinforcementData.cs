/*
 * Holds the editable settings of an advanced beam reinforcement (working rebar types and covers,
 * joint and transverse layout options, and transverse shapes) and exposes derived values and
 * visibilities for WPF binding. Setting the beam geometry creates a rectangular working rebar
 * position for rectangle or square profiles, plus a transverse shapes position tied to this
 * object. Events from the working position then drive the reinforcement percentage and the list of
 * available transverse shape definitions. Layout state is persisted through the Sdo properties.
 * SetFrom rebuilds the live objects from them in a fixed order: copy settings, apply geometry,
 * fill definitions, restore rebars, restore shapes that reference those rebars by display number,
 * then recompute the percentage.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Xml.Serialization;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Windows;
using elraBex.Application;
using elraBex.Enums;
using elraBex.Models.TransverseShapes;
using elraBex.Models.WorkRebarsPosition;
using Reinforcement.Common.Enums;
using Reinforcement.Common.Models;
using Reinforcement.Common.Models.ReinforcementAdvancedData;
using Reinforcement.Common.Models.SaveDataObjects;
using Reinforcement.Common.Models.TransverseShapes;
using Reinforcement.Common.Models.WorkRebarsPosition;
using Reinforcement.Common.Utils;
using BaseWorkRebarsPositionSdo = Reinforcement.Common.Models.SaveDataObjects.BaseWorkRebarsPositionSdo;
using TransverseShapeSdo = Reinforcement.Common.Models.SaveDataObjects.TransverseShapeSdo;

namespace elraBex.Models.ReinforcementAdvancedData
{
    /// <summary>
    /// Data for displaying and creating an advanced beam reinforcement
    /// </summary>
    public class BeamReinforcementData : BaseBeamColumnReinforcementData
    {
        /// <inheritdoc/>
        public override string Note { get; set; }

        #region Main working rebar settings

        /// <summary>
        /// Backing field for the geometry. Its setter also replaces the working rebar and
        /// transverse shape positions, so assigning geometry is the point where the layout objects
        /// are created.
        /// </summary>
        private AdvancedBeamGeometry _beamGeometry;

        /// <summary>
        /// Beam geometry
        /// </summary>
        [XmlIgnore]
        public AdvancedBeamGeometry BeamGeometry
        {
            get => _beamGeometry;
            // The setter is private, so geometry arrives only through SetFrom. A null value is
            // stored without touching the existing position objects.
            private set
            {
                _beamGeometry = value;

                if (value != null)
                {
                    // Only rectangle and square profiles get a position object here. Any other
                    // profile type keeps the previous WorkRebarsPosition, which is null on a new
                    // instance. Assigning through the property hooks its events and recomputes the
                    // percentage.
                    switch (value.ProfileType)
                    {
                        case BeamProfileType.Rectangle:
                        case BeamProfileType.Square:
                            WorkRebarsPosition = new RectangularRebarsPosition(this);
                            break;
                    }

                    // Created for every non-null geometry, replacing any earlier shapes position
                    // with an empty one bound to this data object.
                    TransverseShapesPosition = new TransverseShapesPosition(this);
                }
            }
        }
        
        private RebarBarTypeWrapper _workingRebarBarType;
        
        /// <summary>
        /// Working rebar type
        /// </summary>
        public RebarBarTypeWrapper WorkingRebarBarType
        {
            get
            {
                return _workingRebarBarType;
            }
            
            set
            {
                // Equals lets an equal wrapper skip all notifications. The extra notifications
                // refresh the cover warning and the three axis offsets, all of which read this
                // bar's diameters.
                if (Equals(value, _workingRebarBarType))
                    return;
                _workingRebarBarType = value;
                OnPropertyChanged();
                
                OnPropertyChanged(nameof(WrongWorkingRebarCoverMessageVisibility));
                OnPropertyChanged(nameof(TopWorkingRebarCenterBind));
                OnPropertyChanged(nameof(BottomWorkingRebarCenterBind));
                OnPropertyChanged(nameof(SideWorkingRebarCenterBind));
            }
        }

        private bool _workingRebarAnotherDiameterOnTop;

        /// <summary>
        /// Top rods have a different diameter
        /// </summary>
        public bool WorkingRebarAnotherDiameterOnTop
        {
            get
            {
                return _workingRebarAnotherDiameterOnTop;
            }
            
            set
            {
                // The flag decides which diameter the top offset and the top cover check use, so
                // both are re-raised. The bottom and side values don't depend on it.
                if (_workingRebarAnotherDiameterOnTop == value)
                    return;
                _workingRebarAnotherDiameterOnTop = value;
                OnPropertyChanged();
                
                OnPropertyChanged(nameof(WrongWorkingRebarCoverMessageVisibility));
                OnPropertyChanged(nameof(TopWorkingRebarCenterBind));
            }
        }

        private RebarBarTypeWrapper _workingRebarTopDiameter;

        /// <summary>
        /// Top rods type
        /// </summary>
        public RebarBarTypeWrapper WorkingRebarTopDiameter
        {
            get
            {
                return _workingRebarTopDiameter;
            }
            
            set
            {
                // Only its own notification is raised here. Derived values that read this
                // wrapper's diameter are refreshed through its DiameterChanged event, which the
                // constructor subscribes on the initial instance.
                if (_workingRebarTopDiameter == value)
                    return;
                _workingRebarTopDiameter = value;
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// Covers start at 20. The cover warning compares each of them with the main bar's nominal
        /// diameter.
        /// </summary>
        private double _topWorkingRebarCover = 20;
        
        /// <summary>
        /// Protective layer of the top working rebars
        /// </summary>
        public double TopWorkingRebarCover
        {
            get
            {
                return _topWorkingRebarCover;
            }
            
            set
            {
                // Changes under 0.1 are ignored. For example, going from 20 to 20.05 keeps 20 and
                // raises nothing.
                if (Math.Abs(_topWorkingRebarCover - value) < 0.1)
                    return;
                _topWorkingRebarCover = value;
                OnPropertyChanged();
                
                OnPropertyChanged(nameof(WrongWorkingRebarCoverMessageVisibility));
                OnPropertyChanged(nameof(TopWorkingRebarCenterBind));
            }
        }
        
        private double _bottomWorkingRebarCover = 20;
        
        /// <summary>
        /// Protective layer of the bottom working rebars
        /// </summary>
        public double BottomWorkingRebarCover
        {
            get
            {
                return _bottomWorkingRebarCover;
            }
            
            set
            {
                // Same 0.1 tolerance as the top cover. Only the bottom axis offset and the warning
                // depend on this value.
                if (Math.Abs(_bottomWorkingRebarCover - value) < 0.1)
                    return;
                _bottomWorkingRebarCover = value;
                OnPropertyChanged();
                
                OnPropertyChanged(nameof(WrongWorkingRebarCoverMessageVisibility));
                OnPropertyChanged(nameof(BottomWorkingRebarCenterBind));
            }
        }

        private double _sideWorkingRebarCover = 20;
        
        /// <summary>
        /// Protective coating of the side working rebars
        /// </summary>
        public double SideWorkingRebarCover
        {
            get
            {
                return _sideWorkingRebarCover;
            }
            
            set
            {
                // Same 0.1 tolerance. Only the side axis offset and the warning read this cover.
                if (Math.Abs(_sideWorkingRebarCover - value) < 0.1)
                    return;
                _sideWorkingRebarCover = value;
                OnPropertyChanged();
                
                OnPropertyChanged(nameof(WrongWorkingRebarCoverMessageVisibility));
                OnPropertyChanged(nameof(SideWorkingRebarCenterBind));

            }
        }
        
        /// <summary>
        /// The end cover is an integer, unlike the other covers, and has no axis offset, so only
        /// the warning is refreshed when it changes.
        /// </summary>
        private int _endsWorkingRebarCover = 20;
        
        /// <summary>
        /// Protective coating of the end of the working rebar
        /// </summary>
        public int EndsWorkingRebarCover
        {
            get
            {
                return _endsWorkingRebarCover;
                
            }
            set
            {
                if (_endsWorkingRebarCover == value)
                    return;
                _endsWorkingRebarCover = value;
                OnPropertyChanged();
                
                OnPropertyChanged(nameof(WrongWorkingRebarCoverMessageVisibility));
            }
        }

        /// <summary>
        /// Rod parameters
        /// </summary>
        public RebarParameters WorkingRebarParameters { get; set; }

        /// <summary>
        /// Backing field for the working rebar layout. The setter moves event subscriptions from
        /// the old instance to the new one.
        /// </summary>
        private BaseWorkRebarsPosition _workRebarsPosition;
        
        /// <summary>
        /// Working rod position on cross section
        /// </summary>
        [XmlIgnore]
        public BaseWorkRebarsPosition WorkRebarsPosition
        {
            get
            {
                return _workRebarsPosition;
            }
            set
            {
                // The old instance's handlers are removed first, so a replaced position no longer
                // triggers percentage recalculation or definition refills on this object.
                if (_workRebarsPosition != null)
                {
                    _workRebarsPosition.PropertyChanged -= WorkRebarsPositionOnPropertyChanged;
                    _workRebarsPosition.Recalculated -= WorkRebarsPositionOnRecalculated;
                }

                if (Equals(value, _workRebarsPosition))
                    return;
                _workRebarsPosition = value;
                OnPropertyChanged();

                // PropertyChanged feeds the percentage through CrossSectionSumArea. Recalculated
                // refills the transverse shape definitions.
                if (_workRebarsPosition != null)
                {
                    _workRebarsPosition.PropertyChanged += WorkRebarsPositionOnPropertyChanged;
                    _workRebarsPosition.Recalculated += WorkRebarsPositionOnRecalculated;
                }

                // Recomputes at once. The calculation returns early when the new value is null.
                CalculateReinforcementPercentage();
            }
        }
        
        /// <summary>
        /// Holds a deserialized snapshot. While it is null, the getter builds a fresh snapshot from
        /// the live position.
        /// </summary>
        private BaseWorkRebarsPositionSdo _baseWorkRebarsPositionSdo;
        
        /// <summary>
        /// Serializer object for <see cref="WorkRebarsPosition"/>
        /// </summary>
        public BaseWorkRebarsPositionSdo BaseWorkRebarsPositionSdo
        {
            get
            {
                // A stored value wins over the live state, so a loaded object reports what was
                // read from XML. With neither set, this returns null.
                return _baseWorkRebarsPositionSdo ?? WorkRebarsPosition?.GetSaveDataObject();
            }
            set => _baseWorkRebarsPositionSdo = value;
        }
        #endregion

        #region Working rod interlacing
        
        private bool _interlacingWithPerpendicularBeams;
        
        /// <summary>
        /// Interlacing working rods with perpendicular rods
        /// </summary>
        public bool InterlacingWithPerpendicularBeams
        {
            get
            {
                return _interlacingWithPerpendicularBeams;
            }
            set
            {
                if (_interlacingWithPerpendicularBeams == value)
                    return;
                _interlacingWithPerpendicularBeams = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// None by default. The description text and the anchoring visibility are both derived from
        /// this value.
        /// </summary>
        private WorkRebarJointsType _workRebarJointsType = WorkRebarJointsType.None;

        /// <summary>
        /// Type of working rebar joints
        /// </summary>
        public WorkRebarJointsType WorkRebarJointsType
        {
            get
            {
                return _workRebarJointsType;
            }
            set
            {
                if (_workRebarJointsType == value)
                    return;
                _workRebarJointsType = value;
                OnPropertyChanged();
                
                OnPropertyChanged(nameof(WorkRebarJointsTypeDescription));
                OnPropertyChanged(nameof(WorkRebarJointsStraightAnchoringVisibility));
            }
        }

        private bool _workRebarJointsBendTopBarsIfNoSpace;
        
        /// <summary>
        /// Bend the upper rods if there is no free space for transverse rebars
        /// </summary>
        public bool WorkRebarJointsBendTopBarsIfNoSpace
        {
            get
            {
                return _workRebarJointsBendTopBarsIfNoSpace;
            }
            set
            {
                if (_workRebarJointsBendTopBarsIfNoSpace == value)
                    return;
                _workRebarJointsBendTopBarsIfNoSpace = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The default anchoring of 280 stays until the calculation command overwrites it with a
        /// truncated result.
        /// </summary>
        private int _workRebarJointsStraightAnchoring = 280;
        
        /// <summary>
        /// Anchorage in straight joints (mm)
        /// </summary>
        public int WorkRebarJointsStraightAnchoring
        {
            get
            {
                return _workRebarJointsStraightAnchoring;
            }
            set
            {
                if (_workRebarJointsStraightAnchoring == value)
                    return;
                _workRebarJointsStraightAnchoring = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region Auto arrangement
        
        /// <summary>
        /// Three derived members (the thickening dimensions visibility, the above-underlying
        /// visibility and the indent header) read this flag, so all of them are re-raised when it
        /// flips.
        /// </summary>
        private bool _transverseLayoutProcessRelativeElements = true;
        
        /// <summary>
        /// Set reinforcement in the local element relative to underlying elements
        /// </summary>
        public bool TransverseLayoutProcessRelativeElements
        {
            get
            {
                return _transverseLayoutProcessRelativeElements;
            }
            set
            {
                if (_transverseLayoutProcessRelativeElements == value)
                    return;
                _transverseLayoutProcessRelativeElements = value;
                OnPropertyChanged();
                
                OnPropertyChanged(nameof(IsVisibleMiddleThickeningDimensions));
                OnPropertyChanged(nameof(IsVisibleTransverseAboveUnderlyingElements));
                OnPropertyChanged(nameof(TransverseLayoutIndentFromBeamEndHeader));
            }
        }
        
        /// <summary>
        /// The main and thickening steps are plain integers with defaults of 250 and 150. No
        /// derived property depends on them, so only their own notification is raised.
        /// </summary>
        private int _transverseLayoutMainStep = 250;
        /// <summary>
        /// Main step
        /// </summary>
        public int TransverseLayoutMainStep
        {
            get
            {
                return _transverseLayoutMainStep;
            }
            set
            {
                if (_transverseLayoutMainStep == value)
                    return;
                _transverseLayoutMainStep = value;
                OnPropertyChanged();
            }
        }

        private int _transverseLayoutThickeningStep = 150;

        /// <summary>
        /// The step of the thickening in the middle part of the beam
        /// </summary>
        public int TransverseLayoutThickeningStep
        {
            get
            {
                return _transverseLayoutThickeningStep;
            }
            set
            {
                if (_transverseLayoutThickeningStep == value)
                    return;
                _transverseLayoutThickeningStep = value;
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// The indent defaults to 50 and is kept to one decimal place by the setter.
        /// </summary>
        private double _transverseLayoutIndentFromBeamEnd = 50;
        
        /// <summary>
        /// Indent at the beginning and end of the beam
        /// </summary>
        public double TransverseLayoutIndentFromBeamEnd
        {
            get
            {
                return _transverseLayoutIndentFromBeamEnd;
            }
            set
            {
                // The 0.001 tolerance compares against the raw value, while the stored value is
                // rounded. So 50.04 passes the check, is stored as 50.0 and still raises a
                // notification, whereas 50.0004 is ignored.
                if (Math.Abs(_transverseLayoutIndentFromBeamEnd - value) < 0.001)
                    return;
                _transverseLayoutIndentFromBeamEnd = Math.Round(value, 1);
                OnPropertyChanged();
            }
        }
        
        private bool _transverseLayoutThickening = true;
        
        /// <summary>
        /// Specify transverse thickening in the middle area
        /// </summary>
        public bool TransverseLayoutThickening
        {
            get
            {
                return _transverseLayoutThickening;
            }
            set
            {
                if (_transverseLayoutThickening == value)
                    return;
                _transverseLayoutThickening = value;
                OnPropertyChanged();
                
                OnPropertyChanged(nameof(IsVisibleMiddleThickeningDimensions));
            }
        }

        /// <summary>
        /// When true, the dimension text shows millimetres. Otherwise it shows the
        /// numerator/denominator pair, whatever TransverseLayoutThickeningSetInFraction holds.
        /// </summary>
        private bool _transverseLayoutThickeningSetInMm;

        /// <summary>
        /// The value of the transverse thickening in the middle area of the beam is set in mm
        /// </summary>
        public bool TransverseLayoutThickeningSetInMm
        {
            get
            {
                return _transverseLayoutThickeningSetInMm;
            }
            set
            {
                if (_transverseLayoutThickeningSetInMm == value)
                    return;
                _transverseLayoutThickeningSetInMm = value;
                OnPropertyChanged();
                
                OnPropertyChanged(nameof(DisplayTransverseThickeningDimensionText));
            }
        }

        private int _transverseLayoutThickeningMm = 1000;
        
        /// <summary>
        /// The value of the transverse thickening in the middle area of the beam in mm
        /// </summary>
        public int TransverseLayoutThickeningMm
        {
            get
            {
                return _transverseLayoutThickeningMm;
            }
            set
            {
                if (_transverseLayoutThickeningMm == value)
                    return;
                _transverseLayoutThickeningMm = value;
                OnPropertyChanged();
                
                OnPropertyChanged(nameof(DisplayTransverseThickeningDimensionText));
            }
        }

        /// <summary>
        /// Text of the transverse thickening dimension
        /// </summary>
        [XmlIgnore]
        public string DisplayTransverseThickeningDimensionText
        {
            get
            {
                // With the defaults, false gives "1/3" and true gives "1000".
                return TransverseLayoutThickeningSetInMm
                    ? TransverseLayoutThickeningMm.ToString()
                    : $"{TransverseLayoutThickeningFractionNumerator}/{TransverseLayoutThickeningFractionDenominator}";
            }
        }
        
        /// <summary>
        /// Defaults to true and raises only its own notification. The dimension text reads only
        /// TransverseLayoutThickeningSetInMm, so this flag doesn't change it.
        /// </summary>
        private bool _transverseLayoutThickeningSetInFraction = true;
        
        /// <summary>
        /// The value of the transverse thickening in the middle area of the beam in fraction
        /// </summary>
        public bool TransverseLayoutThickeningSetInFraction
        {
            get
            {
                return _transverseLayoutThickeningSetInFraction;
            }
            set
            {
                if (_transverseLayoutThickeningSetInFraction == value)
                    return;
                _transverseLayoutThickeningSetInFraction = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The numerator and denominator default to 1 and 3. They are stored as given, and the
        /// dimension text just joins them with a slash.
        /// </summary>
        private int _transverseLayoutThickeningFractionNumerator = 1;
        
        /// <summary>
        /// Numerator of the transverse thickening fraction
        /// </summary>
        public int TransverseLayoutThickeningFractionNumerator
        {
            get
            {
                return _transverseLayoutThickeningFractionNumerator;
            }
            set
            {
                if (_transverseLayoutThickeningFractionNumerator == value)
                    return;
                _transverseLayoutThickeningFractionNumerator = value;
                OnPropertyChanged();
                
                OnPropertyChanged(nameof(DisplayTransverseThickeningDimensionText));
            }
        }

        private int _transverseLayoutThickeningFractionDenominator = 3;
        
        /// <summary>
        /// Transverse thickening fraction denominator
        /// </summary>
        public int TransverseLayoutThickeningFractionDenominator
        {
            get
            {
                return _transverseLayoutThickeningFractionDenominator;
            }
            set
            {
                if (_transverseLayoutThickeningFractionDenominator == value)
                    return;
                _transverseLayoutThickeningFractionDenominator = value;
                OnPropertyChanged();
                
                OnPropertyChanged(nameof(DisplayTransverseThickeningDimensionText));
            }
        }

        /// <summary>
        /// Independent of the middle-thickening flags. No derived member in this class reads it.
        /// </summary>
        private bool _transverseLayoutThickeningAtEnds;
        
        /// <summary>
        /// Specify transverse thickening at the beam ends
        /// </summary>
        public bool TransverseLayoutThickeningAtEnds
        {
            get
            {
                return _transverseLayoutThickeningAtEnds;
            }
            set
            {
                if (_transverseLayoutThickeningAtEnds == value)
                    return;
                _transverseLayoutThickeningAtEnds = value;
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// Combined with TransverseLayoutProcessRelativeElements in the derived visibility and
        /// header below, so both are re-raised.
        /// </summary>
        private bool _transverseLayoutSkipUnderlyingElements;
        
        /// <summary>
        /// Do not process underlying elements when placing crossbars
        /// </summary>
        public bool TransverseLayoutSkipUnderlyingElements
        {
            get
            {
                return _transverseLayoutSkipUnderlyingElements;
            }
            set
            {
                if (_transverseLayoutSkipUnderlyingElements == value)
                    return;
                _transverseLayoutSkipUnderlyingElements = value;
                OnPropertyChanged();
                
                OnPropertyChanged(nameof(IsVisibleTransverseAboveUnderlyingElements));
                OnPropertyChanged(nameof(TransverseLayoutIndentFromBeamEndHeader));
            }
        }

        /// <summary>
        /// Visibility of the middle thickening dimensions
        /// </summary>
        [XmlIgnore]
        public bool IsVisibleMiddleThickeningDimensions =>
            TransverseLayoutProcessRelativeElements && TransverseLayoutThickening;

        /// <summary>
        /// Visibility of the transverse reinforcement above underlying elements
        /// </summary>
        [XmlIgnore]
        public bool IsVisibleTransverseAboveUnderlyingElements =>
            !TransverseLayoutProcessRelativeElements || !TransverseLayoutSkipUnderlyingElements;

        /// <summary>
        /// Header of the indent at the beginning and end of the beam
        /// </summary>
        [XmlIgnore]
        public string TransverseLayoutIndentFromBeamEndHeader
        {
            get
            {
                // Same condition as IsVisibleTransverseAboveUnderlyingElements. The first header
                // is used unless relative processing is on and underlying elements are skipped at
                // the same time.
                if (!TransverseLayoutProcessRelativeElements || !TransverseLayoutSkipUnderlyingElements)
                    return Language.GetItem("h86");
                return Language.GetItem("h261");
            }
        }
        #endregion

        /// <summary>
        /// Not serialized. The editors start visible, and the value changes only through this
        /// setter.
        /// </summary>
        private Visibility _defaultEditControlsVisibility = Visibility.Visible;
        
        /// <summary>
        /// Visibility of work rebar position editors
        /// </summary>
        [XmlIgnore]
        public Visibility DefaultEditControlsVisibility
        {
            get
            {
                return _defaultEditControlsVisibility;
            }
            set
            {
                if (_defaultEditControlsVisibility == value)
                    return;
                _defaultEditControlsVisibility = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Visibility of warning about incorrect working rebar cover
        /// </summary>
        [XmlIgnore]
        public Visibility WrongWorkingRebarCoverMessageVisibility
        {
            get
            {
                // && binds tighter than ||, so the top-bar check counts only when
                // WorkingRebarAnotherDiameterOnTop is set, and WorkingRebarTopDiameter is read
                // only then. Example: with covers of 20 and a 16 bar nothing fires, but a separate
                // 22 top bar makes 20 < 22 and shows the warning. WorkingRebarBarType must be
                // non-null.
                return TopWorkingRebarCover < WorkingRebarBarType.NominalDiameterMm
                       || WorkingRebarAnotherDiameterOnTop 
                       && TopWorkingRebarCover < WorkingRebarTopDiameter.NominalDiameterMm
                       || BottomWorkingRebarCover < WorkingRebarBarType.NominalDiameterMm
                       || SideWorkingRebarCover < WorkingRebarBarType.NominalDiameterMm 
                       || EndsWorkingRebarCover < WorkingRebarBarType.NominalDiameterMm
                    ? Visibility.Visible
                    : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Set only by CalculateReinforcementPercentage. NaN marks a rebar diameter that is missing
        /// from both diameter tables.
        /// </summary>
        private double _reinforcementPercentage;
        
        /// <summary>
        /// Beam reinforcement percentage
        /// </summary>
        [XmlIgnore]
        public double ReinforcementPercentage
        {
            get
            {
                return _reinforcementPercentage;
            }
            set
            {
                // Double.Equals treats NaN as equal to NaN, so repeated NaN results raise no
                // further notifications.
                if (Equals(value, _reinforcementPercentage))
                    return;
                _reinforcementPercentage = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(WrongReinforcementPercentageMessageVisibility));
            }
        }

        /// <summary>
        /// Reinforcement percentage is higher then permissible
        /// </summary>
        [XmlIgnore]
        public Visibility WrongReinforcementPercentageMessageVisibility =>
            ReinforcementPercentage > 5 ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// The total cross-sectional area of the working reinforcement
        /// </summary>
        [XmlIgnore]
        public double CrossSectionSumArea { get; private set; }

        /// <summary>
        /// Top reinforcement axis interval reference table
        /// </summary>
        [XmlIgnore]
        public double TopWorkingRebarCenterBind =>
            WorkingRebarAnotherDiameterOnTop
                ? Math.Round(TopWorkingRebarCover + (WorkingRebarTopDiameter.ModelDiameterMm / 2), 1)
                : Math.Round(TopWorkingRebarCover + (WorkingRebarBarType.ModelDiameterMm / 2), 1);

        /// <summary>
        /// Bottom reinforcement axis interval reference table
        /// </summary>
        [XmlIgnore]
        public double BottomWorkingRebarCenterBind =>
            Math.Round(BottomWorkingRebarCover + (WorkingRebarBarType.ModelDiameterMm / 2), 1);
        
        /// <summary>
        /// Side reinforcement axis interval reference table
        /// </summary>
        [XmlIgnore]
        public double SideWorkingRebarCenterBind =>
            Math.Round(SideWorkingRebarCover + (WorkingRebarBarType.ModelDiameterMm / 2), 1);
        
        #region Transverse reinforcement

        /// <summary>
        /// CommonDefaultParameters of the transverse reinforcement
        /// </summary>
        public RebarParameters TransverseShapeDefaultParameters { get; set; }
        
        /// <summary>
        /// Header of the transverse reinforcement CommonDefaultParameters
        /// </summary>
        public string TransverseShapeDefaultParametersHeader => Language.GetItem("h83");

        /// <summary>
        /// Backing field, starting at the enum's zero value until a hook type is assigned.
        /// </summary>
        private TransverseShapeHookType _transverseShapeDefaultHookType;
        
        /// <summary>
        /// The default type of hook for transverse reinforcement
        /// </summary>
        public TransverseShapeHookType TransverseShapeDefaultHookType
        {
            get
            {
                return _transverseShapeDefaultHookType;
            }
            set
            {
                if (_transverseShapeDefaultHookType == value)
                    return;
                _transverseShapeDefaultHookType = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Replaced by the BeamGeometry setter. Shapes inside it reference working rebars by their
        /// numbers.
        /// </summary>
        private TransverseShapesPosition _transverseShapesPosition;
        
        /// <summary>
        /// Position of transverse reinforcement shapes
        /// </summary>
        [XmlIgnore]
        public TransverseShapesPosition TransverseShapesPosition
        {
            get
            {
                return _transverseShapesPosition;
            }
            set
            {
                if (_transverseShapesPosition == value)
                    return;
                _transverseShapesPosition = value;
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// Same pattern as the working rebar snapshot: a stored XML value takes precedence over one
        /// built from the live shapes.
        /// </summary>
        private TransverseShapesPositionSdo _transverseShapesPositionSdo;
        
        /// <summary>
        /// Serializer object for <see cref="TransverseShapesPosition"/>
        /// </summary>
        public TransverseShapesPositionSdo TransverseShapesPositionSdo
        {
            get
            {
                return _transverseShapesPositionSdo ?? TransverseShapesPosition?.GetSaveDataObject();
            }
            set => _transverseShapesPositionSdo = value;
        }
        
        /// <summary>
        /// Distribution of longitudinal rebar from the cross-section in the longitudinal direction
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<TransverseShapeDefinition> HorizontalTransverseShapeDefinitions { get; } =
            new ObservableCollection<TransverseShapeDefinition>();
        
        /// <summary>
        /// Used by AddHorizontalTransverseShapeCommand. FillTransverseShapeDefinitions resets it to
        /// the first list entry each time it runs.
        /// </summary>
        private TransverseShapeDefinition _selectedHorizontalTransverseShapeDefinition;

        /// <summary>
        /// Selected distribution of longitudinal rebar from the cross-section in the longitudinal direction
        /// </summary>
        [XmlIgnore]
        public TransverseShapeDefinition SelectedHorizontalTransverseShapeDefinition
        {
            get
            {
                return _selectedHorizontalTransverseShapeDefinition;
            }
            set
            {
                if (_selectedHorizontalTransverseShapeDefinition == value)
                    return;
                _selectedHorizontalTransverseShapeDefinition = value;
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// Visibility of longitudinal transverse rod selection controls
        /// </summary>
        [XmlIgnore]
        public Visibility HorizontalTransverseShapeDefinitionsVisibility
            => BeamGeometry == null
               || BeamGeometry.ProfileType != BeamProfileType.Rectangle
               && BeamGeometry.ProfileType != BeamProfileType.Square
                ? Visibility.Hidden
                : Visibility.Visible;
        
        /// <summary>
        /// Distribution of cross-sectional rebar in cross-section
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<TransverseShapeDefinition> VerticalTransverseShapeDefinitions { get; } =
            new ObservableCollection<TransverseShapeDefinition>();
        
        /// <summary>
        /// Used by AddVerticalTransverseShapeCommand. It is null when the vertical list is empty.
        /// </summary>
        private TransverseShapeDefinition _selectedVerticalTransverseShapeDefinition;

        /// <summary>
        /// Selected distribution of transverse rod by cross-section
        /// </summary>
        [XmlIgnore]
        public TransverseShapeDefinition SelectedVerticalTransverseShapeDefinition
        {
            get
            {
                return _selectedVerticalTransverseShapeDefinition;
            }
            set
            {
                if (_selectedVerticalTransverseShapeDefinition == value)
                    return;
                _selectedVerticalTransverseShapeDefinition = value;
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// Visibility of vertical transverse rod selection controls
        /// </summary>
        [XmlIgnore]
        public Visibility VerticalTransverseShapeDefinitionsVisibility
            => BeamGeometry == null
               || BeamGeometry.ProfileType != BeamProfileType.Rectangle
               && BeamGeometry.ProfileType != BeamProfileType.Square
                ? Visibility.Hidden
                : Visibility.Visible;
        
        /// <summary>
        /// Command for adding transverse rod of chosen type
        /// </summary>
        public ICommand AddHorizontalTransverseShapeCommand
            => new RelayCommand(() => SafeExecute.Execute(
                    () => TransverseShapesPosition.AddShape(SelectedHorizontalTransverseShapeDefinition, true)));
        
        /// <summary>
        /// Command for adding transverse rod of chosen type
        /// </summary>
        public ICommand AddVerticalTransverseShapeCommand
            => new RelayCommand(() => SafeExecute.Execute(
                    () => TransverseShapesPosition.AddShape(SelectedVerticalTransverseShapeDefinition, true)));

        #endregion

        /// <inheritdoc/>
        public BeamReinforcementData()
        {
            // Goes through the setter, so derived values are notified. The main bar gets its
            // straight, L-shaped and U-shaped shape flags enabled.
            WorkingRebarBarType = new RebarBarTypeWrapper("16 A400", 16)
            {
                StraightShapeAndHook =
                {
                    HasShape = true
                },
                LShapedShapeAndHook =
                {
                    HasShape = true
                },
                UShapedShapeAndHook =
                {
                    HasShape = true
                }
            };
            // The top bar is used only when WorkingRebarAnotherDiameterOnTop is set. It still has
            // to exist before the subscription below.
            WorkingRebarTopDiameter = new RebarBarTypeWrapper("18 A400", 18);
            WorkingRebarParameters = new RebarParameters();

            // Default bar type for transverse shapes, exposed through
            // TransverseShapesDefaultRebarBarType.
            TransverseShapesDefaultRebarBarType = new RebarBarTypeWrapper("8 A240", 8);
            TransverseShapeDefaultParameters = new RebarParameters();

            // Subscription comes last because both wrappers must already be assigned. No geometry
            // is set here, so both position objects stay null until SetFrom receives one.
            SubscribeWorkingRebarBarTypeChanges();
        }

        /// <summary>
        /// Sets the property values from the specified <see cref="BeamReinforcementData"/> object
        /// </summary>
        /// <param name="rd"><see cref="BeamReinforcementData"/></param>
        /// <param name="beamGeometry"><see cref="AdvancedBeamGeometry"/></param>
        public void SetFrom(BeamReinforcementData rd, AdvancedBeamGeometry beamGeometry)
        {
            // Copying runs first. The position objects and their snapshots are handled by the
            // following steps, in an order they depend on.
            CopyPropertiesFrom(rd);
            // A null geometry keeps the current one and its positions. Otherwise the new geometry
            // creates fresh, empty positions.
            if (beamGeometry != null)
                BeamGeometry = beamGeometry;

            // Definitions are built from WorkRebarsPosition, so they are filled only after the
            // geometry has created it.
            FillTransverseShapeDefinitions();

            // Rebars must be restored before shapes, because saved shapes find their rods by
            // display number.
            TrySetWorkRebarPositions(rd.BaseWorkRebarsPositionSdo);

            // Reads rd's snapshot: its stored value if it has one, else one built from rd's live
            // shapes.
            TrySetTransverseShapesPosition(rd.TransverseShapesPositionSdo);

            // Final recomputation after rebars are restored, since the restore may not raise the
            // events this class listens to.
            CalculateReinforcementPercentage();
        }
        
        /// <summary>
        /// Calculating reinforcement percentage in the current section
        /// </summary>
        public void CalculateReinforcementPercentage()
        {
            // Without a working position there is nothing to sum, and the previous values stay.
            if (WorkRebarsPosition == null)
                return;
            double sum = 0;

            // Every rebar in the layout contributes one table area. A single unknown diameter
            // aborts the whole sum.
            foreach (WorkRebarData rebarData in WorkRebarsPosition.RebarsData)
            {
                // search for the diameter of the rod among the model diameters
                var indModel = ReinforcementConstants.ReinforcementModelDiameters.IndexOf(rebarData.Diameter);
                
                // rebar diameter may be not in model diameters list. Search in reinforcement diameters list
                if (indModel == -1)
                    indModel = ReinforcementConstants.ReinforcementDiameters.IndexOf(rebarData.Diameter);

                // no more options
                if (indModel == -1)
                {
                    // An unknown diameter makes both results NaN rather than reporting a partial
                    // sum. CrossSectionSumArea gets no notification on this path.
                    CrossSectionSumArea = double.NaN;
                    ReinforcementPercentage = double.NaN;
                    return;
                }

                // The area table is indexed with the position found in either diameter list, so
                // both lists must line up with ReinforcementAreas.
                sum += ReinforcementConstants.ReinforcementAreas[indModel];
            }

            // The notification is raised by hand because this property's setter is plain and
            // private.
            CrossSectionSumArea = sum;
            OnPropertyChanged(nameof(CrossSectionSumArea));
            
            // Percentage is the area sum × 100 / section area, rounded to two decimals. For
            // example, 800 over 40000 gives 2, and 2400 over 40000 gives 6, which exceeds 5 and
            // shows the warning. BeamGeometry must be non-null here.
            ReinforcementPercentage = Math.Round(CrossSectionSumArea * 100d / BeamGeometry.CrossSectionArea, 2);
        }
        /// <summary>
        /// Only a CrossSectionSumArea notification from the working position triggers
        /// recalculation. The name is matched as a string against this class's property name, and
        /// other property changes there are ignored.
        /// </summary>
        private void WorkRebarsPositionOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(CrossSectionSumArea))
            {
                CalculateReinforcementPercentage();
            }
        }
        
        /// <summary>
        /// Recalculated signals a changed rebar layout, so the available transverse shapes are
        /// rebuilt and the selections reset to the first entries.
        /// </summary>
        private void WorkRebarsPositionOnRecalculated(object sender, EventArgs e)
        {
            FillTransverseShapeDefinitions();
        }

        /// <summary>
        /// Asks Command for an anchoring value based on the main bar type. The result is stored
        /// truncated toward zero, so 279.8 becomes 279, and a NaN result leaves the current value.
        /// </summary>
        private void CalculateStraightJointsAnchoring()
        {
            try
            {
                var ht = Command.GetAnchoringWithChangeTopMost(true, false, WorkingRebarBarType);

                if (!double.IsNaN(ht))
                    WorkRebarJointsStraightAnchoring = (int) ht;
            }
            catch (Exception exception)
            {
                // Errors are shown in a dialog instead of propagating out of the command.
                ExceptionBox.ShowInExceptionBox(exception);
            }
        }

        /// <summary>
        /// Removing before adding keeps one subscription per wrapper even if this runs twice. Both
        /// wrappers share one handler because any diameter change affects the same derived values.
        /// </summary>
        private void SubscribeWorkingRebarBarTypeChanges()
        {
            WorkingRebarBarType.DiameterChanged -= WorkingRebarBarTypeDiameterChanged;
            WorkingRebarBarType.DiameterChanged += WorkingRebarBarTypeDiameterChanged;
            
            WorkingRebarTopDiameter.DiameterChanged -= WorkingRebarBarTypeDiameterChanged;
            WorkingRebarTopDiameter.DiameterChanged += WorkingRebarBarTypeDiameterChanged;
        }
        
        /// <summary>
        /// Refreshes every diameter-dependent binding and recomputes the percentage, since table
        /// areas depend on the diameters.
        /// </summary>
        private void WorkingRebarBarTypeDiameterChanged(object sender, double e)
        {
            OnPropertyChanged(nameof(WrongWorkingRebarCoverMessageVisibility));
            OnPropertyChanged(nameof(TopWorkingRebarCenterBind));
            OnPropertyChanged(nameof(BottomWorkingRebarCenterBind));
            OnPropertyChanged(nameof(SideWorkingRebarCenterBind));
            
            CalculateReinforcementPercentage();
        }

        /// <inheritdoc/>
        public override string GetSaveName()
        {
            // Produces, for example, "<prefix> <size> d16x4" for four 16 bars. It needs
            // BeamGeometry and WorkRebarsPosition to be set.
            return $"{Language.GetItem("h76")} {BeamGeometry.DisplaySize} d{WorkingRebarBarType.NominalDiameterMm}x{WorkRebarsPosition.RebarsData.Count}";
        }

        /// <summary>
        /// The command of calculating the anchorage in straight joints
        /// </summary>
        public ICommand CalculateStraightJointsAnchoringCommand =>
            new RelayCommand(CalculateStraightJointsAnchoring);

        /// <summary>
        /// Description of the type of rod joints
        /// </summary>
        [XmlIgnore]
        public string WorkRebarJointsTypeDescription
        {
            get
            {
                // Only None and Straight have texts. Any other joint type yields an empty string.
                switch (WorkRebarJointsType)
                {
                    case WorkRebarJointsType.None: return Language.GetItem("jt1");
                    case WorkRebarJointsType.Straight: return Language.GetItem("jt2");
                    default: return string.Empty;
                }
            }
        }
        
        /// <summary>
        /// Visibility message about rod anchoring
        /// </summary>
        [XmlIgnore]
        public Visibility WorkRebarJointsStraightAnchoringVisibility =>
            WorkRebarJointsType == WorkRebarJointsType.Straight ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// Bar for transverse rods
        /// </summary>
        public RebarBarTypeWrapper TransverseShapesDefaultRebarBarType { get; set; }

        /// <inheritdoc/>
        protected override void TrySetWorkRebarPositions(BaseWorkRebarsPositionSdo sdo)
        {
            // Nothing is restored without geometry or a snapshot. The snapshot is loaded into the
            // existing position object rather than replacing it, so the event subscriptions made
            // by the setter stay in place.
            if (BeamGeometry == null || sdo == null)
                return;
            WorkRebarsPosition.TrySetFromSdo(sdo);

            // Raised explicitly because the instance is unchanged and its setter is not called.
            OnPropertyChanged(nameof(WorkRebarsPosition));
        }

        /// <inheritdoc/>
        protected override void TrySetTransverseShapesPosition(TransverseShapesPositionSdo sdo)
        {
            // Without a position or a snapshot, the current shapes are kept as they are.
            if (TransverseShapesPosition == null || sdo == null)
                return;

            // Existing shapes are dropped, and definitions are rebuilt from the restored rebars
            // before any matching.
            TransverseShapesPosition.RemoveAllShapes();
            FillTransverseShapeDefinitions();

            foreach (TransverseShapeSdo shapeSdo in sdo.Shapes)
            {
                // A saved shape matches a current definition only on image name, coverage and
                // hook-in-sketch flag within its orientation. The first match is used.
                var definition = shapeSdo.Definition.ShapeOrientation == TransverseShapeOrientation.Horizontal
                    ? HorizontalTransverseShapeDefinitions.FirstOrDefault(d => d.ImageName == shapeSdo.Definition.ImageName
                                                                               && d.Coverage == shapeSdo.Definition.Coverage
                                                                               && d.CanSetHookInSketch == shapeSdo.Definition.CanSetHookInSketch)
                    : VerticalTransverseShapeDefinitions.FirstOrDefault(d => d.ImageName == shapeSdo.Definition.ImageName
                                                                             && d.Coverage == shapeSdo.Definition.Coverage
                                                                             && d.CanSetHookInSketch == shapeSdo.Definition.CanSetHookInSketch);
                // Shapes whose definition no longer exists for this section are skipped.
                if (definition == null)
                    continue;

                var workRebarNumbers = new System.Collections.Generic.List<WorkRebarNumber>();
                foreach (string coveredRodsNumber in shapeSdo.CoveredRodsNumbers)
                {
                    // Saved rods are looked up by display number, and numbers that no longer exist
                    // are dropped. For example, saved rods 1, 2 and 5 with rods 1–4 present give
                    // two numbers.
                    var rebarData = this.WorkRebarsPosition.RebarsData.FirstOrDefault(r => r.Number.DisplayNumber == coveredRodsNumber);
                    if (rebarData != null)
                        workRebarNumbers.Add(rebarData.Number);
                }

                // A shape with no surviving rods is not recreated.
                if (workRebarNumbers.Count < 1)
                    continue;

                // The shape is created with false, unlike the add commands' true, and its defaults
                // are overwritten below.
                var loadedShape = TransverseShapesPosition.AddShape(definition, false);
                if (loadedShape != null)
                {
                    // Saved data is applied only when the rod count fits the new shape. Continuing
                    // the example, two matched rods against a three-rod default removes the shape.
                    if (loadedShape.CoveredRodsNumbers.Count == workRebarNumbers.Count)
                    {
                        loadedShape.HookType = shapeSdo.HookType;
                        loadedShape.RebarBarTypeWrapper.SetFrom(shapeSdo.RebarBarTypeWrapper);
                        // Parameters are cloned, so the loaded shape doesn't share them with the
                        // snapshot.
                        loadedShape.Parameters = shapeSdo.Parameters.Clone();
                        loadedShape.CoveredRodsNumbers.Clear();
                        workRebarNumbers.ForEach(loadedShape.CoveredRodsNumbers.Add);
                        // Curves are regenerated after the rods change, so the drawing follows the
                        // restored numbers.
                        loadedShape.DrawingData.GenerateCurves();
                    }
                    else
                    {
                        // can't fit it in already loaded, remove it
                        TransverseShapesPosition.RemoveShape(loadedShape);
                    }
                }
            }

            // Raised explicitly because the shapes changed inside the same instance.
            OnPropertyChanged(nameof(TransverseShapesPosition));
        }

        /// <summary>
        /// Fills the array of <see cref="TransverseShapeDefinition"/> with items
        /// based on the parameters of the longitudinal rebar cross-section <see cref="WorkRebarsPosition"/>
        /// </summary>
        public void FillTransverseShapeDefinitions()
        {
            try
            {
                // Both lists are cleared first, so repeated calls from SetFrom, the restore and
                // Recalculated don't accumulate entries.
                HorizontalTransverseShapeDefinitions.Clear();
                VerticalTransverseShapeDefinitions.Clear();
                
                // Sorted by ascending coverage, so the first entry, selected below, has the
                // smallest coverage.
                foreach (var d in TransverseShapeDefinitionFactory
                             .Instance
                             .GetDefinitions(WorkRebarsPosition)
                             .OrderBy(d => d.Coverage))
                {
                    switch (d.ShapeOrientation)
                    {
                        case TransverseShapeOrientation.Horizontal:
                            HorizontalTransverseShapeDefinitions.Add(d);
                            break;
                        case TransverseShapeOrientation.Vertical:
                            VerticalTransverseShapeDefinitions.Add(d);
                            break;
                        default:
                            // An unexpected orientation throws into the catch below, leaving the
                            // lists filled only up to that item.
                            throw new ArgumentOutOfRangeException();
                    }
                }

                // FirstOrDefault leaves a selection null when its list is empty.
                SelectedHorizontalTransverseShapeDefinition = HorizontalTransverseShapeDefinitions.FirstOrDefault();
                SelectedVerticalTransverseShapeDefinition = VerticalTransverseShapeDefinitions.FirstOrDefault();
            }
            catch (Exception exception)
            {
                // Errors, including the factory's, are shown rather than thrown, so callers such
                // as SetFrom carry on with whatever lists were built.
                ExceptionBox.ShowInExceptionBox(exception);
            }
        }
    }
}
