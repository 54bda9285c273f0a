namespace lanvaZo.Strategies;

using Autodesk.Revit.DB;

/// <summary>
/// Curves as lines: a line stays as it is, a curve goes to the first processor that can take it, any
/// other curve is joined through its tessellation points
/// </summary>
public class CurveProcessorFactory
{
    private readonly List<ICurveProcessor> _processors = new() { new ArcCurveProcessor() };

    /// <summary>
    /// Lines of the curve
    /// </summary>
    /// <param name="curve">Curve</param>
    /// <param name="sectorCount">Number of lines for a curve that a processor divides</param>
    public IEnumerable<Line> ProcessCurve(Curve curve, int sectorCount)
    {
        if (curve is Line line)
            return new[] { line };

        var processor = _processors.FirstOrDefault(p => p.CanProcess(curve));
        if (processor != null)
            return processor.ProcessCurve(curve, sectorCount);

        var points = curve.Tessellate();
        return points.Zip(points.Skip(1), (a, b) => a.DistanceTo(b) > 1e-9 ? Line.CreateBound(a, b) : null).Where(l => l != null).ToList();
    }
}
