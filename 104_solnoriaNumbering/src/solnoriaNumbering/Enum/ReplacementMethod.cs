/*
 * How new text combines with existing text: replace, prepend or append.
 */
namespace solnoriaNumbering.Enum
{
   public enum ReplacementMethod
   {
      ReplaceAll,
      AppendToStart,
      AppendToEnd,
   }
}
