/*
 * Holds the print options shown in the print window: seven visibility and line flags plus a raster
 * quality value. Each setter stores the value and raises PropertyChanged only when it differs from
 * the current one. Clone returns a memberwise copy, so changing the copy's options does not affect
 * the original.
 */
namespace mideDor.Model
{
    using Enum;
    using ModPlusAPI.Abstractions;
    using ModPlusAPI.Mvvm;

    /// <summary>
    /// General print settings (placed to PrintWindow)
    /// </summary>
    public class PrintSettings : ObservableObject, ICloneable<PrintSettings>
    {
        /// <summary>
        /// Backing fields for the notifying properties. Their initializers are the defaults of a
        /// new instance.
        /// </summary>
        private bool _viewLinksinBlue;
        /// <summary>
        /// Defaults: reference/work planes, scope boxes and crop boundaries are hidden (true), and
        /// RasterQuality is High. The other flags default to false.
        /// </summary>
        private bool _hideReforWorkPlanes = true;
        private bool _hideUnreferencedViewTags;
        private bool _maskCoincidentLines;
        private bool _hideScopeBoxes = true;
        private bool _hideCropBoundaries = true;
        private bool _replaceHalftoneWithThinLines;
        private RasterQualityType _rasterQuality = RasterQualityType.High;

        /// <summary>
        /// View links in blue
        /// </summary>
        public bool ViewLinksinBlue
        {
            get => _viewLinksinBlue;
            set
            {
                // This change guard is repeated in every setter, so rebinding or setting the same
                // value does not trigger refreshes.
                if (_viewLinksinBlue == value)
                    return;
                _viewLinksinBlue = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Hide ref other planes
        /// </summary>
        public bool HideReforWorkPlanes
        {
            get => _hideReforWorkPlanes;
            set
            {
                if (_hideReforWorkPlanes == value)
                    return;
                _hideReforWorkPlanes = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Hide un referenced view tags
        /// </summary>
        public bool HideUnreferencedViewTags
        {
            get => _hideUnreferencedViewTags;
            set
            {
                if (_hideUnreferencedViewTags == value)
                    return;
                _hideUnreferencedViewTags = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Mask coincident lines
        /// </summary>
        public bool MaskCoincidentLines
        {
            get => _maskCoincidentLines;
            set
            {
                if (_maskCoincidentLines == value)
                    return;
                _maskCoincidentLines = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Hide scope boxes
        /// </summary>
        public bool HideScopeBoxes
        {
            get => _hideScopeBoxes;
            set
            {
                if (_hideScopeBoxes == value)
                    return;
                _hideScopeBoxes = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Hide crop boundaries
        /// </summary>
        public bool HideCropBoundaries
        {
            get => _hideCropBoundaries;
            set
            {
                if (_hideCropBoundaries == value)
                    return;
                _hideCropBoundaries = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Replace halftone with thin lines
        /// </summary>
        public bool ReplaceHalftoneWithThinLines
        {
            get => _replaceHalftoneWithThinLines;
            set
            {
                if (_replaceHalftoneWithThinLines == value)
                    return;
                _replaceHalftoneWithThinLines = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Raster quality <see cref="RasterQualityType"/>
        /// </summary>
        public RasterQualityType RasterQuality
        {
            get => _rasterQuality;
            set
            {
                if (_rasterQuality == value)
                    return;
                _rasterQuality = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Create a new object that is a copy of the current instance.
        /// </summary>
        public PrintSettings Clone()
        {
            // MemberwiseClone copies every field, including the flags and RasterQuality, into a
            // new object. Later changes to either instance's properties do not reach the other.
            return (PrintSettings)MemberwiseClone();
        }
    }
}
