using Autodesk.Revit.DB;

namespace renreRa.Models
{
    /// <summary>
    /// Обертка для отделочной стены
    /// </summary>
    public class FinishingWallWrapper
    {
	/// <summary>
	/// boundarySegment must not be null, because only its ButtConnectionElementId is read and the
	/// segment itself is not kept.
	/// </summary>
	public FinishingWallWrapper(WallWrapper wallWrapper, Element baseElement, BoundarySegmentWrapper boundarySegment)
        {
            WallWrapper = wallWrapper;
            BaseElement = baseElement;
            ButtConnectionElementId = boundarySegment.ButtConnectionElementId;
        }

        /// <summary>
        /// Curve, height and offset are read live from WallWrapper, so later changes to the wrapper
        /// show up here.
        /// </summary>
        public Curve Curve => WallWrapper.Curve;

        /// <summary>
        /// Высота
        /// </summary>
        public double Height => WallWrapper.Height;

        /// <summary>
        /// Смещение (снизу) отделочной стены от основания
        /// </summary>
        public double BottomOffset => WallWrapper.BottomOffset;

        /// <summary>
        /// Уровень поверхности верхней грани отделочной стены
        /// </summary>
        public double WallTop => BottomOffset + Height;

        /// <summary>
        /// Оболочка для отделочной стены
        /// </summary>
        public WallWrapper WallWrapper { get; }

        /// <summary>
        /// Базовый элемент, для которого создается финишное покрытие
        /// </summary>
        public Element BaseElement { get; }

        /// <summary>
        /// Идентификатор стены, к которой стена относящаяся к отделоке должна примыкать тыцом
        /// </summary>
        public ElementId ButtConnectionElementId { get; }
    }
}
