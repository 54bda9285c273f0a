namespace mpDimByLine.Utils
{
    using System;
    using System.Collections.Generic;
    using Autodesk.AutoCAD.DatabaseServices;
    using ModPlusAPI;

    /// <summary>
    /// The default dimension line offset and the supported entity types.
    /// </summary>
    public static class Constants
    {
        /// <summary>Задаваемое по умолчанию смещение размерной линии от проставляемого размера</summary>
        public const double DefaultDimensionLineOffset = 50;

        /// <summary>
        /// Only entity types listed here pass the type filter; names fall back to the .NET type
        /// name when no localized text is found.
        /// </summary>
        public static readonly IReadOnlyDictionary<Type, string> Types =
            new Dictionary<Type, string>
            {
                [typeof(Line)] = GetLocalName(typeof(Line), "t1"),
                [typeof(Polyline)] = GetLocalNameFromCommon(typeof(Polyline), "polyline"),
                [typeof(Polyline2d)] = GetLocalNameFromCommon(typeof(Polyline2d), "polyline2D"),
                [typeof(Polyline3d)] = GetLocalNameFromCommon(typeof(Polyline3d), "polyline3D"),
                [typeof(Arc)] = GetLocalNameFromCommon(typeof(Arc), "arc"),
                [typeof(Circle)] = GetLocalNameFromCommon(typeof(Circle), "circle"),
                [typeof(Ellipse)] = GetLocalNameFromCommon(typeof(Ellipse), "ellipse"),
                [typeof(Spline)] = GetLocalNameFromCommon(typeof(Spline), "spline"),
                [typeof(Xline)] = GetLocalName(typeof(Xline), "t9"),
                [typeof(Region)] = GetLocalNameFromCommon(typeof(Region), "region"),
                [typeof(Hatch)] = GetLocalNameFromCommon(typeof(Hatch), "hatch"),
                [typeof(Table)] = GetLocalNameFromCommon(typeof(Table), "table"),
                [typeof(BlockReference)] = GetLocalNameFromCommon(typeof(BlockReference), "block")
            };

        #region Localize strings

        /// <summary>
        /// Reads a key from this plugin's own localization, unlike GetLocalNameFromCommon which
        /// reads the shared common strings.
        /// </summary>
        private static string GetLocalName(Type type, string key)
        {
            var localName = Language.GetItem(key);
            // An empty result or the literal "Localization error" is treated as a missing
            // translation.
            return string.IsNullOrEmpty(localName) || localName == "Localization error"
                ? type.Name
                : localName;
        }

        private static string GetLocalNameFromCommon(Type type, string key)
        {
            var localName = Language.GetCommonItem(key);
            return string.IsNullOrEmpty(localName) || localName == "Localization error"
                ? type.Name
                : localName;
        }

        #endregion
    }
}
