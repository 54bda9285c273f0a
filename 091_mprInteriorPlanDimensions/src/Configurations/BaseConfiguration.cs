/*
 * Holds the settings every element-specific configuration shares: the list of linear dimension
 * types on offer, the one chosen, and the grid selection context. The chosen type is restored by
 * name from the user config file at construction. It is written back by name each time the
 * property is set, so the choice carries over to the next run.
 */
namespace mprInteriorPlanDimensions.Configurations
{
    using System.Collections.Generic;
    using System.Linq;
    using ModPlusAPI;
    using ModPlusAPI.Mvvm;

    /// <summary>
    /// Base configuration
    /// </summary>
    public abstract class BaseConfiguration : ObservableObject
    {
        /// <summary>
        /// Backing field for SelectedDimensionType. It stays null when no stored name matches and
        /// no wrapper is flagged as default, for example when the list is empty.
        /// </summary>
        private DimensionTypeWrapper _selectedDimensionType;

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseConfiguration"/> class
        /// </summary>
        /// <param name="availableDimensionTypes">Available dimension types</param>
        /// <param name="gridSelectorContext">Grids selection context</param>
        protected BaseConfiguration(
            List<DimensionTypeWrapper> availableDimensionTypes, ElementSelectorContext gridSelectorContext)
        {
            UserConfigFileUtils = new UserConfigFileUtils(ModPlusConnector.Instance);
            AvailableDimensionTypes = availableDimensionTypes;
            // The stored name wins first. If the stored name no longer exists in the document, the
            // wrapper flagged IsDefault is used. If neither is found, the result is null.
            _selectedDimensionType = AvailableDimensionTypes.FirstOrDefault(
                                         dt => dt.Name == UserConfigFileUtils.GetValue(nameof(SelectedDimensionType)))
                                     ?? AvailableDimensionTypes.FirstOrDefault(dt => dt.IsDefault);
            GridSelectorContext = gridSelectorContext;
        }

        /// <summary>Путь сохранения конфигурации</summary>
        protected UserConfigFileUtils UserConfigFileUtils { get; }

        /// <summary>
        /// Available dimension types
        /// </summary>
        public List<DimensionTypeWrapper> AvailableDimensionTypes { get; }

        /// <summary>
        /// Selected dimension type
        /// </summary>
        public DimensionTypeWrapper SelectedDimensionType
        {
            get => _selectedDimensionType;
            set
            {
                // A null value is not written, so the previously saved name stays in the file. The
                // field still becomes null and listeners are still notified.
                if (value != null)
                {
                    UserConfigFileUtils.SetValue(value.Name, nameof(SelectedDimensionType));
                }

                _selectedDimensionType = value;
                OnPropertyChanged(nameof(SelectedDimensionType));
            }
        }

        /// <summary>
        /// Selected grids
        /// </summary>
        public ElementSelectorContext GridSelectorContext { get; }
    }
}
