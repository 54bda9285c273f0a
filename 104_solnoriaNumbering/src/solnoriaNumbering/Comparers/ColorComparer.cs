/*
 * Orders drawing colors for sorting. ByLayer colors come first, then ByBlock, then named colors,
 * then ACI colors, then any others, with nulls last. Within a group, colors run by ascending
 * ColorIndex.
 */
using System;
using System.Collections.Generic;

using Teigha.Colors;
using Teigha.DatabaseServices;

namespace solnoriaNumbering.Comparers
{
   public class ColorComparer : System.Collections.Generic.IComparer<Color>
   {
      public int Compare(Color color1, Color color2)
      {
         // After this swap color1 holds the caller's second argument, so a branch that returns 1
         // because color1 matches puts the caller's second color first. For example, Compare(red,
         // ByLayer) returns 1, which places ByLayer ahead.
         Color temp = color2;
         color2 = color1;
         color1 = temp;

         if (color1 == null && color2 == null)
            return 0;
         else if (color1 == null)
            return -1;
         else if (color2 == null)
            return 1;

         else if (color1.IsByLayer && color2.IsByLayer)
            return 0;
         else if (color1.IsByLayer)
            return 1;
         else if (color2.IsByLayer)
            return -1;

         else if (color1.IsByBlock && color2.IsByBlock)
            return 0;
         else if (color1.IsByBlock)
            return 1;
         else if (color2.IsByBlock)
            return -1;

         else if (color1.HasColorName && color2.HasColorName)
            return color2.ColorIndex.CompareTo(color1.ColorIndex);
         else if (color1.HasColorName)
            return 1;
         else if (color2.HasColorName)
            return -1;

         else if (color1.IsByAci && color2.IsByAci)
            return color2.ColorIndex.CompareTo(color1.ColorIndex);
         else if (color1.IsByAci)
            return 1;
         else if (color2.IsByAci)
            return -1;

         else return color2.ColorIndex.CompareTo(color1.ColorIndex);
      }
   }
}
