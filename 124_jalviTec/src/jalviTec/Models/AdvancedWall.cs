/*
 * Wraps a Revit wall for the reinforcement workflow. It holds the wall's geometry, its
 * reinforcement settings, openings, joined columns, neighbouring intersections and the floors and
 * walls found above it, and it builds helper lines for the background vertical and horizontal
 * bars. InitializationAdvancedWall must run first, because Geometry is null until then and
 * LocationLine, HeightsInMm, the openings, the full height and FindUpperElements all read it. End
 * and cross intersections come from the main view model's WallsIntersections list. Most derived
 * results are cached in private fields on first read and reset by ClearAnalysisCache or
 * ClearBackgroundHelpLines. Property changes on the reinforcement data are passed on as a change
 * of DisplayReinforcementData.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using jalviTec.Application;
using jalviTec.Enums;
using jalviTec.ViewModels;
using MPItem = RenbeRia.ModPlus;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using jalviTec.Models.ReinforcementAdvancedData;
using jalviTec.Utils;
using Reinforcement.Common.Models;
using Reinforcement.Common.Models.Intersections;
using Document = Autodesk.Revit.DB.Document;
using RenbeRia.Utils;
using jalviTec.Models;
using ModelDiameterType = RenbeRia.Enums.DiameterType;

namespace jalviTec.Models
{
    /// <summary> Advanced wall model </summary>
    public class AdvancedWall : BaseLinearAdvancedElement
    {
        /// <summary>
        /// Supplies the WallsIntersections list that the end and cross intersection lookups scan.
        /// </summary>
        private readonly MainViewModel _mainViewModel;
        /// <summary>
        /// Cache behind HeightsInMm; null means the heights have not been measured yet.
        /// </summary>
        private List<int> _heightsInMm;
        /// <summary>
        /// Caches for the background helper lines; null means the next read rebuilds them through
        /// the calculation service.
        /// </summary>
        private List<Line> _linesOfBackgroundHorizontalRebars;
        private List<VerticalLinePair> _linesOfBackgroundVerticalRebars;
        private List<AdvancedOpening> _openings;
        private List<FamilyInstance> _joinedColumns;
        private Line _locationLine;
        /// <summary>
        /// A double cannot be null, so NaN marks "not computed yet" for GetFullHeightOfWall.
        /// </summary>
        private double _fullHeightOfWall = double.NaN;
        /// <summary>
        /// Backing field so the ReinforcementData setter can move the PropertyChanged subscription
        /// from the old instance to the new one.
        /// </summary>
        private WallReinforcementData _reinforcementData;

        /// <summary>
        /// Filled only by FindUpperElements; read by GetDependedSolids and GetAboveFloor.
        /// </summary>
        public List<AdvancedFloor> UpperFloors { get; } = new List<AdvancedFloor>();
        /// <summary>
        /// Filled only by FindUpperElements; read by GetDependedSolids and GetAboveWall.
        /// </summary>
        public List<SimpleAdvancedWall> UpperWalls { get; } = new List<SimpleAdvancedWall>();

        /// <summary>
        /// Geometry is not built here and stays null until InitializationAdvancedWall runs.
        /// </summary>
        public AdvancedWall(
            Wall wall,
            bool isProcessed,
            MainViewModel mainViewModel,
            WallReinforcementData defaultReinforcementData)
        {
            Id = wall.Id;
            Element = wall;
            Wall = wall;
            // The level name is read once at construction and is not refreshed if the wall's level
            // changes later.
            Level = wall.Document.GetElement(wall.LevelId).Name;
            _mainViewModel = mainViewModel;
            IsProcessed = isProcessed;
            // The wall gets its own data object, filled from the defaults with SetFrom, instead of
            // holding the default instance. Assigning through the property also subscribes to its
            // PropertyChanged.
            ReinforcementData = new WallReinforcementData();
            ReinforcementData.SetFrom(defaultReinforcementData);
        }

        public override ElementId Id { get; }

        public override Element Element { get; }

        /// <summary>
        /// Throws a null reference if read before InitializationAdvancedWall has created Geometry.
        /// </summary>
        public override Solid Solid => Geometry.WallSolid;

        public override XYZ UpDirection => XYZ.BasisZ;
        public Wall Wall { get; }

        /// <summary>
        /// Built by GetWallLocationLine on first read and kept until ClearAnalysisCache resets the
        /// field.
        /// </summary>
        public override Line LocationLine => _locationLine ?? (_locationLine = GetWallLocationLine());

        public override double Width => Wall.Width;

        /// <summary> Level name </summary>
        public string Level { get;  }

        /// <summary> Wall geometry. Faces, edges, etc. </summary>
        public AdvancedWallGeometry Geometry { get; private set; }

        /// <summary> Depends elements in wall solid were collected </summary>
        public bool UpperElementsWereSearched { get; set; }

        /// <summary>
        /// Joined columns with this wall
        /// </summary>
        public Lazy<List<FamilyInstance>> JoinedColumns => new Lazy<List<FamilyInstance>>(
            () => _joinedColumns ?? (_joinedColumns = GetJoinedColumns().ToList()));

        /// <summary>
        /// Fixed at construction; it sets Opacity and decides whether DisplayReinforcementData
        /// shows anything.
        /// </summary>
        public bool IsProcessed { get; }

        /// <summary>
        /// A new Lazy is created on every read, but the list sits in _openings, so GetWallOpenings
        /// runs once until ClearAnalysisCache nulls the field.
        /// </summary>
        public Lazy<List<AdvancedOpening>> WallOpenings => new Lazy<List<AdvancedOpening>>(
            () => _openings ?? (_openings = GetWallOpenings()));

        public WallReinforcementData ReinforcementData
        {
            get => _reinforcementData;
            set
            {
                // Unsubscribing the old instance means only the current data can raise
                // DisplayReinforcementData changes; null is accepted on both sides.
                if (_reinforcementData != null)
                    _reinforcementData.PropertyChanged -= ReinforcementData_PropertyChanged;
                _reinforcementData = value;
                if (_reinforcementData != null)
                    _reinforcementData.PropertyChanged += ReinforcementData_PropertyChanged;
                OnPropertyChanged(nameof(ReinforcementData));
            }
        }

        /// <summary>
        /// Width (mm)
        /// </summary>
        public int WidthInMm => (int)Math.Round(Width.FtToMm());

        /// <summary> Heights in mm </summary>
        public IReadOnlyList<int> HeightsInMm
        {
            get
            {
                // Cached list; ClearAnalysisCache resets it to null so the heights are measured
                // again.
                if (_heightsInMm != null)
                    return _heightsInMm;
                _heightsInMm = new List<int>();

                // The cast assumes the wall's location curve is a straight Line; an arc-based wall
                // throws an InvalidCastException here.
                var lineOfWallLocation = (Line)((LocationCurve)Wall.Location).Curve;
                // ReSharper disable once ForeachCanBePartlyConvertedToQueryUsingAnotherGetEnumerator (error in Resharper)
                foreach (PlanarFace planarFace in Geometry.BottomFaces)
                {
                    // For each bottom face, gets the segment where the wall location line meets
                    // that face; faces the line does not meet are skipped.
                    var intersectionWithFace = jalviTec.Utils.GeometryUtils.GetIntersectionWithHorizontalPlanarFaceResult(
                        planarFace,
                        lineOfWallLocation,
                        Wall.Orientation);
                    if (intersectionWithFace == null)
                    {
                        continue;
                    }

                    // Samples the segment at one, two and three quarters of its length. For
                    // example, a segment 8 ft long gives points 2, 4 and 6 ft from its start.
                    for (int i = 1; i <= 3; i++)
                    {
                        var pt = intersectionWithFace.GetEndPoint(0) + intersectionWithFace.Direction *
                            intersectionWithFace.Length / 4 * i;
                        // A vertical probe 1000 ft long, going upward from the sample point, is
                        // long enough to reach any top face above it.
                        var line = Line.CreateBound(pt, new XYZ(pt.X, pt.Y, pt.Z + 1000));
                        foreach (PlanarFace topFace in Geometry.TopFaces)
                        {
                            // Only an Overlap result gives a hit point; the distance from the
                            // sample to the first hit is the local wall height at that spot.
                            var intRes = topFace.Intersect(line, out var ira);
                            if (intRes != SetComparisonResult.Overlap)
                                continue;

                            var dif = pt.DistanceTo(ira.get_Item(0).XYZPoint);
                            var difInMm = (int)Math.Round(dif.FtToMm());

                            // Heights are rounded to whole millimetres and stored once. For
                            // example, 2999.6 and 3000.2 both become 3000, and only one 3000 is
                            // kept.
                            if (!_heightsInMm.Contains(difInMm))
                                _heightsInMm.Add(difInMm);
                        }
                    }
                }

                // A second pass runs from the top faces downward, so heights are also found over
                // parts of the top that the bottom-face samples did not cover.
                foreach (PlanarFace topFace in Geometry.TopFaces)
                {
                    var intersectionWithFace = jalviTec.Utils.GeometryUtils.GetIntersectionWithHorizontalPlanarFaceResult(
                        topFace,
                        lineOfWallLocation,
                        Wall.Orientation);
                    if (intersectionWithFace == null)
                    {
                        continue;
                    }

                    for (int i = 1; i <= 3; i++)
                    {
                        var pt = intersectionWithFace.GetEndPoint(0) + intersectionWithFace.Direction *
                            intersectionWithFace.Length / 4 * i;
                        // Same 1000 ft probe as above, but pointing down toward the bottom faces.
                        var line = Line.CreateBound(pt, new XYZ(pt.X, pt.Y, pt.Z - 1000));
                        foreach (PlanarFace bottomFace in Geometry.BottomFaces)
                        {
                            var intRes = bottomFace.Intersect(line, out var ira);
                            if (intRes != SetComparisonResult.Overlap)
                                continue;

                            var dif = pt.DistanceTo(ira.get_Item(0).XYZPoint);
                            var difInMm = (int)Math.Round(dif.FtToMm());

                            if (!_heightsInMm.Contains(difInMm))
                                _heightsInMm.Add(difInMm);
                        }
                    }
                }

                // The list is not sorted: heights found from the bottom faces come first, then new
                // values from the top faces.
                return _heightsInMm;
            }
        }

        /// <summary> Group parameter value </summary>
        public string ParameterForGrouping
        {
            get
            {
                // Returns an empty string when grouping by parameter is off, when the parameter
                // name is empty, or when the wall lacks that parameter.
                if (!Settings.Instance.BackgroundReinforcementGroupByWallParameter)
                    return string.Empty;

                string parameterName = Settings.Instance.BackgroundReinforcementGroupParameter;
                if (!string.IsNullOrEmpty(parameterName))
                {
                    var parameter = Wall.LookupParameter(parameterName);
                    if (parameter is not null)
                    {
                        // Integer values use AsValueString here, which gives the formatted display
                        // text. An ElementId value resolves to the element's name in the active
                        // document, or null if no element is found.
                        return parameter.StorageType switch
                        {
                            StorageType.Double => parameter.AsValueString(),
                            StorageType.Integer => parameter.AsValueString(),
                            StorageType.String => parameter.AsString(),
                            StorageType.ElementId => MPItem.UiApplication.ActiveUIDocument.Document
                            .GetElement(parameter.AsElementId())?.Name,
                            _ => string.Empty,
                        };
                    }
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Intersections group parameter value
        /// </summary>
        public string ParameterForIntersectionsGrouping
        {
            get
            {
                // Same lookup as ParameterForGrouping, but driven by the intersections grouping
                // settings.
                if (!Settings.Instance.IntersectionsGroupByWallParameter)
                    return string.Empty;

                string parameterName = Settings.Instance.IntersectionsGroupParameter;
                if (!string.IsNullOrEmpty(parameterName))
                {
                    var parameter = Wall.LookupParameter(parameterName);
                    if (parameter is not null)
                    {
                        // Unlike ParameterForGrouping, integers are turned into their raw number
                        // text here; for example, 3 becomes "3" whatever the parameter's display
                        // format is.
                        return parameter.StorageType switch
                        {
                            StorageType.Double => parameter.AsValueString(),
                            StorageType.Integer => parameter.AsInteger().ToString(),
                            StorageType.String => parameter.AsString(),
                            StorageType.ElementId => MPItem.UiApplication.ActiveUIDocument.Document
                                .GetElement(parameter.AsElementId())?.Name,
                            _ => string.Empty,
                        };
                    }
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Walls that are not processed are drawn half transparent.
        /// </summary>
        public double Opacity => IsProcessed ? 1 : 0.5;

        /// <summary>
        /// Lines for <see cref="AdvancedWall" /> vertical rebars distribution
        /// </summary>
        public List<Line> VerticalRebarsLocationLines
        {
            get
            {
                // Binding is kept in mm in the data and converted to feet, Revit's internal unit.
                double binding = ReinforcementData.VerticalBinding.MmToFt();
                var startPoint = LocationLine.GetEndPoint(0);
                var endPoint = LocationLine.GetEndPoint(1);

                // Pushes both ends 1000 ft outward along the wall, so the two lines run past the
                // wall ends and callers can trim them to the actual geometry.
                var directionBindingPoints = (endPoint - startPoint).Normalize();
                startPoint -= directionBindingPoints * 1000;
                endPoint += directionBindingPoints * 1000;

                // Distance from the wall axis to each vertical bar line. For example, width 300 mm
                // and binding 40 mm give 150 − 40 = 110 mm on each side.
                var offset = Wall.Width / 2 - binding;
                // The first line lies on the Orientation side of the axis and the second on the
                // opposite side.
                var lines = new List<Line>
                {
                    Line.CreateBound(startPoint + Wall.Orientation * offset, endPoint + Wall.Orientation * offset),
                    Line.CreateBound(startPoint - Wall.Orientation * offset, endPoint - Wall.Orientation * offset),
                };
                return lines;
            }
        }

        /// <summary>
        /// Reinforcement data to display
        /// </summary>
        public string DisplayReinforcementData => IsProcessed ? ReinforcementData.GetDisplayData() : string.Empty;

        /// <summary>
        /// Initialize wall
        /// </summary>
        public void InitializationAdvancedWall()
        {
            Stopwatch stw = Stopwatch.StartNew();

            // Creates the geometry object that LocationLine, HeightsInMm, the opening search and
            // the upper-element search depend on.
            Geometry = new AdvancedWallGeometry(this);
            Geometry.GetDifferenceFaces();
        }

        /// <summary>
        /// Determine wall belongings to wall intersections
        /// </summary>
        public void DetermineWhetherWallBelongsToIntersections()
        {
            // Both ends are looked up in the view model's intersections; null means no
            // intersection claims that end.
            AdvancedEnd0Intersection = GetWallsIntersectionAtWallEnd(0);
            AdvancedEnd1Intersection = GetWallsIntersectionAtWallEnd(1);
            // Cleared before refilling so that repeated calls do not add the same cross
            // intersections twice.
            CrossIntersectionsWithThisWall.Clear();
            CrossIntersectionsWithThisWall.AddRange(GetCrossIntersectionsWithThisWall());
        }

        public double GetFullHeightOfWall()
        {
            if (double.IsNaN(_fullHeightOfWall))
            {
                List<double> zMinMaxValues = new List<double>();
                // Collects the Z of every tessellated edge point on every face of the wall solid;
                // the height is the top Z minus the bottom Z. For example, Z values from 0 to 9.84
                // ft give 9.84 ft.
                foreach (Face face in Geometry.WallSolid.Faces.OfType<Face>())
                {
                    foreach (EdgeArray edgeArray in face.EdgeLoops.OfType<EdgeArray>())
                    {
                        foreach (Edge edge in edgeArray.OfType<Edge>())
                        {
                            foreach (XYZ faceEdgePoint in edge.AsCurve().Tessellate())
                            {
                                zMinMaxValues.Add(faceEdgePoint.Z);
                            }
                        }
                    }
                }

                _fullHeightOfWall = Math.Abs(zMinMaxValues.Max() - zMinMaxValues.Min());
            }

            return _fullHeightOfWall;
        }

        private Line GetWallLocationLine()
        {
            // Sorts Geometry.BottomFaces in place by origin Z, so the lowest bottom face comes
            // first; this also changes the list's order for other readers of Geometry.
            Geometry.BottomFaces.Sort(
                (f1, f2) =>
                    f1.Origin.Z.CompareTo(f2.Origin.Z));
            var fcLevel =
                Geometry.BottomFaces.First();
            // Projects both ends of the wall's location curve onto the plane of the lowest bottom
            // face, so the location line sits at the base of the wall.
            var locationLevelPlane = Plane.CreateByNormalAndOrigin(fcLevel.FaceNormal, fcLevel.Origin);
            var curveBase =  (Line)((LocationCurve)Wall.Location).Curve;
            return Line.CreateBound(
                locationLevelPlane.ProjectOnto(curveBase.GetEndPoint(0)),
                locationLevelPlane.ProjectOnto(curveBase.GetEndPoint(1)));
        }

        private List<AdvancedOpening> GetWallOpenings()
        {
            Stopwatch stw = Stopwatch.StartNew();

            // Elements are resolved in the active UI document, not through Wall.Document.
            Document doc = MPItem.UiApplication.ActiveUIDocument.Document;
            List<AdvancedOpening> res = new List<AdvancedOpening>();

            var wallOpenings = new List<AdvancedOpeningGeometry>();

            // Revit's FindInserts arguments here ask for rectangular openings only, with no
            // shadows, embedded walls or shared embedded inserts.
            foreach (ElementId ei in Wall.FindInserts(true, false, false, false))
            {
                var el = doc.GetElement(ei);
                // Both family-instance inserts and Opening elements are wrapped as opening
                // geometry; any whose IsValid is false are dropped.
                if (el is FamilyInstance instance)
                {
                    var wallOpeningGeometry = new AdvancedOpeningGeometry(instance, this);
                    if (wallOpeningGeometry.IsValid)
                        wallOpenings.Add(wallOpeningGeometry);
                }
                else if (el is Autodesk.Revit.DB.Opening opening)
                {
                    var wallOpeningGeometry = new AdvancedOpeningGeometry(opening, this);
                    if (wallOpeningGeometry.IsValid)
                        wallOpenings.Add(wallOpeningGeometry);
                }
            }

            // Holes in the wall geometry are added as openings unless an already found opening has
            // its centre within 0.01 ft (about 3 mm) of the hole's centre, which would make it the
            // same opening.
            foreach (CurveLoop innerLoop in Geometry.GetInnerLoops())
            {
                var wallOpeningGeometry = new AdvancedOpeningGeometry(innerLoop, this);
                if (!wallOpeningGeometry.IsValid)
                {
                    continue;
                }

                if (wallOpenings.Any(o => o.GeometricCenter.DistanceTo(wallOpeningGeometry.GeometricCenter) <= 0.01))
                {
                    continue;
                }

                wallOpenings.Add(wallOpeningGeometry);
            }

            // Groups small openings that lie near each other. An opening takes part only if its
            // height or its length is at most 300 mm; for example, 200 × 1000 mm can be grouped
            // but 400 × 400 mm cannot.
            var groupedByPositionOpenings = new List<List<AdvancedOpeningGeometry>>();

            // open grouping
            for (int i = 0; i < wallOpenings.Count; i++)
            {
                // A null entry marks an opening that has already been moved into a group.
                if (wallOpenings[i] == null)
                    continue;

                if (wallOpenings[i].Height.FtToMm() > 300 &&
                    wallOpenings[i].Length.FtToMm() > 300)
                    continue;

                for (int j = 0; j < wallOpenings.Count; j++)
                {
                    if (i == j)
                        continue;

                    if (wallOpenings[j] == null)
                        continue;
                    if (wallOpenings[j].Height.FtToMm() > 300 &&
                        wallOpenings[j].Length.FtToMm() > 300)
                        continue;

                    // A group starts from the first pair that passes CanBeGrouped. Both entries
                    // are nulled so that neither is used as a single opening or picked for another
                    // group.
                    if (!wallOpenings[i].CanBeGrouped(wallOpenings[j])) 
                        continue;
                    var list = new List<AdvancedOpeningGeometry> { wallOpenings[i], wallOpenings[j] };
                    wallOpenings[i] = null;
                    wallOpenings[j] = null;

                    var needCheck = true;
                    var tick = 0;

                    // Keeps sweeping the remaining small openings while a pass adds at least one
                    // new member. The tick counter stops the loop after 1000 passes.
                    while (needCheck)
                    {
                        needCheck = false;
                        for (int k = wallOpenings.Count - 1; k >= 0; k--)
                        {
                            if (wallOpenings[k] == null)
                                continue;
                            if (wallOpenings[k].Height.FtToMm() > 300 &&
                                wallOpenings[k].Length.FtToMm() > 300)
                                continue;

                            if (!wallOpenings[k].IsAllowableForGroup(list))
                                continue;
                            list.Add(wallOpenings[k]);
                            wallOpenings[k] = null;
                            needCheck = true;
                        }

                        tick++;
                        if (tick >= 1000)
                            break;
                    }

                    groupedByPositionOpenings.Add(list);
                    // Opening i is now in a group and null, so the inner loop ends and the search
                    // goes on with the next i.
                    break;
                }
            }

            // Removes the null slots backward so RemoveAt does not shift entries that have not
            // been checked yet; what is left are the openings that are not in any group.
            for (int i = wallOpenings.Count - 1; i >= 0; i--)
            {
                if (wallOpenings[i] == null)
                    wallOpenings.RemoveAt(i);
            }

            // Each ungrouped opening becomes its own AdvancedOpening, and each group becomes one
            // combined AdvancedOpening; singles are placed before groups in the result.
            foreach (AdvancedOpeningGeometry item in wallOpenings)
            {
                var wallOpening = new AdvancedOpening(this, item);
                res.Add(wallOpening);
            }

            foreach (List<AdvancedOpeningGeometry> list in groupedByPositionOpenings)
            {
                var wallOpening = new AdvancedOpening(this, list);
                res.Add(wallOpening);
            }

            return res;
        }

        /// <summary>
        /// Worked example with binding 40 mm, vertical bar 12, horizontal bar 10 and passed bar 8.
        /// Inside: the horizontal binding is 51, hrfd is 51 − 5 = 46, and the result is 46 + 4 = 50
        /// mm. Outside: the horizontal binding is 29, hrfd is 29 + 5 = 34, and the result is 34 − 4
        /// = 30 mm (the method returns feet).
        /// </summary>
        public override double GetDetailBindingInFt(RebarBarType rebarBarType)
        {
            var rd = ReinforcementData;
            // Horizontal rebar location diameter
            var hrfd = rd.HorizontalLocation == BackgroundHorizontalRebarsLocation.Outside
                ? GetBackgroundHorizontalRebarsBindingInFt() + rd.HorizontalRebarBarType.ModelDiameterFt / 2
                : GetBackgroundHorizontalRebarsBindingInFt() - rd.HorizontalRebarBarType.ModelDiameterFt / 2;

            return rd.HorizontalLocation == BackgroundHorizontalRebarsLocation.Outside
                ? hrfd - rebarBarType.GetDiameter(ModelDiameterType.Model) / 2
                : hrfd + rebarBarType.GetDiameter(ModelDiameterType.Model) / 2;
        }

        public override int GetIntersectionDetailsEndCover()
        {
            return ReinforcementData.HorizontalEndCover;
        }

        /// <summary>
        /// Deferred iterator, so it reads the intersections and upper lists when it is enumerated.
        /// It yields the solids of the other elements in both end intersections and in the cross
        /// intersections, skipping this wall, then the upper floor and wall solids. Solids of
        /// elements shared by several intersections are yielded once per intersection.
        /// </summary>
        protected override IEnumerable<Solid> GetDependedSolids()
        {
            if (AdvancedEnd0Intersection is not null)
            {
                foreach (var el in AdvancedEnd0Intersection.Elements)
                {
                    if (el == this)
                        continue;
                    yield return el.Solid;
                }
            }

            if (AdvancedEnd1Intersection is not null)
            {
                foreach (var el in AdvancedEnd1Intersection.Elements)
                {
                    if (el == this)
                        continue;
                    yield return el.Solid;
                }
            }

            foreach (var advancedIntersection in CrossIntersectionsWithThisWall)
            {
                foreach (var el in advancedIntersection.Elements)
                {
                    if (el == this)
                        continue;
                    yield return el.Solid;
                }
            }

            foreach (var advancedFloor in UpperFloors)
            {
                yield return advancedFloor.Solid;
            }

            foreach (var simpleAdvancedWall in UpperWalls)
            {
                yield return simpleAdvancedWall.WallSolid;
            }
        }

        /// <inheritdoc />
        public override void ClearAnalysisCache()
        {
            // Resets every lazily computed cache so that the next read recomputes it. Geometry,
            // UpperFloors, UpperWalls and UpperElementsWereSearched are left as they are, so the
            // upper-element search results remain.
            ClearBackgroundHelpLines();
            _openings = null;
            _joinedColumns = null;
            _locationLine = null;
            _fullHeightOfWall = double.NaN;
            _heightsInMm = null;
            _locationPlane = null;
            _unionSolid = null;
        }

        /// <summary> Find upper surfaces </summary>
        public void FindUpperElements()
        {
            // Depends elements was be found
            if (UpperElementsWereSearched)
                return;

            // The flag is set before searching, so later calls return at once; the upper lists are
            // never cleared here.
            UpperElementsWereSearched = true;

            // Revit's FindInserts arguments here ask for embedded walls only; these are excluded
            // from the upper walls below.
            var hostInsertsIds = Wall.FindInserts(false, false, true, false);
            var curSld = Geometry.WallSolid;
            // Unions the wall solid with five copies raised in 200 mm steps, so the search body
            // reaches 1000 mm above the wall. For example, a wall top at 3000 mm gives a search
            // body up to 4000 mm.
            for (int i = 1; i <= 5; i++)
            {
                var t = Transform.CreateTranslation(XYZ.BasisZ * (200 * i).MmToFt());
                var sld = SolidUtils.CreateTransformed(Geometry.WallSolid, t);
                curSld = BooleanOperationsUtils.ExecuteBooleanOperation(curSld, sld, BooleanOperationsType.Union);
            }

            var doc = MPItem.UiApplication.ActiveUIDocument.Document;
            // Collects floors and walls in the host document whose geometry meets the raised
            // search body.
            var intersectsFilter = new ElementIntersectsSolidFilter(curSld);
            var upperCategoriesFilter = new ElementMulticategoryFilter(
                new List<BuiltInCategory>
                {
                    BuiltInCategory.OST_Floors,
                    BuiltInCategory.OST_Walls,
                });
            var upperElements = new FilteredElementCollector(doc)
                .WherePasses(upperCategoriesFilter)
                .WherePasses(intersectsFilter)
                .ToElements();
            foreach (Element element in upperElements)
            {
                if (element is Floor upperFloor)
                {
                    var att = upperFloor.get_Parameter(BuiltInParameter.FLOOR_ATTR_THICKNESS_PARAM);
                    // Floors with no thickness parameter, or thinner than 100 mm, are not treated
                    // as upper floors.
                    if (att is null || att.AsDouble().FtToMm() < 100)
                    {
                        // do not add
                        continue;
                    }

                    UpperFloors.Add(new AdvancedFloor(upperFloor));
                }
                else if (element is Wall upperWall)
                {
                    // Skips embedded walls, curtain walls (those with a CurtainGrid) and this wall
                    // itself.
                    if (hostInsertsIds.Contains(upperWall.Id) || upperWall.CurtainGrid is not null || upperWall.Id == Wall.Id)
                        continue;

                    UpperWalls.Add(new SimpleAdvancedWall(upperWall));
                }
            }

            // Linked models are searched too, but only for floors; walls in links are not
            // collected.
            var revitLinks = new FilteredElementCollector(doc)
                .WhereElementIsNotElementType()
                .OfClass(typeof(RevitLinkInstance))
                .OfType<RevitLinkInstance>();

            foreach (RevitLinkInstance revitLinkInstance in revitLinks)
            {
                var linkDoc = revitLinkInstance.GetLinkDocument();
                // A link whose document is not loaded returns null and is skipped.
                if (linkDoc == null)
                    continue;

                // The search body is moved into the link's own coordinates with the inverse of the
                // link's total transform, so the filter compares shapes in the same space.
                intersectsFilter = new ElementIntersectsSolidFilter(
                    SolidUtils.CreateTransformed(curSld, revitLinkInstance.GetTotalTransform().Inverse));

                var upperElementsInRevitLink = new FilteredElementCollector(linkDoc)
                    .WhereElementIsNotElementType()
                    .OfClass(typeof(Floor))
                    .WherePasses(intersectsFilter)
                    .OfType<Floor>();

                foreach (Floor upperFloor in upperElementsInRevitLink)
                {
                    var att = upperFloor.get_Parameter(BuiltInParameter.FLOOR_ATTR_THICKNESS_PARAM);
                    if (att is null || att.AsDouble().FtToMm() < 100)
                    {
                        // do not add
                        continue;
                    }

                    // The link instance is kept with the floor it came from.
                    UpperFloors.Add(new AdvancedFloor(upperFloor, revitLinkInstance));
                }
            }
        }

        /// <summary>
        /// Returns the upper floor with the smallest non-NaN value from
        /// GetBottomElevationAboveLine; NaN means the floor is not above the line. For example,
        /// values 3.2, NaN and 2.9 select the 2.9 floor. Returns null if the line is null or no
        /// floor qualifies.
        /// </summary>
        public AdvancedFloor GetAboveFloor(Line line)
        {
            if (line is null)
                return null;
            AdvancedFloor floor = null;
            double distance = double.NaN;
            foreach (var advancedFloor in UpperFloors)
            {
                var d = advancedFloor.GetBottomElevationAboveLine(line);
                if (double.IsNaN(d))
                    continue;
                if (floor is null || d < distance)
                {
                    floor = advancedFloor;
                    distance = d;
                }
            }

            return floor;
        }

        /// <summary>
        /// Returns the first upper wall, in list order, for which IsAboveLine is true; this is not
        /// necessarily the closest one.
        /// </summary>
        public SimpleAdvancedWall GetAboveWall(Line line)
        {
            if (line is not null)
            {
                foreach (var upperWall in UpperWalls)
                {
                    if (upperWall.IsAboveLine(line))
                        return upperWall;
                }
            }
            
            return null;
        }

        /// <summary>
        /// With elongate set, the line is extended 1000 ft at both ends, so a line that starts or
        /// ends outside the solid still finds the part inside. Only the first inside segment is
        /// returned, and null is returned when the line misses the solid.
        /// </summary>
        public Line GetFirstInnerIntersectSegment(Line line, bool elongate)
        {
            var ln = Line.CreateBound(
                line.GetEndPoint(0) - line.Direction * 1000,
                line.GetEndPoint(1) + line.Direction * 1000);
            var segParameters = new SolidCurveIntersectionOptions { ResultType = SolidCurveIntersectionMode.CurveSegmentsInside };
            var sc = Geometry.WallSolid.IntersectWithCurve(elongate ? ln : line, segParameters);
            if (sc.SegmentCount > 0)
                return (Line)sc.GetCurveSegment(0);
            return null;
        }

        /// <summary>
        /// Iterator over elements geometry-joined to the wall, keeping family instances in the
        /// structural column or architectural column category.
        /// </summary>
        private IEnumerable<FamilyInstance> GetJoinedColumns()
        {
            var doc = Wall.Document;
            foreach (var joinedElementId
                    in JoinGeometryUtils.GetJoinedElements(doc, Wall))
            {
                var el = doc.GetElement(joinedElementId);
                if (el is FamilyInstance fi && el.Category is not null &&
                    (fi.Category.Is(BuiltInCategory.OST_StructuralColumns) ||
                     fi.Category.Is(BuiltInCategory.OST_Columns)))
                    yield return fi;
            }
        }

        public IReadOnlyList<VerticalLinePair> LinesOfBackgroundVerticalRebars
        {
            get
            {
                // The empty list is created before the service calls, because AddLinePairs and
                // TryAddVerticalLinePair write into this field and need it to be non-null. Build
                // order: base pairs, then optional end extras, then optional near-intersection
                // extras, then post-processing.
                if (_linesOfBackgroundVerticalRebars == null)
                {
                    _linesOfBackgroundVerticalRebars = new List<VerticalLinePair>();
                    ReinforcementCalculationService.CalculateBackgroundVerticalHelpLinePairs(this);
                    if (ReinforcementData.EndVerticalAdditionalBarsCreate)
                        ReinforcementCalculationService.GenerateBackgroundEndsAdditionalVerticalHelpLinePairs(this);
                    if (ReinforcementData.NearIntersectionsAdditionalBarsCreate)
                        ReinforcementCalculationService.GenerateBackgroundNearIntersectionsAdditionalVerticalHelpLinePairs(this);
                    LinePairsPostProcess();
                }
                return _linesOfBackgroundVerticalRebars;
            }
        }

        /// <summary>
        /// Built by the calculation service on first read and cached until
        /// ClearBackgroundHelpLines.
        /// </summary>
        public IReadOnlyList<Line> LinesOfBackgroundHorizontalRebars =>
            _linesOfBackgroundHorizontalRebars ?? (_linesOfBackgroundHorizontalRebars =
                ReinforcementCalculationService.CalculateBackgroundHorizontalHelpLines(this));

        public List<XYZ> PointsOfHorizontalRebarsForWall0End { get; set; }
        public List<XYZ> PointsOfHorizontalRebarsForWall1End { get; set; }

        /// <summary>
        /// The offset for horizontal rebar model
        /// </summary>
        public double GetBackgroundHorizontalRebarOffset() =>
            Wall.Width / 2 - GetBackgroundHorizontalRebarsBindingInFt();

        /// <summary>
        /// Calculation background horizontal rebar bindings in feet
        /// </summary>
        public double GetBackgroundHorizontalRebarsBindingInFt()
        {
            // Inside placement puts the horizontal bar axis deeper than the vertical bar axis, and
            // Outside places it nearer the face. For example, binding 40, vertical 12 and
            // horizontal 10 give 40 + 6 + 5 = 51 mm Inside and 40 − 6 − 5 = 29 mm Outside.
            double binding = ReinforcementData.VerticalBinding.MmToFt();
            double diff = binding +
                          (ReinforcementData.VerticalRebarBarType.ModelDiameterFt / 2) +
                          (ReinforcementData.HorizontalRebarBarType.ModelDiameterFt / 2);
            if (ReinforcementData.HorizontalLocation == BackgroundHorizontalRebarsLocation.Outside)
            {
                diff = binding -
                       (ReinforcementData.VerticalRebarBarType.ModelDiameterFt / 2) -
                       (ReinforcementData.HorizontalRebarBarType.ModelDiameterFt / 2);
            }

            return diff;
        }

        /// <summary>
        /// Vertical distance from <see cref="LocationLine"/> to Intersection locationLine
        /// </summary>
        public double GetVerticalDisplacementForDetails()
        {
            // Half the horizontal bar plus half the U-shaped bar; a full stirrup diameter is added
            // only when stirrups are rotated and the horizontal bars are Inside. For example, 10,
            // 12 and a stirrup of 8 give 5 + 6 = 11 mm, or 19 mm with the stirrup.
            var wrd = ReinforcementData;
            double result = wrd.HorizontalRebarBarType.ModelDiameterFt / 2 +
                          wrd.UshapedVerticalRebarBarType.ModelDiameterFt / 2;

            if (wrd.StirrupRotate && 
                wrd.HorizontalLocation == BackgroundHorizontalRebarsLocation.Inside)
                result += wrd.StirrupRebarBarType.ModelDiameterFt;
            return result;
        }

        /// <summary>
        /// Both caches are nulled, so the next read of either property rebuilds it from the current
        /// reinforcement data.
        /// </summary>
        public void ClearBackgroundHelpLines()
        {
            _linesOfBackgroundHorizontalRebars = null;
            _linesOfBackgroundVerticalRebars = null;
        }

        /// <summary>
        /// Appends without checking for duplicates. It throws if called while
        /// _linesOfBackgroundVerticalRebars is null, that is, outside or before the vertical line
        /// build.
        /// </summary>
        public void AddLinePairs(List<VerticalLinePair> linePairs) =>
            _linesOfBackgroundVerticalRebars.AddRange(linePairs);

        /// <summary>
        /// Delegates to the list's TryAddVerticalLinePair, which decides whether the pair is added
        /// and returns it through the out parameter.
        /// </summary>
        public bool TryAddVerticalLinePair(
            XYZ pt,
            Line firstLine,
            Line secondLine,
            VerticalLinePairType linePairType,
            double modelRebarDiameter,
            out VerticalLinePair verticalLinePair) =>
            _linesOfBackgroundVerticalRebars.TryAddVerticalLinePair(
                pt,
                firstLine,
                secondLine,
                linePairType,
                modelRebarDiameter,
                out verticalLinePair);

        /// <summary>
        /// Each cleanup step works in place on the output of the previous one: cut by the wall
        /// solid, drop matching pairs, merge, cut by wall faces, drop short lines, then drop empty
        /// pairs.
        /// </summary>
        private void LinePairsPostProcess()
        {
            // Remove vertical lines in wall solid
            _linesOfBackgroundVerticalRebars.CutVerticalRebarsHelpLinesByWallSolid(this);

            // Remove coincidence lines
            _linesOfBackgroundVerticalRebars.RemoveMatchPairs();

            _linesOfBackgroundVerticalRebars.MergeVerticalLinePairs();

            _linesOfBackgroundVerticalRebars.CutVerticalRebarsHelpLinesByWallFaces(this);

            // Remove lines that too small
            ReinforcementUtils.RemoveHelpLinesThatTooSmall(_linesOfBackgroundVerticalRebars);

            // Remove empty line pairs
            for (int i = _linesOfBackgroundVerticalRebars.Count - 1; i >= 0; i--)
            {
                // Iterates backward so that RemoveAt does not skip the pair that moves into the
                // removed slot.
                if (!_linesOfBackgroundVerticalRebars[i].HasAnyLine)
                    _linesOfBackgroundVerticalRebars.RemoveAt(i);
            }
        }

        /// <summary>
        /// Get <see cref="WallsIntersection"/> at current wall end if exist
        /// </summary>
        /// <param name="endIndex"> 0-Start, 1-End </param>
        private WallsIntersection GetWallsIntersectionAtWallEnd(int endIndex)
        {
            // Reading Value forces the view model's lazy intersection list to be built; the first
            // intersection whose polygon contains this end wins.
            foreach (var intersection in _mainViewModel.WallsIntersections.Value)
            {
                if (intersection.IsElementEndBelongsToIntersectionPolygon(this, endIndex))
                    return intersection;
            }

            return null;
        }

        private List<WallsIntersection> GetCrossIntersectionsWithThisWall()
        {
            var res = new List<WallsIntersection>();
            // Keeps the intersections that contain this wall and then removes those touching
            // either end, so only intersections along the wall's length remain.
            foreach (var intersection in _mainViewModel.WallsIntersections.Value)
            {
                if (intersection.HasElement(Id))
                    res.Add(intersection);
            }

            for (int i = res.Count - 1; i >= 0; i--)
            {
                if (res[i].IsElementEndBelongsToIntersectionPolygon(this, 0) ||
                    res[i].IsElementEndBelongsToIntersectionPolygon(this, 1))
                    res.RemoveAt(i);
            }

            return res;
        }

        /// <summary>
        /// Any change on the reinforcement data raises a change for DisplayReinforcementData, so
        /// bound views refresh the summary text.
        /// </summary>
        private void ReinforcementData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(nameof(DisplayReinforcementData));
        }
    }
}
