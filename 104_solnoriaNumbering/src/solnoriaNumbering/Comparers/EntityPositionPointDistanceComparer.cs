using System.Collections.Generic;
using System.Diagnostics;

using solnoriaNumbering.Helpers;

using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace solnoriaNumbering.Comparers
{
   public class EntityPositionPointDistanceComparer : IComparer<DBObject>
   {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private Point3d _projectionPoint;

      public EntityPositionPointDistanceComparer(Point3d projectionPoint)
      {
         _projectionPoint = projectionPoint;
      }

      public int Compare(DBObject entity1, DBObject entity2)
      {
         Point3d pos1 = EntityHelper.GetPositionFromEntity(entity1);
         Point3d pos2 = EntityHelper.GetPositionFromEntity(entity2);

         // Distances are computed afresh on every comparison, so a sort recalculates each entity's
         // position many times.
         double distance1 = _projectionPoint.DistanceTo(pos1);
         double distance2 = _projectionPoint.DistanceTo(pos2);

         return distance1.CompareTo(distance2);
      }
   }
}
