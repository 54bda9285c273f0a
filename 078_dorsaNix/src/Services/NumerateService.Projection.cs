namespace dorsaNix.Services
{
    using System;
    using System.Linq;
    using Autodesk.Revit.DB;

    /// <summary>
    /// Проекция кривой нумерации на плоскость
    /// </summary>
    internal partial class NumerateService
    {
        /// <summary>
        /// Кривая, спроецированная на плоскость: кривая, параллельная плоскости, переносится на нее по нормали,
        /// отрезок в любом положении проецируется по концам
        /// </summary>
        /// <param name="curve">Кривая</param>
        /// <param name="plane">Плоскость</param>
        private static Curve GetProjectedCurve(Curve curve, Plane plane)
        {
            double DistanceTo(XYZ point) => (point - plane.Origin).DotProduct(plane.Normal);

            var distance = DistanceTo(curve.GetEndPoint(0));
            if (curve.Tessellate().All(p => Math.Abs(DistanceTo(p) - distance) < 1e-9))
                return curve.CreateTransformed(Transform.CreateTranslation(plane.Normal.Multiply(-distance)));

            if (curve is Line)
            {
                var start = curve.GetEndPoint(0);
                var end = curve.GetEndPoint(1);
                return Line.CreateBound(
                    start - plane.Normal.Multiply(DistanceTo(start)),
                    end - plane.Normal.Multiply(DistanceTo(end)));
            }

            throw new ArgumentException("The curve is not parallel to the plane", nameof(curve));
        }
    }
}
