/*
 * Turns ClosedXML cell colours into System.Drawing colours, and those into Revit colours. Convert
 * chooses a path by colour type. Explicit colours pass through unchanged, and indexed colours go
 * through a fixed palette lookup. Every other type is resolved against the theme colour list of
 * the given XTable, with its tint applied. The transparentAsBlack flag matters only on the indexed
 * path, and the XTable is read only on the theme path; ToRevitColor then carries the result into
 * the Revit API.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB;
using ClosedXML.Excel;
using fenlaLor.Model.ExcelToView;

namespace fenlaLor.Utils
{
    /// <summary>
    /// Методы для работы с цветами Excel
    /// </summary>
    public static class ColorUtils
    {
        /// <summary>
        /// Конвертация цвета из Excel в обычный System.Drawing.Color
        /// </summary>
        public static System.Drawing.Color Convert(XLColor excelColor, XTable xTable, bool transparentAsBlack)
        {
            // Any ColorType other than Color and Indexed falls into the theme branch, so xTable
            // must carry ThemeColors whenever theme colours can occur; for explicit and indexed
            // colours it is not read.
            return excelColor.ColorType switch
            {
                XLColorType.Color => excelColor.Color,
                XLColorType.Indexed => GetByIndex(excelColor, transparentAsBlack),
                _ => GetByTheme(excelColor, xTable) // ThemeColor
            };
        }

        /// <summary>
        /// Конвертация цвета в формат Revit
        /// </summary>
        public static Color ToRevitColor(this System.Drawing.Color color)
        {
            // Revit's Color takes only red, green and blue, so the alpha channel is dropped and a
            // transparent or semi-transparent input becomes an opaque colour with the same channel
            // values.
            return new Color(color.R, color.G, color.B);
        }

        /// <summary>
        /// Maps an indexed palette entry to a colour; unknown indexes fall back to black.
        /// </summary>
        private static System.Drawing.Color GetByIndex(XLColor excelColor, bool transparentAsBlack)
        {
            // Entries 8 to 15 repeat entries 0 to 7 exactly. Index 64 is the only entry that
            // depends on transparentAsBlack: with the flag set it yields opaque black, otherwise
            // Color.Transparent.
            return excelColor.Indexed switch
            {
                0 => System.Drawing.Color.Black,
                1 => System.Drawing.Color.White,
                2 => System.Drawing.Color.Red,
                3 => System.Drawing.ColorTranslator.FromHtml("#FF00FF00"),
                4 => System.Drawing.Color.Blue,
                5 => System.Drawing.Color.Yellow,
                6 => System.Drawing.ColorTranslator.FromHtml("#FFFF00FF"),
                7 => System.Drawing.ColorTranslator.FromHtml("#FF00FFFF"),
                8 => System.Drawing.Color.Black,
                9 => System.Drawing.Color.White,
                10 => System.Drawing.Color.Red,
                11 => System.Drawing.ColorTranslator.FromHtml("#FF00FF00"),
                12 => System.Drawing.Color.Blue,
                13 => System.Drawing.Color.Yellow,
                14 => System.Drawing.ColorTranslator.FromHtml("#FFFF00FF"),
                15 => System.Drawing.ColorTranslator.FromHtml("#FF00FFFF"),
                16 => System.Drawing.ColorTranslator.FromHtml("#FF800000"),
                17 => System.Drawing.ColorTranslator.FromHtml("#FF008000"),
                18 => System.Drawing.ColorTranslator.FromHtml("#FF000080"),
                19 => System.Drawing.ColorTranslator.FromHtml("#FF808000"),
                20 => System.Drawing.ColorTranslator.FromHtml("#FF800080"),
                21 => System.Drawing.ColorTranslator.FromHtml("#FF008080"),
                22 => System.Drawing.ColorTranslator.FromHtml("#FFC0C0C0"),
                23 => System.Drawing.ColorTranslator.FromHtml("#FF808080"),
                24 => System.Drawing.ColorTranslator.FromHtml("#FF9999FF"),
                25 => System.Drawing.ColorTranslator.FromHtml("#FF993366"),
                26 => System.Drawing.ColorTranslator.FromHtml("#FFFFFFCC"),
                27 => System.Drawing.ColorTranslator.FromHtml("#FFCCFFFF"),
                28 => System.Drawing.ColorTranslator.FromHtml("#FF660066"),
                29 => System.Drawing.ColorTranslator.FromHtml("#FFFF8080"),
                30 => System.Drawing.ColorTranslator.FromHtml("#FF0066CC"),
                31 => System.Drawing.ColorTranslator.FromHtml("#FFCCCCFF"),
                32 => System.Drawing.ColorTranslator.FromHtml("#FF000080"),
                33 => System.Drawing.ColorTranslator.FromHtml("#FFFF00FF"),
                34 => System.Drawing.ColorTranslator.FromHtml("#FFFFFF00"),
                35 => System.Drawing.ColorTranslator.FromHtml("#FF00FFFF"),
                36 => System.Drawing.ColorTranslator.FromHtml("#FF800080"),
                37 => System.Drawing.ColorTranslator.FromHtml("#FF800000"),
                38 => System.Drawing.ColorTranslator.FromHtml("#FF008080"),
                39 => System.Drawing.ColorTranslator.FromHtml("#FF0000FF"),
                40 => System.Drawing.ColorTranslator.FromHtml("#FF00CCFF"),
                41 => System.Drawing.ColorTranslator.FromHtml("#FFCCFFFF"),
                42 => System.Drawing.ColorTranslator.FromHtml("#FFCCFFCC"),
                43 => System.Drawing.ColorTranslator.FromHtml("#FFFFFF99"),
                44 => System.Drawing.ColorTranslator.FromHtml("#FF99CCFF"),
                45 => System.Drawing.ColorTranslator.FromHtml("#FFFF99CC"),
                46 => System.Drawing.ColorTranslator.FromHtml("#FFCC99FF"),
                47 => System.Drawing.ColorTranslator.FromHtml("#FFFFCC99"),
                48 => System.Drawing.ColorTranslator.FromHtml("#FF3366FF"),
                49 => System.Drawing.ColorTranslator.FromHtml("#FF33CCCC"),
                50 => System.Drawing.ColorTranslator.FromHtml("#FF99CC00"),
                51 => System.Drawing.ColorTranslator.FromHtml("#FFFFCC00"),
                52 => System.Drawing.ColorTranslator.FromHtml("#FFFF9900"),
                53 => System.Drawing.ColorTranslator.FromHtml("#FFFF6600"),
                54 => System.Drawing.ColorTranslator.FromHtml("#FF666699"),
                55 => System.Drawing.ColorTranslator.FromHtml("#FF969696"),
                56 => System.Drawing.ColorTranslator.FromHtml("#FF003366"),
                57 => System.Drawing.ColorTranslator.FromHtml("#FF339966"),
                58 => System.Drawing.ColorTranslator.FromHtml("#FF003300"),
                59 => System.Drawing.ColorTranslator.FromHtml("#FF333300"),
                60 => System.Drawing.ColorTranslator.FromHtml("#FF993300"),
                61 => System.Drawing.ColorTranslator.FromHtml("#FF993366"),
                62 => System.Drawing.ColorTranslator.FromHtml("#FF333399"),
                63 => System.Drawing.ColorTranslator.FromHtml("#FF333333"),
                64 => transparentAsBlack ? System.Drawing.Color.Black : System.Drawing.Color.Transparent,
                _ => System.Drawing.Color.Black
            };
        }

        /// <summary>
        /// Finds the theme entry whose Name equals the cell's ThemeColor and lightens or darkens it
        /// by ThemeTint. A name with no matching entry gives black, and a tint of zero returns the
        /// entry unchanged.
        /// </summary>
        private static System.Drawing.Color GetByTheme(XLColor excelColor, XTable xTable)
        {
            var thTheme = xTable.ThemeColors.FirstOrDefault(c => c.Name == excelColor.ThemeColor);
            if (thTheme == null)
            return System.Drawing.Color.Black;
            if (excelColor.ThemeTint == 0)
                return thTheme.Color;
            // The alpha of the theme colour is kept as it is; only R, G and B are adjusted, each
            // by the same tint.
            return System.Drawing.Color.FromArgb(
                thTheme.Color.A,
                GetComponent(thTheme.Color.R),
                GetComponent(thTheme.Color.G),
                GetComponent(thTheme.Color.B));

            // A local function, so it reads excelColor.ThemeTint directly; the double result is
            // cast to byte, which truncates the fraction rather than rounding it.
            byte GetComponent(byte component)
            {
                // A negative tint darkens by scaling toward 0: component 200 with tint -0.25 gives
                // 200 * 0.75 = 150.
                if (excelColor.ThemeTint < 0)
                    return (byte)(component * (1 + excelColor.ThemeTint));
                // A positive tint lightens by blending toward 255: component 200 with tint 0.5
                // gives 200 * 0.5 + 255 * 0.5 = 227.5, stored as 227.
                return (byte)((component * (1.0 - excelColor.ThemeTint)) + (255 * excelColor.ThemeTint));
            }
        }
    }
}
