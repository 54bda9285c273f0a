namespace mprEqualCurtainWalls.Service;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using ArgumentException = System.ArgumentException;
using InvalidOperationException = System.InvalidOperationException;
using Autodesk.Revit.UI.Selection;
using Enum;
using Filter;
using Model;
using RenbeRia;
using RenbeRia.Utils;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Services;
using ModPlusStyle.Controls;

public class CurtainWallComparison : ObservableObject
{
    private CurtainWallAttributes _curtainWallAttributes;
    
    public List<Criterion> Criteria = new List<Criterion>();
    public Dictionary <ElementId, CurtainWallAttributes> CandidateAttributes =
        new Dictionary<ElementId, CurtainWallAttributes>();
    
    public Autodesk.Revit.DB.Document Doc;
    public Autodesk.Revit.DB.Wall CurtainWall;
    public List<FoundCurtainWall> EqualCurtainWalls;
    public ParameterService ParameterService;

    public void FindEqualCurtainWalls(
        ModPlusAPI.Windows.Controls.ButtonWithOptionsArgs args, 
        ElementApplyFilter wallFilter)
    {
        // The source wall is left out of the candidates. It is added back here only when the
        // filter is empty or accepts it, so it is listed first but can still be filtered out.
        var candidates = GetCandidates(args, wallFilter);
        var list = new List<FoundCurtainWall>();
        if (wallFilter.IsEmpty() || wallFilter.IsMatch(CurtainWall))
            list.Add(new FoundCurtainWall(CurtainWall));
        
        // The cache is keyed by candidate id and depends on the current Criteria, so it is rebuilt
        // on every search.
        CandidateAttributes.Clear();
        foreach (var wall in candidates)
        {
            if (AreWallsEqual(wall))
            {
                list.Add(new FoundCurtainWall(wall));
            }
        }

        EqualCurtainWalls = list;
    }

    private IEnumerable<Autodesk.Revit.DB.Wall> GetCandidates(ModPlusAPI.Windows.Controls.ButtonWithOptionsArgs scope, ElementApplyFilter wallFilter)
    {
        // CurrentView limits the collector to elements visible in the active view of the active UI
        // document. Any other option throws.
        var collector = scope.Option switch
        {
            ModPlusAPI.Enums.ButtonOption.CurrentView => new FilteredElementCollector(
                Doc, RenbeRia.ModPlus.UiApplication.ActiveUIDocument.ActiveView.Id),
            ModPlusAPI.Enums.ButtonOption.WholeProject => new FilteredElementCollector(Doc),
            _ => throw new InvalidOperationException("Invalid scope option")
        };
        
        return collector
            .OfCategory(BuiltInCategory.OST_Walls)
            .WhereElementIsNotElementType()
            .OfType<Autodesk.Revit.DB.Wall>()
            .Where(w => w.WallType.Kind == WallKind.Curtain
                        && w.Id != CurtainWall.Id
                        && (wallFilter.IsEmpty() || wallFilter.IsMatch(w)));
    }

    /// <summary>
    /// Runs the criteria in ascending enum order, whatever order they were added in. IsSameType
    /// fills CandidateAttributes for the candidate, and IsSameCurtainGrid sets the Transform and
    /// the grid line relations that the mullion and panel checks read. So those later checks depend
    /// on their predecessors having run first for the same wall.
    /// </summary>
    private bool AreWallsEqual(Autodesk.Revit.DB.Wall otherCWall)
    {
        //Work through each criterion and try to match it (Type is always included as it is needed to start the
        //comparison); return false immediately if one fails to improve performance
        foreach (var criterion in Criteria.OrderBy(static criterion => (int)criterion))
        {
            switch (criterion)
            {
                case Criterion.Type:
                    if (!IsSameType(otherCWall)) return false;
                    break;
                case Criterion.OverallSize:
                    if (!IsSameOverallSize(otherCWall)) return false;
                    break;
                case Criterion.CurtainGrid:
                    if (!IsSameCurtainGrid(otherCWall)) return false;
                    break;
                case Criterion.Mullions:
                    if (!AreSameMullions(otherCWall)) return false;
                    break;
                case Criterion.Panels:
                    if (!AreSamePanels(otherCWall)) return false;
                    break;
            }
        }

        return true;
    }

