/*
 * Orders objects along a curve. Each object's position is projected to the closest point on the
 * curve, and the curve parameter at that point sets the order, so objects nearer the curve start
 * come first.
 */
namespace mpNumbering.Comparers;

using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Helpers;

/// <summary>
/// Сравнитель относительно линии
/// <remarks>
/// Нужны для сортировки по выбранному свойству/критерию
/// и установке в соответствующие места в списке
/// </remarks>
/// </summary>
public class EntityPositionCurveComparer : IComparer<DBObject>
{
    private Curve projectionCurve;

    public EntityPositionCurveComparer(Curve projectionCurve)
        => this.projectionCurve = projectionCurve;

    public int Compare(DBObject entity1, DBObject entity2)
    {
        Point3d basePoint1 = EntityHelper.GetPositionFromEntity(entity1);
        Point3d basePoint2 = EntityHelper.GetPositionFromEntity(entity2);

        // Passing false keeps projections on the curve itself rather than its extension, so a
        // position beyond an end lands on that end.
        Point3d projection1 = projectionCurve.GetClosestPointTo(basePoint1, false);
        Point3d projection2 = projectionCurve.GetClosestPointTo(basePoint2, false);

        double param1 = projectionCurve.GetParameterAtPoint(projection1);
        double param2 = projectionCurve.GetParameterAtPoint(projection2);

        int result = param1.CompareTo(param2);
        // Equal parameters, as for two objects both past the same curve end, are ordered by
        // distance from the curve, nearer first.
        if (result == 0)
        {
            double distance1 = basePoint1.DistanceTo(projection1);
            double distance2 = basePoint2.DistanceTo(projection2);
            return distance1.CompareTo(distance2);
        }

        return result;
    }
}
