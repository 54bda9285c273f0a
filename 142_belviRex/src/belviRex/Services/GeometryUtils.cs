/*
 * Provides one shared Revit option set for intersecting a solid with a curve.
 */
using Autodesk.Revit.DB;

namespace belviRex.Services
{
    internal class GeometryUtils
    {
        static GeometryUtils()
        {
            // Built once here, so every caller gets only the curve segments inside the solid.
            CurveInsideIntersectionOptions =
                new SolidCurveIntersectionOptions { ResultType = SolidCurveIntersectionMode.CurveSegmentsInside };
        }

        public static SolidCurveIntersectionOptions CurveInsideIntersectionOptions { get; }
    }
}
