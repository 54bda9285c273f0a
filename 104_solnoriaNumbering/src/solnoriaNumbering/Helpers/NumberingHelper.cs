namespace solnoriaNumbering.Helpers;

using System.Collections.Generic;
using System.Linq;
using Teigha.DatabaseServices;
using solnoriaNumbering.Enum;

/// <summary> Numbering helper for common methods </summary>
public class NumberingHelper
{
    /// <summary> Get string for preview </summary>
    /// <param name="count"> The count of iterations </param>
    public static string GetPreviewString(int count)
    {
        var config = SettingsWindowViewModel.Instance.CurrentConfiguration;

        // An unset or invalid start value gives an empty preview rather than an exception.
        if (config is null || !config.IsValidStartValue)
            return string.Empty;

        var startNumber = AlphabetHelper.ExtractValueFromString(config.StartValue);
        var decimalRank = FormatHelper.GetDecimalRank(config.StartValue);
        var step = config.Step;
        var minimum = config.MinValue;
        var maximum = config.MaxValue;

        // Clamping must happen before iteration, because IterateNumber only wraps values that come
        // after the start.
        PrepateMinMax(ref startNumber, ref step, ref minimum, ref maximum);

        var strings = IterateNumber(count, startNumber, step, minimum, maximum, decimalRank);
        var result = string.Empty;
        // Join with newlines and leave no trailing newline after the last value.
        for (var i = 0; i < strings.Count; i++)
        {
            if (i == strings.Count - 1)
            {
                result += strings[i];
                break;
            }

            result += strings[i] + "\n";
        }

        return result;
    }

    /// <summary> Apply numbering to table </summary>
    /// <param name="table"> Source table </param>
    /// <param name="hitInfo"> The hit info </param>
    public static void ApplyNumberingToTable(Table table, TableHitTestInfo hitInfo)
    {
        var config = SettingsWindowViewModel.Instance.CurrentConfiguration;

        var startNumber = AlphabetHelper.ExtractValueFromString(config.StartValue);
        var decimalRank = FormatHelper.GetDecimalRank(config.StartValue);
        var step = config.Step;
        var minimum = config.MinValue;
        var maximum = config.MaxValue;

        PrepateMinMax(ref startNumber, ref step, ref minimum, ref maximum);

        // The table supplies how many values are needed; they are generated in advance and then
        // placed by TableHelper.
        var iterationCount = TableHelper.GetMaximumNumberOfIterationsForTable(table);
        var numberedValues = IterateNumber(iterationCount, startNumber, step, minimum, maximum, decimalRank);

        TableHelper.ApplyNumberingToTable(numberedValues, table, hitInfo);
    }

    /// <summary> Apply numbering to table cell </summary>
    /// <param name="table"> Source table </param>
    /// <param name="hitInfo"> The hit info </param>
    /// <param name="currentStep"> The current step </param>
    public static void ApplyNumberingToCell(Table table, TableHitTestInfo hitInfo, int currentStep)
    {
        var numberedValue = GetSignleNumberedString(currentStep);
        TableHelper.ApplyNumberingToCell(numberedValue, table, hitInfo);
    }

    /// <summary> Apply numbering to table range </summary>
    /// <param name="table"> Source table </param>
    /// <param name="startHitInfo"> The start hit info </param>
    /// <param name="endHitInfo"> The end hit info </param>
    public static void ApplyNumberingToRange(Table table, TableHitTestInfo startHitInfo, TableHitTestInfo endHitInfo)
    {
        var config = SettingsWindowViewModel.Instance.CurrentConfiguration;

        var startNumber = AlphabetHelper.ExtractValueFromString(config.StartValue);
        var decimalRank = FormatHelper.GetDecimalRank(config.StartValue);
        var step = config.Step;
        var minimum = config.MinValue;
        var maximum = config.MaxValue;

        PrepateMinMax(ref startNumber, ref step, ref minimum, ref maximum);

        // Only the cells between the two hit points count toward the number of values.
        var iterationCount = TableHelper.GetMaximumNumberOfIterationsForTable(table, startHitInfo, endHitInfo);
        var numberedValues = IterateNumber(iterationCount, startNumber, step, minimum, maximum, decimalRank);

        TableHelper.ApplyNumberingToRange(numberedValues, table, startHitInfo, endHitInfo);
    }

