/*
 * Lists fifteen named rebar shapes; the underlying values follow declaration order, so reordering
 * members changes them.
 */
namespace Reinforcement.Common.Enums
{
   public enum RebarNamedShape
   {
       Straight,
       Bottle,
       LShaped,
       LShapedWithBigBend,
       UShaped,
       CShapedWithSketchHook,
       CShapedWithRevitHook,
       SShapedWithSketchHook,
       SShapedWithRevitHook,
       Girth,
       Circle,
       Spiral,
       Triangular,
       Knot,
       Rhombus
   }
}
