/*
 * Wraps one Revit rebar set so that it can be merged with other sets along shared lines. The first
 * center line is looked up lazily and cached. InitializeNaturalGeometry expands it into one line
 * per bar position, and it must run on both items before HasIntersectionTo or CombineWith, since
 * NaturalGeometry is null until then. Two lines count as meeting when they are parallel and either
 * share an endpoint or overlap. CombineWith replaces each such pair with one line spanning both,
 * removes the pair from both items, and gives the merged lines to the item with the longer or
 * equal center line.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using RenbeRia.Utils;
using Reinforcement.Common.Utils;

namespace Reinforcement.Common.Models;

/// <summary>
/// Rebar item for combine
/// </summary>
public class UnionRebarItem
{
    /// <summary>
    /// Cache for CenterLine.
    /// </summary>
    private Line _centerLine;

    /// <summary>
    /// Initializes a new instance of <see cref="UnionRebarItem"/>
    /// </summary>
    /// <param name="rebar"></param>
    /// <param name="rebarParameters"></param>
    /// <param name="extParameterNames"> </param>
    /// <param name="extParameterValues"> </param>
    public UnionRebarItem(Rebar rebar, RebarParameters rebarParameters, List<string> extParameterNames, List<string> extParameterValues)
    {
        // Names and values pair up by index, so their counts must match.
        if (extParameterNames.Count != extParameterValues.Count) throw new System.ArgumentException("extParameterNames and extParameterValues must have same count");
        
        Rebar = rebar;
        RebarBarTypeId = rebar.GetTypeId();
        RebarParameters = rebarParameters;
        ExtParameterNames = extParameterNames;
        ExtParameterValues = extParameterValues;
    }

    /// <summary>
    /// Rebar
    /// </summary>
    public Rebar Rebar { get; }

    /// <summary>
    /// RebarBarTypeId
    /// </summary>
    public ElementId RebarBarTypeId { get; }

    /// <summary>
    /// <see cref="Models.RebarParameters"/>
    /// </summary>
    public RebarParameters RebarParameters { get; }

    /// <summary> Rebar external parameter Names </summary>
    public List<string> ExtParameterNames { get; }

    /// <summary> Rebar external parameter Values </summary>
    public List<string> ExtParameterValues { get; }

    /// <summary>
    /// Gets center line
    /// </summary>
    public Line CenterLine
    {
        get
        {
            if (_centerLine != null)
                return _centerLine;

            // Takes the first center-line curve as a Line. A null result is not cached, so the
            // lookup repeats on the next call.
            _centerLine = (Line)CreateRebarUtils.GetCenterLineCurves(Rebar).ToList().FirstOrDefault();
            return _centerLine;
        }
    }

    /// <summary>
    /// All lines of rebars
    /// </summary>
    public List<Line> NaturalGeometry { get; private set; }

    /// <summary>
    /// Gets geometry lines for each rebar instance
    /// </summary>
    public void InitializeNaturalGeometry()
    {
        NaturalGeometry = new List<Line>();
        var centerLine = CenterLine;
        NaturalGeometry.Add(centerLine);
        // Starts at 1 because position 0 is the center line itself. Example: with 3 positions and
        // MaxSpacing s, lines lie at offsets 0, s and 2s along the set's normal.
        for (var i = 1; i < Rebar.NumberOfBarPositions; i++)
        {
            var translationTransform = Transform.CreateTranslation(Rebar.GetShapeDrivenAccessor().Normal * Rebar.MaxSpacing * i);
            var line = (Line)centerLine.CreateTransformed(translationTransform);
            NaturalGeometry.Add(line);
        }
    }

    /// <summary>
    /// Has intersection to other item lines
    /// </summary>
    /// <param name="rebarItem"></param>
    /// <returns></returns>
    public bool HasIntersectionTo(UnionRebarItem rebarItem)
    {
        var firstGeometry = NaturalGeometry;
        var secondGeometry = rebarItem.NaturalGeometry;
        foreach (var firstLine in firstGeometry)
        {
            foreach (var secondLine in secondGeometry)
            {
                // One meeting pair is enough.
                if (Intersected(firstLine, secondLine))
                    return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Combine with other item
    /// </summary>
    /// <param name="rebarItem"> </param>
    public void CombineWith(UnionRebarItem rebarItem)
    {
        // Lengths are compared before either geometry list is changed.
        var currentRebarIsLesser = rebarItem.CenterLine.Length <= CenterLine.Length;
        var newRebars = new List<Line>();
        // Both loops run backwards so RemoveAt does not shift indices that have not been visited
        // yet.
        for (var i = NaturalGeometry.Count - 1; i >= 0; i--)
        {
            var firstLine = NaturalGeometry[i];
            var intersected = false;
            for (var j = rebarItem.NaturalGeometry.Count - 1; j >= 0; j--)
            {
                var secondLine = rebarItem.NaturalGeometry[j];
                if (Intersected(firstLine, secondLine))
                {
                    // Each line here merges with at most one line of the other item (break). That
                    // line is removed so it cannot merge twice.
                    newRebars.Add(GetNewLine(firstLine, secondLine));
                    // Remove from other item
                    rebarItem.NaturalGeometry.RemoveAt(j);
                    intersected = true;
                    break;
                }
            }

            // Lines that met nothing stay in this item.
            if (intersected)
                NaturalGeometry.RemoveAt(i);
        }

        // Despite the variable name, merged lines go to this item when its center line is at least
        // as long as the other's, and to the other item otherwise.
        if (currentRebarIsLesser)
            NaturalGeometry.AddRange(newRebars);
        else
            rebarItem.NaturalGeometry.AddRange(newRebars);
    }

    private bool Intersected(Line lineOfCurrent, Line lineOfChecked)
    {
        // Only parallel lines can merge (tolerance 1e-9).
        if (!lineOfCurrent.IsParallelTo(lineOfChecked, 1e-09))
            return false;
        // Parallel lines sharing an endpoint meet end to end and count even without overlap.
        if (lineOfCurrent.HasSameEndPoint(lineOfChecked, 1e-09))
            return true;
        var results = new List<SetComparisonResult>(4)
        {
            SetComparisonResult.Overlap,
            SetComparisonResult.Equal,
            SetComparisonResult.Subset,
            SetComparisonResult.Superset
        };
        // Otherwise the lines must overlap, match, or contain one another.
        return lineOfCurrent.IsIntersectCurve(lineOfChecked, results);
    }

    private Line GetNewLine(Line firstLine, Line secondLine)
    {
        var firstPoint = firstLine.GetEndPoint(0);
        var secondPoint = firstLine.GetEndPoint(1);
        var thirdPoint = secondLine.GetEndPoint(0);
        var fourPoint = secondLine.GetEndPoint(1);

        XYZ startPoint = null;
        XYZ endPoint = null;
        // init with default value
        var distance = 0.0;
        // Picks the farthest pair of endpoints, one from each line, which spans both collinear
        // lines. Example: (0,0)-(5,0) and (3,0)-(9,0) give distances 3, 9, 2 and 4, so the result
        // is (0,0)-(9,0). The strict > keeps the first pair found on a tie.
        foreach (var currentPoint in new List<XYZ> { firstPoint, secondPoint })
        {
            foreach (var checkedPoint in new List<XYZ> { thirdPoint, fourPoint })
            {
                if (currentPoint.DistanceTo(checkedPoint) > distance)
                {
                    startPoint = currentPoint;
                    endPoint = checkedPoint;
                    distance = currentPoint.DistanceTo(checkedPoint);
                }
            }
        }

        return Line.CreateBound(startPoint, endPoint);
    }
}
