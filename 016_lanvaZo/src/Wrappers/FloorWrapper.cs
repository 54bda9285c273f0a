namespace lanvaZo.Wrappers
{
    using System;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Extensions;

    /// <summary>
    /// Обертка для перекрытий
    /// </summary>
    public class FloorWrapper : Wrapper
    {
        private readonly Lazy<Solid> _floor;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="FloorWrapper"/>
        /// </summary>
        /// <param name="floor">Перекрытие</param>
        /// <param name="revitLinkInstance">Экземпляр связи Revit, если перекрытие находится внутри дочернего документа</param>
        public FloorWrapper(Floor floor, RevitLinkInstance revitLinkInstance = null) : base(floor, revitLinkInstance)
        {
            // Ties in volume are broken by surface area, and the largest solid is kept; the result
            // is null when the floor has no solids.
            _floor = new Lazy<Solid>(() => GeometryExtensions.GetSolidsFromElement(floor, LinkTransform, true)
                .OrderBy(s => s.Volume)
                .ThenBy(i => i.SurfaceArea)
                .LastOrDefault());
        }

        /// <summary>
        /// Солид перекрытия
        /// </summary>
        public Solid Solid => _floor.Value;

        /// <inheritdoc />
        protected override Solid GetSolid()
        {
            // Floors expose their geometry only through Solid, so the base ElementSolid and
            // TopPoint are always null for this wrapper.
            return default;
        }

        /// <inheritdoc />
        protected override XYZ GetTopPoint()
        {
            return null;
        }
    }
}
