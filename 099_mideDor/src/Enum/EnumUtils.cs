/*
 * Maps the plugin's RasterQualityType onto Revit's enum member with the same name, one to one. Any
 * other value, such as an out-of-range integer cast to the enum, throws
 * ArgumentOutOfRangeException.
 */
using System;

namespace mideDor.Enum
{
    internal static class EnumUtils
    {
        public static Autodesk.Revit.DB.RasterQualityType ToRevitEnum(this RasterQualityType rasterQualityType)
            => rasterQualityType switch
            {
                RasterQualityType.Low => Autodesk.Revit.DB.RasterQualityType.Low,
                RasterQualityType.Medium => Autodesk.Revit.DB.RasterQualityType.Medium,
                RasterQualityType.High => Autodesk.Revit.DB.RasterQualityType.High,
                RasterQualityType.Presentation => Autodesk.Revit.DB.RasterQualityType.Presentation,
                _ => throw new ArgumentOutOfRangeException(nameof(rasterQualityType), rasterQualityType, null)
            };
    }
}