    /// <summary> Apply numbering for collection </summary>
    /// <param name="entities"> Source collection </param>
    public static void ApplyNumbering(List<Entity> entities)
    {
        var config = SettingsWindowViewModel.Instance.CurrentConfiguration;

        var startNumber = AlphabetHelper.ExtractValueFromString(config.StartValue);
        var decimalRank = FormatHelper.GetDecimalRank(config.StartValue);
        var step = config.Step;
        var minimum = config.MinValue;
        var maximum = config.MaxValue;

        // Intervals come from the entity order before any numbering, one value per layout run, so
        // every object on a layout gets the same number.
        var repeatingIntervals = GetRepeatingIntervals(entities);

        PrepateMinMax(ref startNumber, ref step, ref minimum, ref maximum);

        // One value is produced per entity, with repeated copies counted, so the list lines up
        // index by index with entities.
        var numberedValues = IterateNumber(entities.Count, startNumber, step, minimum, maximum, decimalRank, repeatingIntervals);

        for (var i = 0; i < entities.Count; i++)
        {
            EntityHelper.ApplyNumbering(entities[i], numberedValues[i]);
        }
    }

    /// <summary> Get single string value </summary>
    /// <param name="currentStep"> The current step </param>
    public static string GetSignleNumberedString(int currentStep)
    {
        var config = SettingsWindowViewModel.Instance.CurrentConfiguration;

        var startNumber = AlphabetHelper.ExtractValueFromString(config.StartValue);
        var decimalRank = FormatHelper.GetDecimalRank(config.StartValue);
        var step = config.Step;
        var minimum = config.MinValue;
        var maximum = config.MaxValue;


        PrepateMinMax(ref startNumber, ref step, ref minimum, ref maximum);

        // Move ahead one step at a time, wrapping as the sequence does, then check against the
        // limits before formatting.
        for (var i = 0; i < currentStep; i++)
        {
            startNumber += step;
            CheckAndSetMinMax(ref startNumber, minimum, maximum);
        }

        CheckAndSetMinMax(ref startNumber, minimum, maximum);

        var strings = IterateNumber(1, startNumber, step, minimum, maximum, decimalRank);

        // Falls back to "0" when no string was produced.
        return !strings.Any() ? "0" : strings[0];
    }

    /// <summary> Apply startNumber with step to startNumber and return string result  </summary>
    /// <param name="value"> Source number </param>
    /// <param name="min"> Min value </param>
    /// <param name="max"> Max value </param>
    public static void CheckAndSetMinMax(ref double value, double min, double max)
    {
        var config = SettingsWindowViewModel.Instance.CurrentConfiguration;

        // A non-negative value past the maximum restarts at the minimum, so with min 1 and max 10
        // the value after 10 is 1. This happens only for plain numbers when min/max is enabled; a
        // maximum of zero means no upper limit, as in PrepateMinMax.
        if (value >= 0 && max != 0 && value > max && config.IsMinMaxNeeded && config.NumberingMethod == NumberingMethod.Number)
        {
            value = min;
        }

        // A value below the minimum jumps back to the maximum, which keeps descending sequences
        // cycling.
        if (value < min && config.IsMinMaxNeeded && config.NumberingMethod == NumberingMethod.Number)
        {
            value = max;
        }
    }

    /// <summary> Prepate min and max values </summary>
    /// <param name="startNumber"> The start value </param>
    /// <param name="step"> The step </param>
    /// <param name="minimum"> The min value </param>
    /// <param name="maximum"> The max value </param>
    private static void PrepateMinMax(ref double startNumber, ref double step, ref double minimum, ref double maximum)
    {
        var config = SettingsWindowViewModel.Instance.CurrentConfiguration;

        // Non-numeric methods pass every value through FormatNumber instead of the min/max
        // clamping. The maximum uses the other flag value.
        if (config.NumberingMethod != NumberingMethod.Number)
        {
            startNumber = FormatHelper.FormatNumber(startNumber, true);
            step = FormatHelper.FormatNumber(step, true);
            minimum = FormatHelper.FormatNumber(minimum, true);
            maximum = FormatHelper.FormatNumber(maximum, false);
        }
        else
        {
            // Without min/max the start value is used exactly as entered.
            if (!config.IsMinMaxNeeded)
                return;

            if (startNumber < minimum)
                startNumber = minimum;

            // A maximum of zero turns off wrapping of the start value; only the lower bound is
            // applied then.
            if (maximum != 0 && startNumber > maximum)
            {
                var fullIntervalRange = maximum - minimum + 1;
                // Wrap the start value into the min..max range, counting both ends from the
                // minimum. With min 1, max 10 and start 23 the range is 10, so the start becomes 3,
                // and a start of 30 becomes 10.
                startNumber = (startNumber - minimum) % fullIntervalRange + minimum;
            }
        }
    }

