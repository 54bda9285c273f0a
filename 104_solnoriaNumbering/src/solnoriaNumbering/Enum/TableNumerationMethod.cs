/*
 * TableHelper walk orders: along a row or column, over a range, or by pick.
 */
namespace solnoriaNumbering.Enum
{
   public enum TableNumerationMethod
   {
      Horizontal,
      Vertical,

      RangeHorizontalFirst,
      RangeVerticalFirst,

      UserPick,
   }
}
