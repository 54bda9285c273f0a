namespace dorsaNix.Models
{
    using Autodesk.Revit.DB;

    /// <summary>
    /// Обертка для работы с разделяющей линией как элементом связи (если надо)
    /// </summary>
    public class RoomSeparatorWrapper
    {
        /// <summary>
        /// Null means the separator lies in the host document.
        /// </summary>
        private readonly RevitLinkInstance _revitLinkInstance;

        /// <summary>
        /// Initializes a new instance of the <see cref="RoomSeparatorWrapper"/> class.
        /// </summary>
        /// <param name="curveElement">Линия</param>
        /// <param name="revitLinkInstance">Связанный файл</param>
        public RoomSeparatorWrapper(CurveElement curveElement, RevitLinkInstance revitLinkInstance)
        {
            _revitLinkInstance = revitLinkInstance;
            // The Id comes from the element's own document, so separators from different links can
            // share an Id.
            Id = curveElement.Id;
            CurveElement = curveElement;
        }

        /// <summary>
        /// Идентификатор (нужен для избежания дубликатов в одих и тех же элементов связи)
        /// </summary>
        public ElementId Id { get; }

        /// <summary>
        /// Элемент
        /// </summary>
        public CurveElement CurveElement { get; }

        /// <summary>
        /// Получение кривой
        /// </summary>
        public Curve GetCurve()
        {
            if (_revitLinkInstance == null)
            {
                // A host element's geometry is already in host coordinates.
                return CurveElement.GeometryCurve;
            }

            // A linked element's curve is given in the link's coordinates; the link's total
            // transform maps it into the host model. A new curve is created, so the element's own
            // geometry is left unchanged.
            return CurveElement.GeometryCurve.CreateTransformed(_revitLinkInstance.GetTotalTransform());
        }
    }
}
