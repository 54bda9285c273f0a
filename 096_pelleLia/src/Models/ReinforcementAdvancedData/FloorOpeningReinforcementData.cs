/*
 * Holds the user-editable settings for several reinforcement bar groups: straight longitudinal and
 * transverse bars, U-shaped bars in two directions, tied stirrups in two directions, and diagonal
 * bars. Each setting is a property that ignores equal values and otherwise raises PropertyChanged,
 * so a bound view refreshes. Some setters also announce the derived CanCreate flags that depend on
 * them. Members marked XmlIgnore are left out of XML serialization because they are computed or
 * localized on each read. CalculateAnchoringCommand lets the view request an anchoring value for
 * one group by tag, and the result is written back through that group's property.
 */
namespace pelleLia.Models.ReinforcementAdvancedData
{
    using System;
    using System.Windows.Input;
    using System.Xml.Serialization;
    using Autodesk.Revit.DB;
    using ModPlusAPI;
    using ModPlusAPI.Mvvm;
    using ModPlusAPI.Windows;
    using Reinforcement.Common.Models;
    using Reinforcement.Common.Models.ReinforcementAdvancedData;
    using Enums;
    using pelleLia.Application;

    public class FloorOpeningReinforcementData : BaseReinforcementData
    {
        /// <summary>
        /// Bar-type wrappers start null here and are all assigned in the constructor.
        /// </summary>
        private RebarBarTypeWrapper _longitudinalRebarBarType;
        private RebarBarTypeWrapper _transverseRebarBarType;
        private RebarBarTypeWrapper _longUShapedRebarBarType;
        private RebarBarTypeWrapper _transUShapedRebarBarType;
        /// <summary>
        /// These defaults hold for a new instance until values are assigned through the properties.
        /// </summary>
        private bool _createLongitudinalRebars = true;
        private int _longitudinalRebarsOffset = 50;
        private int _longitudinalAnchoring = 500;
        private int _longitudinalRowCount = 1;
        private int _longitudinalStep = 100;
        private bool _correctIfHitByBackgroundLongitudinalRebars = true;
        private bool _createTransverseRebars = true;
        private int _transverseRebarsOffset = 50;
        private int _transverseAnchoring = 500;
        private int _transverseRowCount = 1;
        private int _transverseStep = 100;
        private bool _correctIfHitByBackgroundTransverseRebars = true;
        private bool _createLongUShapedRebars = true;
        /// <summary>
        /// U-shaped bars and stirrups start with a step of 200, while straight and diagonal bars
        /// start at 100.
        /// </summary>
        private int _longUShapedRebarStep = 200;
        private int _longUShapedRebarAnchoring = 500;
        private bool _longUShapedUseStepOfBackgroundReinforcement = true;
        private bool _longUShapedCutBySlabSolid = true;
        private bool _createTransUShapedRebars = true;
        private int _transUShapedRebarStep = 200;
        private int _transUShapedRebarAnchoring = 500;
        private bool _transUShapedUseStepOfBackgroundReinforcement = true;
        private bool _transUShapedCutBySlabSolid = true;
        /// <summary>
        /// Tied stirrups and diagonal bars are off by default (bool defaults to false), unlike the
        /// other groups, which start enabled.
        /// </summary>
        private bool _createLongTiedStirrups;
        private RebarBarTypeWrapper _longTiedStirrupsRebarBarType;
        private int _longTiedStirrupsStep = 200;
        private OpeningTiedStirrupLayout _longTiedStirrupsLayout = OpeningTiedStirrupLayout.ByOpeningSide;
        private bool _longTiedStirrupsUseStepOfBackgroundReinforcement;
        private bool _createTransTiedStirrups;
        private RebarBarTypeWrapper _transTiedStirrupsRebarBarType;
        private int _transTiedStirrupsStep = 200;
        private OpeningTiedStirrupLayout _transTiedStirrupsLayout = OpeningTiedStirrupLayout.ByOpeningSide;
        private bool _transTiedStirrupsUseStepOfBackgroundReinforcement;
        private bool _createDiagonalRebars;
        private RebarBarTypeWrapper _diagonalRebarBarType;
        private int _diagonalRebarOffset = 50;
        private int _diagonalLength = 800;
        /// <summary>
        /// Diagonal bars default to two rows, while the straight groups default to one.
        /// </summary>
        private int _diagonalRowCount = 2;
        private int _diagonalStep = 100;

