/*
 * Narrows a drawing selection using the current user configuration from
 * SettingsWindowViewModel.Instance.CurrentConfiguration. It also builds the selection filters that
 * gather the candidates in the first place. The list-based filters change the caller's
 * List<Entity> in place, by removing entries or replacing its contents, so each later step sees
 * only what earlier steps left. FilterByAdditionalSettings runs distance, then curve intersection,
 * then layout filtering, and returns false when a step does not get the point or curves it asks
 * the user for. Block and attribute lookups open objects through the active document's top
 * transaction, so they must run while one is open.
 */
using ModPlusAPI;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.Runtime;
using HostMgd.EditorInput;
using solnoriaNumbering.Enum;
using solnoriaNumbering.Model;
using HostMgd.ApplicationServices;

namespace solnoriaNumbering.Helpers;

public static class FilterHelper
{
    /// <summary>
    /// Filter by: distances, intersections, layouts
    /// </summary>
    /// <param name="objects"></param>
    /// <returns></returns>
    public static bool FilterByAdditionalSettings(List<Entity> objects)
    {
        // 1. Filter by "distance settings" 
        if (!FilterByDistanceRelatedSettings(objects))
            return false;

        // 2. Filter by "intersection settings"
        if (!FilterByIntersection(objects))
            return false;

        // 3. Filter by layouts
        // Layouts are processed at the end and are not required, so there is no need to return false
        FilterByLayoutSettings(objects);
        // True is returned even if the layout step removed everything. False comes only from a
        // distance or intersection step that did not get its input, and by then the distance step
        // may already have filtered the list.
        return true;
    }

    public static bool FilterByDistanceRelatedSettings(List<Entity> objects)
    {
        UserConfiguration settings = SettingsWindowViewModel.Instance.CurrentConfiguration;

        // Only the two distance-based search methods prompt here. Every other SearchMethod leaves
        // the list untouched and returns true.
        switch (settings.SearchMethod)
        {
            case SearchMethod.ByDistanceFromPoint:
                // When the prompt reports failure, false is returned before anything is removed.
                if (!SelectionHelper.GetPointFromUser(settings.FilterDistance, out var point))
                    return false;
                FilterObjectsByPointDistance(objects, point);
                break;
            case SearchMethod.ByClosestPointToCurveDistance:
                if (!SelectionHelper.GetCurveFromUser(out var curve, true))
                    return false;

                FilterObjectsByCurveDistance(objects, curve);
                break;
        }

        return true;
    }

    /// <summary>
    /// Keeps entities whose position lies within FilterDistance of the point, boundary included:
    /// with a distance of 10, an entity 10 units away stays and one 12 units away is removed.
    /// </summary>
    private static void FilterObjectsByPointDistance(List<Entity> objects, Point3d point)
    {
        double distance = SettingsWindowViewModel.Instance.CurrentConfiguration.FilterDistance;

        for (int i = 0; i < objects.Count; i++)
        {
            Entity e = objects[i];
            Point3d posEntity = EntityHelper.GetPositionFromEntity(e);
            double distanceToPoint = posEntity.DistanceTo(point);
            if (distance < distanceToPoint)
            {
                // The i-- makes the entry that shifted into slot i get checked on the next pass
                // instead of being skipped.
                objects.Remove(e);
                i--;
            }
        }
    }

    /// <summary>
    /// Applies the same rule as the point filter, measured to the nearest point on the curve.
    /// Passing false to GetClosestPointTo keeps the curve unextended, so beyond an endpoint the
    /// distance is taken to that endpoint.
    /// </summary>
    private static void FilterObjectsByCurveDistance(List<Entity> objects, Curve curve)
    {
        double distance = SettingsWindowViewModel.Instance.CurrentConfiguration.FilterDistance;

        for (int i = 0; i < objects.Count; i++)
        {
            Entity e = objects[i];
            Point3d posEntity = EntityHelper.GetPositionFromEntity(e);
            Point3d closestPoint = curve.GetClosestPointTo(posEntity, false);

            double distanceToCurvePoint = posEntity.DistanceTo(closestPoint);
            if (distance < distanceToCurvePoint)
            {
                objects.Remove(e);
                i--;
            }
        }
    }

