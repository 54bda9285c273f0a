namespace mprColorizer.Models
{
    using System.Collections.Generic;
    using Autodesk.Revit.DB;
    using ModPlusAPI;

    /// <summary>Образец линий для выбора в условиях (пустой - сплошная линия образца по умолчанию)</summary>
    public class LinePatternElementWrapper
    {
        /// <summary>Initializes a new instance of the <see cref="LinePatternElementWrapper"/> class.</summary>
        /// <param name="linePatternElement">Образец линий</param>
        public LinePatternElementWrapper(LinePatternElement linePatternElement)
        {
            LinePatternElement = linePatternElement;
            LinePattern = linePatternElement.GetLinePattern();
            ElementId = linePatternElement.Id;
            Name = linePatternElement.Name;
        }

        /// <summary>Initializes a new instance of the <see cref="LinePatternElementWrapper"/> class: без образца</summary>
        public LinePatternElementWrapper()
        {
            IsEmpty = true;
            ElementId = ElementId.InvalidElementId;
            Name = Language.GetItem("t5");
        }

        /// <summary>Элемент образца (null у пустого)</summary>
        public LinePatternElement LinePatternElement { get; }

        /// <summary>Образец линий (null у пустого)</summary>
        public LinePattern LinePattern { get; }

        /// <summary>Id элемента образца</summary>
        public ElementId ElementId { get; }

        /// <summary>Имя</summary>
        public string Name { get; }

        /// <summary>Без образца</summary>
        public bool IsEmpty { get; }

        /// <summary>Отрезки образца (у пустого - нет)</summary>
        public IList<LinePatternSegment> GetSegments() => LinePattern?.GetSegments() ?? new List<LinePatternSegment>();

        /// <inheritdoc />
        public override string ToString() => Name;
    }
}
