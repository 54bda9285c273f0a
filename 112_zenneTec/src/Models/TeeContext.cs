/*
 * Junction context for a tee, which joins two separate main curves.
 */
namespace zenneTec.Models;

public class TeeContext : JunctionContext
{
    public MepCurveWrapper MainCurveFirst { get; set; }

    public MepCurveWrapper MainCurveSecond { get; set; }
}
