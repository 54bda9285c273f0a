/*
 * Holds the display settings for the elements that share one parameter value and notifies bindings
 * when most of them change. Notifying setters compare before assigning, so writing an unchanged
 * value raises nothing. The fill and line pattern wrappers are skipped by XML serialization.
 * Assigning a non-null wrapper copies its name into a plain name property, and only that name is
 * saved and read back. The original color properties and HasOriginalColor are plain
 * auto-properties that raise no notification. Clone copies every value into a new instance, and
 * the copy shares the same wrapper objects.
 */
namespace mprColorizer.Models
{
    using System.Windows.Media;
    using System.Xml.Serialization;
    using ModPlusAPI.Mvvm;

    /// <summary>
    /// Раскраска элементов с одним значением параметра: цвета поверхностей и линий, штриховка, образец линий,
    /// прозрачность и имя фильтра вида. Штриховка и образец хранятся по именам и находятся в документе при загрузке
    /// </summary>
    public class ParameterColor : ObservableObject
    {
        private string _value;
        /// <summary>
        /// Starts as opaque black rather than default(Color), which would be fully transparent.
        /// </summary>
        private Color _color = Colors.Black;
        private Color _colorEdges = Colors.Black;
        /// <summary>
        /// Not serialized: after loading from XML this stays null, and only FillPatternName is
        /// restored.
        /// </summary>
        private FillPatternElementWrapper _fillPattern;
        private LinePatternElementWrapper _linePattern;
        /// <summary>
        /// Zero by default.
        /// </summary>
        private int _transparency;
        private string _filterName;

        /// <summary>Значение параметра</summary>
        public string Value
        {
            get => _value;
            set
            {
                // String equality compares by value, so assigning an equal string raises no
                // notification.
                if (_value == value)
                    return;
                _value = value;
                OnPropertyChanged();
            }
        }

        /// <summary>Цвет поверхностей</summary>
        public Color Color
        {
            get => _color;
            set
            {
                // Color equality compares the channel values, so assigning the same color again
                // does nothing.
                if (_color == value)
                    return;
                _color = value;
                OnPropertyChanged();
            }
        }

        /// <summary>Цвет линий</summary>
        public Color ColorEdges
        {
            get => _colorEdges;
            set
            {
                if (_colorEdges == value)
                    return;
                _colorEdges = value;
                OnPropertyChanged();
            }
        }

        /// <summary>Цвет поверхностей до изменения яркости</summary>
        public Color OriginalColor { get; set; } = Colors.Black;

        /// <summary>Цвет линий до изменения яркости</summary>
        public Color OriginalColorEdges { get; set; } = Colors.Black;

        /// <summary>Исходные цвета заданы</summary>
        public bool HasOriginalColor { get; set; }

        /// <summary>Штриховка</summary>
        [XmlIgnore]
        public FillPatternElementWrapper FillPattern
        {
            get => _fillPattern;
            set
            {
                // Compared by reference: a different wrapper object for the same pattern still
                // counts as a change and raises a notification.
                if (ReferenceEquals(_fillPattern, value))
                    return;
                _fillPattern = value;
                // Assigning null keeps the previous FillPatternName, so the stored name survives
                // clearing the wrapper.
                if (value != null)
                    FillPatternName = value.Name;
                // Only FillPattern is announced; the name property changes without a notification
                // of its own.
                OnPropertyChanged();
            }
        }

        /// <summary>Имя штриховки</summary>
        public string FillPatternName { get; set; }

        /// <summary>Образец линий</summary>
        [XmlIgnore]
        public LinePatternElementWrapper LinePattern
        {
            get => _linePattern;
            set
            {
                // Compared by reference, so a new wrapper for the same line pattern still counts
                // as a change.
                if (ReferenceEquals(_linePattern, value))
                    return;
                _linePattern = value;
                // Assigning null keeps the previous LinePatternName, so the saved name is not lost
                // when the wrapper is cleared.
                if (value != null)
                    LinePatternName = value.Name;
                OnPropertyChanged();
            }
        }

        /// <summary>Имя образца линий</summary>
        public string LinePatternName { get; set; }

        /// <summary>Прозрачность 0-100</summary>
        public int Transparency
        {
            get => _transparency;
            set
            {
                // Any int is stored as given; nothing in this setter limits it to 0-100.
                if (_transparency == value)
                    return;
                _transparency = value;
                OnPropertyChanged();
            }
        }

        /// <summary>Имя фильтра вида (пустое - по значению)</summary>
        public string FilterName
        {
            get => _filterName;
            set
            {
                // Null and an empty string are different values here, so switching between them
                // raises a notification.
                if (_filterName == value)
                    return;
                _filterName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>Копия (без подписчиков на изменения)</summary>
        public ParameterColor Clone() => new ParameterColor
        {
            Value = Value,
            Color = Color,
            ColorEdges = ColorEdges,
            OriginalColor = OriginalColor,
            OriginalColorEdges = OriginalColorEdges,
            HasOriginalColor = HasOriginalColor,
            FillPattern = FillPattern,
            FillPatternName = FillPatternName,
            LinePattern = LinePattern,
            LinePatternName = LinePatternName,
            Transparency = Transparency,
            FilterName = FilterName,
        };
    }
}