    /// <summary>
    /// Checks if <paramref name="otherWall"/> has the same Type as the source curtain wall
    /// </summary>
    /// <param name="otherWall"></param>
    /// <returns>True, if Type of <paramref name="otherWall"/> equals that of the source curtain wall</returns>
    private bool IsSameType(Autodesk.Revit.DB.Wall otherWall)
    {
        // Creates the cached attributes the first time a candidate is seen. Later checks index
        // CandidateAttributes directly and would throw KeyNotFoundException without this entry.
        if (!CandidateAttributes.ContainsKey(otherWall.Id))
        {
            CandidateAttributes.Add(otherWall.Id, new CurtainWallAttributes(otherWall, Criteria));
        }
        
        return _curtainWallAttributes.Type.Id == CandidateAttributes[otherWall.Id].Type.Id;
    }

    /// <summary>
    /// Checks if bounding box dimensions of <paramref name="otherWall"/> equal that of the source curtain wall
    /// </summary>
    /// <param name="otherWall"></param>
    /// <returns>True, if <paramref name="otherWall"/>'s dimensions are those of the source curtainwall within
    /// a tolerance of 1e-6 feet</returns>
    private bool IsSameOverallSize(Autodesk.Revit.DB.Wall otherWall)
    {
        if (!CandidateAttributes.ContainsKey(otherWall.Id))
        {
            CandidateAttributes.Add(otherWall.Id, new CurtainWallAttributes(otherWall, Criteria));
        }
        
        // Compares the cached length and height within 1e-6 feet. The source attributes were built
        // with OverallSize in SelectCurtainWall for this purpose.
        return _curtainWallAttributes.Length.IsEqualTo(CandidateAttributes[otherWall.Id].Length, 1e-06)
               && _curtainWallAttributes.Height.IsEqualTo(CandidateAttributes[otherWall.Id].Height, 1e-06);
    }

    /// <summary>
    /// Checks if curtain grids of <paramref name="otherWall"/> and the source curtain wall are equal
    /// </summary>
    /// <param name="otherWall"></param>
    /// <returns>
    /// True, if
    /// 1) both curtain walls are not flipped or both are flipped,
    /// 2) the grids of both walls contain the same number of lines,
    /// 3) grid lines of both curtain walls can be pairwise matched via a combination of a transformation
    /// into object coordinates of the source curtain wall and rotating the respective grid
    /// </returns>
    /// <remarks>
    /// For matching, it is not enough to compare the lines in curtain-wall coordinates alone since a curtain wall can
    /// be flipped which changes the origin of the coordinate system; thus coordinates must be transformed.
    /// However, rotation cannot be reliably matched in this way, e.g. if there are more than one grid line
    /// and they are aligned along x- and y-axes: The wall could be rotated around the vertical axis and the grid
    /// would still be identical.
    /// Also matching the lines after transformation alone can be misleading since one curtain wall grid could comprise
    /// a single vertical and a single horizontal line that end at the same endpoint while the other one comprised
    /// two vertical and two horizontal lines that might match via rotation.
    /// </remarks>
    private bool IsSameCurtainGrid(Autodesk.Revit.DB.Wall otherWall)
    {
        // Flipping moves the origin of the wall's coordinate system, so a flipped wall is never
        // matched with an unflipped one.
        if (CurtainWall.Flipped != otherWall.Flipped) return false;
        // The aligning transform is computed once per candidate and reused by the grid, mullion
        // and relation checks.
        if (CandidateAttributes[otherWall.Id].Transform == null)
        {
            CandidateAttributes[otherWall.Id].Transform = CreateAligningTransform(
                _curtainWallAttributes, CandidateAttributes[otherWall.Id]);
        }

        var wallGridCurves = GetWallGridCurves(CurtainWall, _curtainWallAttributes);
        // Candidate curves are moved into the source wall's coordinates, so both sets can be
        // compared point by point.
        var otherWallGridCurves = GetWallGridCurves(otherWall, CandidateAttributes[otherWall.Id]).Select(
            c => c.CreateTransformed(CandidateAttributes[otherWall.Id].Transform)).ToList();
        
        // Equal counts are required. Together with removing each matched curve, this makes the
        // matching one to one, so a single curve cannot match several.
        if (wallGridCurves.Count != otherWallGridCurves.Count) return false;

        foreach (var wallGridCurve in wallGridCurves)
        {
            var matchFound = false;
            for (var j = 0; j < otherWallGridCurves.Count; j++)
            {
                if (MatchCurves(wallGridCurve, otherWallGridCurves[j]))
                {
                    // Removing the matched curve stops it from being matched again by a later
                    // source curve.
                    otherWallGridCurves.RemoveAt(j);
                    matchFound = true;
                    break;
                }
            }

            if (!matchFound) return false;
        }
        
        // Find relations here so that we need not do that in the mullions and panels checks - pre-processing can
        // be enough to find out that the curtain grids do not match and thus save the effort of filling the
        // dictionaries in CandidateAttributes. If it turns out that all checks return true, we will be able
        // to reuse the relevant dictionaries at no extra cost
        FindCurtainGridRelations(otherWall);
        return true;
    }

