namespace mprColorizer.Models
{
    using Autodesk.Revit.DB;
    using ModPlusAPI;

    /// <summary>Штриховка для выбора в условиях (пустая - без штриховки)</summary>
    public class FillPatternElementWrapper
    {
        /// <summary>Initializes a new instance of the <see cref="FillPatternElementWrapper"/> class.</summary>
        /// <param name="fillPatternElement">Штриховка</param>
        public FillPatternElementWrapper(FillPatternElement fillPatternElement)
        {
            FillPatternElement = fillPatternElement;
            FillPattern = fillPatternElement.GetFillPattern();
            ElementId = fillPatternElement.Id;
            Name = fillPatternElement.Name;
        }

        /// <summary>Initializes a new instance of the <see cref="FillPatternElementWrapper"/> class: без штриховки</summary>
        public FillPatternElementWrapper()
        {
            IsEmpty = true;
            ElementId = ElementId.InvalidElementId;
            Name = Language.GetItem("t5");
        }

        /// <summary>Элемент штриховки (null у пустой)</summary>
        public FillPatternElement FillPatternElement { get; }

        /// <summary>Штриховка (null у пустой)</summary>
        public FillPattern FillPattern { get; }

        /// <summary>Id элемента штриховки</summary>
        public ElementId ElementId { get; }

        /// <summary>Имя</summary>
        public string Name { get; }

        /// <summary>Без штриховки</summary>
        public bool IsEmpty { get; }

        /// <inheritdoc />
        public override string ToString() => Name;
    }
}
