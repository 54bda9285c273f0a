/*
 * Maps an Excel cell border, given as a style and a color, to a Revit projection line style used
 * to draw table lines. The constructor caches every projection line style available to detail
 * lines by creating a temporary detail line inside a sub-transaction that is rolled back, so a
 * transaction must already be open. Each lookup matches the border's weight, RGB color and line
 * pattern against that cache. When nothing matches, a new subcategory of Lines is created with
 * those settings and added to the cache, so later identical borders reuse it.
 */
using static ClosedXML.Excel.XLBorderStyleValues;

namespace fenlaLor.Services.ExcelToView;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ClosedXML.Excel;
using Model.ExcelToView;
using Utils;
using Autodesk.Revit.DB;

/// <summary>
/// Сервис с линиями
/// </summary>
public class LineStyleService
{
    private readonly Document _doc;
    private readonly LinePatternService _linePatternService;

    /// <summary>
    /// Cache of known line styles, filled at construction and extended by each subcategory created
    /// later.
    /// </summary>
    private readonly List<LineStyleMap> _lineStyleMap;

    /// <summary>
    /// Initializes a new instance of the <see cref="T:fenlaLor.Services.ExcelToView.LineStyleService"/> class.
    /// </summary>
    public LineStyleService(Document doc)
    {
        _doc = doc;
        _linePatternService = new LinePatternService(doc);

        _lineStyleMap = new List<LineStyleMap>();
        LoadStylesFromCurrentDocument();
    }

    /// <summary>
    /// Возвращает лучший id-стиля линии
    /// </summary>
    /// <param name="borderItem">Элемент границы</param>
    /// <param name="borderColor">Цвет границы</param>
    /// <param name="xTable">Таблица</param>
    public GraphicsStyle GetSuitableGraphicStyle(
        XLBorderStyleValues borderItem,
        XLColor borderColor,
        XTable xTable)
    {
        var id = GetSuitableGraphicStyleId(borderItem, borderColor, xTable);
        return _doc.GetElement(id) as GraphicsStyle;
    }

    private void LoadStylesFromCurrentDocument()
    {
        using (var subT = new SubTransaction(_doc))
        {
            subT.Start();

            // A non-template view that can host detail lines is needed. If none is found, a
            // drafting view is created, and it disappears with the rollback.
            var viewToCreate = new FilteredElementCollector(_doc)
                .WhereElementIsElementType()
                .OfClass(typeof(View))
                .OfType<View>()
                .Where(v => !v.IsTemplate)
                .FirstOrDefault(IsViewForCreateLine);

            if (viewToCreate is null)
            {
                var familyType = ElementCollectors.GetDraftingViewFamilyType(_doc);
                viewToCreate = ViewDrafting.Create(_doc, familyType.Id);
            }

            var startPoint = XYZ.Zero;
            var endPoint = new XYZ(10, 0, 0);
            // The 10-foot line exists only so that GetLineStyleIds can report which styles a
            // detail curve may use.
            var tempLine = Line.CreateBound(startPoint, endPoint);

            var detailCurve = _doc.Create.NewDetailCurve(viewToCreate, tempLine);
            var linestyles = detailCurve.GetLineStyleIds();
            foreach (var id1 in linestyles)
            {
                var lStyleMap = new LineStyleMap();
                // Only projection styles are kept, since the matching below compares projection
                // weight, color and pattern.
                if (_doc.GetElement(id1) is not GraphicsStyle gStyle ||
                    gStyle.GraphicsStyleType != GraphicsStyleType.Projection) continue;
                lStyleMap.Name = gStyle.Name;
                lStyleMap.GraphicStyleId = id1;
                var category = gStyle.GraphicsStyleCategory;
                lStyleMap.LineWeight = category.GetLineWeight(GraphicsStyleType.Projection);
                lStyleMap.Color = category.LineColor;
                var linepatternId =
                    category.GetLinePatternId(GraphicsStyleType.Projection);
                var linePatternElement = _doc.GetElement(linepatternId) as LinePatternElement;
                // A pattern id that does not resolve to a LinePatternElement is stored as
                // InvalidElementId, so it matches only an InvalidElementId returned by
                // LinePatternService.
                lStyleMap.LinePatternElementId = linePatternElement?.Id ?? ElementId.InvalidElementId;
                _lineStyleMap.Add(lStyleMap);
            }

            // Rolling back removes the temporary line and any created view; the collected style
            // ids belong to existing styles and are still used afterwards.
            subT.RollBack();
        }
    }

