/*
 * Column-specific settings on top of the shared base. Each option is read and written straight
 * through UserConfigFileUtils under a key equal to its property name, with a fixed default used
 * when nothing is stored yet. No option caches its value in a field, so each get reflects what is
 * currently stored. Only ColumnsBindToGrids raises a change notification. The others rely on being
 * read again by whoever needs them.
 */
namespace mprInteriorPlanDimensions.Configurations
{
    using System.Collections.Generic;
    using Enums;
    using SelectionFilters;

    /// <summary>
    /// Columns configuration
    /// </summary>
    public class ColumnsConfiguration : BaseConfiguration
    {
        /// <summary>Initializes a new instance of the <see cref="ColumnsConfiguration"/> class.</summary>
        /// <param name="availableDimensionTypes">Available dimension types</param>
        /// <param name="columnsSelectorContext">Selected columns context</param>
        /// <param name="gridSelectorContext">Available grids context</param>
        public ColumnsConfiguration(
                List<DimensionTypeWrapper> availableDimensionTypes,
                ElementSelectorContext columnsSelectorContext,
                ElementSelectorContext gridSelectorContext)
            : base(availableDimensionTypes, gridSelectorContext)
        {
            // The columns context is kept for the column processing to read the picked elements
            // from.
            ColumnsSelectorContext = columnsSelectorContext;
            // Attaching the filter here means any pick made through this context is limited to
            // what ColumnsSelectionFilter admits. It replaces any filter set on the context
            // earlier.
            ColumnsSelectorContext.SetSelectionFilter(new ColumnsSelectionFilter());
        }

        /// <summary>
        /// Columns bind to grids
        /// </summary>
        public bool ColumnsBindToGrids
        {
            // Defaults to true until the user changes it.
            get => UserConfigFileUtils.GetValue(true, nameof(ColumnsBindToGrids));
            set
            {
                UserConfigFileUtils.SetValue(value, nameof(ColumnsBindToGrids));
                // This is the only column setting that notifies, so a bound UI can react when the
                // grid-binding flag toggles.
                OnPropertyChanged(nameof(ColumnsBindToGrids));
            }
        }

        /// <summary>
        /// Columns dimension side
        /// </summary>
        public DimensionSide ColumnsDimensionSide
        {
            // Defaults to BothSides. The setter raises no notification.
            get => UserConfigFileUtils.GetValue(DimensionSide.BothSides, nameof(ColumnsDimensionSide));
            set => UserConfigFileUtils.SetValue(value, nameof(ColumnsDimensionSide));
        }

        /// <summary>
        /// Process outline columns dimensions
        /// </summary>
        public bool ColumnsOutlineDimensions
        {
            get => UserConfigFileUtils.GetValue(true, nameof(ColumnsOutlineDimensions));
            set => UserConfigFileUtils.SetValue(value, nameof(ColumnsOutlineDimensions));
        }

        /// <summary>
        /// First offset
        /// </summary>
        public int ColumnsFirstOffset
        {
            // Defaults to 8 when nothing has been stored. The same applies to ColumnsSecondOffset
            // below.
            get => UserConfigFileUtils.GetValue(8, nameof(ColumnsFirstOffset));
            set => UserConfigFileUtils.SetValue(value, nameof(ColumnsFirstOffset));
        }

        /// <summary>
        /// Second offset
        /// </summary>
        public int ColumnsSecondOffset
        {
            get => UserConfigFileUtils.GetValue(8, nameof(ColumnsSecondOffset));
            set => UserConfigFileUtils.SetValue(value, nameof(ColumnsSecondOffset));
        }

        /// <summary>
        /// Horizontal dimensions position
        /// </summary>
        public HorizontalDimensionsPosition ColumnsHorizontalDimensionsPosition
        {
            // Defaults to Bottom.
            get => UserConfigFileUtils.GetValue(HorizontalDimensionsPosition.Bottom, nameof(ColumnsHorizontalDimensionsPosition));
            set => UserConfigFileUtils.SetValue(value, nameof(ColumnsHorizontalDimensionsPosition));
        }

        /// <summary>
        /// Vertical dimensions position
        /// </summary>
        public VerticalDimensionsPosition ColumnsVerticalDimensionsPosition
        {
            // Defaults to Left.
            get => UserConfigFileUtils.GetValue(VerticalDimensionsPosition.Left, nameof(ColumnsVerticalDimensionsPosition));
            set => UserConfigFileUtils.SetValue(value, nameof(ColumnsVerticalDimensionsPosition));
        }

        /// <summary>
        /// Selected columns
        /// </summary>
        public ElementSelectorContext ColumnsSelectorContext { get; }
    }
}
