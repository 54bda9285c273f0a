namespace pelleLia.Models
{
    using Autodesk.Revit.DB;

    /// <summary>
    /// Данные о точках пересечения арматурного стержня с гранью конструкции 
    /// </summary>
    public class BoundaryRebarIntersection
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="BoundaryRebarIntersection"/>
        /// </summary>
        /// <param name="point">Точка</param>
        /// <param name="insideDirection">Направление внутрь плиты</param>
        public BoundaryRebarIntersection(XYZ point, XYZ insideDirection)
        {
            // The direction is stored exactly as given. CurveInBoundaryData passes it already
            // normalized and flipped to point into the slab.
            Point = point;
            InsideDirection = insideDirection;
        }

        /// <summary>
        /// Точка
        /// </summary>
        public XYZ Point { get; }

        /// <summary>
        /// Направление внутрь плиты
        /// </summary>
        public XYZ InsideDirection { get; }

        /// <summary>
        /// Базовая точка для U-образного стержня на торце контура
        /// </summary>
        public XYZ BasePointForUShapedRebarOnSlabEnds { get; set; }
    }
}
