/*
 * Wraps a wall with its first solid for intersection queries. The constructor takes the first
 * Solid from the wall's geometry at fine detail, and both query methods test lines against that
 * solid; if the geometry yields no Solid, WallSolid stays null.
 */
namespace jalviTec.Models
{
    using Autodesk.Revit.DB;
    using RenbeRia.Utils;

    /// <summary>
    /// Простая усиленная стена - класс для определения пересечений
    /// </summary>
    public class SimpleAdvancedWall
    {
        /// <summary>
        /// Инициализация нового экземпляра <see cref="SimpleAdvancedWall"/>
        /// </summary>
        /// <param name="wall">Стена</param>
        public SimpleAdvancedWall(Wall wall)
        {
            Wall = wall;
            // The solid lookup runs once here, and both queries depend on its result.
            GetWallSolid();
        }

        /// <summary>
        /// Стена
        /// </summary>
        public Wall Wall { get; }

        /// <summary>
        /// 3D-геометрия
        /// </summary>
        public Solid WallSolid { get; private set; }

        /// <summary>
        /// Точка над стеной
        /// </summary>
        public bool IsAboveLine(Line line)
        {
            // Endpoint 0 is moved 1000 units down and endpoint 1 is moved 1000 units up; any
            // segment lying inside the solid then gives true.
            var ray = GeometryUtils.TryCreateLine(
                line.GetEndPoint(0) - (XYZ.BasisZ * 1000),
                line.GetEndPoint(1) + (XYZ.BasisZ * 1000));
            if (ray != null)
            {
                var ir = WallSolid.IntersectWithCurve(
                    ray,
                    new SolidCurveIntersectionOptions { ResultType = SolidCurveIntersectionMode.CurveSegmentsInside });
                if (ir.SegmentCount > 0)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Получение первого сегмента внутри 3D-тела
        /// </summary>
        /// <param name="line">Исходная линия</param>
        /// <param name="elongateDistance">Удлинение линии</param>
        public Line GetFirstInnerIntersectSegment(Line line, double elongateDistance = double.NaN)
        {
            if (line == null)
                return null;

            // NaN, the default, means the line is used without extension.
            if (!double.IsNaN(elongateDistance))
                line = line.GetExtended(elongateDistance);
            return WallSolid.GetInsideLine(line);
        }

        private void GetWallSolid()
        {
            var opt = new Options { IncludeNonVisibleObjects = false, DetailLevel = ViewDetailLevel.Fine };
            // The first Solid found is kept and the rest of the geometry is ignored.
            foreach (GeometryObject geometryObject in Wall.get_Geometry(opt))
            {
                if (geometryObject is Solid s)
                {
                    WallSolid = s;
                    break;
                }
            }
        }
    }
}