    /// <summary> Iterate startNumber with step for specified amount </summary>
    /// <param name="amount"> The amount for iterations </param>
    /// <param name="startNumber"> The start value </param>
    /// <param name="step"> The step </param>
    /// <param name="minimum"> The min value </param>
    /// <param name="maximum"> The max value </param>
    /// <param name="decimalRank"> The decimal rank of initial number </param>
    /// <param name="repeatingIntervals"> A collection of repeating intervals </param>
    private static List<string> IterateNumber(
        int amount,
        double startNumber,
        double step,
        double minimum,
        double maximum,
        int decimalRank,
        List<int>? repeatingIntervals = null)
    {
        var config = SettingsWindowViewModel.Instance.CurrentConfiguration;

        var result = new List<string>();
        var repeatingNumber = 0;

        for (var i = 0; i < amount; i++)
        {
            var currentNumber = AlphabetHelper.GetNumberAsString(startNumber);

            // do formatting for decimal startNumber or step
            var stepRank = FormatHelper.GetDecimalRank(step);
            if ((decimalRank > 0 || stepRank > 0) &&
                config.NumberingMethod == NumberingMethod.Number &&
                AlphabetHelper.TryParseToDoubleWithCommaChange(currentNumber, out var doubleNumber))
            {
                var tailingSuppressionSymbol = '0';
                if (config.IsTailingZeroSupressionNeeded)
                {
                    tailingSuppressionSymbol = '#';
                }

                // The format keeps as many decimals as the longer of the start value and the step.
                // A start of 1.5 with step 0.25 gives "{0:0.00}", so the values are 1.50, 1.75 and
                // so on. With suppression on, "#" drops trailing zeros and gives 1.5.
                var symbolsCount = stepRank > decimalRank ? stepRank : decimalRank;
                var formatString = "{0:0." + new string(tailingSuppressionSymbol, symbolsCount) + "}";
                currentNumber = string.Format(formatString, doubleNumber);

                // replace decimal separator
                if (config.StartValue.Contains(','))
                {
                    currentNumber = currentNumber.Replace('.', ',');
                }
            }

            currentNumber = FormatHelper.FormatWithLeadingAndTailingZeros(currentNumber);
            currentNumber = FormatHelper.AppendSuffixPrefix(currentNumber);
            result.Add(currentNumber);

            // Each produced number is repeated to fill its interval, and i is advanced for every
            // copy, so amount counts copies too. With intervals [3, 2] the output is A, A, A, B,
            // B, C, C; the last interval is reused for every later number. Any zero interval turns
            // repetition off.
            if (repeatingIntervals is not null && repeatingIntervals.Count > 0 && !repeatingIntervals.Contains(0))
            {
                for (var j = 1; j < repeatingIntervals[repeatingNumber]; j++)
                {
                    result.Add(currentNumber);
                    i++;
                }

                if (repeatingNumber < repeatingIntervals.Count - 1)
                    repeatingNumber++;
            }

            startNumber += step;
            CheckAndSetMinMax(ref startNumber, minimum, maximum);
        }

        return result;
    }

    /// <summary> Get repeating intervals for collection </summary>
    /// <param name="entities"> The collection of entities </param>
    private static List<int>? GetRepeatingIntervals(List<Entity> entities)
    {
        var config = SettingsWindowViewModel.Instance.CurrentConfiguration;

        // Sizes of consecutive runs of entities on the same layout. Entities without a layout form
        // one group. Only adjacent entities are grouped, so the list order decides the runs.
        if (config.SortMethod == SortMethod.SortByLayout && entities.Count > 0)
        {
            var layoutIntervals = new List<int>();
            var oldInterval = 0;

            var firstEntity = entities[oldInterval];
            var firstLayout = EntityHelper.GetTextObjectsLayout(firstEntity);

            for (var i = 1; i < entities.Count; i++)
            {
                var entity = entities[i];
                var layout = EntityHelper.GetTextObjectsLayout(entity);

                if ((firstLayout == null && layout == null) ||
                    (firstLayout != null && layout != null && firstLayout.LayoutName.Equals(layout.LayoutName)))
                {
                    if (i == entities.Count - 1)
                        layoutIntervals.Add(i - oldInterval + 1);
                    continue;
                }

                layoutIntervals.Add(i - oldInterval);
                oldInterval = i;
                firstLayout = layout;
            }

            return layoutIntervals;
        }

        return null;
    }
}
