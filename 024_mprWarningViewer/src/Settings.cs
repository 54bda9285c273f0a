/*
 * Holds the user's options for colorizing elements and for filtering warnings, as observable
 * properties that notify only when a value actually changes. ColorizeService reads the two
 * switches and two colors on each call, so edits apply to the next colorizing. ExceptionFilterData
 * carries the exclusion list that ExceptionContext wraps.
 */
using System.Windows.Media;
using RenbeRia;
using RenbeRia.Utils;
using ModPlusAPI;
using mprWarningViewer.Models;
using mprWarningViewer.ViewModels;

namespace mprWarningViewer
{
    public class Settings : ModPlusAPI.Mvvm.ObservableObject
    {
        /// <summary>
        /// Both colors default to blue and both switches default to on, so new settings colorize
        /// edges and surfaces.
        /// </summary>
        private Color _colorLine = Colors.Blue;
        private Color _colorSurface = Colors.Blue;
        private bool _colorizeLine = true;
        private bool _colorizeSurface = true;
        /// <summary>
        /// KeepViews defaults to false and RestoreOgs to true.
        /// </summary>
        private bool _keepViews;
        private bool _restoreOgs = true;

        /// <summary>
        /// The setter returns early on an equal value, so bindings get no notice for no-op
        /// assignments; every property here follows this pattern.
        /// </summary>
        public bool RestoreOgs
        {
            get => this._restoreOgs;
            set
            {
                if (this._restoreOgs == value)
                    return;
                this._restoreOgs = value;
                this.OnPropertyChanged(nameof(RestoreOgs));
            }
        }

        /// <summary>
        /// Stored as a WPF media color; ColorizeService converts it with ToRevitColor before
        /// applying it.
        /// </summary>
        public Color ColorLine
        {
            get => this._colorLine;
            set
            {
                if (this._colorLine == value)
                    return;
                this._colorLine = value;
                this.OnPropertyChanged(nameof(ColorLine));
            }
        }

        public Color ColorSurface
        {
            get => this._colorSurface;
            set
            {
                if (this._colorSurface == value)
                    return;
                this._colorSurface = value;
                this.OnPropertyChanged(nameof(ColorSurface));
            }
        }

        /// <summary>
        /// When this and ColorizeSurface are both false, IsColorizeAvailable is false and
        /// colorizing changes nothing.
        /// </summary>
        public bool ColorizeLine
        {
            get => this._colorizeLine;
            set
            {
                if (this._colorizeLine == value)
                    return;
                this._colorizeLine = value;
                this.OnPropertyChanged(nameof(ColorizeLine));
            }
        }

        public bool KeepViews
        {
            get => this._keepViews;
            set
            {
                if (this._keepViews == value)
                    return;
                this._keepViews = value;
                this.OnPropertyChanged(nameof(KeepViews));
            }
        }

        public bool ColorizeSurface
        {
            get => this._colorizeSurface;
            set
            {
                if (this._colorizeSurface == value)
                    return;
                this._colorizeSurface = value;
                this.OnPropertyChanged(nameof(ColorizeSurface));
            }
        }

        /// <summary>
        /// Данные для фильтрации предупреждений
        /// </summary>
        public ExceptionData ExceptionFilterData { get; set; } = new ExceptionData();
    }
}
