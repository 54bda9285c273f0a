using Autodesk.Revit.DB;
using ModPlusAPI;

namespace norroLio.Extensions
{
    /// <summary>
    /// Provides extension methods for conversion materials properties / parameters
    /// </summary>
    public static class MaterialExtensions
    {
        /// <summary>
        /// Representates material <see cref="Color"/> to string RGB for next using in <see cref="norroLio.Models.Rows.MaterialRow"/> 
        /// </summary>
        public static string ToRgbString(this Color c)
        {
            // A null or invalid colour yields an empty string, so it compares equal only to
            // another missing colour. For example, red 255, green 0, blue 0 gives "255,0,0".
            if (c is not null && c.IsValid)
                return $"{c.Red},{c.Green},{c.Blue}";

            return string.Empty;
        }

        /// <summary>
        /// Representates fill pattern <see cref="ElementId"/> to string fill pattern name for next using in <see cref="norroLio.Models.Rows.MaterialRow"/> 
        /// </summary>
        public static string GetFillPatternString(this ElementId patternId, Document doc)
        {
            // InvalidElementId means no pattern is assigned. This is reported with different text
            // from an id that does not resolve to a fill pattern in this document.
            if(patternId == ElementId.InvalidElementId)
                return Language.GetItem("t62");

            if (doc.GetElement(patternId) is not FillPatternElement fillPatternElement)
                return Language.GetItem("t63");

            FillPattern fillPattern = fillPatternElement.GetFillPattern();

            // Every solid fill maps to the fixed text "Solid" whatever its element name is, so
            // solid patterns match across models with differently named solid elements.
            if (fillPattern.IsSolidFill)
                return "Solid";

            return fillPatternElement.Name;
        }
    }
}
