/*
 * Converts Revit floors into toposolids and toposolids into floors, carrying over the level, the
 * height offset and the surface relief. Execute fills the shared fields (document, tolerance,
 * default floor type, toposolid type, delete flag) before ConvertElements runs, and every helper
 * reads them, so Execute must run first. It takes floors and toposolids from the current selection
 * or asks the user to pick them. ConvertElements then handles every floor and then every toposolid
 * inside one transaction. Relief comes either from slab shape vertices or from the upward faces of
 * the element's solid geometry, which BuildCurveLoop also turns into new outlines.
 */
namespace mprToposolidFloorConverter
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.Exceptions;
    using Autodesk.Revit.UI;
    using Autodesk.Revit.UI.Selection;
    using RenbeRia.Utils;
    using ModPlusAPI;
    using ModPlusAPI.Enums;
    using ModPlusAPI.Services;
    using ModPlusAPI.Windows;

    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class Command : IExternalCommand
    {
        /// <summary>
        /// Taken from the Revit application and used as the distance limit for joining curve
        /// endpoints, for discarding short edges and for matching shape vertices to break line
        /// points.
        /// </summary>
        public double ShortCurveTolerance;
        private Document _doc;
        private ElementId _floorType;
        /// <summary>
        /// The first toposolid type found in the document; every created toposolid uses it.
        /// </summary>
        private Element _toposolidType;
        /// <summary>
        /// The user's answer, applied to all handled elements: when true, successfully converted
        /// sources are deleted.
        /// </summary>
        private bool _deleteSource;

        /// <inheritdoc />
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                Statistic.SendCommandStarting(ModPlusConnector.Instance);
                ShortCurveTolerance = commandData.Application.Application.ShortCurveTolerance;
                _doc = commandData.Application.ActiveUIDocument.Document;
                _floorType = _doc.GetDefaultElementTypeId(ElementTypeGroup.FloorType);
                // First throws when the document has no toposolid type; the outer catch then shows
                // the exception and returns Failed.
                _toposolidType = new FilteredElementCollector(_doc)
                    .OfCategory(BuiltInCategory.OST_Toposolid)
                    .WhereElementIsElementType()
                    .First();
                Selection selection = commandData.Application.ActiveUIDocument.Selection;
                // Other categories in the selection are ignored by the OfType filters below.
                List<Element> elems = selection.GetElementIds().Select(_doc.GetElement).ToList();
                List<Floor> floors = elems.OfType<Floor>().ToList();
                List<Toposolid> toposolids = elems.OfType<Toposolid>().ToList();
                // The user is prompted to pick only when the preselection contains neither floors
                // nor toposolids.
                if (floors.Count == 0 && toposolids.Count == 0)
                {
                    try
                    {
                        // Pressing Escape during picking raises OperationCanceledException, which
                        // ends the command as Cancelled before anything is changed.
                        var pickedElements = selection.PickObjects(ObjectType.Element, new FloorAndToposolidSelectionFilter(), Language.GetItem("h1")).Select(_doc.GetElement).ToList();
                        floors = pickedElements.OfType<Floor>().ToList();
                        toposolids = pickedElements.OfType<Toposolid>().ToList();
                    }
                    catch (Autodesk.Revit.Exceptions.OperationCanceledException)
                    {
                        return Result.Cancelled;
                    }
                }

                // Asked once, before any conversion starts.
                _deleteSource = AskUser();

                // The boolean from SafeExecute.Execute is mapped to Succeeded or Failed.
                return SafeExecute.Execute(() => ConvertElements(floors, toposolids))
                    ? Result.Succeeded
                    : Result.Failed;
            }
            catch (Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
                return Result.Failed;
            }
        }

        private static bool AskUser() => MessageBox.ShowYesNo(Language.GetItem("h2"));

        /// <summary>
        /// All creations and deletions share one transaction; per-element problems are collected in
        /// resultService and shown after the transaction is closed.
        /// </summary>
        private void ConvertElements(List<Floor> floors, List<Toposolid> toposolids)
        {
            const BuiltInParameter specify = BuiltInParameter.SPECIFY_SLOPE_OR_ELEVATION;
            const BuiltInParameter floorHeightOffset = BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM;
            const BuiltInParameter toposolidHeightOffset = BuiltInParameter.TOPOSOLID_HEIGHTABOVELEVEL_PARAM;
            var resultService = new ResultService();
            // Only ids added here are deleted when _deleteSource is set, so elements that failed
            // to convert stay in the model.
            var successfullyHandledElements = new List<ElementId>();
            using (var t = new Transaction(_doc, Language.GetPluginLocalName(ModPlusConnector.Instance.Name) ?? string.Empty))
            {
                t.Start();

                void CreateToposolid(Floor floor)
                {
                    if (!(_doc.GetElement(floor.SketchId) is Sketch sketch))
                        return;

                    // Each CurveArray of the sketch profile becomes one CurveLoop, so the outer
                    // boundary and any openings are carried over.
                    var profileCurveLoops =
                        sketch.Profile.OfType<CurveArray>()
                            .Select(ca => CurveLoop.Create(ca.OfType<Curve>().ToList()))
                            .ToList();

                    // A sketch model line that has the slope/elevation parameter is the slope
                    // arrow; its presence decides where the relief points come from.
                    var modelLine = sketch.GetAllElements()
                        .Select(_doc.GetElement)
                        .OfType<ModelLine>()
                        .FirstOrDefault(c => c.get_Parameter(specify) != null);
                    bool withModelLine = modelLine != null;

                    // A floor with a slope arrow yields points from its top geometry; otherwise
                    // its slab shape vertices are used.
                    var reliefPoints = GetFloorReliefPoints(floor, withModelLine);
                    // The toposolid would be rejected if any relief point sits too far below the
                    // floor top for the type's thickness; the floor is reported and left
                    // unchanged.
                    if (!IsEnoughToposolidTypeThickness(floor, floorHeightOffset, _toposolidType.Id, reliefPoints))
                    {
                        resultService.Add(
                            string.Format(Language.GetItem("h5"), _toposolidType.Name),
                            floor.Id.ToString(),
                            ResultItemType.Error);
                        return;
                    }

                    Toposolid elem = null;
                    try
                    {
                        // A Revit ArgumentException, for example for profile loops Revit rejects,
                        // is reported and leaves elem null.
                        elem = Toposolid.Create(_doc, profileCurveLoops, _toposolidType.Id, floor.LevelId);
                    }
                    catch (Autodesk.Revit.Exceptions.ArgumentException)
                    {
                        resultService.Add(Language.GetItem("h3"), floor.Id.ToString(), ResultItemType.Error);
                    }

                    if (elem == null)
                        return;

                    // Copies the offset from the level so the new toposolid top starts at the same
                    // height as the floor.
                    elem.get_Parameter(toposolidHeightOffset).Set(floor.get_Parameter(floorHeightOffset).AsDouble());

                    var toposolidSlabShapeEditor = elem.GetSlabShapeEditor();
                    // Drawing the collected points reproduces the floor relief on the toposolid.
                    ApplyPoints(toposolidSlabShapeEditor, reliefPoints);

                    successfullyHandledElements.Add(floor.Id);
                }

                // All floors are converted before any toposolid, and toposolids created here are
                // not in the toposolids list.
                floors.ForEach(CreateToposolid);

                void CreateFloor(Toposolid toposolid)
                {
                    // Из топоповерхности строим ровную поверхность, если есть OST_GenericLines "Указание уклона/отметки"
                    if (!(_doc.GetElement(toposolid.SketchId) is Sketch sketch))
                        return;

                    var profileCurveLoops =
                        sketch.Profile.OfType<CurveArray>()
                            .Select(ca => CurveLoop.Create(ca.OfType<Curve>().ToList()))
                            .ToList();

                    Floor floor = null;

                    // A hosted toposolid takes its level from the host element, and this flag also
                    // selects the geometry-based rebuild below.
                    bool withHost = toposolid.HostTopoId != ElementId.InvalidElementId;
                    var floorLevelId = withHost ? _doc.GetElement(toposolid.HostTopoId).LevelId : toposolid.LevelId;

                    var modelLine = sketch.GetAllElements()
                        .Select(_doc.GetElement)
                        .OfType<ModelLine>()
                        .FirstOrDefault(c => c.get_Parameter(specify) != null);

                    // если есть "Указание уклона/отметки", то создание "плоского" перекрытия
                    if (modelLine != null)
                    {
                        try
                        {
                            // Uses the overload with a slope arrow: false means not structural,
                            // the arrow's line and its ROOF_SLOPE value define the slope.
                            floor = Floor.Create(
                                _doc,
                                profileCurveLoops,
                                _floorType,
                                floorLevelId,
                                false,
                                (Line)modelLine.GeometryCurve,
                                modelLine.get_Parameter(BuiltInParameter.ROOF_SLOPE).AsDouble());
                        }
                        catch (Autodesk.Revit.Exceptions.ArgumentException)
                        {
                            resultService.Add(Language.GetItem("h4"), toposolid.Id.ToString(), ResultItemType.Error);
                        }

                        if (floor == null)
                            return;

                        floor.get_Parameter(floorHeightOffset).Set(toposolid.get_Parameter(toposolidHeightOffset).AsDouble());

                        // The created floor gets its own slope line in its sketch; its mode and
                        // heights are copied from the source line.
                        var floorSketch = (Sketch)_doc.GetElement(floor.SketchId);
                        var floorModelLine = floorSketch.GetAllElements()
                            .Select(_doc.GetElement)
                            .OfType<ModelLine>()
                            .FirstOrDefault(c => c.get_Parameter(specify) != null);

                        if (floorModelLine != null)
                        {
                            // Set specify slope or elevation
                            floorModelLine.get_Parameter(specify).Set(modelLine.get_Parameter(specify).AsInteger());

                            floorModelLine.get_Parameter(BuiltInParameter.SLOPE_START_HEIGHT).Set(
                                modelLine.get_Parameter(BuiltInParameter.SLOPE_START_HEIGHT).AsDouble());

                            var sfloorModelLineE2p = floorModelLine.get_Parameter(BuiltInParameter.SLOPE_END_HEIGHT);
                            // The end height is written only when the parameter is editable on the
                            // new line; otherwise the existing value is kept.
                            if (!sfloorModelLineE2p.IsReadOnly)
                                sfloorModelLineE2p.Set(modelLine.get_Parameter(BuiltInParameter.SLOPE_END_HEIGHT).AsDouble());
                        }
                    }
                    else
                    {
                        if (withHost)
                        {
                            // Hosted toposolids are rebuilt from their top faces instead of their
                            // sketch profile.
                            if (!BuildFloorFromSolidGeometry(toposolid, floorLevelId, _floorType))
                            {
                                resultService.Add(Language.GetItem("h4"), toposolid.Id.ToString(), ResultItemType.Error);
                                return;
                            }
                        }
                        else
                        {
                            try
                            {
                                floor = Floor.Create(_doc, profileCurveLoops, _floorType, floorLevelId);
                            }
                            catch (Autodesk.Revit.Exceptions.ArgumentException)
                            {
                                resultService.Add(Language.GetItem("h4"), toposolid.Id.ToString(), ResultItemType.Error);
                            }

                            if (floor == null)
                                return;

                            floor.get_Parameter(floorHeightOffset).Set(
                                toposolid.get_Parameter(toposolidHeightOffset).AsDouble());

                            // The toposolid's shape vertices are copied as points onto the new
                            // flat floor.
                            var toposolidSlabShapeEditor = toposolid.GetSlabShapeEditor();
                            var reliefPoints = toposolidSlabShapeEditor.SlabShapeVertices
                                .OfType<SlabShapeVertex>()
                                .Select(ssv => ssv.Position)
                                .ToList();

                            var floorSlabShapeEditor = floor.GetSlabShapeEditor();

                            ApplyPoints(floorSlabShapeEditor, reliefPoints);
                        }
                    }

                    // Toposolids handled through BuildFloorFromSolidGeometry are marked as
                    // converted only when it created at least one floor.
                    successfullyHandledElements.Add(toposolid.Id);
                }

                toposolids.ForEach(CreateFloor);

                // Deletion happens after both loops, inside the same transaction, so a commit
                // applies creation and deletion together.
                if (_deleteSource)
                {
                    _doc.Delete(successfullyHandledElements);
                }

                t.Commit();
            }

            resultService.Show(RenbeRia.ModPlus.GetRevitWindowHandle());
        }

        /// <summary>
        /// Floor top elevation is level elevation plus height offset, and every relief point must
        /// lie less than the type thickness below it. Example: level 10 ft, offset 0, thickness 3
        /// ft; a point at Z 8 gives 2 &lt; 3 and passes, a point at Z 6 gives 4 and fails. An empty
        /// point list passes.
        /// </summary>
        private bool IsEnoughToposolidTypeThickness(Floor floor, BuiltInParameter floorHeightOffset, ElementId toposolidType, List<XYZ> reliefPoints)
        {
            double floorElevation = ((Level)_doc.GetElement(floor.LevelId)).Elevation + floor.get_Parameter(floorHeightOffset).AsDouble();

            double toposolidTypeThickness = _doc.GetElement(toposolidType).get_Parameter(BuiltInParameter.TOPOSOLID_THICKNESS_PARAM).AsDouble();

            return reliefPoints.All(point => floorElevation - point.Z < toposolidTypeThickness);
        }

        /// <summary>
        /// Returns plan points with heights that describe the floor top, either from its top
        /// geometry or from its slab shape vertices.
        /// </summary>
        private List<XYZ> GetFloorReliefPoints(Floor floor, bool isWithSlopeLine)
        {
            if (isWithSlopeLine)
            {
                var reliefPoints = new List<XYZ>();
                // Only solids with volume are kept; the identity transform yields geometry in
                // model coordinates.
                var floorSolids = floor.get_Geometry(new Options()).GetTransformed(Transform.Identity)
                    .OfType<Solid>()
                    .Where(s => s.HasVolume())
                    .ToList();
                floorSolids.ForEach(solid =>
                {
                    // Only faces whose normal points upward contribute, so sides and the bottom
                    // are ignored.
                    var faces = solid.Faces.OfType<Face>().Where(LooksUp).ToList();
                    var allEdges = faces.SelectMany(f => f.EdgeLoops.OfType<EdgeArray>().SelectMany(ea => ea.OfType<Edge>())).ToList();
                    // Edges grouped as equal that occur more than once are dropped, and so are
                    // edges not longer than ShortCurveTolerance.
                    var edges = allEdges
                        .GroupBy(e => e)
                        .Where(g => g.Count() == 1)
                        .SelectMany(g => g)
                        .Where(e => e.ApproximateLength > ShortCurveTolerance)
                        .ToList();
                    // Tessellated points are de-duplicated by X and Y rounded to three decimals,
                    // so of points sharing a plan position only the first is kept.
                    reliefPoints.AddRange(edges
                        .SelectMany(e => e.Tessellate())
                        .DistinctBy(p => (Math.Round(p.X, 3), Math.Round(p.Y, 3))));
                });

                return reliefPoints;
            }

            return floor.GetSlabShapeEditor().SlabShapeVertices
                .OfType<SlabShapeVertex>()
                .Select(ssv => ssv.Position)
                .ToList();
        }

        /// <summary>
        /// Draws each point on the slab shape; an empty list leaves the shape unchanged.
        /// </summary>
        private void ApplyPoints(SlabShapeEditor slabShapeEditor, List<XYZ> reliefPoints)
        {
            if (reliefPoints.Count == 0)
                return;

            foreach (var point in reliefPoints)
            {
                slabShapeEditor.DrawPoint(point);
            }
        }

        /// <summary>
        /// Creates one floor per solid whose upward boundary edges form closed loops, and returns
        /// true when at least one floor was created.
        /// </summary>
        private bool BuildFloorFromSolidGeometry(Toposolid toposolid, ElementId levelId, ElementId floorType)
        {
            var created = false;
            var floorSolids = toposolid.get_Geometry(new Options()).GetTransformed(Transform.Identity)
                .OfType<Solid>()
                .Where(s => s.HasVolume())
                .ToList();
            floorSolids.ForEach(solid =>
            {
                var faces = solid.Faces.OfType<Face>().Where(LooksUp).ToList();
                var allEdges = faces.SelectMany(f => f.EdgeLoops.OfType<EdgeArray>().SelectMany(ea => ea.OfType<Edge>())).ToList();

                // Filter duplicate and < ShortCurveTolerance lines
                var edges = allEdges
                    .GroupBy(e => e)
                    .Where(g => g.Count() == 1)
                    .SelectMany(g => g)
                    .Where(e => e.ApproximateLength > ShortCurveTolerance)
                    .ToList();

                // The edges removed by the filter above, de-duplicated, serve as slope break lines
                // on the new floor.
                var slopeBreakLines = allEdges
                    .Except(edges)
                    .Distinct()
                    .ToList();

                // BuildCurveLoop also returns the tessellated boundary points with their heights,
                // which become the relief.
                var curveLoops = BuildCurveLoop(edges, out var reliefPoints);
                if (curveLoops == null || curveLoops.Count == 0)
                    return;

                var floor = Floor.Create(_doc, curveLoops, floorType, levelId);
                created = true;
                var slabShapeEditor = floor.GetSlabShapeEditor();

                ApplyPoints(slabShapeEditor, reliefPoints);

                // Рисуем линии уклона (если есть)
                foreach (var slopeBreakLine in slopeBreakLines)
                {
                    // A break edge that is not a line ends the lambda, so remaining break lines of
                    // this solid are not drawn.
                    if (!(slopeBreakLine.AsCurve() is Line))
                        return;

                    var points = slopeBreakLine.Tessellate();
                    // A split line is drawn only when exactly two shape vertices lie within
                    // tolerance of the edge's tessellated points.
                    var slabShapeVertices = slabShapeEditor.SlabShapeVertices.OfType<SlabShapeVertex>()
                        .Where(ssv => points.Any(p => p.DistanceTo(ssv.Position) < ShortCurveTolerance))
                        .ToList();

                    if (slabShapeVertices.Count != 2)
                        continue;

                    slabShapeEditor.DrawSplitLine(slabShapeVertices[0], slabShapeVertices[1]);
                }
            });

            return created;
        }

        /// <summary>
        /// Chains edges into closed loops by endpoint proximity. For a square of four lines: the
        /// first line starts the chain, each next line is the one touching the chain end, reversed
        /// when its end touches, and once the last end meets the first start the loop closes and
        /// the chain restarts. Each loop becomes straight segments at Z 0, and the dropped heights
        /// go to reliefPoints.
        /// </summary>
        private List<CurveLoop> BuildCurveLoop(List<Edge> edges, out List<XYZ> reliefPoints)
        {
            var curveLoops = new List<CurveLoop>();
            var prepCurves = new LinkedList<(Curve Curve, XYZ StartPoint, XYZ EndPoint)>(edges
                .Select(e => e.AsCurve())
                .Select(c => (c, c.GetEndPoint(0), c.GetEndPoint(1))));

            var prepCurveLists = new List<(Curve Curve, XYZ StartPoint, XYZ EndPoint)>();

            reliefPoints = new List<XYZ>();

            while (prepCurves.Count > 0)
            {
                if (prepCurveLists.Count == 0)
                {
                    prepCurveLists.Add(prepCurves.First());
                    prepCurves.RemoveFirst();
                }
                else
                {
                    // SingleOrDefault throws when more than one remaining curve touches the
                    // current chain end.
                    var pair = prepCurves.SingleOrDefault(c =>
                        c.StartPoint.DistanceTo(prepCurveLists.Last().EndPoint) < ShortCurveTolerance ||
                        c.EndPoint.DistanceTo(prepCurveLists.Last().EndPoint) < ShortCurveTolerance);
                    // A curve joined at its end point is reversed so the chain keeps one
                    // direction.
                    prepCurveLists.Add(pair.StartPoint.DistanceTo(prepCurveLists.Last().EndPoint) < ShortCurveTolerance
                        ? pair
                        : (pair.Curve.CreateReversed(), pair.EndPoint, pair.StartPoint));

                    prepCurves.Remove(pair);
                }

                if (prepCurveLists.Last().EndPoint.DistanceTo(prepCurveLists.First().StartPoint) < ShortCurveTolerance)
                {
                    var pcx = prepCurveLists.Select(c => c.Curve.Tessellate()).ToList();

                    // Удаляем последние точки в разбивке
                    pcx.ForEach(l => l.RemoveAt(l.Count - 1));

                    var points = pcx.SelectMany(p => p).ToList();
                    reliefPoints.AddRange(points);

                    // Points are flattened to Z 0 and joined in order, the last one back to the
                    // first; four lines of two points each give four points and four closing
                    // lines.
                    var src = points.Select(p => new XYZ(p.X, p.Y, 0)).ToList();
                    IEnumerable<Curve> curves = src.Zip(src.Skip(1).Append(src.First()), Line.CreateBound);

                    curveLoops.Add(CurveLoop.Create(curves.ToList()));

                    prepCurveLists.Clear();
                }
            }

            return curveLoops;
        }

        /// <summary>
        /// Checks the normal at the centre of the face's UV bounding box; a Z component above 0.01
        /// counts as facing up, so vertical and downward faces are excluded.
        /// </summary>
        private bool LooksUp(Face face)
        {
            BoundingBoxUV bb = face.GetBoundingBox();
            UV uv = (bb.Min + bb.Max) / 2;

            return face.ComputeNormal(uv).Z > 0.01;
        }
    }
}
