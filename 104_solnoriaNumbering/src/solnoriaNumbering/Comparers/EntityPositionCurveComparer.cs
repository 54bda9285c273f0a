using System.Collections.Generic;
using System.Diagnostics;

using solnoriaNumbering.Helpers;

using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace solnoriaNumbering.Comparers
{
   /// <summary>
   /// Orders entities by the curve parameter of their closest point on the curve, so the order
   /// follows the curve's own direction.
   /// </summary>
   public class EntityPositionCurveComparer : IComparer<DBObject>
   {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private Curve _projectionCurve;

      public EntityPositionCurveComparer(Curve projectionCurve)
      {
         _projectionCurve = projectionCurve;
      }

      public int Compare(DBObject entity1, DBObject entity2)
      {
         Point3d pos1 = EntityHelper.GetPositionFromEntity(entity1);
         Point3d pos2 = EntityHelper.GetPositionFromEntity(entity2);

         // False means the closest point is taken on the curve itself, not on its extension.
         Point3d closestPoint1 = _projectionCurve.GetClosestPointTo(pos1, false);
         Point3d closestPoint2 = _projectionCurve.GetClosestPointTo(pos2, false);

         double param1 = _projectionCurve.GetParameterAtPoint(closestPoint1);
         double param2 = _projectionCurve.GetParameterAtPoint(closestPoint2);

         int compareResults = param1.CompareTo(param2);

         if(compareResults == 0)
         {
            // as most likely it will be just 1 point compared with another:
            // i.e. numbering being applied via multiple dimensions and one or
            // several different text objects not associated with any dimension
            // additional checking will be performed here
            double distance1 = pos1.DistanceTo(closestPoint1);
            double distance2 = pos2.DistanceTo(closestPoint2);

            // Equal parameters are split by distance from the curve, so the nearer entity comes
            // first.
            return distance1.CompareTo(distance2);
         }

         return compareResults;
      }
   }
}
