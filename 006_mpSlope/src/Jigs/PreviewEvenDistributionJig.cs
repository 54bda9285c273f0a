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
/// Middle line mode: the middle line's bottom point is dragged along the bottom curve, and the bottom points
/// of the lines between it and the first line, and between it and the last line, are spread evenly along the
/// bottom curve.
/// </summary>
public class PreviewEvenDistributionJig : PreviewJig
{
    private readonly int _middleIndex;

    /// <summary>
    /// Initializes a new instance of the <see cref="PreviewEvenDistributionJig"/> class.
    /// </summary>
    /// <param name="bottomCurve">The bottom curve.</param>
    /// <param name="lineDatas">The lines from the first picked one to the second picked one.</param>
    /// <param name="middleIndex">Index of the middle line in <paramref name="lineDatas"/>.</param>
    public PreviewEvenDistributionJig(Curve bottomCurve, List<LineData> lineDatas, int middleIndex)
        : base(bottomCurve, lineDatas)
    {
        _middleIndex = middleIndex;
    }

    /// <inheritdoc />
    protected override void PlaceBottomPoints(double distance)
    {
        var last = LineDatas.Count - 1;
        var firstDistance = LineDatas[0].BottomPoint.DistOnCurve;
        var lastDistance = LineDatas[last].BottomPoint.DistOnCurve;

        // Example: first at 0, last at 12, middle index 1 of 4 lines dragged to 6: the bottoms are 0, 6, 9, 12.
        for (var i = 1; i < last; i++)
        {
            var d = i <= _middleIndex
                ? firstDistance + ((distance - firstDistance) * i / _middleIndex)
                : distance + ((lastDistance - distance) * (i - _middleIndex) / (last - _middleIndex));
            LineDatas[i].BottomPoint = BottomPointAtDistance(d);
        }
    }
}
