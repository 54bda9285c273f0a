/*
 * Bundles a named entry with one dimension, one elevation and one tag configuration state. When
 * CurrentMainContext is set, the three getters ignore their backing fields and return the context
 * configurations' current state from GetState; when it is null they return the stored fields.
 * IsEmpty and Clone both read through those getters.
 */
using System.Linq;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Models;
using elveRa.ViewModels;

namespace elveRa.Models.States
{
    /// <summary>
    /// Элемент хранилища состояний элементов, созданных модулем
    /// </summary>
    public class StatesStorageItem : BaseConfiguration, ICloneable<StatesStorageItem>
    {
        /// <summary>
        /// Setters write only the backing fields, so while this is non-null a value assigned
        /// through a setter is not what the getter returns.
        /// </summary>
        internal MainContext CurrentMainContext;

        public StatesStorageItem()
        {
            // Each state starts as a fresh instance, so IsEmpty and Clone find lists to read on a
            // new item.
            DimensionConfigurationState = new DimensionConfigurationState();
            ElevationConfigurationState = new ElevationConfigurationState();
            TagConfigurationState = new TagConfigurationState();
            Description = string.Empty;
        }

        private DimensionConfigurationState _dimensionConfigurationState;

        public DimensionConfigurationState DimensionConfigurationState
        {
            get => CurrentMainContext == null
                ? _dimensionConfigurationState
                : (DimensionConfigurationState)CurrentMainContext.DimensionConfiguration.GetState();
            set
            {
                // Reference comparison: assigning the instance already held does nothing.
                if (value == _dimensionConfigurationState)
                    return;
                _dimensionConfigurationState = value;
            }
        }

        private ElevationConfigurationState _elevationConfigurationState;

        public ElevationConfigurationState ElevationConfigurationState
        {
            get => CurrentMainContext == null
                ? _elevationConfigurationState
                : (ElevationConfigurationState)CurrentMainContext.ElevationConfiguration.GetState();
            set
            {
                if (value == _elevationConfigurationState)
                    return;
                _elevationConfigurationState = value;
             }
        }

        private TagConfigurationState _tagConfigurationState;

        public TagConfigurationState TagConfigurationState
        {
            get => CurrentMainContext == null
                ? _tagConfigurationState
                : (TagConfigurationState)CurrentMainContext.TagConfiguration.GetState();
            set
            {
                if (value == _tagConfigurationState)
                    return;
                _tagConfigurationState = value;
            }
        }

        public bool IsEmpty()
        {
            // True only when name and description are null or empty and all three category lists
            // are empty; flags such as Proceed are not checked.
            return string.IsNullOrEmpty(Name) &&
                   string.IsNullOrEmpty(Description) &&
                   !DimensionConfigurationState.CategoryConfigurationStates.Any() &&
                   !ElevationConfigurationState.CategoryConfigurationStates.Any() &&
                   !TagConfigurationState.CategoryConfigurationStates.Any();
        }

        public StatesStorageItem Clone()
        {
            // With a context set, this snapshots the live states; the copy's CurrentMainContext
            // stays null, so it returns those snapshots.
            return new StatesStorageItem
            {
                TagConfigurationState = TagConfigurationState.Clone(),
                DimensionConfigurationState = DimensionConfigurationState.Clone(),
                ElevationConfigurationState = ElevationConfigurationState.Clone(),
                Description = Description,
                Name = Name
            };
        }
    }
}
