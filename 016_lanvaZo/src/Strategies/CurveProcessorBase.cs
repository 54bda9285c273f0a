namespace lanvaZo.Strategies;

using Autodesk.Revit.DB;

/// <summary>
/// Curve split into lines: the curve is divided into equal sectors by its normalized parameter and the
/// points of the sectors are joined by lines
/// </summary>
public abstract class CurveProcessorBase : ICurveProcessor
{
    /// <inheritdoc />
    public abstract bool CanProcess(Curve curve);

    /// <inheritdoc />
    public IEnumerable<Line> ProcessCurve(Curve curve, int sectorCount)
    {
        var count = Math.Max(1, sectorCount);
        var start = curve.Evaluate(0, true);
        for (var i = 1; i <= count; i++)
        {
            var end = curve.Evaluate((double)i / count, true);
            yield return Line.CreateBound(start, end);
            start = end;
        }
    }
}
