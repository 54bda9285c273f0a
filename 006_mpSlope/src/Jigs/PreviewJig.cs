#if NANOCAD
namespace solnoriaSlope.Jigs;
#else
namespace mpSlope.Jigs;
#endif

using System.Collections.Generic;
#if NANOCAD
using Teigha.DatabaseServices;
using HostMgd.EditorInput;
using Teigha.Geometry;
using Teigha.GraphicsInterface;
#else
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
#endif
using Model;
using ModPlusAPI;

/// <summary>
/// Drags the bottom ends of a range of pattern lines along the bottom curve: the picked point is taken to the
/// closest point of the bottom curve, and each kind of jig places the bottom points of <see cref="LineDatas"/>
/// by it. The first and the last line of the range stay as they are and bound the point.
/// </summary>
public abstract class PreviewJig : DrawJig
{
    private Point3d? _lastPoint;

    /// <summary>
    /// Initializes a new instance of the <see cref="PreviewJig"/> class.
    /// </summary>
    /// <param name="bottomCurve">The bottom curve.</param>
    /// <param name="lineDatas">The lines of the range (copies; they are changed by the jig).</param>
    protected PreviewJig(Curve bottomCurve, List<LineData> lineDatas)
    {
        BottomCurve = bottomCurve;
        LineDatas = lineDatas;
    }

    /// <summary>The lines of the range, as the last drag placed them.</summary>
    public List<LineData> LineDatas { get; }

    /// <summary>The bottom curve.</summary>
    protected Curve BottomCurve { get; }

    /// <summary>
    /// Places the bottom points of the lines by the distance along the bottom curve of the picked point
    /// (already kept between the bottom points of the first and the last line).
    /// </summary>
    /// <param name="distance">Distance along the bottom curve.</param>
    protected abstract void PlaceBottomPoints(double distance);

    /// <summary>A point on the bottom curve at the distance along it.</summary>
    protected PointData BottomPointAtDistance(double distance) =>
        new PointData(BottomCurve.GetParameterAtDistance(distance), BottomCurve);

    /// <inheritdoc />
    protected override SamplerStatus Sampler(JigPrompts prompts)
    {
        var result = prompts.AcquirePoint(new JigPromptPointOptions("\n" + Language.GetItem("msg3")));
        if (result.Status != PromptStatus.OK)
            return SamplerStatus.Cancel;

        if (_lastPoint.HasValue && _lastPoint.Value.IsEqualTo(result.Value))
            return SamplerStatus.NoChange;
        _lastPoint = result.Value;

        var distance = BottomCurve.GetDistAtPoint(BottomCurve.GetClosestPointTo(result.Value, false));
        var first = LineDatas[0].BottomPoint.DistOnCurve;
        var last = LineDatas[LineDatas.Count - 1].BottomPoint.DistOnCurve;
        distance = System.Math.Max(System.Math.Min(first, last), System.Math.Min(System.Math.Max(first, last), distance));
        PlaceBottomPoints(distance);
        return SamplerStatus.OK;
    }

    /// <inheritdoc />
    protected override bool WorldDraw(WorldDraw draw)
    {
        foreach (var lineData in LineDatas)
        {
            using (var line = lineData.CreateLine(false))
                draw.Geometry.Draw(line);
        }

        return true;
    }
}
