using System;
using System.Collections.Generic;
using System.Diagnostics;

using solnoriaNumbering.Helpers;

using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.Runtime;

namespace solnoriaNumbering.Comparers
{
   /// <summary>
   /// Orders entities by how far along the vector they lie, measured in the XY plane only.
   /// </summary>
   public class EntityPositionOnVectorComparer : IComparer<DBObject>
   {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private Vector3d _projectionVector;

      public EntityPositionOnVectorComparer(Vector3d projectionVector)
      {
         _projectionVector = projectionVector;
      }

      public int Compare(DBObject entity1, DBObject entity2)
      {
         Point3d pos1 = EntityHelper.GetPositionFromEntity(entity1);
         Point3d pos2 = EntityHelper.GetPositionFromEntity(entity2);

         // rotate positions so that the projection vector lies on the X axis
         double theta = Math.Atan2(_projectionVector.Y, _projectionVector.X);
         Matrix3d toXAxisMatrix = Matrix3d.Rotation(-theta, Vector3d.ZAxis, Point3d.Origin);

         Point3d transformedPos1 = pos1.TransformBy(toXAxisMatrix);
         Point3d transformedPos2 = pos2.TransformBy(toXAxisMatrix);

         // NOTE: after transformation y coordinate might have changed also
         // this is undesirable, that's why only x coordinate is taken into consideration here
         return transformedPos1.X.CompareTo(transformedPos2.X);
      }
   }
}
