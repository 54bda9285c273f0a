/*
 * Chooses whether a position comes from the attribute or its block.
 */
namespace solnoriaNumbering.Enum
{
   public enum BlockAttributePositionMethod
   {
      AttributePosition,
      BlockPosition,
   }
}
