/*
 * Narrows a list of drawing entities to what the current numbering configuration asks for, and
 * builds AutoCAD selection filters from that configuration. FilterByAdditionalSettings runs the
 * distance, curve-intersection and layout filters in that order. Each filter edits the caller's
 * list in place, and the chain stops with false as soon as a needed point or curve is not
 * obtained. Block references are narrowed separately and yield the ids of the visible attributes
 * whose tags are checked. Every method reads the shared
 * SettingsWindowViewModel.Instance.CurrentConfiguration, and the block helpers expect a top
 * transaction on the active document.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using mpNumbering.Enum;
using mpNumbering.Model;

namespace mpNumbering.Helpers
{
    public static class FilterHelper
    {
        /// <summary>
        /// Returns false only when a prompt for a point or curves does not succeed; the layout step
        /// never prompts and cannot fail. The list passed in becomes the result, because entities
        /// are removed from it rather than copied out.
        /// </summary>
        public static bool FilterByAdditionalSettings(List<Entity> objects)
        {
            if (!FilterByDistanceRelatedSettings(objects))
                return false;

            if (!FilterByIntersection(objects))
                return false;

            FilterByLayoutSettings(objects);
            return true;
        }

        /// <summary>
        /// Only the two distance search methods prompt; any other search method leaves the list as
        /// it is and reports success. FilterDistance is handed to the point prompt and is then used
        /// again as the cut-off.
        /// </summary>
        public static bool FilterByDistanceRelatedSettings(List<Entity> objects)
        {
            var userConfiguration = SettingsWindowViewModel.Instance.CurrentConfiguration;
            switch (userConfiguration.SearchMethod)
            {
                case SearchMethod.ByDistanceFromPoint:
                    {
                        if (!SelectionHelper.GetPointFromUser(userConfiguration.FilterDistance, out Point3d point))
                            return false;

                        FilterObjectsByPointDistance(objects, point);
                        break;
                    }

                case SearchMethod.ByClosestPointToCurveDistance:
                    {
                        if (!SelectionHelper.GetCurveFromUser(out Curve curve, true))
                            return false;

                        FilterObjectsByCurveDistance(objects, curve);
                        break;
                    }
            }

            return true;
        }

        /// <summary>
        /// Keeps entities whose position, taken from EntityHelper.GetPositionFromEntity, lies
        /// within FilterDistance of the point, with the bound inclusive. With FilterDistance 10, an
        /// entity 10 units away stays and one 12 units away is removed.
        /// </summary>
        private static void FilterObjectsByPointDistance(List<Entity> objects, Point3d point)
        {
            double filterDistance = SettingsWindowViewModel.Instance.CurrentConfiguration.FilterDistance;
            for (int i = 0; i < objects.Count; i++)
            {
                Entity ent = objects[i];
                Point3d insertPoint = EntityHelper.GetPositionFromEntity(ent);
                double entityDistance = insertPoint.DistanceTo(point);
                if (filterDistance < entityDistance)
                {
                    // After a removal the next entity shifts into index i, so i is stepped back to
                    // examine it instead of skipping it.
                    objects.Remove(ent);
                    i--;
                }
            }
        }

        private static void FilterObjectsByCurveDistance(List<Entity> objects, Curve curve)
        {
            double filterDistance = SettingsWindowViewModel.Instance.CurrentConfiguration.FilterDistance;
            for (int i = 0; i < objects.Count; i++)
            {
                Entity ent = objects[i];
                Point3d insertPoint = EntityHelper.GetPositionFromEntity(ent);
                // Passing false keeps the curve unextended, so an entity beyond an open curve's
                // end is measured to that end point.
                var closestPoint = curve.GetClosestPointTo(insertPoint, false);
                double entityDistance = insertPoint.DistanceTo(closestPoint);
                if (filterDistance < entityDistance)
                {
                    objects.Remove(ent);
                    i--;
                }
            }
        }

        /// <summary>
        /// Applies only to the curve-intersection search method; other methods return true with the
        /// list untouched.
        /// </summary>
        public static bool FilterByIntersection(List<Entity> objects)
        {
            var userConfiguration = SettingsWindowViewModel.Instance.CurrentConfiguration;
            if (userConfiguration.SearchMethod == SearchMethod.ByCurveIntersection)
            {
                if (!SelectionHelper.GetMultipleCurves(out List<Curve> curves))
                    return false;

                var filteredObjects = IntersectionHelper.FilterEntitiesByIntersection(curves, objects);
                // Clear and AddRange refill the same list instance, so the caller that holds the
                // reference sees the filtered result.
                objects.Clear();
                objects.AddRange(filteredObjects);
            }

            return true;
        }

        /// <summary>
        /// Outside the All search method, only entities on the current layout survive. Under All,
        /// the filter runs only when it is enabled and at least one layout is checked. Otherwise
        /// the list comes back unchanged, with entities from every layout.
        /// </summary>
        public static void FilterByLayoutSettings(List<Entity> objects)
        {
            var userConfiguration = SettingsWindowViewModel.Instance.CurrentConfiguration;
            var layoutManager = LayoutManager.Current;
            string currentLayout = layoutManager.CurrentLayout;

            var layoutsToFilter = new List<string>();
            layoutsToFilter.Add(currentLayout);
            if (userConfiguration.SearchMethod == SearchMethod.All)
            {
                if (!userConfiguration.IsLayoutFilterEnabled || userConfiguration.LayoutData == null || userConfiguration.LayoutData.Count == 0)
                    return;

                layoutsToFilter.Clear();
                layoutsToFilter = userConfiguration.LayoutData
                    .Select(d => d)
                    .Where(l => l.IsChecked == true)
                    .Select(l => l.Name)
                    .ToList();

                if (layoutsToFilter.Count == 0)
                    return;
            }

            for (int i = 0; i < objects.Count; i++)
            {
                var ent = objects[i];
                var layout = EntityHelper.GetTextObjectsLayout(ent);
                // An entity whose layout cannot be found is dropped, and so is one whose layout
                // name is absent from the list. The match is exact and case-sensitive.
                if (layout == null || !layoutsToFilter.Contains(layout.LayoutName))
                {
                    objects.RemoveAt(i);
                    i--;
                }
            }
        }

        /// <summary>
        /// Returns the attribute ids to number and also removes from blocks every reference whose
        /// effective name is not configured. When the block filter is off or empty, or when no
        /// block has a checked attribute, it returns an empty list and leaves blocks untouched.
        /// </summary>
        public static List<ObjectId> FilterBlocksBySettings(List<BlockReference> blocks)
        {
            var userConfiguration = SettingsWindowViewModel.Instance.CurrentConfiguration;
            if (!userConfiguration.BlockAttributeFilterNeeded || userConfiguration.BlockData == null || userConfiguration.BlockData.Count == 0)
                return new List<ObjectId>();

            // Если ни один атрибут не выбран в блоке, значит отменяем отбор по этому блоку
            var notEmptyData =
                userConfiguration.BlockData
                    .Select(d => d)
                    .Where(l => l.Attributes.Any(a => a.IsChecked == true))
                    .ToList();
            // Only blocks with at least one checked attribute take part; a block with nothing
            // checked counts as not selected.
            var selectedBlocks = notEmptyData.Select(l => l.Name).ToList();

            if (selectedBlocks.Count == 0)
                return new List<ObjectId>();


            var attributeIds = new List<ObjectId>();
            for (int i = 0; i < blocks.Count; i++)
            {
                var blkRef = blocks[i];
                string blockName = GetBlockTrueName(blkRef);
                if (!selectedBlocks.Contains(blockName))
                {
                    blocks.RemoveAt(i);
                    i--;
                }
                else
                {
                    // If several entries share a name, the attribute choices of the first one are
                    // used.
                    BlockData blockData = notEmptyData.FirstOrDefault(d => d.Name == blockName);
                    attributeIds.AddRange(GetValidBlockAttributeIds(blkRef, blockData));
                }
            }

            return attributeIds;
        }

        /// <summary>
        /// Получение имени блока с учётом динамического блока для правильной работы фильтра по блокам
        /// </summary>
        private static string GetBlockTrueName(BlockReference block)
        {
            // A dynamic block reference can point at an anonymous block, so its name is resolved
            // through DynamicBlockTableRecord to match configured names. If that object is not a
            // BlockTableRecord, the reference's own name is kept.
            if (!block.IsDynamicBlock)
                return block.Name;

            var acDocument = Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDocument.Database;
            // Uses the top transaction rather than starting one, so the caller must already have a
            // transaction open on the active document.
            Transaction acTrans = acCurDb.TransactionManager.TopTransaction;
            if (!(acTrans.GetObject(block.DynamicBlockTableRecord, OpenMode.ForRead) is BlockTableRecord btr))
                return block.Name;

            return btr.Name;
        }

        /// <summary>
        /// Yields ids of the block's attribute references that are visible and whose tag is among
        /// the checked names. A null block or null data gives an empty list, and tags must match
        /// the configured names in case too.
        /// </summary>
        private static List<ObjectId> GetValidBlockAttributeIds(BlockReference block, BlockData data)
        {
            if (block == null || data == null)
                return new List<ObjectId>();

            var acDocument = Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDocument.Database;
            Transaction acTrans = acCurDb.TransactionManager.TopTransaction;

            var tags = data.Attributes.Select(a => a).Where(a => a.IsChecked == true).Select(a => a.Name).ToList();

            var validMemberIds = new List<ObjectId>();
            foreach (ObjectId entObjId in block.AttributeCollection)
            {
                AttributeReference attr = (AttributeReference)acTrans.GetObject(entObjId, OpenMode.ForRead);
                if (attr.Visible && tags.Contains(attr.Tag))
                    validMemberIds.Add(entObjId);

                attr.Dispose();
            }

            return validMemberIds;
        }

        /// <summary>
        /// Builds a filter whose entries must all match: the type list, then optionally a layer
        /// list and an OR group of colours. Setting ignoreUserSettings skips the layer and colour
        /// conditions and is also passed on to GetTextObjectTypes.
        /// </summary>
        public static SelectionFilter GetFilterForAllowedObjects(bool ignoreUserSettings = false)
        {
            var typedValues = new List<TypedValue>();
            List<Type> allowedTypes = SettingsWindowViewModel.Instance.CurrentConfiguration.GetTextObjectTypes(ignoreUserSettings);
            var typeFilterString = GetTypeFilterString(allowedTypes);
            // DxfCode.Start takes comma-separated DXF class names, so an object of any one allowed
            // type matches.
            typedValues.Add(new TypedValue((int)DxfCode.Start, typeFilterString));

            if (!ignoreUserSettings)
            {
                if (SettingsWindowViewModel.Instance.CurrentConfiguration.LayerFilterNeeded)
                {
                    var layerFilterString = GetLayerFilterString();
                    // A blank layer string adds no entry, so having no checked layers means no
                    // layer restriction.
                    if (!string.IsNullOrWhiteSpace(layerFilterString))
                        typedValues.Add(new TypedValue((int)DxfCode.LayerName, layerFilterString));
                }

                if (SettingsWindowViewModel.Instance.CurrentConfiguration.ColorFilterNeeded)
                {
                    var colorFilterString = GetColorFilterString();
                    typedValues.AddRange(colorFilterString);
                }
            }

            return new SelectionFilter(typedValues.ToArray());
        }

        public static SelectionFilter GetFilterForTables()
        {
            var typedValues = new List<TypedValue>();
            var allowedTypes = new List<Type> { typeof(Table) };
            var typeFilterString = GetTypeFilterString(allowedTypes);
            typedValues.Add(new TypedValue((int)DxfCode.Start, typeFilterString));

            return new SelectionFilter(typedValues.ToArray());
        }

        /// <summary>
        /// Joins each type's DXF name, read from its runtime class, with commas. Two types give two
        /// names around one comma, and an empty list gives an empty string.
        /// </summary>
        private static string GetTypeFilterString(List<Type> allowedTypes)
        {
            string resultString = string.Empty;
            for (int i = 0; i < allowedTypes.Count; i++)
            {
                var desc = Autodesk.AutoCAD.Runtime.RXObject.GetClass(allowedTypes[i]);
                resultString += desc.DxfName;
                if (i != allowedTypes.Count - 1)
                    resultString += ",";
            }

            return resultString;
        }

        private static string GetLayerFilterString()
        {
            var layers = SettingsWindowViewModel.Instance.CurrentConfiguration.LayerData;
            string resultString = string.Empty;
            for (int i = 0; i < layers.Count; i++)
            {
                var layer = layers[i];
                // Проверяем правильно (т.к. помечен галкой)
                if (layer.IsChecked is false)
                    continue;

                resultString += layer.Name;
                if (i != layers.Count - 1)
                    resultString += ",";
            }

            return resultString;
        }

        /// <summary>
        /// Places one entry per checked colour between &lt;OR and OR&gt;, so an entity matching any
        /// of them passes. When nothing is checked, the list stays empty and the caller adds no
        /// colour condition.
        /// </summary>
        private static List<TypedValue> GetColorFilterString()
        {
            var colors = SettingsWindowViewModel.Instance.CurrentConfiguration.ColorData;
            List<TypedValue> resultFilter = new List<TypedValue>();

            for (int i = 0; i < colors.Count; i++)
            {
                var color = colors[i];

                // Проверяем правильно (т.к. помечен галкой)
                if (color.IsChecked is false)
                    continue;

                resultFilter.Add(GetTypedValueForColor(color));
            }

            if (resultFilter.Count != 0)
            {
                resultFilter.Insert(0, new TypedValue((int)DxfCode.Operator, "<OR"));
                resultFilter.Add(new TypedValue((int)DxfCode.Operator, "OR>"));
            }

            return resultFilter;
        }

        /// <summary>
        /// Picks the condition in priority order: a named colour first, then true RGB when Name
        /// contains three comma-separated numbers, and otherwise the colour index.
        /// </summary>
        private static TypedValue GetTypedValueForColor(ColorData data)
        {
            if (!string.IsNullOrWhiteSpace(data.ColorName))
                return new TypedValue((int)DxfCode.ColorName, data.ColorName);

            var trueRGBStringRegex = new Regex(@"\d{1,3},\d{1,3},\d{1,3}");
            if (!string.IsNullOrWhiteSpace(data.Name) && trueRGBStringRegex.IsMatch(data.Name)) // true rgb
            {
                var red = data.Red.ToString("X2");
                var green = data.Green.ToString("X2");
                var blue = data.Blue.ToString("X2");
                // The colour is packed as 0x00RRGGBB. For example, red 255, green 128 and blue 0
                // give 00FF8000, which parses to 16744448. If parsing fails, colorInt stays 0.
                var hexColorValueString = "00" + red + green + blue; // Начиная с 00 - ключ для цвета. RR GG BB 
                int.TryParse(hexColorValueString, System.Globalization.NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int colorInt);
                return new TypedValue((int)DxfCode.ColorRgb, colorInt);
            }

            return new TypedValue((int)DxfCode.Color, data.ColorIndex);
        }
    }
}
