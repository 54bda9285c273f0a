/*
 * Holds the configuration list and the current choice for the view models built on it, raising
 * change notification only when a different object is chosen, and creates the settings storage
 * service that subclasses load configurations from.
 */
using System.Collections.ObjectModel;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Services;
using mprFilterSelection.Models;

namespace mprFilterSelection.Contexts
{
    internal abstract class BaseContext : ObservableObject
    {
        private Configuration _configuration;

        public ObservableCollection<Configuration> Configurations { get; } = new ObservableCollection<Configuration>();

        protected BaseContext()
        {
            StorageFile = new OrgSettingsService(ModPlusConnector.Instance);
        }

        public OrgSettingsService StorageFile { get; }

        public Configuration Configuration
        {
            get => _configuration;
            set
            {
                if (_configuration == value)
                    return;

                _configuration = value;
                OnPropertyChanged(nameof(Configuration));
            }
        }

        /// <summary>
        /// Re-raises brush notifications on every filter of every configuration, so bound
        /// backgrounds are read again without changing any brush name.
        /// </summary>
        public void RefreshFilterBrushes()
        {
            foreach (var configuration in Configurations)
            {
                foreach (var filter in configuration.Filters)
                {
                    filter.RefreshBackground();
                }
            }
        }
    }
}