    /// <summary>
    /// Checks if the mullions in a candidate curtain wall equal those of the source curtain wall - they are all of
    /// the same type and their location lines can be matched upon transformation
    /// </summary>
    /// <param name="otherWall"></param>
    /// <returns></returns>
    private bool AreSameMullions(Autodesk.Revit.DB.Wall otherWall)
    {
        // Mullions without a LocationCurve are dropped on both sides before counting, since their
        // curves cannot be compared.
        var thisCurtainWallMullions = 
            CurtainWall.CurtainGrid.GetMullionIds().Select(Doc.GetElement)
                .OfType<Mullion>().Where(static m => m.LocationCurve != null).ToList();
        var otherCurtainWallMullions = otherWall.CurtainGrid.GetMullionIds().Select(Doc.GetElement)
            .OfType<Mullion>().Where(static m => m.LocationCurve != null).ToList();
        
        if (thisCurtainWallMullions.Count != otherCurtainWallMullions.Count) return false;
        
        // Each candidate mullion curve is transformed once here, not once for every source mullion
        // it is tested against.
        var otherCurtainWallMullionCurves = otherCurtainWallMullions.ToDictionary(
            static m => m,
            m => m.LocationCurve.CreateTransformed(CandidateAttributes[otherWall.Id].Transform));
        
        foreach (var mullion in thisCurtainWallMullions)
        {
            var matchFound = false;
            for (var j = 0; j < otherCurtainWallMullions.Count; j++)
            {
                // A pair matches only if the curves coincide after transformation and the mullion
                // types are the same.
                if (MatchCurves(mullion.LocationCurve, 
                        otherCurtainWallMullionCurves[otherCurtainWallMullions[j]])
                    && mullion.MullionType.Id == otherCurtainWallMullions[j].MullionType.Id)
                {
                    otherCurtainWallMullions.RemoveAt(j);
                    matchFound = true;
                    break;
                }
            }

            if (!matchFound) return false;
        }

        return true;
    }

