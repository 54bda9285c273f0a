/*
 * Holds the user-editable options for the flat and room commands as one observable object. It
 * combines scalar switches with change notification, six nested settings objects, a list of
 * allowable functional purposes and five room parameter filters. Scalar setters skip notification
 * when the value is unchanged, and a few setters also notify the read-only properties derived from
 * them so bound views refresh. Clone builds an independent copy member by member, replacing the
 * default nested objects made by the constructor with copies of the source's. Derived members are
 * either XmlIgnore or get-only, so XmlSerializer writes only the stored options.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Xml.Serialization;
using Autodesk.Revit.DB;
using RenbeRia.Models;
using RenbeRia.Utils;
using ModPlusAPI;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Windows;
using ModPlusAPI.Windows.Helpers;
using dorsaNix.Enums;
using dorsaNix.Models.SettingsParts;
using dorsaNix.View.Controls;

namespace dorsaNix.Models
{
    public class Settings : ObservableObject, ICloneable<Settings>
    {
        /// <summary>
        /// The default flat identity text comes from the localized resource at construction.
        /// FlatIdentityValueSpecified is false for null or empty text, so such a value is not
        /// written to XML, and loading that file leaves this default in place.
        /// </summary>
        private string _flatIdentityValue = Language.GetItem("apartment");
        /// <summary>
        /// Typification is the only boolean option initialised to true; every other boolean field
        /// here starts false.
        /// </summary>
        private bool _performTypification = true;
        /// <summary>
        /// Both round types start at Hundreds. The factor round type only takes effect when
        /// UseAreaWithFactorRoundType is true; see ActualAreaWithFactorRoundType.
        /// </summary>
        private RoundType _areaRoundType = RoundType.Hundreds;
        private RoundType _areaWithFactorRoundType = RoundType.Hundreds;
        /// <summary>
        /// By default the area with factor is computed from the rounded area, and the flat type is
        /// determined from Area.
        /// </summary>
        private SourceAreaForFactor _sourceAreaForFactor = SourceAreaForFactor.RoundedArea;
        private FlatAreaType _flatAreaTypeToDeterminateType = FlatAreaType.Area;
        /// <summary>
        /// Starts at Living, but it only matters when FlatTagSetCondition is LargesAreaOfRoomType.
        /// </summary>
        private RoomType _flatTagSetConditionRoomType = RoomType.Living;
        /// <summary>
        /// Fields without initialisers start at false, or at the zero value of their enum.
        /// </summary>
        private bool _computeAreasOfLockedFlats;
        private bool _useAreaWithFactorRoundType;
        private RoomIndexSetOrder _roomIndexSetOrder;
        private bool _useBuiltinParameterForRoomNumber;
        private FlatTagSetCondition _flatTagSetCondition;
        private ClearFlatParametersVariant _clearFlatParametersVariant;
        private bool _takeIntoAccountTypicalFloors;
        private bool _useFilterInFlatsCollector;
        private bool _useFilterInFlatsCompute;
        private bool _useFilterInRoundedAreaCalculation;
        private bool _useFilterInNumerate;
        private bool _roundedAreaIgnoreCurrentFunctionalPurpose;
        private bool _classificateLockedFlats;
        private bool _classificateAllFunctionalPurpose;
        private bool _selectFlatsBuiltInCommand;

        public Settings()
        {
            // Every nested object is created here, so a new instance, including the one Clone
            // builds before it replaces these objects, never has null parts.
            FunctionalPurposeAllowableValues = new ObservableCollection<AllowableFunctionalPurpose>();
            ComputeAreaSettings = new ComputeAreaSettings();
            RoomNumberingSettings = new RoomNumberingSettings();
            FlatByLevelParametersSettings = new FlatByLevelParametersSettings();
            RoomMatrixImportSettings = new RoomMatrixImportSettings();
            FlatTypesImportSettings = new FlatTypesImportSettings();
            TypicalFloorImportSettings = new TypicalFloorImportSettings();
            // Each of the five room filters starts limited to the Rooms built-in category. They
            // are separate instances, so editing the filter for one stage leaves the others
            // unchanged.
            FlatEditorRoomParameterFilter = new ElementApplyFilter();
            FlatEditorRoomParameterFilter.Categories.Add(new RevitBuiltInCategory(BuiltInCategory.OST_Rooms));
            FlatsCollectorRoomParameterFilter = new ElementApplyFilter();
            FlatsCollectorRoomParameterFilter.Categories.Add(new RevitBuiltInCategory(BuiltInCategory.OST_Rooms));
            FlatsComputeRoomParameterFilter = new ElementApplyFilter();
            FlatsComputeRoomParameterFilter.Categories.Add(new RevitBuiltInCategory(BuiltInCategory.OST_Rooms));
            RoundedAreaCalculationRoomParameterFilter = new ElementApplyFilter();
            RoundedAreaCalculationRoomParameterFilter.Categories.Add(new RevitBuiltInCategory(BuiltInCategory.OST_Rooms));
            NumerateRoomParameterFilter = new ElementApplyFilter();
            NumerateRoomParameterFilter.Categories.Add(new RevitBuiltInCategory(BuiltInCategory.OST_Rooms));
        }

        public string FlatIdentityValue
        {
            get => _flatIdentityValue;
            // Also raises change for FlatIdentityValueSpecified, which is derived from this value.
            // Unlike the other setters, this one notifies even when the value is unchanged.
            set
            {
                _flatIdentityValue = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(FlatIdentityValueSpecified));
            }
        }

        public ObservableCollection<AllowableFunctionalPurpose> FunctionalPurposeAllowableValues { get; set; }

        /// <summary>
        /// Because the property is expression-bodied, each read creates a new RelayCommand. Running
        /// it appends a default AllowableFunctionalPurpose to the list.
        /// </summary>
        public ICommand AddFunctionalPurposeAllowableValue => new RelayCommand(() =>
        {
            FunctionalPurposeAllowableValues.Add(new AllowableFunctionalPurpose());
        });

        /// <summary>
        /// A null parameter is ignored, and an item that is not in the list leaves the collection
        /// unchanged.
        /// </summary>
        public ICommand RemoveFunctionalPurposeAllowableValue => new RelayCommand<AllowableFunctionalPurpose>(item =>
        {
            if (item != null)
                FunctionalPurposeAllowableValues.Remove(item);
        });

        public bool ComputeAreasOfLockedFlats
        {
            get => _computeAreasOfLockedFlats;
            set
            {
                // The equality guard keeps bound views from getting notifications when nothing
                // changed. Every other scalar setter in this class uses the same guard, except
                // FlatIdentityValue.
                if (_computeAreasOfLockedFlats == value)
                    return;
                _computeAreasOfLockedFlats = value;
                OnPropertyChanged();
            }
        }

        public bool PerformTypification
        {
            get => _performTypification;
            set
            {
                if (_performTypification == value)
                    return;
                _performTypification = value;
                OnPropertyChanged();
            }
        }

        public RoundType AreaRoundType
        {
            get => _areaRoundType;
            set
            {
                if (_areaRoundType == value)
                    return;
                _areaRoundType = value;
                OnPropertyChanged();
            }
        }

        public bool UseAreaWithFactorRoundType
        {
            get => _useAreaWithFactorRoundType;
            set
            {
                if (_useAreaWithFactorRoundType == value)
                    return;
                _useAreaWithFactorRoundType = value;
                OnPropertyChanged();
            }
        }

        public RoundType AreaWithFactorRoundType
        {
            get => _areaWithFactorRoundType;
            set
            {
                if (_areaWithFactorRoundType == value)
                    return;
                _areaWithFactorRoundType = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Picks the round type for areas with factor: AreaWithFactorRoundType when
        /// UseAreaWithFactorRoundType is true, otherwise AreaRoundType. Example: with the flag
        /// false and AreaRoundType Hundreds, the result is Hundreds whatever
        /// AreaWithFactorRoundType holds. It raises no change notification of its own.
        /// </summary>
        [XmlIgnore]
        public RoundType ActualAreaWithFactorRoundType =>
            UseAreaWithFactorRoundType ? AreaWithFactorRoundType : AreaRoundType;

        public SourceAreaForFactor SourceAreaForFactor
        {
            get => _sourceAreaForFactor;
            set
            {
                if (_sourceAreaForFactor == value)
                    return;
                _sourceAreaForFactor = value;
                OnPropertyChanged();
            }
        }

        public FlatAreaType FlatAreaTypeToDeterminateType
        {
            get => _flatAreaTypeToDeterminateType;
            set
            {
                if (_flatAreaTypeToDeterminateType == value)
                    return;
                _flatAreaTypeToDeterminateType = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Replacing one of these nested objects raises no change notification from this class;
        /// only the scalar properties notify.
        /// </summary>
        public ComputeAreaSettings ComputeAreaSettings { get; set; }

        public RoomNumberingSettings RoomNumberingSettings { get; set; }

        public FlatByLevelParametersSettings FlatByLevelParametersSettings { get; set; }

        public RoomMatrixImportSettings RoomMatrixImportSettings { get; set; }

        public FlatTypesImportSettings FlatTypesImportSettings { get; set; }

        public TypicalFloorImportSettings TypicalFloorImportSettings { get; set; }

        public RoomIndexSetOrder RoomIndexSetOrder
        {
            get => _roomIndexSetOrder;
            set
            {
                if (_roomIndexSetOrder == value)
                    return;
                _roomIndexSetOrder = value;
                OnPropertyChanged();
            }
        }

        public bool UseBuiltinParameterForRoomNumber
        {
            get => _useBuiltinParameterForRoomNumber;
            set
            {
                if (_useBuiltinParameterForRoomNumber == value)
                    return;
                _useBuiltinParameterForRoomNumber = value;
                OnPropertyChanged();
            }
        }

        public FlatTagSetCondition FlatTagSetCondition
        {
            get => _flatTagSetCondition;
            set
            {
                if (_flatTagSetCondition == value)
                    return;
                _flatTagSetCondition = value;
                OnPropertyChanged();
                // IsVisibleFlatTagSetConditionRoomType is computed from this value, so it is
                // notified whenever the condition changes.
                OnPropertyChanged(nameof(IsVisibleFlatTagSetConditionRoomType));
            }
        }

        /// <summary>
        /// True only for LargesAreaOfRoomType, the one condition that uses
        /// FlatTagSetConditionRoomType. Because it is get-only, XmlSerializer does not write it.
        /// </summary>
        public bool IsVisibleFlatTagSetConditionRoomType =>
            FlatTagSetCondition == FlatTagSetCondition.LargesAreaOfRoomType;

        public RoomType FlatTagSetConditionRoomType
        {
            get => _flatTagSetConditionRoomType;
            set
            {
                if (_flatTagSetConditionRoomType == value)
                    return;
                _flatTagSetConditionRoomType = value;
                OnPropertyChanged();
            }
        }

        public ClearFlatParametersVariant ClearFlatParametersVariant
        {
            get => _clearFlatParametersVariant;
            set
            {
                if (_clearFlatParametersVariant == value)
                    return;
                _clearFlatParametersVariant = value;
                OnPropertyChanged();
            }
        }

        public bool TakeIntoAccountTypicalFloors
        {
            get => _takeIntoAccountTypicalFloors;
            set
            {
                if (_takeIntoAccountTypicalFloors == value)
                    return;
                _takeIntoAccountTypicalFloors = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Room filter for the flat editor. Unlike the four filters below, it has no UseFilterIn
        /// switch in this class.
        /// </summary>
        public ElementApplyFilter FlatEditorRoomParameterFilter { get; set; }

        /// <summary>
        /// Each UseFilterIn switch pairs with the filter property that follows it. The filter
        /// object is kept and cloned whether or not its switch is on.
        /// </summary>
        public bool UseFilterInFlatsCollector
        {
            get => _useFilterInFlatsCollector;
            set
            {
                if (_useFilterInFlatsCollector == value)
                    return;
                _useFilterInFlatsCollector = value;
                OnPropertyChanged();
            }
        }

        public ElementApplyFilter FlatsCollectorRoomParameterFilter { get; set; }

        public bool UseFilterInFlatsCompute
        {
            get => _useFilterInFlatsCompute;
            set
            {
                if (_useFilterInFlatsCompute == value)
                    return;
                _useFilterInFlatsCompute = value;
                OnPropertyChanged();
            }
        }

        public ElementApplyFilter FlatsComputeRoomParameterFilter { get; set; }

        public bool UseFilterInRoundedAreaCalculation
        {
            get => _useFilterInRoundedAreaCalculation;
            set
            {
                if (_useFilterInRoundedAreaCalculation == value)
                    return;
                _useFilterInRoundedAreaCalculation = value;
                OnPropertyChanged();
            }
        }

        public ElementApplyFilter RoundedAreaCalculationRoomParameterFilter { get; set; }

        public bool UseFilterInNumerate
        {
            get => _useFilterInNumerate;
            set
            {
                if (_useFilterInNumerate == value)
                    return;
                _useFilterInNumerate = value;
                OnPropertyChanged();
            }
        }

        public ElementApplyFilter NumerateRoomParameterFilter { get; set; }

        public bool RoundedAreaIgnoreCurrentFunctionalPurpose
        {
            get => _roundedAreaIgnoreCurrentFunctionalPurpose;
            set
            {
                if (_roundedAreaIgnoreCurrentFunctionalPurpose == value)
                    return;
                _roundedAreaIgnoreCurrentFunctionalPurpose = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Sets every listed instruction key to true in the user config file under this plugin's
        /// name, then saves the file once. It then asks each InstructionControl found under
        /// Command.Win to recheck its visibility, so the change shows in the open window. Any
        /// exception goes to the exception box instead of propagating out of the command.
        /// </summary>
        public ICommand RestoreInstructionsCommand => new RelayCommand(() =>
        {
            try
            {
                // One user-config key for each instruction. Only the keys in this list are reset.
                List<string> keys = new List<string>
                {
                    "instruction1",
                    "instruction1_1",
                    "instruction2",
                    "instruction2_1",
                    "instruction2_2",
                    "instruction2_3",
                    "instruction3",
                    "instruction4",
                    "instruction5",
                    "instruction5_1",
                    "instruction6",
                    "instruction7",
                    "instruction8",
                    "instruction8_1",
                    "instruction9",
                    "instruction9_1",
                    "instruction10",
                    "instruction10_1",
                    "instruction10_2",
                    "instruction11",
                };
                foreach (string key in keys)
                {
                    // The value is stored as the text of true, through bool.ToString.
                    UserConfigFile.SetValue(ModPlusConnector.Instance.Name, key, true.ToString(), false);
                }

                // Saving happens once, after every key has been set and before any control is
                // refreshed.
                UserConfigFile.SaveConfigFile();
                foreach (InstructionControl instructionControl in 
                         VisualTreeHelpers.FindChildren<InstructionControl>(Command.Win))
                {
                    // Only InstructionControl instances in the visual tree of Command.Win are
                    // refreshed.
                    instructionControl.CheckVisibility();
                }
            }
            catch (Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
            }
        });

        /// <summary>
        /// Named with the Specified suffix that XmlSerializer uses to decide whether to write
        /// FlatIdentityValue, so null or empty text is left out of the XML. XmlIgnore keeps this
        /// flag itself out of the file.
        /// </summary>
        [XmlIgnore]
        public bool FlatIdentityValueSpecified =>
            !string.IsNullOrEmpty(FlatIdentityValue);

        public bool ClassificateLockedFlats
        {
            get => _classificateLockedFlats;
            set
            {
                if (_classificateLockedFlats == value)
                    return;
                _classificateLockedFlats = value;
                OnPropertyChanged();
            }
        }

        public bool ClassificateAllFunctionalPurpose
        {
            get => _classificateAllFunctionalPurpose;
            set
            {
                if (_classificateAllFunctionalPurpose == value)
                    return;
                _classificateAllFunctionalPurpose = value;
                OnPropertyChanged();
            }
        }

        public bool SelectFlatsBuiltInCommand
        {
            get => _selectFlatsBuiltInCommand;
            set
            {
                if (_selectFlatsBuiltInCommand == value)
                    return;
                _selectFlatsBuiltInCommand = value;
                OnPropertyChanged();
            }
        }

        /// <inheritdoc />
        public Settings Clone()
        {
            // Nested settings, the allowable values and the room filters are cloned rather than
            // shared, so editing the copy does not change the original.
            return new Settings
            {
                FlatIdentityValue = FlatIdentityValue,
                FunctionalPurposeAllowableValues = new ObservableCollection<AllowableFunctionalPurpose>(
                    FunctionalPurposeAllowableValues.Select(v => v.Clone())),
                AreaRoundType = AreaRoundType,
                SourceAreaForFactor = SourceAreaForFactor,
                UseAreaWithFactorRoundType = UseAreaWithFactorRoundType,
                AreaWithFactorRoundType = AreaWithFactorRoundType,
                ComputeAreaSettings = ComputeAreaSettings.Clone(),
                RoomNumberingSettings = RoomNumberingSettings.Clone(),
                FlatByLevelParametersSettings = FlatByLevelParametersSettings.Clone(),
                RoomMatrixImportSettings = RoomMatrixImportSettings.Clone(),
                FlatTypesImportSettings = FlatTypesImportSettings.Clone(),
                TypicalFloorImportSettings = TypicalFloorImportSettings.Clone(),
                RoomIndexSetOrder = RoomIndexSetOrder,
                UseBuiltinParameterForRoomNumber = UseBuiltinParameterForRoomNumber,
                FlatTagSetCondition = FlatTagSetCondition,
                FlatTagSetConditionRoomType = FlatTagSetConditionRoomType,
                ClearFlatParametersVariant = ClearFlatParametersVariant,
                TakeIntoAccountTypicalFloors = TakeIntoAccountTypicalFloors,
                FlatEditorRoomParameterFilter = FlatEditorRoomParameterFilter.Clone(),
                PerformTypification = PerformTypification,
                ComputeAreasOfLockedFlats = ComputeAreasOfLockedFlats,
                FlatAreaTypeToDeterminateType = FlatAreaTypeToDeterminateType,
                UseFilterInFlatsCollector = UseFilterInFlatsCollector,
                FlatsCollectorRoomParameterFilter = FlatsCollectorRoomParameterFilter.Clone(),
                UseFilterInFlatsCompute = UseFilterInFlatsCompute,
                FlatsComputeRoomParameterFilter = FlatsComputeRoomParameterFilter.Clone(),
                UseFilterInRoundedAreaCalculation = UseFilterInRoundedAreaCalculation,
                RoundedAreaCalculationRoomParameterFilter = RoundedAreaCalculationRoomParameterFilter.Clone(),
                UseFilterInNumerate = UseFilterInNumerate,
                NumerateRoomParameterFilter = NumerateRoomParameterFilter.Clone(),
                RoundedAreaIgnoreCurrentFunctionalPurpose = RoundedAreaIgnoreCurrentFunctionalPurpose,
                ClassificateLockedFlats = ClassificateLockedFlats,
                ClassificateAllFunctionalPurpose = ClassificateAllFunctionalPurpose,
                SelectFlatsBuiltInCommand = SelectFlatsBuiltInCommand
            };
        }
    }
}
