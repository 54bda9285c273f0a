/*
 * Turns a material's descriptive, appearance and graphics settings into a snapshot of plain
 * values, and later writes that snapshot back onto another material. The capturing constructor
 * stores colors as "#RRGGBB" strings and each fill pattern as a name plus a model-or-drafting
 * flag, so the snapshot holds no project elements. ApplyTo reverses this. It parses colors back,
 * falling back to the target's current color, and it looks up patterns by name and target in the
 * fill pattern list the caller supplies. A warning goes to the result service for each pattern
 * name it cannot find. Neither constructor sets Name or Description.
 */
namespace mprMaterialManager.Models.Presets
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using Autodesk.Revit.DB;
    using ModPlusAPI;
    using ModPlusAPI.Services;
    using Color = System.Windows.Media.Color;

    /// <summary>
    /// Material preset
    /// </summary>
    public class MaterialPreset
    {
        /// <summary>
        /// Initialize a new instance of the <see cref="MaterialPreset"/> class.
        /// </summary>
        public MaterialPreset()
        {
        }

        /// <summary>
        /// Initialize a new instance of the <see cref="MaterialPreset"/> class.
        /// </summary>
        /// <param name="material">Wrapped material</param>
        public MaterialPreset(MaterialWrapper material)
        {
            MaterialName = material.Name;
            MaterialClass = material.MaterialClass;
            Model = material.Model;
            Manufacturer = material.Manufacturer;
            Url = material.Url;
            // A cost of zero is stored as null, and ApplyTo skips a null cost. For example, a
            // source cost of 0 becomes null, so the target keeps whatever cost it already had.
            Cost = material.Cost == 0 ? (double?)null : material.Cost;
            AppearanceAssetDescription = material.AppearanceAssetDescription;
            AppearanceAssetKeywords = material.AppearanceAssetKeywords;
            // Only red, green and blue are kept; the alpha channel of each color is dropped here
            // and in the four pattern colors below.
            Color = ToHex(material.Color);
            UseRenderAppearanceForShading = material.UseRenderAppearanceForShading;
            Transparency = material.Transparency;
            // An absent or empty pattern becomes an empty name. ResolvePattern later reads an
            // empty name as "no pattern" rather than as a lookup failure.
            SurfaceForegroundPatternName = GetPatternName(material.SurfaceForegroundPattern);
            SurfaceForegroundPatternIsModel = GetPatternIsModel(material.SurfaceForegroundPattern);
            SurfaceForegroundColor = ToHex(material.SurfaceForegroundColor);
            SurfaceBackgroundPatternName = GetPatternName(material.SurfaceBackgroundPattern);
            SurfaceBackgroundPatternIsModel = GetPatternIsModel(material.SurfaceBackgroundPattern);
            SurfaceBackgroundColor = ToHex(material.SurfaceBackgroundColor);
            CutForegroundPatternName = GetPatternName(material.CutForegroundPattern);
            CutForegroundPatternIsModel = GetPatternIsModel(material.CutForegroundPattern);
            CutForegroundColor = ToHex(material.CutForegroundColor);
            CutBackgroundPatternName = GetPatternName(material.CutBackgroundPattern);
            CutBackgroundPatternIsModel = GetPatternIsModel(material.CutBackgroundPattern);
            CutBackgroundColor = ToHex(material.CutBackgroundColor);
        }

        /// <summary>
        /// Preset name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Preset description
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Material name
        /// </summary>
        public string MaterialName { get; set; }

        /// <summary>
        /// Material class
        /// </summary>
        public string MaterialClass { get; set; }

        /// <summary>
        /// Material model
        /// </summary>
        public string Model { get; set; }

        /// <summary>
        /// Material manufacturer
        /// </summary>
        public string Manufacturer { get; set; }

        /// <summary>
        /// Material url
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// Material cost
        /// </summary>
        public double? Cost { get; set; }

        /// <summary>
        /// Material appearance asset description
        /// </summary>
        public string AppearanceAssetDescription { get; set; }

        /// <summary>
        /// Material appearance asset keywords
        /// </summary>
        public string AppearanceAssetKeywords { get; set; }

        /// <summary>
        /// Color
        /// </summary>
        public string Color { get; set; }

        /// <summary>
        /// Use render appearance (asset) to shading
        /// </summary>
        public bool UseRenderAppearanceForShading { get; set; }

        /// <summary>
        /// Transparency
        /// </summary>
        public int Transparency { get; set; }

        /// <summary>
        /// Surface foreground pattern name
        /// </summary>
        public string SurfaceForegroundPatternName { get; set; }

        /// <summary>
        /// Surface foreground pattern is model
        /// </summary>
        public bool SurfaceForegroundPatternIsModel { get; set; }

        /// <summary>
        /// Surface foreground pattern color
        /// </summary>
        public string SurfaceForegroundColor { get; set; }

        /// <summary>
        /// Surface background pattern name
        /// </summary>
        public string SurfaceBackgroundPatternName { get; set; }

        /// <summary>
        /// Surface background pattern is model
        /// </summary>
        public bool SurfaceBackgroundPatternIsModel { get; set; }

        /// <summary>
        /// Surface background pattern color
        /// </summary>
        public string SurfaceBackgroundColor { get; set; }

        /// <summary>
        /// Cut foreground pattern name
        /// </summary>
        public string CutForegroundPatternName { get; set; }

        /// <summary>
        /// Cut foreground pattern is model
        /// </summary>
        public bool CutForegroundPatternIsModel { get; set; }

        /// <summary>
        /// Cut foreground pattern color
        /// </summary>
        public string CutForegroundColor { get; set; }

        /// <summary>
        /// Cut background pattern name
        /// </summary>
        public string CutBackgroundPatternName { get; set; }

        /// <summary>
        /// Cut background pattern is model
        /// </summary>
        public bool CutBackgroundPatternIsModel { get; set; }

        /// <summary>
        /// Cut background pattern color
        /// </summary>
        public string CutBackgroundColor { get; set; }

        /// <summary>
        /// Apply prest to material
        /// </summary>
        /// <param name="material">Wrapped material</param>
        /// <param name="fillPatternElements">List of fill pattern elements in project</param>
        /// <param name="resultService">Result service instance</param>
        public void ApplyTo(MaterialWrapper material, IList<FillPatternElementWrapper> fillPatternElements, ResultService resultService)
        {
            // MaterialClass is always overwritten, even with null or empty. Model, Manufacturer
            // and Url are only written when the preset holds a non-empty value, so blank fields
            // leave the target's values alone.
            material.MaterialClass = MaterialClass;
            if (!string.IsNullOrEmpty(Model))
                material.Model = Model;
            if (!string.IsNullOrEmpty(Manufacturer))
                material.Manufacturer = Manufacturer;
            if (!string.IsNullOrEmpty(Url))
                material.Url = Url;
            if (Cost.HasValue)
                material.Cost = Cost.Value;

            // Description and keywords belong to the appearance asset, so they are only written
            // when the target has one and are otherwise dropped without notice.
            if (material.HasAppearanceAsset)
            {
                material.AppearanceAssetDescription = AppearanceAssetDescription;
                material.AppearanceAssetKeywords = AppearanceAssetKeywords;
            }

            material.UseRenderAppearanceForShading = UseRenderAppearanceForShading;
            material.Transparency = Transparency;
            // Each color falls back to the target's current value. A missing or malformed string
            // in the preset therefore leaves that color unchanged instead of resetting it.
            material.Color = FromHex(Color, material.Color);
            material.SurfaceForegroundColor = FromHex(SurfaceForegroundColor, material.SurfaceForegroundColor);
            material.SurfaceBackgroundColor = FromHex(SurfaceBackgroundColor, material.SurfaceBackgroundColor);
            material.CutForegroundColor = FromHex(CutForegroundColor, material.CutForegroundColor);
            material.CutBackgroundColor = FromHex(CutBackgroundColor, material.CutBackgroundColor);

            // Unlike colors, patterns are always replaced. An empty name, or a name with no match
            // in fillPatternElements, sets an empty wrapper and clears the target's pattern.
            material.SurfaceForegroundPattern = ResolvePattern(
                SurfaceForegroundPatternName,
                SurfaceForegroundPatternIsModel,
                fillPatternElements,
                resultService);
            material.SurfaceBackgroundPattern = ResolvePattern(
                SurfaceBackgroundPatternName,
                SurfaceBackgroundPatternIsModel,
                fillPatternElements,
                resultService);
            material.CutForegroundPattern = ResolvePattern(
                CutForegroundPatternName,
                CutForegroundPatternIsModel,
                fillPatternElements,
                resultService);
            material.CutBackgroundPattern = ResolvePattern(
                CutBackgroundPatternName,
                CutBackgroundPatternIsModel,
                fillPatternElements,
                resultService);
        }

        /// <summary>
        /// Reduces a pattern to its name for storage; the target flag is captured separately by
        /// GetPatternIsModel.
        /// </summary>
        private static string GetPatternName(FillPatternElementWrapper fillPatternElement)
        {
            return fillPatternElement == null || fillPatternElement.IsEmpty
                ? string.Empty
                : fillPatternElement.Name;
        }

        private static bool GetPatternIsModel(FillPatternElementWrapper fillPatternElement)
        {
            // The null-conditional chain yields false for a null wrapper or a null FillPattern.
            // Such entries are stored as drafting, which only matters if the name is non-empty.
            return fillPatternElement?.FillPattern?.Target == FillPatternTarget.Model;
        }

        private static FillPatternElementWrapper ResolvePattern(
            string name,
            bool isModel,
            IList<FillPatternElementWrapper> fillPatternElements,
            ResultService resultService)
        {
            // No pattern was recorded, so an empty wrapper is returned without adding a warning.
            if (string.IsNullOrEmpty(name))
                return new FillPatternElementWrapper();

            // The stored flag decides which target must match: true means Model, false means
            // Drafting.
            var target = isModel ? FillPatternTarget.Model : FillPatternTarget.Drafting;
            // Both name and target must match, so a drafting pattern that shares a name with a
            // model pattern is not substituted. If several entries match, the first one in list
            // order wins. Empty wrappers are skipped even if their name matches.
            var match = fillPatternElements.FirstOrDefault(p =>
                !p.IsEmpty
                && p.Name == name
                && p.FillPattern?.Target == target);
            if (match != null)
                return match;

            // The warning text comes from the localized item "msg9", formatted with the missing
            // pattern name. The pattern is then cleared rather than the call failing.
            resultService.Add(
                string.Format(Language.GetItem("msg9"), name),
                ModPlusAPI.Enums.ResultItemType.Warning);
            return new FillPatternElementWrapper();
        }

        private static string ToHex(Color color)
        {
            // Each channel is written as two uppercase hex digits. For example, R=255, G=128, B=0
            // gives "#FF8000".
            return $"#{color.R:X2}{color.G:X2}{color.B:X2}";
        }

        private static Color FromHex(string value, Color defaultColor)
        {
            if (string.IsNullOrEmpty(value))
                return defaultColor;

            // TrimStart removes every leading '#', so "##FF8000" is accepted too. Exactly six
            // digits must remain, so a three-digit short form or an eight-digit value with alpha
            // falls back to defaultColor.
            var trimmed = value.TrimStart('#');
            if (trimmed.Length != 6)
                return defaultColor;

            // Each two-character pair is parsed as a hex byte using the invariant culture. For
            // "#FF8000" the pairs are FF, 80 and 00, giving 255, 128 and 0. A pair with a non-hex
            // character such as "GG" makes the whole value fall back.
            if (!byte.TryParse(trimmed.Substring(0, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var r) ||
                !byte.TryParse(trimmed.Substring(2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var g) ||
                !byte.TryParse(trimmed.Substring(4, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var b))
            {
                return defaultColor;
            }

            // FromRgb sets alpha to 255, so every restored color is fully opaque whatever alpha
            // the target had before.
            return System.Windows.Media.Color.FromRgb(r, g, b);
        }
    }
}
