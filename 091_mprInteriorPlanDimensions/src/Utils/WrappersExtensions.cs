namespace mprInteriorPlanDimensions.Utils
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Models.Wrappers;

    /// <summary>
    /// Расширения списков стен и граней
    /// </summary>
    public static class WrappersExtensions
    {
        /// <summary>
        /// Упорядочить параллельные грани поперек них (по нормали первой грани)
        /// </summary>
        /// <param name="faces">Грани</param>
        public static void SortAcross(this List<PlanarFaceWrapper> faces)
        {
            if (faces.Count < 2)
                return;
            var normal = faces[0].Normal;
            faces.Sort((a, b) => a.CenterPoint.DotProduct(normal).CompareTo(b.CenterPoint.DotProduct(normal)));
        }

        /// <summary>
        /// В списке есть та же стена (по идентификатору)
        /// </summary>
        /// <param name="walls">Стены</param>
        /// <param name="wall">Стена</param>
        public static bool HasWallInListById(this List<LinearWallWrapper> walls, LinearWallWrapper wall) =>
            walls.Any(w => w.Wall.Id == wall.Wall.Id);

        /// <summary>
        /// Оставить стены, которые пересекает секущая плоскость активного плана
        /// </summary>
        /// <param name="walls">Стены</param>
        /// <param name="doc">Документ с активным планом</param>
        public static void FilterByCutPlan(this List<LinearWallWrapper> walls, Document doc)
        {
            var cutPlaneZ = ((ViewPlan)doc.ActiveView).GetViewPlanCutPlaneElevation();
            walls.RemoveAll(w => w.MinZ > cutPlaneZ || w.MaxZ < cutPlaneZ);
        }

        /// <summary>
        /// Отметить наружные стены: с одной из сторон стены (по ее ориентации) нет других стен
        /// </summary>
        /// <param name="walls">Стены</param>
        public static void DefineOuterWalls(this List<LinearWallWrapper> walls)
        {
            foreach (var wall in walls)
            {
                var others = walls.Where(w => w.Wall.Id != wall.Wall.Id).ToList();
                wall.IsOuterWall = !HasWallOnSide(wall, others, wall.Wall.Orientation) ||
                                   !HasWallOnSide(wall, others, wall.Wall.Orientation.Negate());
            }
        }

        /// <summary>
        /// A ray from the wall's middle along the direction crosses another wall's location line (in plan).
        /// </summary>
        private static bool HasWallOnSide(LinearWallWrapper wall, IEnumerable<LinearWallWrapper> others, XYZ direction)
        {
            var origin = wall.MidPoint;
            foreach (var other in others)
            {
                var start = other.StartPoint;
                var segment = other.EndPoint - start;
                // solve origin + direction * t = start + segment * s in plan
                var denominator = (direction.X * segment.Y) - (direction.Y * segment.X);
                if (Math.Abs(denominator) < 1e-9)
                    continue;
                var toStart = start - origin;
                var t = ((toStart.X * segment.Y) - (toStart.Y * segment.X)) / denominator;
                var s = ((toStart.X * direction.Y) - (toStart.Y * direction.X)) / denominator;
                if (t > 1e-6 && s >= -1e-6 && s <= 1 + 1e-6)
                    return true;
            }

            return false;
        }
    }
}
