#if NANOCAD
namespace solnoriaSlope.Jigs;
#else
namespace mpSlope.Jigs;
#endif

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
using ModPlusAPI;
using Utils;

/// <summary>
/// Picks two points on a curve, one drag each: the first drag fixes <see cref="FirstPoint"/>, and after
/// <see cref="SetModeToSecondPoint"/> the second fixes <see cref="SecondPoint"/> while the part of the curve
/// between them is shown. Picked points are taken to the closest point of the curve.
/// </summary>
public class SubCurveSelectJig : DrawJig
{
    private readonly Curve _curve;
    private bool _isSecondPointMode;

    /// <summary>
    /// Initializes a new instance of the <see cref="SubCurveSelectJig"/> class.
    /// </summary>
    /// <param name="curve">The curve to take a part of.</param>
    public SubCurveSelectJig(Curve curve)
    {
        _curve = curve;
    }

    /// <summary>The first point on the curve, once picked.</summary>
    public Point3d? FirstPoint { get; private set; }

    /// <summary>The second point on the curve, once picked.</summary>
    public Point3d? SecondPoint { get; private set; }

    /// <summary>The next drag picks the second point.</summary>
    public void SetModeToSecondPoint() => _isSecondPointMode = true;

    /// <inheritdoc />
    protected override SamplerStatus Sampler(JigPrompts prompts)
    {
        var options = new JigPromptPointOptions("\n" + Language.GetItem(_isSecondPointMode ? "msg2" : "msg1"));
        if (_isSecondPointMode && FirstPoint.HasValue)
        {
            options.BasePoint = FirstPoint.Value;
            options.UseBasePoint = true;
        }

        var result = prompts.AcquirePoint(options);
        if (result.Status != PromptStatus.OK)
            return SamplerStatus.Cancel;

        var point = _curve.GetClosestPointTo(result.Value, false);
        var previous = _isSecondPointMode ? SecondPoint : FirstPoint;
        if (previous.HasValue && previous.Value.IsEqualTo(point))
            return SamplerStatus.NoChange;

        if (_isSecondPointMode)
            SecondPoint = point;
        else
            FirstPoint = point;
        return SamplerStatus.OK;
    }

    /// <inheritdoc />
    protected override bool WorldDraw(WorldDraw draw)
    {
        if (FirstPoint.HasValue && SecondPoint.HasValue &&
            GeometryUtils.TrySplitCurveByPoints(_curve, FirstPoint.Value, SecondPoint.Value, out var part))
        {
            using (part)
            {
                part.ColorIndex = 1;
                draw.Geometry.Draw(part);
            }
        }

        return true;
    }
}
