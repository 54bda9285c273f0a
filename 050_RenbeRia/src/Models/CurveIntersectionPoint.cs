using Autodesk.Revit.DB;

namespace RenbeRia.Models
{
    /// <summary>
    /// Точка пересечения или сплошного контакта двух кривых
    /// </summary>
    public class CurveIntersectionPoint
    {
        /// <summary>
        /// Internal, so outside callers only get instances made inside this assembly.
        /// </summary>
        internal CurveIntersectionPoint(XYZ point, double firstParameter, double secondParameter)
        {
            Point = point;
            FirstParameter = firstParameter;
            SecondParameter = secondParameter;
        }

        /// <summary>
        /// Геометрическая точка пересечения или сплошного контакта двух кривых
        /// </summary>
        public XYZ Point { get; }

        /// <summary>
        /// Параметр точки на первой кривой
        /// </summary>
        public double FirstParameter { get; }

        /// <summary>
        /// Параметр точки на второй кривой
        /// </summary>
        public double SecondParameter { get; }
    }
}
