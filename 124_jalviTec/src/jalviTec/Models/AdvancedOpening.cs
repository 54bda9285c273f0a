/*
 * Models one wall opening, built either from a single opening geometry or from a group of them
 * treated as one. It keeps the source elements and curve loops and a rectangular outline on the
 * wall plane, stored as four sides. It also keeps one plane per side. Height, length, centre, size
 * groups, display category and grouping value are all derived from that outline and those
 * elements. The single-geometry form takes its outline ready-made, while the group form computes
 * it by projecting every loop onto the wall plane. The centre, the categories, the height and the
 * length are cached on first read and never recomputed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using jalviTec.Application;
using jalviTec.Enums;
using jalviTec.Models.ReinforcementAdvancedData;
using RenbeRia;
using RenbeRia.Utils;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using Reinforcement.Common.Utils;
using NumericExtensions = RenbeRia.Utils.NumericExtensions;

namespace jalviTec.Models
{
    public class AdvancedOpening : ObservableObject
    {
        private XYZ _geometryCenter;
        private List<BuiltInCategory> _categories;
        /// <summary>
        /// NaN means the value has not been found yet; if no matching side exists, it stays NaN and
        /// the search repeats on every read.
        /// </summary>
        private double _height = double.NaN;
        private double _length = double.NaN;

        public AdvancedOpening(AdvancedWall advancedWall, AdvancedOpeningGeometry advancedOpeningGeometry)
        {
            IsSingleFormed = true;
            AdvancedWall = advancedWall;

            Elements = new List<Element> { advancedOpeningGeometry.SourceElement };
            CurveLoops = new List<CurveLoop> { advancedOpeningGeometry.CurveLoop };

            BoundingBoxProjectedOnWallPlane = advancedOpeningGeometry.BoundingBoxProjectedOnWallPlane;
            // Must come after the outline is assigned, because the planes are built from its
            // sides.
            BoundingBoxPlanes = GetBoundingBoxPlanes();

            // Runs last, because it reads HeightInMm and LengthInMm, which depend on the outline.
            DetectSizeGroup();
        }

        public AdvancedOpening(
            AdvancedWall advancedWall,
            IReadOnlyCollection<AdvancedOpeningGeometry> groupOfWallOpeningGeometry)
        {
            IsSingleFormed = false;
            AdvancedWall = advancedWall;

            Elements = groupOfWallOpeningGeometry.Select(g => g.SourceElement).ToList();
            CurveLoops = groupOfWallOpeningGeometry.Select(g => g.CurveLoop).ToList();
            // Depends on CurveLoops and AdvancedWall, so both are assigned first.
            BoundingBoxProjectedOnWallPlane = GetBoundingBoxProjectedOnWallPlane();
            BoundingBoxPlanes = GetBoundingBoxPlanes();

            DetectSizeGroup();
        }

        public bool IsSingleFormed { get; }
        public List<Element> Elements { get; }
        public AdvancedWall AdvancedWall { get; }

        /// <summary>
        /// Holds one entry per element in the same order, with INVALID standing in for a null
        /// element.
        /// </summary>
        public List<BuiltInCategory> Categories
        {
            get
            {
                if (_categories == null)
                {
                    _categories = new List<BuiltInCategory>();
                    foreach (var e in Elements)
                    {
                        _categories.Add(e == null
                            ? BuiltInCategory.INVALID
                            : e.Category.Id.ToBuiltInCategory());
                    }
                }

                return _categories;
            }
        }

        public List<CurveLoop> CurveLoops { get; }
        public List<Line> BoundingBoxProjectedOnWallPlane { get; }
        public List<Plane> BoundingBoxPlanes { get; }

        /// <summary>
        /// The four sides share their endpoints, so adding only dissimilar points leaves the
        /// corners; their centre comes from GetCenterPoint.
        /// </summary>
        public XYZ GeometricCenter
        {
            get
            {
                if (_geometryCenter != null)
                    return _geometryCenter;

                var points = new List<XYZ>();
                foreach (var line in BoundingBoxProjectedOnWallPlane)
                {
                    points.AddIfNotSimilar(line.GetEndPoint(0));
                    points.AddIfNotSimilar(line.GetEndPoint(1));
                }

                _geometryCenter = points.GetCenterPoint();
                return _geometryCenter;
            }
        }

        /// <summary>
        /// Takes the length of the first side whose direction is within 0.01 of parallel to Z. A
        /// vertical side has a dot product of ±1, so the difference is 0; a horizontal side gives
        /// 0, so the difference is 1.
        /// </summary>
        public double Height
        {
            get
            {
                if (!double.IsNaN(_height))
                    return _height;

                if (BoundingBoxProjectedOnWallPlane.Any())
                {
                    foreach (var line in BoundingBoxProjectedOnWallPlane)
                    {
                        if (Math.Abs(Math.Abs(line.Direction.DotProduct(XYZ.BasisZ)) - 1) < 0.01)
                        {
                            _height = line.Length;
                            return _height;
                        }
                    }
                }

                return double.NaN;
            }
        }

        /// <summary>
        /// Rounded to 0.1 mm; NaN propagates.
        /// </summary>
        public double HeightInMm => !double.IsNaN(Height) ? Math.Round(Height.FtToMm(), 1) : double.NaN;

        /// <summary>
        /// Uses the reverse of the Height test and takes the first side that is not vertical, which
        /// is a horizontal side of the outline.
        /// </summary>
        public double Length
        {
            get
            {
                if (!double.IsNaN(_length))
                    return _length;

                if (BoundingBoxProjectedOnWallPlane.Any())
                {
                    foreach (var line in BoundingBoxProjectedOnWallPlane)
                    {
                        if (Math.Abs(Math.Abs(line.Direction.DotProduct(XYZ.BasisZ)) - 1) > 0.01)
                        {
                            _length = line.Length;
                            return _length;
                        }
                    }
                }

                return double.NaN;
            }
        }

        public double LengthInMm => !double.IsNaN(Length) ? Math.Round(Length.FtToMm(), 1) : double.NaN;

        public double Width => AdvancedWall.Wall.Width;

        public int WidthInMm => AdvancedWall.WidthInMm;

        public WallOpeningSizeGroup SizeGroupByHeight { get; private set; }
        public WallOpeningSizeGroup SizeGroupByLength { get; private set; }

        /// <summary>
        /// Mixed categories give the "i5" text, and so does an empty element list, since its
        /// distinct count is 0. A single category with no mapping gives an empty string.
        /// </summary>
        public string DisplayCategory
        {
            get
            {
                if (Categories.Distinct().Count() != 1)
                    return Language.GetItem("i5");

                return Categories.First() switch
                {
                    BuiltInCategory.OST_Windows => Language.GetItem("m16"),
                    BuiltInCategory.OST_Doors => Language.GetItem("m17"),
                    BuiltInCategory.OST_GenericModel => Language.GetItem("m18"),
                    BuiltInCategory.OST_SWallRectOpening => Language.GetItem("m19"),
                    BuiltInCategory.INVALID => Language.GetItem("m34"),
                    _ => string.Empty
                };
            }
        }

        /// <summary>
        /// Yields an empty string when grouping by parameter is off or no parameter name is set.
        /// Otherwise each element contributes one value: a missing element or parameter contributes
        /// the "h248" text. Differing values collapse to the "i5" text.
        /// </summary>
        public string ParameterForGrouping
        {
            get
            {
                if (!Settings.Instance.OpeningsGroupBySourceParameter)
                    return string.Empty;

                var paramName = Settings.Instance.OpeningsGroupParameter;
                if (!string.IsNullOrEmpty(paramName))
                {
                    var doc = RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document;
                    var checkValues = new List<string>();
                    foreach (var element in Elements)
                    {
                        if (element == null)
                        {
                            checkValues.Add(Language.GetItem("h248"));
                            continue;
                        }

                        var param = element.LookupParameter(paramName);
                        if (param != null)
                        {
                            switch (param.StorageType)
                            {
                                case StorageType.Double:
                                    checkValues.Add(param.AsValueString());
                                    break;
                                case StorageType.Integer:
                                    checkValues.Add(param.AsValueString());
                                    break;
                                case StorageType.String:
                                    checkValues.Add(param.AsString());
                                    break;
                                case StorageType.ElementId:
                                    // Shows the name of the referenced element, looked up in the
                                    // active document, or null if that lookup finds nothing.
                                    checkValues.Add(doc.GetElement(param.AsElementId())?.Name);
                                    break;
                                default:
                                    checkValues.Add(string.Empty);
                                    break;
                            }
                        }
                        else
                        {
                            checkValues.Add(Language.GetItem("h248"));
                        }
                    }

                    if (checkValues.Distinct().Count() != 1)
                    {
                        return Language.GetItem("i5");
                    }

                    if (checkValues.Count > 0)
                    {
                        return checkValues.First();
                    }
                }

                return string.Empty;
            }
        }

        public WallOpeningReinforcementData ReinforcementData { get; set; }

        public List<Tuple<XYZ, double>> VerticalRebarsCorrectedDistances { get; } = new List<Tuple<XYZ, double>>();

        /// <summary>
        /// Null elements are left out, so the count can be lower than Elements.Count.
        /// </summary>
        public IEnumerable<ElementId> GetElementIds() =>
            Elements.Where(e => e != null).Select(e => e.Id);

        /// <summary>
        /// With an illustrative minSize of 300 and middleSize of 1000, a height of 250 is Min,
        /// heights of 300 and 1000 are Middle, and 1200 is Max. A NaN size fails every comparison
        /// and lands in Max.
        /// </summary>
        public void DetectSizeGroup()
        {
            var minSize = Settings.Instance.OpeningsGroupMinSize;
            var middleSize = Settings.Instance.OpeningsGroupMiddleSize;

            if (HeightInMm < minSize)
                SizeGroupByHeight = WallOpeningSizeGroup.Min;
            else if (HeightInMm >= minSize && HeightInMm <= middleSize)
                SizeGroupByHeight = WallOpeningSizeGroup.Middle;
            else
                SizeGroupByHeight = WallOpeningSizeGroup.Max;

            if (LengthInMm < minSize)
                SizeGroupByLength = WallOpeningSizeGroup.Min;
            else if (LengthInMm >= minSize && LengthInMm <= middleSize)
                SizeGroupByLength = WallOpeningSizeGroup.Middle;
            else
                SizeGroupByLength = WallOpeningSizeGroup.Max;
        }

        /// <summary>
        /// Rotates about Z so the wall normal points along +Y, which puts every projected point at
        /// the same Y. Min and max X and Z then bound an axis-aligned rectangle, which is rotated
        /// back. Normal (1,0,0) has an angle of π/2 to Y and is turned by π/2; normal (-1,0,0) is
        /// turned by 3π/2. Either way the normal ends on (0,1,0).
        /// </summary>
        private List<Line> GetBoundingBoxProjectedOnWallPlane()
        {
            var locationPlane = AdvancedWall.LocationPlane;
            Transform rotationTransform;
            if (locationPlane.Normal.X > 0.01)
                rotationTransform = Transform.CreateRotation(XYZ.BasisZ, locationPlane.Normal.AngleTo(XYZ.BasisY));
            else
                rotationTransform = Transform.CreateRotation(XYZ.BasisZ, (2 * Math.PI) - locationPlane.Normal.AngleTo(XYZ.BasisY));

            var points = new List<XYZ>();
            foreach (var curveLoop in CurveLoops)
            {
                foreach (var curve in curveLoop)
                {
                    // Tessellating lets curved edges contribute intermediate points. If no points
                    // result, the Min calls below throw InvalidOperationException.
                    foreach (var curvePoint in curve.Tessellate())
                    {
                        var projectedPoint = GeometryUtils.ProjectOnto(locationPlane, curvePoint);
                        points.Add(rotationTransform.OfPoint(projectedPoint));
                    }
                }
            }

            var minX = points.Min(p => p.X);
            var maxX = points.Max(p => p.X);
            var minZ = points.Min(p => p.Z);
            var maxZ = points.Max(p => p.Z);
            var sameY = points.First().Y;

            // The sides run in this order: left going up, top, right going down, bottom.
            // GetBoundingBoxPlanes and the Height and Length lookups depend on that order.
            var boundingBoxProjectedOnWallPlane = new List<Line>
            {
                Line.CreateBound(
                    rotationTransform.Inverse.OfPoint(new XYZ(minX, sameY, minZ)),
                    rotationTransform.Inverse.OfPoint(new XYZ(minX, sameY, maxZ))),
                Line.CreateBound(
                    rotationTransform.Inverse.OfPoint(new XYZ(minX, sameY, maxZ)),
                    rotationTransform.Inverse.OfPoint(new XYZ(maxX, sameY, maxZ))),
                Line.CreateBound(
                    rotationTransform.Inverse.OfPoint(new XYZ(maxX, sameY, maxZ)),
                    rotationTransform.Inverse.OfPoint(new XYZ(maxX, sameY, minZ))),
                Line.CreateBound(
                    rotationTransform.Inverse.OfPoint(new XYZ(maxX, sameY, minZ)),
                    rotationTransform.Inverse.OfPoint(new XYZ(minX, sameY, minZ)))
            };

            return boundingBoxProjectedOnWallPlane;
        }

        /// <summary>
        /// Returns one plane per outline side, in the same order. A side whose ends differ in Z by
        /// less than 0.01 gets a horizontal plane through its midpoint. Every other side gets a
        /// plane normal to the wall's location line, so the vertical sides bound the opening along
        /// the wall.
        /// </summary>
        private List<Plane> GetBoundingBoxPlanes()
        {
            var flatTolerance = 0.01;
            var planes = new List<Plane>();
            var alignmentLine = AdvancedWall.LocationLine;
            foreach (var line in BoundingBoxProjectedOnWallPlane)
            {
                if (Math.Abs(line.GetEndPoint(0).Z - line.GetEndPoint(1).Z) < flatTolerance)
                {
                    planes.Add(Plane.CreateByNormalAndOrigin(XYZ.BasisZ, line.GetCenterPoint()));
                }
                else
                {
                    planes.Add(Plane.CreateByNormalAndOrigin(alignmentLine?.Direction, line.GetCenterPoint()));
                }
            }

            return planes;
        }
    }
}
