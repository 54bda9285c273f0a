namespace lanvaZo.Wrappers
{
    using System;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Extensions;

    /// <summary>
    /// Обёртка для стен
    /// </summary>
    public class WallWrapper : Wrapper
    {
        private readonly Lazy<Solid> _stackedWallSolid;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="WallWrapper"/>
        /// </summary>
        /// <param name="element">Стена</param>
        /// <param name="revitLinkInstance">Экземпляр связи Revit, если стена находится в дочернем документе</param>
        public WallWrapper(Wall element, RevitLinkInstance revitLinkInstance = null) : base(element, revitLinkInstance)
        {
            if (element == null)
                IsValidElement = false;
            else
            {
                // The same GetSolid is called again by the base class for ElementSolid, so the
                // solid may be computed twice.
                _stackedWallSolid =  new Lazy<Solid>(GetSolid);
                RevitWall = element;
                Doc = revitLinkInstance?.GetLinkDocument() ?? element.Document;
            }
        }

        /// <summary>
        /// Является ли элемент корректным
        /// </summary>
        public bool IsValidElement { get; set; } = true;

        /// <summary>
        /// Связанное помещение, к которой относиться короб
        /// </summary>
        public RoomWrapper Room { get; set; }

        /// <summary>
        /// Документ, в котором размещена стена
        /// </summary>
        public Document Doc { get; set; }

        /// <summary>
        /// Солид наложенной стены
        /// </summary>
        /// <remarks>Если стена не наложенная, то его можно использовать только для получения высоты</remarks>
        public Solid StackedWallSolid => _stackedWallSolid.Value;

        /// <summary>
        /// Стена
        /// </summary>
        public Wall RevitWall { get; }

        /// <summary>
        /// Осевая линия
        /// </summary>
        public Curve LocationCurve
        {
            get
            {
                // Taken in the element's own document coordinates and moved into host coordinates
                // only for linked walls.
                var curve = ((LocationCurve)RevitElement.Location).Curve;
                return LinkTransform != null ? curve.CreateTransformed(LinkTransform) : curve;
            }
        }

        /// <inheritdoc />
        protected override Solid GetSolid()
        {
            var solid = GeometryExtensions.GetSolidsFromElement(RevitWall, LinkTransform, true)
                .OrderBy(s => RevitWall.IsStackedWall ? s.SurfaceArea : s.Volume)
                .LastOrDefault();

            if (solid == null)
                IsValidElement = false;
            
            return solid;
        }

        /// <inheritdoc />
        protected override XYZ GetTopPoint()
        {
            var points = GeometryExtensions.GetPointsFromSolid(ElementSolid);
            // XYZ.Zero stands in for "no points"; RoomWrapper collects these points from all of
            // its walls.
            return points.Any()
                ? points.OrderBy(p => p.Z).Last()
                : XYZ.Zero;
        }
    }
}