        /// <summary>
        /// Gives every group a default bar type and its own RebarParameters instance, so later
        /// reads need no null checks. Each wrapper turns on only the shape that fits its group:
        /// straight for longitudinal, transverse and diagonal bars, U-shaped for the U groups, and
        /// girth with hooks for the stirrups. The nested initializers set flags on shape objects
        /// the wrapper already holds rather than replacing them.
        /// </summary>
        public FloorOpeningReinforcementData()
        {
            // Обычная продольная арматура
            LongitudinalRebarBarType = new RebarBarTypeWrapper("12 A400", 12)
            {
                StraightShapeAndHook =
                {
                    HasShape = true
                }
            };
            // Top and bottom get separate parameter objects, so editing one never changes the
            // other.
            TopLongitudinalParameters = new RebarParameters();
            BottomLongitudinalParameters = new RebarParameters();
            // Поперечная арматура
            TransverseRebarBarType = new RebarBarTypeWrapper("12 A400", 12)
            {
                StraightShapeAndHook =
                {
                    HasShape = true
                }
            };
            TopTransverseParameters = new RebarParameters();
            BottomTransverseParameters = new RebarParameters();
            // Усилительная U-образная арматура директиные пояса
            LongUShapedRebarBarType = new RebarBarTypeWrapper("12 A400", 12)
            {
                UShapedShapeAndHook =
                {
                    HasShape = true
                }
            };
            LongUShapedParameters = new RebarParameters();
            // Усилительная U-образная арматура под директивные пояса
            TransUShapedRebarBarType = new RebarBarTypeWrapper("12 A400", 12)
            {
                UShapedShapeAndHook =
                {
                    HasShape = true
                }
            };
            TransUShapedParameters = new RebarParameters();
            // Выносные хомуты 1
            LongTiedStirrupsRebarBarType = new RebarBarTypeWrapper("8 A240", 8)
            {
                GirthShapeAndHook =
                {
                    HasShape = true,
                    HasHook = true
                }
            };
            LongTiedStirrupsParameters = new RebarParameters();
            // Выносные хомуты 2
            TransTiedStirrupsRebarBarType = new RebarBarTypeWrapper("8 A240", 8)
            {
                GirthShapeAndHook =
                {
                    HasShape = true,
                    HasHook = true
                }
            };
            TransTiedStirrupsParameters = new RebarParameters();
            // Диагональная арматура в углах
            DiagonalRebarBarType = new RebarBarTypeWrapper("12 A400", 12)
            {
                StraightShapeAndHook =
                {
                    HasShape = true
                }
            };
            DiagonalParameters = new RebarParameters();
        }

        public override string Note { get; set; }

        /// <summary>
        /// Each read builds a new RelayCommand, which passes its string parameter as the tag to
        /// CalculateAnchoring.
        /// </summary>
        public ICommand CalculateAnchoringCommand => new RelayCommand<string>(CalculateAnchoring);

        /// <summary>
        /// Switching longitudinal bars on or off changes CanCreateLongTiedStirrups, so the setter
        /// also asks the view to re-read that flag.
        /// </summary>
        public bool CreateLongitudinalRebars
        {
            get => _createLongitudinalRebars;
            set
            {
                if (_createLongitudinalRebars == value)
                    return;
                _createLongitudinalRebars = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(CanCreateLongTiedStirrups));
            }
        }

        public int LongitudinalRebarsOffset
        {
            get => _longitudinalRebarsOffset;
            set
            {
                if (_longitudinalRebarsOffset == value)
                    return;
                _longitudinalRebarsOffset = value;
                OnPropertyChanged();
            }
        }

