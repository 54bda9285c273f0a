namespace jalviTec.Models
{
    using Autodesk.Revit.DB;

    /// <summary>
    /// Точка для построения непрерывной хомутонесущей арматуры. Представляет собой пересечение контура подрезки и плоскости
    /// грани в 3D
    /// </summary>
    public class StirrupPoint
    {
        /// <summary>
        /// Инициализация нового экземпляра <see cref="StirrupPoint"/>
        /// </summary>
        /// <param name="point">Координаты точки</param>
        public StirrupPoint(XYZ point)
        {
            Point = point;
        }

        /// <summary>
        /// Координаты
        /// </summary>
        public XYZ Point { get; private set; }

        /// <summary>
        /// Диаметр, заданный детализацией
        /// </summary>
        public double DetailDiameter { get; set; } = 0;

        /// <summary>
        /// Смещение точки
        /// </summary>
        public void MovePoint(XYZ vector, double distance)
        {
            // Point is reassigned rather than changed in place; the distance is scaled by the
            // vector's own length, so pass a unit vector for a true distance.
            Point += vector * distance;
        }

        /// <summary>
        /// Расстояние до заданной точки
        /// </summary>
        /// <param name="otherPoint">Вторая точка</param>
        public double DistanceTo(StirrupPoint otherPoint) => Point.DistanceTo(otherPoint.Point);
    }
}
