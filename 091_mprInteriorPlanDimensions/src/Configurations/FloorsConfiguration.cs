namespace mprInteriorPlanDimensions.Configurations
{
    using System.Collections.Generic;
    using Enums;
    using SelectionFilters;

    /// <summary>Configuration for floors sketch processing</summary>
    public class FloorsConfiguration : BaseConfiguration
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FloorsConfiguration"/> class
        /// </summary>
        /// <param name="availableDimensionTypes">Available dimension types</param>
        /// <param name="floorsSelectorContext">Selected floors context</param>
        /// <param name="gridSelectorContext">Available grids context</param>
        public FloorsConfiguration(
            List<DimensionTypeWrapper> availableDimensionTypes,
            ElementSelectorContext floorsSelectorContext,
            ElementSelectorContext gridSelectorContext)
            : base(availableDimensionTypes, gridSelectorContext)
        {
            FloorsSelectorContext = floorsSelectorContext;
            // Binds the floors filter to this context; selection needs a filter set first.
            FloorsSelectorContext.SetSelectionFilter(new FloorsSelectionFilter());
        }

        /// <summary>
        /// Floor outer edges dimensions
        /// </summary>
        public bool FloorsOuterEdgeDimensions
        {
            // Notifies the view so dependent controls can react to the toggle.
            get => UserConfigFileUtils.GetValue(true, nameof(FloorsOuterEdgeDimensions));
            set
            {
                UserConfigFileUtils.SetValue(value, nameof(FloorsOuterEdgeDimensions));
                OnPropertyChanged(nameof(FloorsOuterEdgeDimensions));
            }
        }

        /// <summary>
        /// Indicates floor boundaries need to bind to grids
        /// </summary>
        public bool FloorsOuterEdgesBindToGrids
        {
            get => UserConfigFileUtils.GetValue(true, nameof(FloorsOuterEdgesBindToGrids));
            set => UserConfigFileUtils.SetValue(value, nameof(FloorsOuterEdgesBindToGrids));
        }

        /// <summary>
        /// Process floor openings dimensions
        /// </summary>
        public bool FloorsProcessOpenings
        {
            get => UserConfigFileUtils.GetValue(true, nameof(FloorsProcessOpenings));
            set
            {
                UserConfigFileUtils.SetValue(value, nameof(FloorsProcessOpenings));
                OnPropertyChanged(nameof(FloorsProcessOpenings));
            }
        }

        /// <summary>
        /// Floor openings bind to grids
        /// </summary>
        public bool FloorOpeningsBindToGrid
        {
            get => UserConfigFileUtils.GetValue(true, nameof(FloorOpeningsBindToGrid));
            set => UserConfigFileUtils.SetValue(value, nameof(FloorOpeningsBindToGrid));
        }

        /// <summary>
        /// Offset for floors
        /// </summary>
        public int FloorsOffset
        {
            // Default floor offset 8, one of the offered 1 to 50 values.
            get => UserConfigFileUtils.GetValue(8, nameof(FloorsOffset));
            set => UserConfigFileUtils.SetValue(value, nameof(FloorsOffset));
        }

        /// <summary>
        /// Horizontal dimensions position
        /// </summary>
        public HorizontalDimensionsPosition FloorOpeningsHorizontalDimensionsPosition
        {
            get => UserConfigFileUtils.GetValue(HorizontalDimensionsPosition.Bottom, nameof(FloorOpeningsHorizontalDimensionsPosition));
            set => UserConfigFileUtils.SetValue(value, nameof(FloorOpeningsHorizontalDimensionsPosition));
        }

        /// <summary>
        /// Vertical dimensions position
        /// </summary>
        public VerticalDimensionsPosition FloorOpeningsVerticalDimensionsPosition
        {
            get => UserConfigFileUtils.GetValue(VerticalDimensionsPosition.Left, nameof(FloorOpeningsVerticalDimensionsPosition));
            set => UserConfigFileUtils.SetValue(value, nameof(FloorOpeningsVerticalDimensionsPosition));
        }

        /// <summary>
        /// Selected floor
        /// </summary>
        public ElementSelectorContext FloorsSelectorContext { get; }
    }
}
