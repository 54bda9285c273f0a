using ModPlusAPI.Abstractions;
using ModPlusAPI.Models;

namespace mprApartmentViews.Models
{
    /// <summary>
    /// Configuration for task
    /// </summary>
    public class Configuration : BaseConfiguration, ICloneable<Configuration>
    {
        private string _targetParameterName = string.Empty;

        /// <summary>
        /// Target parameter name
        /// </summary>
        public string TargetParameterName
        {
            get => _targetParameterName;
            set
            {
                if (_targetParameterName == value)
                    return;
                _targetParameterName = value;
                OnPropertyChanged();
            }
        }

        private string _viewTemplateName = string.Empty;

        /// <summary>
        /// View template name
        /// </summary>
        public string ViewTemplateName
        {
            get => _viewTemplateName;
            set
            {
                if (_viewTemplateName == value) return;
                _viewTemplateName = value;
                OnPropertyChanged();
            }
        }

        private string _viewNameMask = string.Empty;

        /// <summary>
        /// View name mask
        /// </summary>
        public string ViewNameMask
        {
            get => _viewNameMask;
            set
            {
                if (_viewNameMask == value) return;
                _viewNameMask = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Clones current configuration to new instance
        /// </summary>
        /// <returns>New instance of <see cref="Configuration"/> with copied values</returns>
        public Configuration Clone() => new Configuration
        {
            Name = Name,
            TargetParameterName = TargetParameterName,
            ViewTemplateName = ViewTemplateName,
            ViewNameMask = ViewNameMask
        };
    }
}
