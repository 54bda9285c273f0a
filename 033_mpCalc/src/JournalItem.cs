/*
 * Holds one calculation entry: its formula, result, a factor and the factored result.
 */
namespace mpCalc;

public class JournalItem
{
    public string Formula { get; set; }

    public string Result { get; set; }

    public double Factor { get; set; }

    /// <summary>
    /// Set separately; nothing here computes it from Result and Factor.
    /// </summary>
    public string ResultWithFactor { get; set; }
}
