/*
 * One coloring condition: every element that passes its filter gets the same surface and line
 * colors, patterns and transparency. Property changes are raised through the base class's
 * notification method. Pattern wrappers are skipped by XML serialization, and their names are kept
 * in plain properties that are updated when a non-null wrapper is assigned. Clone gives the copy
 * its own cloned filter, copies ColorizeZone from the base and shares the pattern wrapper objects.
 */
namespace mprColorizer.Models
{
    using System.Windows.Media;
    using System.Xml.Serialization;
    using RenbeRia.Utils;

    /// <summary>
    /// Условие раскраски: элементы, проходящие фильтр, получают одни цвета поверхностей и линий, штриховку, образец
    /// линий и прозрачность. Штриховка и образец хранятся по именам и находятся в документе при загрузке
    /// </summary>
    public class StandardCondition : BaseCondition
    {
        /// <summary>
        /// Starts as opaque black rather than default(Color), which would be fully transparent.
        /// </summary>
        private Color _color = Colors.Black;
        private Color _colorEdges = Colors.Black;
        /// <summary>
        /// Not serialized: after loading from XML this is null, and only FillPatternName is read
        /// back.
        /// </summary>
        private FillPatternElementWrapper _fillPattern;
        private LinePatternElementWrapper _linePattern;
        private int _transparency;
        private string _filterName;

        /// <inheritdoc />
        public override ElementApplyFilter ElementApplyFilter { get; set; } = new ElementApplyFilter();

        /// <summary>Цвет поверхностей</summary>
        public Color Color
        {
            get => _color;
            set
            {
                // Color equality compares channel values, so assigning the same color again raises
                // no notification.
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

        /// <summary>Штриховка</summary>
        [XmlIgnore]
        public FillPatternElementWrapper FillPattern
        {
            get => _fillPattern;
            set
            {
                // Compared by reference, so a new wrapper object for the same pattern still counts
                // as a change.
                if (ReferenceEquals(_fillPattern, value))
                    return;
                _fillPattern = value;
                // Assigning null keeps the last FillPatternName, so the stored name outlives a
                // cleared wrapper.
                if (value != null)
                    FillPatternName = value.Name;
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
                if (ReferenceEquals(_linePattern, value))
                    return;
                _linePattern = value;
                // Assigning null keeps the last LinePatternName; only a non-null wrapper
                // overwrites the name.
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

        /// <summary>Имя фильтра вида (пустое - по условию)</summary>
        public string FilterName
        {
            get => _filterName;
            set
            {
                // Null and empty are different values here, so switching between them raises a
                // notification.
                if (_filterName == value)
                    return;
                _filterName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>Копия</summary>
        public StandardCondition Clone() => new StandardCondition
        {
            ElementApplyFilter = ElementApplyFilter.Clone(),
            ColorizeZone = ColorizeZone,
            Color = Color,
            ColorEdges = ColorEdges,
            FillPattern = FillPattern,
            FillPatternName = FillPatternName,
            LinePattern = LinePattern,
            LinePatternName = LinePatternName,
            Transparency = Transparency,
            FilterName = FilterName,
        };
    }
}