    public static bool FilterByIntersection(List<Entity> objects)
    {
        UserConfiguration settings = SettingsWindowViewModel.Instance.CurrentConfiguration;

        if (settings.SearchMethod is SearchMethod.ByCurveIntersection)
        {
            if (!SelectionHelper.GetMultipleCurves(out var multipleCurves))
                return false;

            var intersectedObjects =
                IntersectionHelper.FilterEntitiesByIntersection(multipleCurves, objects);
            
            // Clear and AddRange replace the contents of the same list object, so the caller's
            // reference sees the intersecting subset.
            objects.Clear();
            objects.AddRange(intersectedObjects);
        }

        return true;
    }

    /// <summary>
    /// By default only entities on the current layout survive. For SearchMethod.All the layout
    /// filter is optional: it returns early, removing nothing, when the filter is disabled, has no
    /// layout data, or has no checked layout. Otherwise it keeps entities on any checked layout.
    /// Once the loop runs, entities whose layout resolves to null are removed.
    /// </summary>
    public static void FilterByLayoutSettings(List<Entity> objects)
    {
        UserConfiguration settings = SettingsWindowViewModel.Instance.CurrentConfiguration;

        LayoutManager layoutManager = LayoutManager.Current;
        string currentLayoutName = layoutManager.CurrentLayout;
        List<string> allowedLayoutNames = new List<string> { currentLayoutName };

        if (settings.SearchMethod == SearchMethod.All)
        {
            if (!settings.IsLayoutFilterEnabled
                || settings.LayoutData == null
                || settings.LayoutData.Count == 0)
                return;

            allowedLayoutNames.Clear();
            allowedLayoutNames = settings.LayoutData
                .Select(d => d)
                .Where(l => l.IsChecked == true)
                .Select(l => l.Name)
                .ToList();

            if (allowedLayoutNames.Count == 0)
                return;
        }

        for (int i = 0; i < objects.Count; i++)
        {
            Entity entity = objects[i];
            var layout = EntityHelper.GetTextObjectsLayout(entity);
            if (layout == null
                || !allowedLayoutNames.Contains(layout.LayoutName))
            {
                objects.RemoveAt(i);
                i--;
            }
        }
    }
    
    /// <summary>
    /// Returns the ids of attributes to number and, as a side effect, removes from blocks every
    /// reference whose name matches no configured block. When the block filter is off or no block
    /// has a checked attribute, blocks is left untouched and an empty list is returned.
    /// </summary>
    public static List<ObjectId> FilterBlocksBySettings(List<BlockReference> blocks)
    {
        
        UserConfiguration settings = SettingsWindowViewModel.Instance.CurrentConfiguration;
        if (!settings.BlockAttributeFilterNeeded
            || settings.BlockData == null
            || settings.BlockData.Count == 0)
            return new List<ObjectId>();

        // Only blocks with at least one checked attribute take part. A block listed with no
        // checked attribute counts as unlisted, so its references are removed below.
        List<BlockData> filteredData = settings.BlockData
                            .Select(d => d)
                            .Where(l => l.Attributes.Any(a => a.IsChecked == true))
                            .ToList();

        List<string> blockNames = filteredData.Select(l => l.Name).ToList();
        if (blockNames.Count == 0)
            return new List<ObjectId>();

        List<ObjectId> validAttributeObjectIds = new List<ObjectId>();
        for (int i = 0; i < blocks.Count; i++)
        {
            BlockReference block = blocks[i];
            string name = GetBlockTrueName(block);
            if (!blockNames.Contains(name))
            {
                blocks.RemoveAt(i);
                i--;
                continue;
            }

            // If several entries share a name, the checked tags of the first one are used.
            BlockData? blockData = filteredData.FirstOrDefault(d => d.Name == name);
            validAttributeObjectIds.AddRange(GetValidBlockAttributeIds(block, blockData));
        }
        
        return validAttributeObjectIds;
    }

