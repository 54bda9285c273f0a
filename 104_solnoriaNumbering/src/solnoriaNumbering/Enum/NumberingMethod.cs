/*
 * Numbering styles: digits, three alphabet variants, or none.
 */
namespace solnoriaNumbering.Enum
{
   public enum NumberingMethod
   {
      Number,
      AlphabetRus,
      AlphabetEng,
      AlphabetCustom,
      None,
   }
}
