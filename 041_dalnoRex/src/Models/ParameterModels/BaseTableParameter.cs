/*
 * Base row model for parameter tables, holding a name, a GUID kept as text, a creation type and a
 * visibility flag. The flag is combined from five independent filter flags. Each filter setter
 * stores its value, notifies, then calls UpdateVisibility, which recomputes IsVisible as the AND
 * of all five. Every flag starts true, so a new row is visible until a filter turns it off.
 */
using System;
using System.Windows.Media;

namespace dalnoRex.Models.ParameterModels
{
    public abstract class BaseTableParameter : BaseParameterWithStatusBySpf
    {
        private string _name = string.Empty;
        private bool _isVisible = true;
        private bool _isVisibleBySpfGroup = true;
        private bool _isVisibleByParameterType = true;
        private bool _isVisibleByParameterGroup = true;
        private bool _isVisibleByCreateType = true;
        private bool _isVisibleByInstanceOrType = true;

        /// <summary>
        /// Raw GUID text with no change notification; GetGuid parses it on demand.
        /// </summary>
        public string GuidString { get; set; } = string.Empty;

        public string Name
        {
            get => _name;
            set
            {
                if (_name == value)
                    return;
                _name = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Plain auto-property: changing it raises no notification.
        /// </summary>
        public string CreationType { get; set; }

        /// <summary>Foreground that depends on creation type</summary>
        public SolidColorBrush CreationTypeForeground { get; protected set; }

        /// <summary>
        /// Can be set directly, but the next change to any filter flag overwrites it through
        /// UpdateVisibility.
        /// </summary>
        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (_isVisible == value)
                    return;
                _isVisible = value;
                OnPropertyChanged();
            }
        }

        public bool IsVisibleBySpfGroup
        {
            get => _isVisibleBySpfGroup;
            set
            {
                if (_isVisibleBySpfGroup == value)
                    return;
                _isVisibleBySpfGroup = value;
                OnPropertyChanged();
                // The filter's own notification goes out before the combined IsVisible is
                // recomputed and notified.
                UpdateVisibility();
            }
        }

        public bool IsVisibleByParameterType
        {
            get => _isVisibleByParameterType;
            set
            {
                if (_isVisibleByParameterType == value)
                    return;
                _isVisibleByParameterType = value;
                OnPropertyChanged();
                UpdateVisibility();
            }
        }

        public bool IsVisibleByParameterGroup
        {
            get => _isVisibleByParameterGroup;
            set
            {
                if (_isVisibleByParameterGroup == value)
                    return;
                _isVisibleByParameterGroup = value;
                OnPropertyChanged();
                UpdateVisibility();
            }
        }

        public bool IsVisibleByCreateType
        {
            get => _isVisibleByCreateType;
            set
            {
                if (_isVisibleByCreateType == value)
                    return;
                _isVisibleByCreateType = value;
                OnPropertyChanged();
                UpdateVisibility();
            }
        }

        public bool IsVisibleByInstanceOrType
        {
            get => _isVisibleByInstanceOrType;
            set
            {
                if (_isVisibleByInstanceOrType == value)
                    return;
                _isVisibleByInstanceOrType = value;
                OnPropertyChanged();
                UpdateVisibility();
            }
        }

        public Guid GetGuid()
        {
            // Empty or malformed text yields Guid.Empty, so Guid.Empty stands for both "no GUID"
            // and "unparsable GUID". For example, "" gives Guid.Empty.
            return Guid.TryParse(GuidString, out var g) ? g : Guid.Empty;
        }

        /// <summary>
        /// Virtual so derived rows can change how the combined flag is worked out.
        /// </summary>
        protected virtual void UpdateVisibility()
        {
            // Example: IsVisibleByParameterType false and the other four true gives IsVisible
            // false. Setting it back to true makes the row visible again.
            IsVisible = IsVisibleBySpfGroup && IsVisibleByParameterGroup && IsVisibleByParameterType && IsVisibleByCreateType && IsVisibleByInstanceOrType;
        }
    }
}