    /// <summary>
    /// Dynamic block references are matched by the name of the dynamic definition they point to
    /// rather than their own Name. If that record does not open as a BlockTableRecord, the
    /// reference's own name is used.
    /// </summary>
    private static string GetBlockTrueName(BlockReference block)
    {
        if (!block.IsDynamicBlock)
            return block.Name;

        Document doc = Application.DocumentManager.MdiActiveDocument;
        var db = doc.Database;
        var tr = db.TransactionManager.TopTransaction;

        if (tr.GetObject(block.DynamicBlockTableRecord, OpenMode.ForRead) is not BlockTableRecord dynamicBlock)
            return block.Name;

        return dynamicBlock.Name;
    }
    
    /// <summary>
    /// Keeps an attribute only if it is visible and its Tag exactly matches a checked attribute
    /// name of the block's data. Each attribute is opened for read and disposed after the check.
    /// </summary>
    private static List<ObjectId> GetValidBlockAttributeIds(BlockReference? block, BlockData? data)
    {
        if (block == null || data is null)
            return new List<ObjectId>();

        Document doc = Application.DocumentManager.MdiActiveDocument;
        var db = doc.Database;
        var tr = db.TransactionManager.TopTransaction;

        List<string> tags = data.Attributes
            .Select(a => a)
            .Where(a => a.IsChecked == true)
            .Select(a => a.Name)
            .ToList();

        List<ObjectId> ids = new();
        foreach (ObjectId id in block.AttributeCollection)
        {
            var attributeReference = (AttributeReference)tr.GetObject(id, OpenMode.ForRead);
            if (attributeReference.Visible
                && tags.Contains(attributeReference.Tag))
            {
                ids.Add(id);
            }

            attributeReference.Dispose();
        }

        return ids;
    }

    #region Filter queries

    /// <summary>
    /// Get <see cref="SelectionFilter"/> for allowed text objects
    /// </summary>
    /// <param name="ignoreUserSettings">True if user settings (layers, colors) must be ignored</param>
    /// <returns></returns>
    public static SelectionFilter GetFilterForAllowedObjects(bool ignoreUserSettings = false)
    {
        // The selection filter ANDs every TypedValue in this list. An object must therefore match
        // the type list and, when enabled, the layer list and one of the colors.
        var tvsFilter = new List<TypedValue>();
        
        List<Type> allowedTypes = SettingsWindowViewModel.Instance.CurrentConfiguration.GetTextObjectTypes(ignoreUserSettings);
        string dxfNames = GetTypeFilterString(allowedTypes);
        // Code 0 accepts a comma-separated list of DXF names, so one value covers all allowed
        // types.
        tvsFilter.Add(new TypedValue((int)DxfCode.Start, dxfNames));
        
        // With ignoreUserSettings only the type condition is applied, and GetTextObjectTypes is
        // also told to ignore user choices.
        if (!ignoreUserSettings)
        {
            if (SettingsWindowViewModel.Instance.CurrentConfiguration.LayerFilterNeeded)
            {
                string tvLayer = GetLayerFilterString();
                // A blank layer string adds no layer condition, so having no checked layers means
                // no layer restriction.
                if (!string.IsNullOrWhiteSpace(tvLayer))
                {
                    tvsFilter.Add(new TypedValue((int)DxfCode.LayerName, tvLayer));
                }
            }

            if (SettingsWindowViewModel.Instance.CurrentConfiguration.ColorFilterNeeded)
            {
                List<TypedValue>? tvColor = GetColorFilterString();
                // The colors arrive already wrapped in an OR group, or as an empty list that adds
                // nothing.
                tvsFilter.AddRange(tvColor);
            }
        }

        return new SelectionFilter(tvsFilter.ToArray());
    }