        public RebarBarTypeWrapper LongitudinalRebarBarType
        {
            get => _longitudinalRebarBarType;
            set
            {
                // Uses object.Equals, so whether a different but equal wrapper is stored depends
                // on RebarBarTypeWrapper's own equality.
                if (Equals(value, _longitudinalRebarBarType)) return;
                _longitudinalRebarBarType = value;
                OnPropertyChanged();
            }
        }

        public RebarParameters TopLongitudinalParameters { get; set; }

        /// <summary>
        /// Localized header looked up in the language resources on every read.
        /// </summary>
        [XmlIgnore]
        public string TopMeshParametersHeader => Language.GetItem("h121");

        public RebarParameters BottomLongitudinalParameters { get; set; }

        [XmlIgnore]
        public string BottomMeshParametersHeader => Language.GetItem("h122");

        /// <summary>
        /// Set either by the user or by CalculateAnchoring with the truncated lookup result.
        /// </summary>
        public int LongitudinalAnchoring
        {
            get => _longitudinalAnchoring;
            set
            {
                if (_longitudinalAnchoring == value)
                    return;
                _longitudinalAnchoring = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A count above 1 is one condition of CanCreateLongTiedStirrups, so that flag is notified
        /// as well.
        /// </summary>
        public int LongitudinalRowCount
        {
            get => _longitudinalRowCount;
            set
            {
                if (_longitudinalRowCount == value)
                    return;
                _longitudinalRowCount = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(CanCreateLongTiedStirrups));
            }
        }

        public int LongitudinalStep
        {
            get => _longitudinalStep;
            set
            {
                if (_longitudinalStep == value)
                    return;
                _longitudinalStep = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// While this is true, CanCreateLongTiedStirrups is false whatever the other settings are.
        /// </summary>
        public bool CorrectIfHitByBackgroundLongitudinalRebars
        {
            get => _correctIfHitByBackgroundLongitudinalRebars;
            set
            {
                if (_correctIfHitByBackgroundLongitudinalRebars == value)
                    return;
                _correctIfHitByBackgroundLongitudinalRebars = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(CanCreateLongTiedStirrups));
            }
        }

        /// <summary>
        /// Mirrors the longitudinal group: this, TransverseRowCount and
        /// CorrectIfHitByBackgroundTransverseRebars together decide CanCreateTransTiedStirrups.
        /// </summary>
        public bool CreateTransverseRebars
        {
            get => _createTransverseRebars;
            set
            {
                if (_createTransverseRebars == value)
                    return;
                _createTransverseRebars = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(CanCreateTransTiedStirrups));
            }
        }

        public int TransverseRebarsOffset
        {
            get => _transverseRebarsOffset;
            set
            {
                if (_transverseRebarsOffset == value)
                    return;
                _transverseRebarsOffset = value;
                OnPropertyChanged();
            }
        }

        public RebarBarTypeWrapper TransverseRebarBarType
        {
            get => _transverseRebarBarType;
            set
            {
                if (Equals(value, _transverseRebarBarType)) return;
                _transverseRebarBarType = value;
                OnPropertyChanged();
            }
        }

        public RebarParameters TopTransverseParameters { get; set; }

        public RebarParameters BottomTransverseParameters { get; set; }

        public int TransverseAnchoring
        {
            get => _transverseAnchoring;
            set
            {
                if (_transverseAnchoring == value)
                    return;
                _transverseAnchoring = value;
                OnPropertyChanged();
            }
        }

        public int TransverseRowCount
        {
            get => _transverseRowCount;
            set
            {
                if (_transverseRowCount == value)
                    return;
                _transverseRowCount = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(CanCreateTransTiedStirrups));
            }
        }

        public int TransverseStep
        {
            get => _transverseStep;
            set
            {
                if (_transverseStep == value)
                    return;
                _transverseStep = value;
                OnPropertyChanged();
            }
        }