    /// <summary>
    /// Returns the first cached style whose weight, RGB and pattern all equal the border's; alpha
    /// is not compared. Otherwise it creates a style, and if subcategory creation returns null, the
    /// result stays InvalidElementId and GetSuitableGraphicStyle returns null.
    /// </summary>
    private ElementId GetSuitableGraphicStyleId(XLBorderStyleValues borderItem, XLColor borderColor, XTable xTable)
    {
        var resultId = ElementId.InvalidElementId;

        var isFounded = false;
        var linePatternId =
            _linePatternService.GetSuitableType(borderItem, out var titleName);
        var lw = GetLineWeightMapForBorder(borderItem);
        var color = ColorUtils.Convert(borderColor, xTable, true);
        foreach (var item in _lineStyleMap)
        {
            // An entry whose comparison throws is skipped instead of ending the search.
            try
            {
                if (item.LineWeight != lw) continue;
                if (item.Color.Red != color.R) continue;
                if (item.Color.Green != color.G) continue;
                if (item.Color.Blue != color.B) continue;
                if (item.LinePatternElementId != linePatternId) continue;
                resultId = item.GraphicStyleId;
                isFounded = true;
                break;
            }
            catch (Exception)
            {
                // ignore
            }
        }

        if (!isFounded)
        {
            var categories = _doc.Settings.Categories;
            var lines = categories[BuiltInCategory.OST_Lines];

            // E.g. pattern title "Dashed" and weight 3 give "Dashed_" + color name + "_3". Because
            // the new entry is cached below, the same combination is matched next time instead of
            // being created again.
            var categoryName = $"{titleName}_{color.Name}_{lw.Value}";
            var subCategory = categories.NewSubcategory(lines, categoryName);
            
            if (subCategory is not null)
            {
                subCategory.SetLineWeight(lw.Value, GraphicsStyleType.Projection);
                // Without a pattern, the subcategory keeps the pattern it was created with.
                if (linePatternId != ElementId.InvalidElementId)
                    subCategory.SetLinePatternId(linePatternId, GraphicsStyleType.Projection);
                subCategory.LineColor = new Autodesk.Revit.DB.Color(color.R, color.G, color.B);

                _lineStyleMap.Add(new LineStyleMap
                {
                    Name = subCategory.Name,
                    Color = subCategory.LineColor,
                    LineWeight = lw,
                    GraphicStyleId = subCategory.GetGraphicsStyle(GraphicsStyleType.Projection).Id,
                    LinePatternElementId = linePatternId
                });
                resultId = subCategory.GetGraphicsStyle(GraphicsStyleType.Projection).Id;
            }
        }
        

        return resultId;
    }

    /// <summary>
    /// Hair maps to the hairline setting, every Medium variant to medium and Thick to thick. Every
    /// other style, including None and the thin dashed or dotted styles, maps to thin.
    /// </summary>
    private int? GetLineWeightMapForBorder(XLBorderStyleValues border)
    {
        return border switch
        {
            Hair => AppSettings.Settings.Hairline,
            Medium => AppSettings.Settings.Medium,
            MediumDashed => AppSettings.Settings.Medium,
            MediumDashDot => AppSettings.Settings.Medium,
            MediumDashDotDot => AppSettings.Settings.Medium,
            Thick => AppSettings.Settings.Thick,
            _ => AppSettings.Settings.Thin
        };
    }

    /// <summary>
    /// True for plan, elevation, section, drafting and legend views, the view types chosen here to
    /// host the temporary detail line.
    /// </summary>
    private bool IsViewForCreateLine(View view)
    {
        return view.ViewType is
            ViewType.CeilingPlan or
            ViewType.FloorPlan or
            ViewType.AreaPlan or
            ViewType.Elevation or
            ViewType.DraftingView or
            ViewType.Legend or
            ViewType.Section;
    }

    private class LineStyleMap
    {
        public string Name { get; set; }

        public ElementId GraphicStyleId { get; set; }

        public int? LineWeight { get; set; }

        public Autodesk.Revit.DB.Color Color { get; set; }

        public ElementId LinePatternElementId { get; set; }
    }
}
