using Autodesk.Revit.DB;
using RenbeRia;
using RenbeRia.Utils;
using ModPlusAPI;
using ModPlusAPI.IO;
using System;
using System.Linq;

namespace mprNumbering.Models
{
    /// <summary>
    /// Обертка Element для мультиязычности и обработки по SortPriorities
    /// </summary>
    internal class ElementWrapper : BaseElementWrapper
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ElementWrapper"/> class.
        /// </summary>
        /// <param name="element">Instance of <see cref="Element"/></param>
        public ElementWrapper(Element element)
            : base(element.Id, element.UniqueId, element.Document)
        {
            // The element is kept so parameters and geometry are read live; the group id is
            // captured once at construction.
            Element = element;
            GroupId = element.GroupId;
        }

        /// <summary>
        /// Revit element
        /// </summary>
        public Element Element { get; }

        public ElementId GroupId { get; }

        public XYZ SortPoint { get; set; }

        /// <inheritdoc />
        public override string GetParameterStringValue(ExtParameter extParameter)
        {
            // A null extParameter skips the lookup and gives an empty string, the same as a
            // parameter the element does not have.
            Parameter parameter = extParameter?.GetSameParameter(Element);
            if (parameter != null)
            {
                // Text parameters return their raw value, with null turned into an empty string.
                // Every other storage type except None returns the formatted display value.
                if (parameter.StorageType == StorageType.String)
                    return parameter.AsString() ?? string.Empty;
                if (parameter.StorageType == StorageType.None)
                    return string.Empty;

                return parameter.AsValueString();
            }

            return string.Empty;
        }

        /// <summary>
        /// Получение значения параметра в виде объекта с расчетом на последующую сортировку
        /// </summary>
        /// <param name="extParameter"><see cref="ExtParameter"/></param>
        /// <returns></returns>
        public override object GetParameterSortValue(ExtParameter extParameter)
        {
            // Returns null when the parameter is missing or has storage None. Otherwise it returns
            // a double or a string, so callers must compare mixed types.
            Parameter parameter = extParameter?.GetSameParameter(Element);
            if (parameter == null)
                return null;

            switch (parameter.StorageType)
            {
                case StorageType.String:
                    return parameter.AsString() ?? string.Empty;
                case StorageType.Integer:
                case StorageType.Double:
                    // Вернуть числовое значение, если оно есть, или string
                    var value = parameter.AsValueString() ?? string.Empty;
                    // Numeric parameters that yield a number from their formatted text sort as
                    // doubles. Any other text stays a string.
                    if (value.TryGetNumericValue(out var dblValue))
                        return dblValue;
                    return value;
                case StorageType.ElementId:
                    return parameter.AsValueString() ?? string.Empty;
            }

            return null;
        }

        /// <summary>
        /// Инициализация свойства, хранящего точку для сортировки
        /// </summary>
        public void InitSortPoint()
        {
            SortPoint = GetSortPoint();
        }