    /// <summary>
    /// Checks if the Panel Types are equal for all (corresponding) panels in the curtain walls
    /// </summary>
    /// <param name="otherWall"></param>
    /// <returns></returns>
    private bool AreSamePanels(Autodesk.Revit.DB.Wall otherWall)
    {
        // InvalidElementId comes first so that GetPanel also covers panels bounded by the wall
        // edge rather than a grid line. For example, 2 U lines give 3 rows: invalid, U1, U2.
        var thisCurtainWallULines = new List<ElementId> { ElementId.InvalidElementId };
        thisCurtainWallULines.AddRange(CurtainWall.CurtainGrid.GetUGridLineIds());
        var thisCurtainWallVLines = new List<ElementId> { ElementId.InvalidElementId };
        thisCurtainWallVLines.AddRange(CurtainWall.CurtainGrid.GetVGridLineIds());
        
        foreach (var uId in thisCurtainWallULines)
        {
            foreach (var vId in thisCurtainWallVLines)
            {
                // Each relation maps a source grid line id to the candidate line ids that match
                // it, with InvalidElementId mapped to itself. It is filled by
                // FindCurtainGridRelations in IsSameCurtainGrid, so the Panels check needs
                // CurtainGrid to have run.
                var linesUVMatch = CandidateAttributes[otherWall.Id].CurtainGridLineRelations;
                var panel = CurtainWall.CurtainGrid.GetPanel(uId, vId);
                
                // Panel removed
                var panelArea = panel.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED).AsDouble();
                // Zero area is treated as a removed panel, which is skipped on both walls.
                if (panelArea == 0.0) continue;
                
                foreach (var otherWallULineId in linesUVMatch[uId])
                {
                    foreach (var otherWallVLineId in linesUVMatch[vId])
                    {
                        var otherCWallPanel = otherWall.CurtainGrid.GetPanel(otherWallULineId, otherWallVLineId);
                        var otherCWallPanelArea = otherCWallPanel.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED).AsDouble();
                        // Panel removed
                        if (otherCWallPanelArea == 0.0) continue;
                        
                        // If one panel has no PanelType and the other does, the ids differ and the
                        // walls are unequal.
                        if (panel.PanelType?.Id != otherCWallPanel.PanelType?.Id)
                        {
                            return false;
                        }

                        // Check for an embedded curtain wall or a door in the panel
                        if (panel.PanelType == null)
                        {
                            // A null PanelType marks a door or other family in the panel, so the
                            // family symbols are compared instead.
                            if (panel.Symbol.Id != otherCWallPanel.Symbol.Id) return false;
                        }
                        else if (panel.FindHostPanel() != ElementId.InvalidElementId 
                                 && otherCWallPanel.FindHostPanel() != ElementId.InvalidElementId)
                        {
                            // When both panels host an embedded wall, the embedded walls must both
                            // be walls of the same wall type.
                            if (Doc.GetElement(panel.FindHostPanel()) is not Autodesk.Revit.DB.Wall embeddedWall
                                || Doc.GetElement(otherCWallPanel.FindHostPanel()) is not Autodesk.Revit.DB.Wall otherEmbeddedWall
                                || embeddedWall.WallType.Id != otherEmbeddedWall.WallType.Id) return false;
                        }
                    }
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Creates a transform that aligns <paramref name="fromCurtainWallAttributes"/> along the other curtain wall -
    /// that is, first rotate around the (vertical) z-axis so that both walls' start-to-end line form angle 0
    /// with respect to each other, then translate along the lines so that the start points coincide
    /// </summary>
    /// <param name="toCurtainWallAttributes"></param>
    /// <param name="fromCurtainWallAttributes"></param>
    /// <returns></returns>
    private Autodesk.Revit.DB.Transform CreateAligningTransform(
        CurtainWallAttributes toCurtainWallAttributes, CurtainWallAttributes fromCurtainWallAttributes)
    {
        var thisWallDirection = fromCurtainWallAttributes.EndPoint - fromCurtainWallAttributes.StartPoint;
        var otherWallDirection = toCurtainWallAttributes.EndPoint - toCurtainWallAttributes.StartPoint;
        // AngleTo gives only 0 to pi. The sign of the Z cross product picks the rotation direction
        // about the vertical axis. For example, directions (1,0,0) to (0,1,0) give +pi/2, and the
        // reverse gives -pi/2.
        var angle = (thisWallDirection.CrossProduct(otherWallDirection).Z >= 0 ? 1 : -1) 
                    * thisWallDirection.AngleTo(otherWallDirection);
        var transform = Autodesk.Revit.DB.Transform.CreateRotation(XYZ.BasisZ, angle);
        // Rotating about the world origin moves the start point, so the origin is set to shift the
        // rotated start back onto the target start.
        transform.Origin = toCurtainWallAttributes.StartPoint - transform.OfPoint(fromCurtainWallAttributes.StartPoint);

        return transform;
    }

    /// <summary>
    /// Extracts the sketch profile of the wall (or, without a sketch, its base, top and sides) and the grid curves
    /// and returns them as a list
    /// </summary>
    /// <param name="wall"></param>
    /// <param name="curtainWallAttributes"></param>
    /// <returns></returns>
    private List<Curve> GetWallGridCurves(Autodesk.Revit.DB.Wall wall, CurtainWallAttributes curtainWallAttributes)
    {
        var curves = new List<Curve>();
        // A sketched wall uses its profile curves. Otherwise a rectangle is built from start, end
        // and height as the outline.
        if (Doc.GetElement(wall.SketchId) is Sketch sketch)
        {
            curves.AddRange(sketch.Profile.OfType<CurveArray>().SelectMany(static ca => ca.OfType<Curve>()));
        }
        else
        {
            var topLeftBack = curtainWallAttributes.StartPoint + XYZ.BasisZ * curtainWallAttributes.Height;
            var topRightBack = curtainWallAttributes.EndPoint + XYZ.BasisZ * curtainWallAttributes.Height;
            curves.AddRange([
                Line.CreateBound(curtainWallAttributes.StartPoint, curtainWallAttributes.EndPoint),
                Line.CreateBound(curtainWallAttributes.EndPoint, topRightBack),
                Line.CreateBound(topRightBack, topLeftBack),
                Line.CreateBound(topLeftBack, curtainWallAttributes.StartPoint)]);
        }
        
        // Only existing segments are added, so grids whose lines have deleted segments compare
        // differently.
        curves.AddRange(wall.CurtainGrid.GetUGridLineIds().Select(Doc.GetElement).OfType<CurtainGridLine>()
            .SelectMany(static cgl => cgl.ExistingSegmentCurves.OfType<Curve>()));
        curves.AddRange(wall.CurtainGrid.GetVGridLineIds().Select(Doc.GetElement).OfType<CurtainGridLine>()
            .SelectMany(static cgl => cgl.ExistingSegmentCurves.OfType<Curve>()));
        
        return curves;
    }

    /// <summary>
    /// Checks if two curves are the same - that is, if
    /// 1) both curves are of the same type (supported: Line and Arc),
    /// 2) both curves are of the same length within a tolerance of 1e-6 feet,
    /// 3) their start and end points coincide in either direction within a tolerance of 1e-9 feet each
    /// 4) in case of arc, checks the middle points for a coincidence within a tolerance of 1e-9 feet
    ///
    /// The function is specifically aimed at checking whether curtain grid lines have matching endpoints,
    /// hence the somewhat looser tolerances - after all, both grids are in the same coordinate system
    /// </summary>
    /// <param name="wallGridCurve"></param>
    /// <param name="otherWallGridCurve"></param>
    /// <returns></returns>
    /// <exception cref="ArgumentException">curve is (any time) neither Line nor Arc</exception>
    private bool MatchCurves(Curve wallGridCurve, Curve otherWallGridCurve)
    {
        // Only lines and arcs are supported. Any other curve throws, which ends the whole search.
        if (wallGridCurve is not (Line or Arc)) throw new ArgumentException("First curve is neither Line nor Arc");
        if (otherWallGridCurve is not (Line or Arc)) throw new ArgumentException("Second curve is neither Line nor Arc");
        
        // Checking type and length first avoids the endpoint tests for most non-matching pairs.
        if (!wallGridCurve.GetType().Equals(otherWallGridCurve.GetType())) return false;
        if (!wallGridCurve.ApproximateLength.IsEqualTo(otherWallGridCurve.ApproximateLength, 1e-06)) return false;
        var p1 = wallGridCurve.GetEndPoint(0);
        var p2 = wallGridCurve.GetEndPoint(1);
        var p3 = otherWallGridCurve.GetEndPoint(0);
        var p4 = otherWallGridCurve.GetEndPoint(1);
        // Endpoints may match in either direction, so a reversed curve still counts as the same.
        if (!(p1.IsAlmostEqualTo(p3) && p2.IsAlmostEqualTo(p4)) && !(p1.IsAlmostEqualTo(p4) && p2.IsAlmostEqualTo(p3))) return false; 
        if (wallGridCurve is Arc)
        {
            // Two arcs with the same endpoints and length can bulge to opposite sides. The
            // normalized midpoint tells them apart.
            if (!wallGridCurve.Evaluate(0.5, true).IsAlmostEqualTo(otherWallGridCurve.Evaluate(0.5, true))) return false;
        }
        
        return true;
    }

    private void FindCurtainGridRelations(Autodesk.Revit.DB.Wall otherWall)
    {
        var thisCurtainWallLines = new List<ElementId>();
        thisCurtainWallLines.AddRange(CurtainWall.CurtainGrid.GetUGridLineIds());
        thisCurtainWallLines.AddRange(CurtainWall.CurtainGrid.GetVGridLineIds());
        var otherWallLines = new List<ElementId>();
        otherWallLines.AddRange(otherWall.CurtainGrid.GetUGridLineIds());
        otherWallLines.AddRange(otherWall.CurtainGrid.GetVGridLineIds());
        
        var curtainGridLineRelations = new Dictionary<ElementId, List<ElementId>>();
        // The InvalidElementId entry lets AreSamePanels look up edge rows and columns like any
        // grid line.
        curtainGridLineRelations.Add(ElementId.InvalidElementId, [ElementId.InvalidElementId]);
        foreach (var thisLineId in thisCurtainWallLines)
        {
            // Uses each grid line's full curve, not its segments, and allows several candidate
            // lines per source line.
            curtainGridLineRelations.Add(thisLineId, 
                otherWallLines.Where(
                        otherLineId => MatchCurves(
                            ((CurtainGridLine)Doc.GetElement(thisLineId)).FullCurve,
                            ((CurtainGridLine)Doc.GetElement(otherLineId)).FullCurve
                            .CreateTransformed(CandidateAttributes[otherWall.Id].Transform)))
                    .ToList());
        }

        CandidateAttributes[otherWall.Id].CurtainGridLineRelations = curtainGridLineRelations;
    }

    public bool SelectCurtainWall()
    {
        try
        {
            var reference = RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Selection.PickObject(
                ObjectType.Element, new CurtainWallFilter(), ModPlusAPI.Language.GetItem("h4"));
            Doc = RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document;
            CurtainWall = Doc.GetElement(reference) as Autodesk.Revit.DB.Wall;
            // The source attributes are built only for OverallSize, and later checks always
            // compare against this.
            _curtainWallAttributes = new CurtainWallAttributes(CurtainWall, [Criterion.OverallSize]);
            // A new source wall makes earlier candidate attributes and results stale, so they are
            // cleared here.
            CandidateAttributes.Clear();
            EqualCurtainWalls = null;
            ParameterService = new ParameterService(CurtainWall);
            return true;
        }
        catch (Autodesk.Revit.Exceptions.OperationCanceledException)
        {
            // Cancelling the pick leaves the previous source wall and its results unchanged.
            return false;
        }
    }

    public void SelectCurtainWallsInModel()
    {
        // Replaces the current selection with the checked walls only.
        RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Selection.SetElementIds(
            EqualCurtainWalls.Where(static w => w.IsChecked).Select(static w => w.Wall.Id).ToList());
    }

    public void FillParameters(ModPlusWindow parentWindow, List<ParameterPreparing> parameterPreparings)
    {
        // Returns without a message when no search has run or nothing is checked.
        if (EqualCurtainWalls == null) return;

        var selectedList = EqualCurtainWalls.Where(static w => w.IsChecked).ToList();
        if (!selectedList.Any()) return;
        
        var sb = new StringBuilder();
        var resultService = new ResultService();
        
        // All parameter writes happen in a single transaction, so they are committed together.
        using (var t = new Transaction(Doc, ModPlusAPI.Language.GetItem("h5")))
        {
            t.Start();
            foreach (var preparedParameter in parameterPreparings)
            {
                var parameter = preparedParameter.SelectedParameter;
                // A preparation with no selected parameter is reported as a warning and nothing is
                // written for it.
                if (parameter is not null)
                {
                    foreach (var wall in selectedList)
                    {
                        ParameterService.SetValue(wall.Wall, preparedParameter);
                    }
                    sb.Append($"\"{parameter.Definition.Name}\", ");
                }
                else
                {
                    resultService.Add(
                        $"{ModPlusAPI.Language.GetItem("h20")} \"{preparedParameter.ParameterDefinition.Name}\"",
                        ModPlusAPI.Enums.ResultItemType.Warning);
                }
            }

            t.Commit();
        }

        if (sb.Length > 0)
        {
            // Removes the trailing ", " left by the appending loop.
            var mainText = $"{ModPlusAPI.Language.GetItem("h19")} {sb.ToString().Remove(sb.Length - 2)}";
            foreach (var wall in selectedList)
            {
                resultService.Add(mainText, wall.Wall.Id.ToString(), ModPlusAPI.Enums.ResultItemType.Successfully);
            }
        }
            
        resultService.Show(parentWindow, separator: "; ");
        
    }
}
