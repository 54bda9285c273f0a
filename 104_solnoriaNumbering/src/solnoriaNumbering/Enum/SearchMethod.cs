/*
 * Ways of choosing which objects get numbered, from all to user picks.
 */
namespace solnoriaNumbering.Enum
{
   public enum SearchMethod
   {
      All,
      Selected,
      ByDistanceFromPoint,
      ByClosestPointToCurveDistance,
      TableSearch,
      ByCurveIntersection,
      ByUserPick,
   }
}
