/*
 * Translates fixed English labels used by the drawing control, such as property captions,
 * alignment names and command names, into short string keys held in one static lookup table. The
 * keys fall into three groups by prefix: g for property captions, a for alignment values and c for
 * commands. GetKeyForProperty is the only way to read them.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace ModPlusAPI.DrawingControl
{
    internal class LanguageMap
    {
        /// <summary>
        /// Keys use the default ordinal, case-sensitive comparer, so a label must match exactly,
        /// including case and spaces: "Z index" finds g37 but "Z Index" does not. Each label may
        /// appear only once, because a duplicate entry makes the collection initializer throw when
        /// the class is first used.
        /// </summary>
        private static readonly Dictionary<string, string> Map = new Dictionary<string, string>()
    {
        { "Readonly", "g1" },
        { "Can be selected", "g2" },
        { "First point", "g3" },
        { "First point X", "g4" },
        { "First point Y", "g5" },
        { "Second point", "g6" },
        { "Second point X", "g7" },
        { "Second point Y", "g8" },
        { "Center point", "g9" },
        { "Center point X", "g10" },
        { "Center point Y", "g11" },
        { "Third point", "g12" },
        { "Third point X", "g13" },
        { "Third point Y", "g14" },
        { "Radius", "g15" },
        { "Radius point", "g16" },
        { "Fill color", "g17" },
        { "Radius X", "g18" },
        { "Radius X point", "g19" },
        { "Radius Y", "g20" },
        { "Radius Y point", "g21" },
        { "Origin point", "g22" },
        { "Origin point X", "g23" },
        { "Origin point Y", "g24" },
        { "Text", "g25" },
        { "Font size", "g26" },
        { "Color", "g27" },
        { "Rotate", "g28" },
        { "Horizontal text alignment", "g29" },
        { "Vertical text alignment", "g30" },
        { "Vertical offset", "g31" },
        { "Horizontal offset", "g32" },
        { "Border color", "g33" },
        { "Border thickness", "g34" },
        { "Stroke dash array", "g35" },
        { "Length", "g36" },
        { "Z index", "g37" },
        { "Keep sides ratio", "g38" },
        { "Top left point", "g39" },
        { "Top left point X", "g40" },
        { "Top left point Y", "g41" },
        { "Top right point", "g42" },
        { "Bot right point", "g43" },
        { "Bot right point X", "g44" },
        { "Bot right point Y", "g45" },
        { "Bot left point", "g46" },
        { "Top side point", "g47" },
        { "Bot side point", "g48" },
        { "Left side point", "g49" },
        { "Right side point", "g50" },

        { "Center", "a1" },
        { "Left", "a2" },
        { "Right", "a3" },
        { "Top", "a4" },
        { "Bottom", "a5" },

        { "Create line", "c1" },
        { "Create circle", "c2" },
        { "Create arc", "c3" },
        { "Create ellipse", "c4" },
        { "Create text", "c5" },
        { "Create rectangle", "c6" },
        { "Place image", "c7" },
        { "Delete selected geometry", "c8" },
        { "Move selection", "c9" },
        { "Zoom all", "c10" },
        { "Approximate selection", "c11" }
    };

        public static string GetKeyForProperty(string propertyName)
        {
            // An unknown label yields string.Empty instead of throwing, so callers must treat an
            // empty result as not found. A null label still throws ArgumentNullException from
            // TryGetValue.
            return Map.TryGetValue(propertyName, out var key) ? key : string.Empty;
        }
    }
}