        public bool CorrectIfHitByBackgroundTransverseRebars
        {
            get => _correctIfHitByBackgroundTransverseRebars;
            set
            {
                if (_correctIfHitByBackgroundTransverseRebars == value)
                    return;
                _correctIfHitByBackgroundTransverseRebars = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(CanCreateTransTiedStirrups));
            }
        }

        /// <summary>
        /// From here on, setters notify only their own property, since no derived flag reads the
        /// U-shaped, stirrup or diagonal settings.
        /// </summary>
        public bool CreateLongUShapedRebars
        {
            get => _createLongUShapedRebars;
            set
            {
                if (value == _createLongUShapedRebars) return;
                _createLongUShapedRebars = value;
                OnPropertyChanged();
            }
        }

        public RebarBarTypeWrapper LongUShapedRebarBarType
        {
            get => _longUShapedRebarBarType;
            set
            {
                if (Equals(value, _longUShapedRebarBarType)) return;
                _longUShapedRebarBarType = value;
                OnPropertyChanged();
            }
        }

        public RebarParameters LongUShapedParameters { get; set; }

        public int LongUShapedRebarStep
        {
            get => _longUShapedRebarStep;
            set
            {
                if (value == _longUShapedRebarStep) return;
                _longUShapedRebarStep = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Filled by CalculateAnchoring when the tag is "LongUShaped".
        /// </summary>
        public int LongUShapedRebarAnchoring
        {
            get => _longUShapedRebarAnchoring;
            set
            {
                if (value == _longUShapedRebarAnchoring) return;
                _longUShapedRebarAnchoring = value;
                OnPropertyChanged();
            }
        }

        public bool LongUShapedUseStepOfBackgroundReinforcement
        {
            get => _longUShapedUseStepOfBackgroundReinforcement;
            set
            {
                if (_longUShapedUseStepOfBackgroundReinforcement == value)
                    return;
                _longUShapedUseStepOfBackgroundReinforcement = value;
                OnPropertyChanged();
            }
        }

        public bool LongUShapedCutBySlabSolid
        {
            get => _longUShapedCutBySlabSolid;
            set
            {
                if (_longUShapedCutBySlabSolid == value)
                    return;
                _longUShapedCutBySlabSolid = value;
                OnPropertyChanged();
            }
        }

        public bool CreateTransUShapedRebars
        {
            get => _createTransUShapedRebars;
            set
            {
                if (value == _createTransUShapedRebars) return;
                _createTransUShapedRebars = value;
                OnPropertyChanged();
            }
        }

        public RebarBarTypeWrapper TransUShapedRebarBarType
        {
            get => _transUShapedRebarBarType;
            set
            {
                if (Equals(value, _transUShapedRebarBarType)) return;
                _transUShapedRebarBarType = value;
                OnPropertyChanged();
            }
        }

        public RebarParameters TransUShapedParameters { get; set; }

        public int TransUShapedRebarStep
        {
            get => _transUShapedRebarStep;
            set
            {
                if (value == _transUShapedRebarStep) return;
                _transUShapedRebarStep = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Filled by CalculateAnchoring when the tag is "TransUShaped".
        /// </summary>
        public int TransUShapedRebarAnchoring
        {
            get => _transUShapedRebarAnchoring;
            set
            {
                if (value == _transUShapedRebarAnchoring) return;
                _transUShapedRebarAnchoring = value;
                OnPropertyChanged();
            }
        }

        public bool TransUShapedUseStepOfBackgroundReinforcement
        {
            get => _transUShapedUseStepOfBackgroundReinforcement;
            set
            {
                if (_transUShapedUseStepOfBackgroundReinforcement == value)
                    return;
                _transUShapedUseStepOfBackgroundReinforcement = value;
                OnPropertyChanged();
            }
        }

        public bool TransUShapedCutBySlabSolid
        {
            get => _transUShapedCutBySlabSolid;
            set
            {
                if (_transUShapedCutBySlabSolid == value)
                    return;
                _transUShapedCutBySlabSolid = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// True only when longitudinal bars are created, there are at least two rows, and hit
        /// correction is off. For example, 2 rows with correction off gives true, while 1 row gives
        /// false. It is recomputed on each read, and the three setters it depends on raise its
        /// change notice.
        /// </summary>
        [XmlIgnore]
        public bool CanCreateLongTiedStirrups =>
            CreateLongitudinalRebars
            && LongitudinalRowCount > 1
            && !CorrectIfHitByBackgroundLongitudinalRebars;

        /// <summary>
        /// Stored as given; the setter does not consult CanCreateLongTiedStirrups, so this can stay
        /// true after those conditions stop holding.
        /// </summary>
        public bool CreateLongTiedStirrups
        {
            get => _createLongTiedStirrups;
            set
            {
                if (_createLongTiedStirrups == value)
                    return;
                _createLongTiedStirrups = value;
                OnPropertyChanged();
            }
        }

        public RebarBarTypeWrapper LongTiedStirrupsRebarBarType
        {
            get => _longTiedStirrupsRebarBarType;
            set
            {
                if (Equals(value, _longTiedStirrupsRebarBarType)) return;
                _longTiedStirrupsRebarBarType = value;
                OnPropertyChanged();
            }
        }

        public RebarParameters LongTiedStirrupsParameters { get; set; }

        public int LongTiedStirrupsStep
        {
            get => _longTiedStirrupsStep;
            set
            {
                if (_longTiedStirrupsStep == value) return;
                _longTiedStirrupsStep = value;
                OnPropertyChanged();
            }
        }

        public OpeningTiedStirrupLayout LongTiedStirrupsLayout
        {
            get => _longTiedStirrupsLayout;
            set
            {
                if (_longTiedStirrupsLayout == value) return;
                _longTiedStirrupsLayout = value;
                OnPropertyChanged();
            }
        }

        public bool LongTiedStirrupsUseStepOfBackgroundReinforcement
        {
            get => _longTiedStirrupsUseStepOfBackgroundReinforcement;
            set
            {
                if (_longTiedStirrupsUseStepOfBackgroundReinforcement == value)
                    return;
                _longTiedStirrupsUseStepOfBackgroundReinforcement = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Same rule as CanCreateLongTiedStirrups, applied to the transverse settings.
        /// </summary>
        [XmlIgnore]
        public bool CanCreateTransTiedStirrups =>
            CreateTransverseRebars
            && TransverseRowCount > 1
            && !CorrectIfHitByBackgroundTransverseRebars;

        /// <summary>
        /// Like CreateLongTiedStirrups, stored without checking CanCreateTransTiedStirrups.
        /// </summary>
        public bool CreateTransTiedStirrups
        {
            get => _createTransTiedStirrups;
            set
            {
                if (_createTransTiedStirrups == value)
                    return;
                _createTransTiedStirrups = value;
                OnPropertyChanged();
            }
        }

        public RebarBarTypeWrapper TransTiedStirrupsRebarBarType
        {
            get => _transTiedStirrupsRebarBarType;
            set
            {
                if (Equals(value, _transTiedStirrupsRebarBarType)) return;
                _transTiedStirrupsRebarBarType = value;
                OnPropertyChanged();
            }
        }

        public RebarParameters TransTiedStirrupsParameters { get; set; }

        public int TransTiedStirrupsStep
        {
            get => _transTiedStirrupsStep;
            set
            {
                if (_transTiedStirrupsStep == value) return;
                _transTiedStirrupsStep = value;
                OnPropertyChanged();
            }
        }

        public OpeningTiedStirrupLayout TransTiedStirrupsLayout
        {
            get => _transTiedStirrupsLayout;
            set
            {
                if (_transTiedStirrupsLayout == value) return;
                _transTiedStirrupsLayout = value;
                OnPropertyChanged();
            }
        }

        public bool TransTiedStirrupsUseStepOfBackgroundReinforcement
        {
            get => _transTiedStirrupsUseStepOfBackgroundReinforcement;
            set
            {
                if (_transTiedStirrupsUseStepOfBackgroundReinforcement == value)
                    return;
                _transTiedStirrupsUseStepOfBackgroundReinforcement = value;
                OnPropertyChanged();
            }
        }

        public bool CreateDiagonalRebars
        {
            get => _createDiagonalRebars;
            set
            {
                // For bool and int values, Equals compares values just as == would.
                if (Equals(value, _createDiagonalRebars)) return;
                _createDiagonalRebars = value;
                OnPropertyChanged();
            }
        }

        public RebarBarTypeWrapper DiagonalRebarBarType
        {
            get => _diagonalRebarBarType;
            set
            {
                if (Equals(value, _diagonalRebarBarType)) return;
                _diagonalRebarBarType = value;
                OnPropertyChanged();
            }
        }

        public RebarParameters DiagonalParameters { get; set; }

        public int DiagonalRebarOffset
        {
            get => _diagonalRebarOffset;
            set
            {
                if (Equals(value, _diagonalRebarOffset)) return;
                _diagonalRebarOffset = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// CalculateAnchoring sets this to twice the anchoring value, not to the anchoring value
        /// itself.
        /// </summary>
        public int DiagonalLength
        {
            get => _diagonalLength;
            set
            {
                if (Equals(value, _diagonalLength)) return;
                _diagonalLength = value;
                OnPropertyChanged();
            }
        }

        public int DiagonalRowCount
        {
            get => _diagonalRowCount;
            set
            {
                if (Equals(value, _diagonalRowCount)) return;
                _diagonalRowCount = value;
                OnPropertyChanged();
            }
        }
        
        public int DiagonalStep
        {
            get => _diagonalStep;
            set
            {
                if (_diagonalStep == value)
                    return;
                _diagonalStep = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Save name is a localized string taken from the language resources.
        /// </summary>
        public override string GetSaveName()
        {
            return Language.GetItem("h17");
        }

        /// <summary>
        /// Looks up an anchoring value for the bar group named by tag and writes it through the
        /// matching property, which raises PropertyChanged. An unknown tag does nothing, and a NaN
        /// result leaves the current value untouched. Any exception from the lookup is shown in a
        /// message box rather than escaping from the command.
        /// </summary>
        private void CalculateAnchoring(string tag)
        {
            try
            {
                switch (tag)
                {
                    case "Longitudinal":
                        var hsLong = hs(LongitudinalRebarBarType);
                        // The int cast truncates toward zero, so 412.7 becomes 412.
                        if (!double.IsNaN(hsLong))
                            LongitudinalAnchoring = (int)hsLong;
                        break;
                    case "Transverse":
                        var hsTrans = hs(TransverseRebarBarType);
                        if (!double.IsNaN(hsTrans))
                            TransverseAnchoring = (int)hsTrans;
                        break;
                    case "LongUShaped":
                        var hsLongUShaped = hs(LongUShapedRebarBarType);
                        if (!double.IsNaN(hsLongUShaped))
                            LongUShapedRebarAnchoring = (int)hsLongUShaped;
                        break;
                    case "TransUShaped":
                        var hsTransUShaped = hs(TransUShapedRebarBarType);
                        if (!double.IsNaN(hsTransUShaped))
                            TransUShapedRebarAnchoring = (int)hsTransUShaped;
                        break;
                    case "Diagonal":
                        var hsDiagonal = hs(DiagonalRebarBarType);
                        // Truncates before doubling: 412.7 becomes 412, giving a length of 824.
                        if (!double.IsNaN(hsDiagonal))
                            DiagonalLength = 2 * (int)hsDiagonal;
                        break;
                }
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
            }
        }

        /// <summary>
        /// Forwards the wrapper to Command.GetAnchoringWithChangeTopMost with fixed true and false
        /// arguments; CalculateAnchoring treats a NaN result as no value.
        /// </summary>
        internal static double hs(RebarBarTypeWrapper rebarBarTypeWrapper) =>
            Command.GetAnchoringWithChangeTopMost(true, false, rebarBarTypeWrapper);
    }
}
