#if NANOCAD
namespace solnoriaSlope.Jigs;
#else
namespace mpSlope.Jigs;
#endif

using System.Collections.Generic;
#if NANOCAD
using Teigha.DatabaseServices;
#else
using Autodesk.AutoCAD.DatabaseServices;
#endif
using Model;

/// <summary>
/// Point mode: the lines inside the range (all but the first and the last) run to one point of the bottom
/// curve, the dragged one.
/// </summary>
public class PreviewAllToPointJig : PreviewJig
{
    /// <summary>
    /// Initializes a new instance of the <see cref="PreviewAllToPointJig"/> class.
    /// </summary>
    /// <param name="bottomCurve">The bottom curve.</param>
    /// <param name="lineDatas">The picked lines with one line more on each side.</param>
    public PreviewAllToPointJig(Curve bottomCurve, List<LineData> lineDatas)
        : base(bottomCurve, lineDatas)
    {
    }

    /// <inheritdoc />
    protected override void PlaceBottomPoints(double distance)
    {
        for (var i = 1; i < LineDatas.Count - 1; i++)
            LineDatas[i].BottomPoint = BottomPointAtDistance(distance);
    }
}
