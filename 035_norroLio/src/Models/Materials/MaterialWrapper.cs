/*
 * Reads a Revit Material into flat, mostly text data: its name, the parameter list from
 * RevitDataFactory.GetParametersItems, five colors as RGB strings, its class, shading flag,
 * transparency and the names of its four fill patterns. Every property is filled once in the
 * constructor, and the class never refreshes it afterwards.
 */
namespace norroLio.Models.Materials;

using Autodesk.Revit.DB;
using Extensions;
using Factories;
using Generic;

/// <summary>
/// Wrapper для материала
/// </summary>
public class MaterialWrapper
{
    public MaterialWrapper(Material material)
    {
        Name = material.Name;
        ParamItems = RevitDataFactory.GetParametersItems(material);
        
        Color = material.Color.ToRgbString();
        SurfaceForegroundColor = material.SurfaceForegroundPatternColor.ToRgbString();
        SurfaceBackgroundColor = material.SurfaceBackgroundPatternColor.ToRgbString();
        CutForegroundColor = material.CutForegroundPatternColor.ToRgbString();
        CutBackgroundColor = material.CutBackgroundPatternColor.ToRgbString();
        
        MaterialClass = material.MaterialClass;
        // Both values are stored as text. For example, true becomes "True" and a transparency of
        // 40 becomes "40".
        UseRenderAppearanceForShading = material.UseRenderAppearanceForShading.ToString();
        Transparency = material.Transparency.ToString();

        // Pattern ids are resolved against the material's own document, because an ElementId only
        // identifies an element within the document that holds it.
        var doc = material.Document;
        
        SurfaceForegroundPattern = material.SurfaceForegroundPatternId.GetFillPatternString(doc);
        SurfaceBackgroundPattern = material.SurfaceBackgroundPatternId.GetFillPatternString(doc);
        CutForegroundPattern = material.CutForegroundPatternId.GetFillPatternString(doc);
        CutBackgroundPattern = material.CutBackgroundPatternId.GetFillPatternString(doc);
    }

    public string? CutBackgroundPattern { get; }

    public string? CutForegroundPattern { get; }

    public string? SurfaceBackgroundPattern { get; }

    public string? SurfaceForegroundPattern { get; }

    public string? Transparency { get; set; }

    public string? UseRenderAppearanceForShading { get; set; }

    public string MaterialClass { get; set; }

    public string CutBackgroundColor { get; }
    public string CutForegroundColor { get; }
    public string SurfaceBackgroundColor { get; }
    public string SurfaceForegroundColor { get; }
    public string Color { get; }

    /// <summary>
    /// Имя материала
    /// </summary>
    public string Name { get; }

    public List<ParamItem> ParamItems { get; }
}
