namespace mpNumbering.Comparers;

using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Helpers;

/// <summary>
/// Сравнитель относительно точки
/// <remarks>
/// Нужны для сортировки по выбранному свойству/критерию
/// и установке в соответствующие места в списке
/// </remarks>
/// </summary>
public class EntityPositionPointDistanceComparer : IComparer<DBObject>
{
    private Point3d projectionPoint;

    public EntityPositionPointDistanceComparer(Point3d projectionPoint)
        => this.projectionPoint = projectionPoint;

    public int Compare(DBObject entity1, DBObject entity2)
    {
        // Only distance counts, so objects at the same distance in different directions compare
        // equal.
        Point3d point1 = EntityHelper.GetPositionFromEntity(entity1);
        Point3d point2 = EntityHelper.GetPositionFromEntity(entity2);
        double result1 = projectionPoint.DistanceTo(point1);
        double result2 = projectionPoint.DistanceTo(point2);
        return result1.CompareTo(result2);
    }
}
