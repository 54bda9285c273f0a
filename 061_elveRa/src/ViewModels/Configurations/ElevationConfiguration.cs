using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Autodesk.Revit.DB;
using elveRa.Enums;
using elveRa.Models;
using elveRa.Models.States;
using elveRa.Services;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Windows;

namespace elveRa.ViewModels.Configurations
{
    /// <summary>
    /// Configuration of spot elevations: the main spot type and the secondary one (used where two marks would stand
    /// closer than the minimum vertical distance), and the categories with their settings
    /// </summary>
    public class ElevationConfiguration : AnnotateConfiguration
    {
        private readonly List<RevitElementType> _types;
        private RevitElementType _primarySelectedElementType;
        private RevitElementType _secondarySelectedElementType;
        private int _minVerticalDistance = 500;

        public ElevationConfiguration(string displayName, Document doc)
            : base(displayName)
        {
            _types = new CollectorService(doc)
                .GetTypes(typeof(SpotDimensionType))
                .OfType<SpotDimensionType>()
                .Where(t => t.StyleType == DimensionStyleType.SpotElevation)
                .Select(t => new RevitElementType(ElementTypeType.Revit, t)).ToList();
            _types.Insert(0, new RevitElementType(ElementTypeType.SetByMainConfiguration, null));
            ElementTypes = _types.Skip(1);
            PrimarySelectedElementType = ElementTypes.FirstOrDefault();
            SecondarySelectedElementType = ElementTypes.FirstOrDefault();
        }

        public override List<RevitBuiltInCategory> AllowableCategories { get; } = new[]
            {
                new RevitBuiltInCategory(BuiltInCategory.OST_Floors, CategorySpecifiedState.Normal),
                new RevitBuiltInCategory(BuiltInCategory.OST_StructuralFoundation, CategorySpecifiedState.Normal),
                new RevitBuiltInCategory(BuiltInCategory.OST_StructuralFraming, CategorySpecifiedState.Normal),
                new RevitBuiltInCategory(BuiltInCategory.OST_Walls, CategorySpecifiedState.Normal),
                new RevitBuiltInCategory(BuiltInCategory.OST_PipeCurves, CategorySpecifiedState.Normal),
                new RevitBuiltInCategory(BuiltInCategory.OST_DuctCurves, CategorySpecifiedState.Normal),
                new RevitBuiltInCategory(BuiltInCategory.OST_CableTray, CategorySpecifiedState.Normal),
                new RevitBuiltInCategory(BuiltInCategory.OST_Furniture, CategorySpecifiedState.Normal),
                new RevitBuiltInCategory(BuiltInCategory.OST_GenericModel, CategorySpecifiedState.Normal)
            }.OrderBy(c => c.DisplayName).ToList();

        /// <summary>Spot elevation types of the document</summary>
        public IEnumerable<RevitElementType> ElementTypes { get; }

        /// <summary>Main spot elevation type (for categories set by the main configuration)</summary>
        public RevitElementType PrimarySelectedElementType
        {
            get => _primarySelectedElementType;
            set
            {
                if (_primarySelectedElementType == value)
                    return;
                _primarySelectedElementType = value;
                OnPropertyChanged();
            }
        }

        /// <summary>Secondary spot elevation type (for marks too close to another one)</summary>
        public RevitElementType SecondarySelectedElementType
        {
            get => _secondarySelectedElementType;
            set
            {
                if (_secondarySelectedElementType == value)
                    return;
                _secondarySelectedElementType = value;
                OnPropertyChanged();
            }
        }

        /// <summary>Minimum vertical distance between marks (mm on paper)</summary>
        public int MinVerticalDistance
        {
            get => _minVerticalDistance;
            set
            {
                if (_minVerticalDistance == value)
                    return;
                _minVerticalDistance = value;
                OnPropertyChanged();
            }
        }

        public override ICommand AddCategoryConfigurationCommand => new RelayCommand<RevitBuiltInCategory>(category =>
        {
            try
            {
                CategoryConfigurations.Add(new ElevationCategoryConfiguration(category, _types) { IsSelected = true });
            }
            catch (System.Exception exception)
            {
                ExceptionBox.Show(exception);
            }
        });

        public override CategoryConfiguration AddCategoryConfiguration(BuiltInCategory builtInCategory, CategorySpecifiedState categorySpecifiedState)
        {
            var c = new ElevationCategoryConfiguration(new RevitBuiltInCategory(builtInCategory, categorySpecifiedState), _types);
            CategoryConfigurations.Add(c);
            return c;
        }

        public override AnnotationConfigurationState GetState()
        {
            return new ElevationConfigurationState
            {
                Proceed = Proceed,
                OffsetFrom = OffsetFrom,
                SelectedElementType = PrimarySelectedElementType?.DisplayName ?? string.Empty,
                SecondarySelectedElementType = SecondarySelectedElementType?.DisplayName ?? string.Empty,
                MinVerticalDistance = MinVerticalDistance,
                CategoryConfigurationStates = CategoryConfigurations.Select(c => c.GetState()).ToList()
            };
        }

        public override void SetState(AnnotationConfigurationState state)
        {
            base.SetState(state);
            if (state is ElevationConfigurationState elevationConfigurationState)
            {
                PrimarySelectedElementType = ElementTypes.FirstOrDefault(c => c.DisplayName == elevationConfigurationState.SelectedElementType) ?? PrimarySelectedElementType;
                SecondarySelectedElementType = ElementTypes.FirstOrDefault(c => c.DisplayName == elevationConfigurationState.SecondarySelectedElementType) ?? SecondarySelectedElementType;
                MinVerticalDistance = elevationConfigurationState.MinVerticalDistance;
            }
        }
    }
}
