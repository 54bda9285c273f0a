/*
 * Junction context for a tap, which sits on a single main curve.
 */
namespace zenneTec.Models;

public class TapContext : JunctionContext
{
    public MepCurveWrapper MainCurve { get; set; }
}
