/*
 * Holds the user's settings for a file: whether and in which colors element lines and surfaces are
 * highlighted, whether nested elements are shown, whether original overrides are restored, filter
 * inversion, and an element filter. Each setter raises a change notification only when the value
 * really changes. TaglessElementWrapper listens to these notifications to refresh its colorize
 * availability. Clone builds a new instance with all of these values assigned.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using RenbeRia.Utils;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Models;

namespace mprTagless.Models
{
    /// <summary>
    /// File configuration model
    /// </summary>
    public class Configuration : BaseConfiguration, ICloneable<Configuration>
    {
        /// <summary>
        /// By default both lines and surfaces are colored blue, original graphics are restored and
        /// the filter is inverted, while nested elements are hidden.
        /// </summary>
        private bool _colorizeLine = true;
        private bool _colorizeSurface = true;
        private Color _colorLine = Colors.Blue;
        private Color _colorSurface = Colors.Blue;
        /// <summary>
        /// Gets or sets filter
        /// </summary>
        public ElementApplyFilter Filter { get; set; } = new ElementApplyFilter();
        private bool _showNestedElements;
        private bool _restoreOgs = true;
        private bool _invertFilter = true;

        /// <summary>Окрашивать линии</summary>
        public bool ColorizeLine
        {
            get => _colorizeLine;
            set
            {
                // This guard returns early on an unchanged value, so bindings and listeners are
                // not woken by repeated identical assignments.
                if (_colorizeLine == value)
                    return;
                _colorizeLine = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>Окрашивать поверхности</summary>
        public bool ColorizeSurface
        {
            get => _colorizeSurface;
            set
            {
                if (_colorizeSurface == value)
                    return;
                _colorizeSurface = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>Цвет линий</summary>
        public Color ColorLine
        {
            get => _colorLine;
            set
            {
                // Colors are compared with the struct equality operator, so assigning an equal
                // color raises no notification.
                if (_colorLine == value)
                    return;
                _colorLine = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>Цвет поверхностей</summary>
        public Color ColorSurface
        {
            get => _colorSurface;
            set
            {
                if (_colorSurface == value)
                    return;
                _colorSurface = value;
                this.OnPropertyChanged();
            }
        }
        
        /// <summary>Показывать вложенные элементы</summary>
        public bool ShowNestedElements
        {
            get => _showNestedElements;
            set
            {
                // This uses the same unchanged-value guard as the other setters. It matters for
                // listeners that rebuild views when the setting changes.
                if (_showNestedElements == value)
                    return;
                _showNestedElements = value;
                this.OnPropertyChanged();
            }
        }
        
        /// <summary>Возвращать исходные видимость и графику</summary>
        public bool RestoreOgs
        {
            get => _restoreOgs;
            set
            {
                if (_restoreOgs == value)
                    return;
                _restoreOgs = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>Инверсия выбора конкретных аннотаций</summary>
        public bool InvertFilter
        {
            get => _invertFilter;
            set
            {
                if (_invertFilter == value)
                    return;
                _invertFilter = value;
                this.OnPropertyChanged();
            }
        }

        /// <inheritdoc />
        public Configuration Clone()
        {
            // The identity fields of the base configuration are carried over as well, and Filter
            // is assigned the same object the source holds.
            return new Configuration
            {
                Id = Id,
                Name = Name,
                Description = Description,
                ColorLine = ColorLine,
                ColorSurface = ColorSurface,
                ColorizeLine = ColorizeLine,
                ColorizeSurface = ColorizeSurface,
                RestoreOgs = RestoreOgs,
                InvertFilter = InvertFilter,
                Filter = Filter,
                ShowNestedElements = ShowNestedElements
            };
        }
    }
}