    public static SelectionFilter GetFilterForTables()
    {
        var tvsFilter = new List<TypedValue>();
        
        List<Type> allowedTypes = new List<Type>(1)
        {
            typeof(Table)
        };
        
        string dxfNames = GetTypeFilterString(allowedTypes);
        tvsFilter.Add(new TypedValue((int)DxfCode.Start, dxfNames));
        
        return new SelectionFilter(tvsFilter.ToArray());
    }
    
    /// <summary>
    /// Returns a filter string for dxf names (dxfName). Dxf names must be separated by ','
    /// </summary>
    /// <param name="allowedTypes">Allowed types list</param>
    /// <returns></returns>
    private static string GetTypeFilterString(List<Type> allowedTypes)
    {
        // Joins the DXF names of the runtime classes with commas and no trailing separator; for
        // example, DBText and MText give "TEXT,MTEXT".
        string result = string.Empty;
        for (int i = 0; i < allowedTypes.Count; i++)
        {
            result += RXObject.GetClass(allowedTypes[i]).DxfName;
            if (i != allowedTypes.Count - 1)
                result += ",";
        }

        return result;
    }

    /// <summary>
    /// Concatenates the names of checked layers with commas, giving the list form the layer code
    /// accepts.
    /// </summary>
    private static string GetLayerFilterString()
    {
        List<Model.LayerData> data = SettingsWindowViewModel.Instance.CurrentConfiguration.LayerData;
        string result = string.Empty;
        for (int i = 0; i < data.Count; i++)
        {
            var l = data[i];
            if (l.IsChecked == false)
                continue;
            
            result += l.Name;
            if (i != data.Count - 1)
                result += ",";
        }

        return result;
    }

    private static List<TypedValue> GetColorFilterString()
    {
        List<Model.ColorData> colorData = SettingsWindowViewModel.Instance.CurrentConfiguration.ColorData;
        List<TypedValue> values = new List<TypedValue>();
        for (int i = 0; i < colorData.Count; i++)
        {
            var c = colorData[i];
            if (c.IsChecked == false)
                continue;

            values.Add(GetTypedValueForColor(c));
        }

        // The -4 markers bracket the color values so the filter matches any one of them. With no
        // checked color, nothing at all is returned, not even the markers.
        if (values.Count != 0)
        {
            values.Insert(0, new TypedValue(-4, "<OR"));
            values.Add(new TypedValue(-4, "OR>"));
        }

        return values;
    }

    /// <summary>
    /// Picks the color condition in priority order: a non-blank ColorName first, then a true-color
    /// value when Name looks like "r,g,b", otherwise the ACI ColorIndex.
    /// </summary>
    private static TypedValue GetTypedValueForColor(Model.ColorData data)
    {
        if (!string.IsNullOrWhiteSpace(data.ColorName))
            return new TypedValue((int)DxfCode.ColorName, data.ColorName);

        Regex rgbColorRegex = new Regex(@"\d{1,3},\d{1,3},\d{1,3}");
        if (!string.IsNullOrWhiteSpace(data.Name)
            && rgbColorRegex.IsMatch(data.Name))
        {
            string red = data.Red.ToString("X2");
            string green = data.Green.ToString("X2");
            string blue = data.Blue.ToString("X2");
            // Builds 00RRGGBB and parses it as hex: Red 255, Green 0, Blue 16 give "00FF0010",
            // which is 16711696.
            string hexString = $@"00{red}{green}{blue}";
            _ = int.TryParse(hexString, NumberStyles.HexNumber, null, out int result);
            return new TypedValue((int)DxfCode.ColorRgb, result);
        }
        
        return new TypedValue((int)DxfCode.Color, data.ColorIndex);
    }

    #endregion
}
