namespace mpNumbering.Comparers;

using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Helpers;

/// <summary>
/// Сравнитель объектов на направленном векторе
/// <remarks>
/// Вычисление расположения производится относительно выбранного направления указанного вектором
/// </remarks>
/// <remarks>
/// Нужны для сортировки по выбранному свойству/критерию
/// и установке в соответствующие места в списке
/// </remarks>
/// </summary>
public class EntityPositionOnVectorComparer : IComparer<DBObject>
{
    private Vector3d projectionVector;

    public EntityPositionOnVectorComparer(Vector3d projectionVector)
        => this.projectionVector = projectionVector;

    public int Compare(DBObject entity1, DBObject entity2)
    {
        // Получить точки
        Point3d point1 = EntityHelper.GetPositionFromEntity(entity1);
        Point3d point2 = EntityHelper.GetPositionFromEntity(entity2);

        // Вычислить угол между осью X и векторным направлением
        double angle = Math.Atan2(projectionVector.Y, projectionVector.X);

        // Создать матрицу поворота (учитывая выбранное направление)
        Matrix3d rotationMatrix = Matrix3d.Rotation(-angle, Vector3d.ZAxis, Point3d.Origin);

        // Выполнить трансформацию (перекладка относительно углового вектора)
        Point3d projection1 = point1.TransformBy(rotationMatrix);
        Point3d projection2 = point2.TransformBy(rotationMatrix);

        return projection1.X.CompareTo(projection2.X);
    }
}
