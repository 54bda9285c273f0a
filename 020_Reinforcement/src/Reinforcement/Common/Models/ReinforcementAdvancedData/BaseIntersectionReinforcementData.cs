/*
 * Holds the settings for three kinds of intersection reinforcement: corner, T-shaped and cross.
 * Each kind has a create flag, a type, and two bars. Each bar has a bar type wrapper, a parameters
 * object and an integer anchoring length. Every field except the parameters raises
 * PropertyChanged, but only when the value actually changes. CalculateAnchoringCommand takes a tag
 * string that names one bar. It asks the derived type's GetAnchoring for that bar's wrapper and
 * writes the result into the matching anchoring property. Errors from that path are caught and
 * shown in an exception box instead of propagating.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Autodesk.Revit.DB;
using ModPlusAPI.Mvvm;
using Reinforcement.Common.Enums;
using ExceptionBox = ModPlusAPI.Windows.ExceptionBox;

namespace Reinforcement.Common.Models.ReinforcementAdvancedData
{
    public abstract class BaseIntersectionReinforcementData : BaseReinforcementData
    {
        /// <summary>
        /// All three kinds start out enabled, with type A and an anchoring of 400 for every bar.
        /// </summary>
        private bool _cornerCreate = true;
        private IntersectionCornerReinforcementType _cornerReinforcementType = IntersectionCornerReinforcementType.TypeA;
        private int _cornerFirstBarAnchoring = 400;
        private int _cornerSecondBarAnchoring = 400;
        private bool _tshapedCreate = true;
        private IntersectionTshapedReinforcementType _tshapedReinforcementType = IntersectionTshapedReinforcementType.TypeA;
        private int _tshapedFirstBarAnchoring = 400;
        private int _tshapedSecondBarAnchoring = 400;
        private bool _crossCreate = true;
        private IntersectionCrossReinforcementType _crossReinforcementType = IntersectionCrossReinforcementType.TypeA;
        private int _crossFirstBarAnchoring = 400;
        private int _crossSecondBarAnchoring = 400;
        /// <summary>
        /// These stay null until a caller assigns them, so GetAnchoring can receive null if a
        /// command runs before the wrappers are set.
        /// </summary>
        private RebarBarTypeWrapper _cornerFirstBarRebarBarType;
        private RebarBarTypeWrapper _cornerSecondBarRebarBarType;
        private RebarBarTypeWrapper _tshapedFirstBarRebarBarType;
        private RebarBarTypeWrapper _tshapedSecondBarRebarBarType;
        private RebarBarTypeWrapper _crossFirstBarRebarBarType;
        private RebarBarTypeWrapper _crossSecondBarRebarBarType;

        protected BaseIntersectionReinforcementData()
        {
            // The command parameter is the tag string that CalculateAnchoring switches on.
            CalculateAnchoringCommand = new RelayCommand<string>(CalculateAnchoring);
        }

        /// <summary>
        /// Returning NaN means no value could be found, and CalculateAnchoring then leaves the
        /// current anchoring unchanged.
        /// </summary>
        protected abstract double GetAnchoring(RebarBarTypeWrapper rebarBarTypeWrapper);

        /// <summary>
        /// Whether corner reinforcement is wanted. The T-shaped and cross flags below follow the
        /// same pattern.
        /// </summary>
        public bool CornerCreate
        {
            get => _cornerCreate;
            set
            {
                if (value == _cornerCreate)
                    return;
                _cornerCreate = value;
                OnPropertyChanged();
            }
        }

        public IntersectionCornerReinforcementType CornerReinforcementType
        {
            get => _cornerReinforcementType;
            set
            {
                if (value == _cornerReinforcementType)
                    return;
                _cornerReinforcementType = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Changes are detected with Equals, so the wrapper type's own equality decides whether a
        /// notification is raised.
        /// </summary>
        public RebarBarTypeWrapper CornerFirstBarRebarBarType
        {
            get => _cornerFirstBarRebarBarType;
            set
            {
                if (Equals(value, _cornerFirstBarRebarBarType))
                    return;
                _cornerFirstBarRebarBarType = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A plain auto-property with no notification. BaseReinforcementData.CopyPropertiesFrom
        /// raises PropertyChanged for it by hand after cloning.
        /// </summary>
        public RebarParameters CornerFirstParameters { get; set; }

        /// <summary>
        /// Integer length. A calculated value is truncated toward zero before it is stored here.
        /// </summary>
        public int CornerFirstBarAnchoring
        {
            get => _cornerFirstBarAnchoring;
            set
            {
                if (value == _cornerFirstBarAnchoring)
                    return;
                _cornerFirstBarAnchoring = value;
                OnPropertyChanged();
            }
        }

        public RebarBarTypeWrapper CornerSecondBarRebarBarType
        {
            get => _cornerSecondBarRebarBarType;
            set
            {
                if (Equals(value, _cornerSecondBarRebarBarType))
                    return;
                _cornerSecondBarRebarBarType = value;
                OnPropertyChanged();
            }
        }

        public RebarParameters CornerSecondParameters { get; set; }

        public int CornerSecondBarAnchoring
        {
            get => _cornerSecondBarAnchoring;
            set
            {
                if (value == _cornerSecondBarAnchoring)
                    return;
                _cornerSecondBarAnchoring = value;
                OnPropertyChanged();
            }
        }

        public bool TshapedCreate
        {
            get => _tshapedCreate;
            set
            {
                if (value == _tshapedCreate)
                    return;
                _tshapedCreate = value;
                OnPropertyChanged();
            }
        }

        public IntersectionTshapedReinforcementType TshapedReinforcementType
        {
            get => _tshapedReinforcementType;
            set
            {
                // Equals on two enum values boxes them, but the result matches == on the same
                // values.
                if (Equals(value, _tshapedReinforcementType))
                    return;
                _tshapedReinforcementType = value;
                OnPropertyChanged();
            }
        }

        public RebarBarTypeWrapper TshapedFirstBarRebarBarType
        {
            get => _tshapedFirstBarRebarBarType;
            set
            {
                if (Equals(value, _tshapedFirstBarRebarBarType))
                    return;
                _tshapedFirstBarRebarBarType = value;
                OnPropertyChanged();
            }
        }

        public RebarParameters TshapedFirstParameters { get; set; }

        /// <summary>
        /// Equals on two ints compares their values, so this behaves like the == checks used on the
        /// corner properties.
        /// </summary>
        public int TshapedFirstBarAnchoring
        {
            get => _tshapedFirstBarAnchoring;
            set
            {
                if (Equals(value, _tshapedFirstBarAnchoring))
                    return;
                _tshapedFirstBarAnchoring = value;
                OnPropertyChanged();
            }
        }

        public RebarBarTypeWrapper TshapedSecondBarRebarBarType
        {
            get => _tshapedSecondBarRebarBarType;
            set
            {
                if (Equals(value, _tshapedSecondBarRebarBarType))
                    return;
                _tshapedSecondBarRebarBarType = value;
                OnPropertyChanged();
            }
        }

        public RebarParameters TshapedSecondParameters { get; set; }

        public int TshapedSecondBarAnchoring
        {
            get => _tshapedSecondBarAnchoring;
            set
            {
                if (Equals(value, _tshapedSecondBarAnchoring))
                    return;
                _tshapedSecondBarAnchoring = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The cross group repeats the corner and T-shaped pattern field for field.
        /// </summary>
        public bool CrossCreate
        {
            get => _crossCreate;
            set
            {
                if (value == _crossCreate)
                    return;
                _crossCreate = value;
                OnPropertyChanged();
            }
        }

        public IntersectionCrossReinforcementType CrossReinforcementType
        {
            get => _crossReinforcementType;
            set
            {
                if (value == _crossReinforcementType)
                    return;
                _crossReinforcementType = value;
                OnPropertyChanged();
            }
        }

        public RebarBarTypeWrapper CrossFirstBarRebarBarType
        {
            get => _crossFirstBarRebarBarType;
            set
            {
                if (Equals(value, _crossFirstBarRebarBarType))
                    return;
                _crossFirstBarRebarBarType = value;
                OnPropertyChanged();
            }
        }

        public RebarParameters CrossFirstParameters { get; set; }

        public int CrossFirstBarAnchoring
        {
            get => _crossFirstBarAnchoring;
            set
            {
                if (Equals(value, _crossFirstBarAnchoring))
                    return;
                _crossFirstBarAnchoring = value;
                OnPropertyChanged();
            }
        }

        public RebarBarTypeWrapper CrossSecondBarRebarBarType
        {
            get => _crossSecondBarRebarBarType;
            set
            {
                if (Equals(value, _crossSecondBarRebarBarType))
                    return;
                _crossSecondBarRebarBarType = value;
                OnPropertyChanged();
            }
        }

        public RebarParameters CrossSecondParameters { get; set; }

        public int CrossSecondBarAnchoring
        {
            get => _crossSecondBarAnchoring;
            set
            {
                if (Equals(value, _crossSecondBarAnchoring))
                    return;
                _crossSecondBarAnchoring = value;
                OnPropertyChanged();
            }
        }

        [SuppressMessage("ReSharper", "StringLiteralTypo")]
        public System.Windows.Input.ICommand CalculateAnchoringCommand { get; }

        /// <summary>
        /// Tags are matched exactly, including case. An unknown tag falls through the switch and
        /// changes nothing.
        /// </summary>
        [SuppressMessage("ReSharper", "StringLiteralTypo")]
        private void CalculateAnchoring(string tag)
        {
            try
            {
                switch (tag)
                {
                    case "Corner1":
                        // The wrapper is passed as it is, so the derived GetAnchoring must cope
                        // with a bar type that is still null.
                        var anchoringCorner1 = GetAnchoring(CornerFirstBarRebarBarType);
                        // The cast truncates toward zero: 412.7 becomes 412, and -0.5 becomes 0.
                        if (!double.IsNaN(anchoringCorner1))
                            CornerFirstBarAnchoring = (int)anchoringCorner1;
                        break;
                    case "Corner2":
                        var anchoringCorner2 = GetAnchoring(CornerSecondBarRebarBarType);
                        if (!double.IsNaN(anchoringCorner2))
                            CornerSecondBarAnchoring = (int)anchoringCorner2;
                        break;
                    case "Tshaped1":
                        var anchoringTshaped1 = GetAnchoring(TshapedFirstBarRebarBarType);
                        if (!double.IsNaN(anchoringTshaped1))
                            TshapedFirstBarAnchoring = (int)anchoringTshaped1;
                        break;
                    case "Tshaped2":
                        var anchoringTshaped2 = GetAnchoring(TshapedSecondBarRebarBarType);
                        if (!double.IsNaN(anchoringTshaped2))
                            TshapedSecondBarAnchoring = (int)anchoringTshaped2;
                        break;
                    case "Cross1":
                        var anchoringCross1 = GetAnchoring(CrossFirstBarRebarBarType);
                        if (!double.IsNaN(anchoringCross1))
                            CrossFirstBarAnchoring = (int)anchoringCross1;
                        break;
                    case "Cross2":
                        var anchoringCross2 = GetAnchoring(CrossSecondBarRebarBarType);
                        if (!double.IsNaN(anchoringCross2))
                            CrossSecondBarAnchoring = (int)anchoringCross2;
                        break;
                }
            }
            catch (Exception exception)
            {
                // Any exception, including one thrown from GetAnchoring, is shown to the user, and
                // the anchoring values keep whatever was set before the failure.
                ExceptionBox.ShowInExceptionBox(exception);
            }
        }
    }
}
