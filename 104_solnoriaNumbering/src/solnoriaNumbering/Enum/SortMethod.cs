/*
 * Sort orders SortHelper applies: by axis, direction, point, curve or layout.
 */
namespace solnoriaNumbering.Enum
{
   public enum SortMethod
   {
      SortByX,
      SortByY,
      SortByDirection,
      SortByPointDistance,
      SortByCurveDistance,
      SortByLayout,
   }
}
