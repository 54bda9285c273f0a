// Stand-in of the CAD .NET API (AutoCAD and nanoCAD): colours by layer, by block, by index (ACI), by RGB and from colour books.
#if NANOCAD
namespace Teigha.Colors
#else
namespace Autodesk.AutoCAD.Colors
#endif
{
    using System;

    public enum ColorMethod
    {
        ByLayer = 0xC0,
        ByBlock = 0xC1,
        ByColor = 0xC2,
        ByAci = 0xC3,
        ByPen = 0xC4,
        Foreground = 0xC5,
        None = 0xC8,
    }

    /// <summary>A colour: by layer, by block, an index of the 256-colour palette, or RGB (optionally named in a colour book).</summary>
    [Serializable]
    public sealed class Color : IEquatable<Color>
    {
        private Color(ColorMethod method, short index, byte r, byte g, byte b, string name, string book)
        {
            ColorMethod = method;
            ColorIndex = index;
            Red = r;
            Green = g;
            Blue = b;
            ColorName = name ?? string.Empty;
            BookName = book ?? string.Empty;
        }

        public ColorMethod ColorMethod { get; }

        /// <summary>Palette index: 0 by block, 256 by layer, 1..255 the palette, else the nearest palette index of an RGB colour.</summary>
        public short ColorIndex { get; }

        public byte Red { get; }

        public byte Green { get; }

        public byte Blue { get; }

        public string ColorName { get; }

        public string BookName { get; }

        public bool IsByLayer => ColorMethod == ColorMethod.ByLayer;

        public bool IsByBlock => ColorMethod == ColorMethod.ByBlock;

        public bool IsByAci => ColorMethod == ColorMethod.ByAci;

        public bool IsByColor => ColorMethod == ColorMethod.ByColor;

        public bool IsNone => ColorMethod == ColorMethod.None;

        public bool HasBookName => !string.IsNullOrEmpty(BookName);

        public bool HasColorName => !string.IsNullOrEmpty(ColorName);

        public System.Drawing.Color ColorValue => System.Drawing.Color.FromArgb(Red, Green, Blue);

        public EntityColor EntityColor => new EntityColor(ColorMethod, ColorIndex, Red, Green, Blue);

        /// <summary>"ByLayer", "ByBlock", the index of a palette colour, "R,G,B" of an RGB colour or "book$name" of a book colour.</summary>
        public string ColorNameForDisplay
        {
            get
            {
                switch (ColorMethod)
                {
                    case ColorMethod.ByLayer:
                        return "ByLayer";
                    case ColorMethod.ByBlock:
                        return "ByBlock";
                    case ColorMethod.ByAci:
                        return ColorIndex.ToString();
                    case ColorMethod.None:
                        return "None";
                    default:
                        return HasBookName ? BookName + "$" + ColorName : Red + "," + Green + "," + Blue;
                }
            }
        }

        public static Color FromColorIndex(ColorMethod method, short index)
        {
            switch (method)
            {
                case ColorMethod.ByLayer:
                    return new Color(method, 256, 255, 255, 255, null, null);
                case ColorMethod.ByBlock:
                    return new Color(method, 0, 255, 255, 255, null, null);
                case ColorMethod.ByAci:
                    if (index == 256)
                        return FromColorIndex(ColorMethod.ByLayer, 256);
                    if (index == 0)
                        return FromColorIndex(ColorMethod.ByBlock, 0);
                    if (index < 0 || index > 256)
                        throw new ArgumentOutOfRangeException(nameof(index));
                    var rgb = EntityColor.LookUpRgb((byte)index);
                    return new Color(method, index, (byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb, null, null);
                default:
                    return new Color(method, index, 0, 0, 0, null, null);
            }
        }

        public static Color FromRgb(byte red, byte green, byte blue) =>
            new Color(ColorMethod.ByColor, EntityColor.LookUpAci(red, green, blue), red, green, blue, null, null);

        public static Color FromColor(System.Drawing.Color color) => FromRgb(color.R, color.G, color.B);

        public static Color FromArgb(int argb) => FromColor(System.Drawing.Color.FromArgb(argb));

        /// <summary>A colour named in a colour book. No book is installed here: the name must be "R,G,B" for it to be found.</summary>
        public static Color FromNames(string colorName, string bookName)
        {
            var parts = (colorName ?? string.Empty).Split(',');
            if (parts.Length == 3 && byte.TryParse(parts[0], out var r) && byte.TryParse(parts[1], out var g) && byte.TryParse(parts[2], out var b))
                return new Color(ColorMethod.ByColor, EntityColor.LookUpAci(r, g, b), r, g, b, colorName, bookName);
            throw new Runtime.Exception(Runtime.ErrorStatus.KeyNotFound, bookName + "$" + colorName);
        }

        public bool Equals(Color other) =>
            other != null && ColorMethod == other.ColorMethod && ColorIndex == other.ColorIndex &&
            (ColorMethod != ColorMethod.ByColor || (Red == other.Red && Green == other.Green && Blue == other.Blue));

        public override bool Equals(object obj) => obj is Color c && Equals(c);

        public override int GetHashCode() => HashCode.Combine(ColorMethod, ColorIndex, Red, Green, Blue);

        public static bool operator ==(Color a, Color b) => ReferenceEquals(a, b) || (a is object && a.Equals(b));

        public static bool operator !=(Color a, Color b) => !(a == b);

        public override string ToString() => ColorNameForDisplay;
    }

    /// <summary>The colour as stored in an entity, and the 256-colour palette.</summary>
    public struct EntityColor
    {
        internal EntityColor(ColorMethod method, short index, byte r, byte g, byte b)
        {
            ColorMethod = method;
            ColorIndex = index;
            Red = r;
            Green = g;
            Blue = b;
        }

        public ColorMethod ColorMethod { get; }

        public short ColorIndex { get; }

        public byte Red { get; }

        public byte Green { get; }

        public byte Blue { get; }

        /// <summary>
        /// RGB (0xRRGGBB) of a palette index. The palette here: 1..7 red, yellow, green, cyan, blue, magenta,
        /// white; 8 and 9 greys; 10..249 hues in 15° steps, five shades each, odd indexes half-saturated;
        /// 250..255 greys from dark to light.
        /// </summary>
        public static int LookUpRgb(byte index)
        {
            switch (index)
            {
                case 1: return 0xFF0000;
                case 2: return 0xFFFF00;
                case 3: return 0x00FF00;
                case 4: return 0x00FFFF;
                case 5: return 0x0000FF;
                case 6: return 0xFF00FF;
                case 0:
                case 7: return 0xFFFFFF;
                case 8: return 0x808080;
                case 9: return 0xC0C0C0;
            }

            if (index >= 250)
            {
                var v = (int)Math.Round(51 + (index - 250) * (204.0 / 5));
                return (v << 16) | (v << 8) | v;
            }

            var hue = (index / 10 - 1) * 15.0;
            var shade = (index % 10) / 2;
            var value = new[] { 1.0, 0.8, 0.6, 0.5, 0.3 }[shade];
            var saturation = index % 2 == 0 ? 1.0 : 0.5;
            return HsvToRgb(hue, saturation, value);
        }

        /// <summary>The palette index nearest to an RGB colour.</summary>
        public static short LookUpAci(byte red, byte green, byte blue)
        {
            short best = 7;
            var bestDistance = double.MaxValue;
            for (var i = 1; i < 256; i++)
            {
                var rgb = LookUpRgb((byte)i);
                double dr = ((rgb >> 16) & 0xFF) - red, dg = ((rgb >> 8) & 0xFF) - green, db = (rgb & 0xFF) - blue;
                var d = dr * dr + dg * dg + db * db;
                if (d < bestDistance)
                {
                    bestDistance = d;
                    best = (short)i;
                }
            }

            return best;
        }

        private static int HsvToRgb(double hue, double s, double v)
        {
            var c = v * s;
            var x = c * (1 - Math.Abs(hue / 60 % 2 - 1));
            var m = v - c;
            double r, g, b;
            if (hue < 60) (r, g, b) = (c, x, 0);
            else if (hue < 120) (r, g, b) = (x, c, 0);
            else if (hue < 180) (r, g, b) = (0, c, x);
            else if (hue < 240) (r, g, b) = (0, x, c);
            else if (hue < 300) (r, g, b) = (x, 0, c);
            else (r, g, b) = (c, 0, x);
            int R = (int)Math.Round((r + m) * 255), G = (int)Math.Round((g + m) * 255), B = (int)Math.Round((b + m) * 255);
            return (R << 16) | (G << 8) | B;
        }
    }
}