        /// <summary>
        /// Получить точку, относительно которой будет сортировка
        /// </summary>
        /// <returns><see cref="XYZ"/> Точка сортировки</returns>
        /// <exception cref="NotSupportedException"></exception>
        private XYZ GetSortPoint()
        {
            // The type checks run from most specific to the generic Location fallback. Moving them
            // could send a Grid, Viewport or tag down a later branch.
            if (Element is Grid grid
                && grid.Curve != null)
            {
                // A normalized parameter of 0.5 gives the parametric midpoint of the grid curve.
                return grid.Curve.Evaluate(0.5, true);
            }

            if (Element is Viewport viewport)
            {
                return viewport.GetBoxCenter();
            }

            if (Element is IndependentTag independentTag)
            {
                return independentTag.TagHeadPosition;
            }

            // 1. FilledRegion
            if (Element is FilledRegion filledRegion)
            {
                // Every boundary curve is tessellated, and the point halfway between the two
                // furthest points is used. For example, furthest points (0,0,0) and (10,4,0) give
                // (5,2,0).
                var points = filledRegion.GetBoundaries().SelectMany(l => l.SelectMany(c => c.Tessellate()))
                    .ToList();
                var furthest = GeometryUtils.GetFurthestPoints(points);
                return (furthest.Item1 + furthest.Item2) / 2;
            }

            // 2. Level
            if (Element is Level level)
            {
                // The bounding box is taken in the active graphical view, so the result depends on
                // which view is open.
                var bb = level.get_BoundingBox(RenbeRia.ModPlus.UiApplication.ActiveUIDocument.ActiveGraphicalView);
                return (bb.Min + bb.Max) / 2;
            }

            // 3. TextNote
            if (Element is TextNote textNote)
                return textNote.Coord;

            // 4. Point, Curve, Solid
            Location location = Element.Location;
            if (location is LocationPoint locationPoint)
                return locationPoint.Point;
            if (location is LocationCurve locationCurve)
            {
                return locationCurve.Curve.Evaluate(0.5, true);
            }

            // This is the last fallback. If there is no point, no curve and no solid with volume,
            // line 149 throws.
            var solid = GetSolid(Element);
            if (solid != null)
                return solid.ComputeCentroid();

            throw new NotSupportedException($"Failed to determinate location for {Element.GetType()} [ID:{Id}]");
        }

        /// <summary>
        /// Получить Solid элемента
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        private Solid GetSolid(Element element)
        {
            // Define an Options object to instruct
            // the Geometry getter which geometric
            // type of objects we wish from the element

            // First we try get solid from a view
            Autodesk.Revit.DB.View view = RenbeRia.ModPlus.UiApplication.ActiveUIDocument.ActiveGraphicalView;
            // Visible geometry is tried first. Non-visible objects are requested only when that
            // attempt finds no solid.
            Options options = CreateOptions(view, false);
            Solid result = GetSolid(element, options);
            if (result == null)
            {
                // If there is no result, we assume that it is a type of element that supports IncludeNonVisibleObjects (e.g. wall)
                options = CreateOptions(view, true);
                result = GetSolid(element, options);
            }

            return result;
        }

        /// <summary>
        /// Получить Solid элемента для заданных параметров
        /// </summary>
        /// <param name="element"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        private Solid GetSolid(Element element, Options options)
        {
            // After some research, I could not find a way to determine whether an element supports IncludeNonVisibleObjects,
            // so we try/catch
            GeometryElement geometryElement;
            // get_Geometry can throw for options an element does not support. That case counts as
            // "no solid" rather than an error.
            try
            {
                geometryElement = element.get_Geometry(options);
                geometryElement = geometryElement?.GetTransformed(Transform.Identity);
            }
            catch
            {
                // If there is no result, it is a type of element that does not support IncludeNonVisibleObjects (e.g. duct)
                return null;
            }

            if (geometryElement == null)
                return null;
            // GeometryElement result is an enumerable list of GeometryObject
            // but for a regular object (such as a wall) only one solid
            // is found, usually in position zero of the list.
            // If no solid is found, elements such as model lines will still
            // return a GeometryElement, but its size will be zero,
            // so checking the size will not tell us if we got a solid or not
            // we'll iterate all objects of the GeometryElement until one is a solid
            foreach (GeometryObject geometryObject in geometryElement)
            {
                // Only top-level objects are examined. The first solid that has volume is
                // returned, and empty solids such as those from lines are skipped.
                if (geometryObject is Solid solid
                    && solid.HasVolume())
                    return solid;
            }

            return null;
        }

        /// <summary>
        /// Создать обстракт <see cref="Options"/>
        /// </summary>
        /// <param name="view">Текущий вид</param>
        /// <param name="includeNonVisibleObjects">Включать ли невидимые объекты</param>
        /// <returns>Обстракт <see cref="Options"/></returns>
        private static Options CreateOptions(Autodesk.Revit.DB.View view, bool includeNonVisibleObjects)
        {
            // References are not needed for a centroid, so they are not computed.
            return new Options
            {
                ComputeReferences = false,
                IncludeNonVisibleObjects = includeNonVisibleObjects,
                View = view
            };
        }
    }
}
