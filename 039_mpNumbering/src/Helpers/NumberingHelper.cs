using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using mpNumbering.Enum;

namespace mpNumbering.Helpers
{
    public class NumberingHelper
    {
        /// <summary>
        /// Gets a <see cref="string"/> that represents numbers to be preview in <see cref="UserConfigurationUserControl"/>.
        /// </summary>
        /// <param name="count">Amount of numbers to be returned.</param>
        /// <returns></returns>
        public static string GetPreviewString(int count)
        {
            // Returns an empty string when there is no configuration or the start value is
            // invalid.
            UserConfiguration userConfig = SettingsWindowViewModel.Instance.CurrentConfiguration;
            
            if (userConfig is null || !userConfig.IsValidStartValue)
            {
                return string.Empty;
            }
            
            double startValue = AlphabetHelper.ExtractValueFromString(userConfig.StartValue);
            int decimalRank = FormatHelper.GetDecimalRank(userConfig.StartValue);
            double step = userConfig.Step;
            double min = userConfig.MinValue;
            double max = userConfig.MaxValue;

            PrepateMinMax(ref startValue, ref step, ref min, ref max);
            List<string> numbers = IterateNumber(count, startValue, step, min, max, decimalRank);

            string result = string.Empty;
            // Numbers are joined with newlines, with no trailing newline after the last one.
            for (int i = 0; i < numbers.Count; i++)
            {
                if (i == numbers.Count - 1)
                {
                    result += numbers[i];
                    break;
                }

                result += numbers[i] + "\n";
            }

            return result;
        }

        /// <summary>
        /// Applies numbering to cells of a table.
        /// </summary>
        /// <param name="table">Table where numbering is needed.</param>
        /// <param name="hitInfo">Hit test info to get user clicks coordinates in the table.</param>
        public static void ApplyNumberingToTable(Table table, TableHitTestInfo hitInfo)
        {
            UserConfiguration userConfig = SettingsWindowViewModel.Instance.CurrentConfiguration;
            
            double startValue = AlphabetHelper.ExtractValueFromString(userConfig.StartValue);
            int decimalRank = FormatHelper.GetDecimalRank(userConfig.StartValue);
            double step = userConfig.Step;
            double min = userConfig.MinValue;
            double max = userConfig.MaxValue;
            
            PrepateMinMax(ref startValue, ref step, ref min, ref max);

            // One number is generated for every position the table can take. TableHelper decides
            // which cells receive them.
            int amount = TableHelper.GetMaximumNumberOfIterationsForTable(table);
            
            List<string> numbers = IterateNumber(amount, startValue, step, min, max, decimalRank);
            TableHelper.ApplyNumberingToTable(numbers, table, hitInfo);
        }

        /// <summary>
        /// Adds to a table cell a numbering for a certain step.
        /// </summary>
        /// <param name="table">Table where cell is located.</param>
        /// <param name="hitInfo">Hit test info to loacte cell in the table.</param>
        /// <param name="currentStep">Number definition starting iteration: it mean that value in cell will be coresponse to this value in number sequence.</param>
        public static void ApplyNumberingToCell(Table table, TableHitTestInfo hitInfo, int currentStep)
        {
            // Out-of-range values are wrapped by CheckAndSetMinMax inside GetSignleNumberedString.
            string cellValue = GetSignleNumberedString(currentStep);

            TableHelper.ApplyNumberingToCell(cellValue, table, hitInfo);
        }

        /// <summary>
        /// Applies numbersing of selected range of table.
        /// </summary>
        /// <param name="table">Table to perform   numbering.</param> 
        /// <param name="startHitInfo">Hit test info to get user clicks start coordinates in the table.</param>
        /// <param name="endHitInfo">Hit test info to get user clicks end coordinates in the table.</param>
        public static void ApplyNumberingToRange(Table table, TableHitTestInfo startHitInfo, TableHitTestInfo endHitInfo)
        {
            UserConfiguration userConfig = SettingsWindowViewModel.Instance.CurrentConfiguration;
            
            double startValue = AlphabetHelper.ExtractValueFromString(userConfig.StartValue);
            int decimalRank = FormatHelper.GetDecimalRank(userConfig.StartValue);
            double step = userConfig.Step;
            double min = userConfig.MinValue;
            double max = userConfig.MaxValue;
            
            PrepateMinMax(ref startValue, ref step, ref min, ref max);
            
            int amount = TableHelper.GetMaximumNumberOfIterationsForTable(table, startHitInfo, endHitInfo);
            
            List<string> numbers = IterateNumber(amount, startValue, step, min, max, decimalRank);

            TableHelper.ApplyNumberingToRange(numbers, table, startHitInfo, endHitInfo);
        }
        
        /// <summary>
        /// Method applies specific parameters from a given configuration to a list of entities
        /// </summary>
        /// <param name="entities">entities in drawing that pass filtering</param>
        public static void ApplyNumbering(List<Entity> entities)
        {
            UserConfiguration userConfig = SettingsWindowViewModel.Instance.CurrentConfiguration;
            
            double startValue = AlphabetHelper.ExtractValueFromString(userConfig.StartValue);
            int decimalRank = FormatHelper.GetDecimalRank(userConfig.StartValue);
            double step = userConfig.Step;
            double min = userConfig.MinValue;
            double max = userConfig.MaxValue;
            
            // Intervals are computed before limits are prepared. They depend only on entity order
            // and layouts.
            List<int> repeatingIntervals = GetRepeatingIntervals(entities);
            
            PrepateMinMax(ref startValue, ref step, ref min, ref max);
            
            // With layout sorting, each number is repeated for every consecutive entity on the
            // same layout.
            List<string> numbers = IterateNumber(entities.Count, startValue, step, min, max, decimalRank, repeatingIntervals);

            for (int i = 0; i < entities.Count; i++)
            {
                EntityHelper.ApplyNumbering(entities[i], numbers[i]);
            }
        }

        /// <summary>
        /// Gets number depending on step and currnent configuration.
        /// </summary>
        /// <param name="currentStep">Current step bumber in a number sequence</param>
        /// <returns>
        /// Returns generated number if out of a bounds returns
        /// zero
        /// </returns>
        public static string GetSignleNumberedString(int currentStep)
        {
            UserConfiguration userConfig = SettingsWindowViewModel.Instance.CurrentConfiguration;
            
            double startValue = AlphabetHelper.ExtractValueFromString(userConfig.StartValue);
            int decimalRank = FormatHelper.GetDecimalRank(userConfig.StartValue);
            double step = userConfig.Step;
            double min = userConfig.MinValue;
            double max = userConfig.MaxValue;
            
            PrepateMinMax(ref startValue, ref step, ref min, ref max);
            
            // The start moves ahead one step at a time and wraps as the sequence does. For example,
            // start 1, step 2 and currentStep 3 give 7 when no wrapping applies.
            for (int i = 0; i < currentStep; i++)
            {
                startValue += step;
                CheckAndSetMinMax(ref startValue, min, max);
            }
            
            CheckAndSetMinMax(ref startValue, min, max);
            
            List<string> generatedValues = IterateNumber(1, startValue, step, min, max, decimalRank);

            return generatedValues.Any()
                ? generatedValues[0]
                : "0";
        }

        /// <summary>
        /// Checks number to be in the interval and if not calculates and sets it.
        /// </summary>
        /// <param name="value">Value to check</param>
        /// <param name="min">Minimum interval value</param>
        /// <param name="max">Maximum interval value</param>
        public static void CheckAndSetMinMax(ref double value, double min, double max)
        {
            UserConfiguration userConfig = SettingsWindowViewModel.Instance.CurrentConfiguration;
            
            // This applies only to the Number method with limits enabled. A non-negative value
            // above max wraps to min: with min 1 and max 5, the value 6 becomes 1. A zero max is
            // no upper limit, as in PrepateMinMax.
            if (value >= 0 &&
                max != 0d &&
                value > max &&
                userConfig.IsMinMaxNeeded &&
                userConfig.NumberingMethod is NumberingMethod.Number)
            {
                value = min;
            }

            // A value below min wraps to max, which keeps descending sequences cycling.
            if (value < min &&
                userConfig.IsMinMaxNeeded &&
                userConfig.NumberingMethod is NumberingMethod.Number)
            {
                value = max;
            }
        }
        
        /// <summary>
        /// Prepate min and max for use depending on configuration.
        /// </summary>
        /// <param name="startNumber">Starting number in a number sequence.</param>
        /// <param name="step">Step in a number sequence.</param>
        /// <param name="minimum">Minimum number in a number sequence.</param>
        /// <param name="maximum">Maximum number in a number sequence.</param>
        private static void PrepateMinMax(ref double startNumber, ref double step, ref double minimum, ref double maximum)
        {
            UserConfiguration userConfig = SettingsWindowViewModel.Instance.CurrentConfiguration;

            // For other methods, every value is passed through FormatNumber. The maximum is passed
            // with false.
            if (userConfig.NumberingMethod is not NumberingMethod.Number)
            {
                startNumber = FormatHelper.FormatNumber(startNumber);
                step = FormatHelper.FormatNumber(step);
                minimum = FormatHelper.FormatNumber(minimum);
                maximum = FormatHelper.FormatNumber(maximum, false);
            }
            else
            {
                // Without limits, the start value is used exactly as entered.
                if (!userConfig.IsMinMaxNeeded)
                {
                    return;
                }

                // A start below the minimum is raised to the minimum.
                if (startNumber < minimum)
                {
                    startNumber = minimum;
                }

                // A zero maximum is treated here as no upper limit for the start value.
                if (maximum != 0d &&
                    startNumber > maximum)
                {
                    // The start is folded into the range by modulo the range size, counted from
                    // the minimum. With min 1 and max 5, the interval is 5, so 12 becomes 2 and
                    // 10 becomes 5.
                    double interval = maximum - minimum + 1;
                    startNumber = (startNumber - minimum) % interval + minimum;

                    if (userConfig.NumberingMethod is not NumberingMethod.Number)
                    {
                        startNumber = FormatHelper.FormatNumber(startNumber);
                    }
                }
            }
        }

        /// <summary>
        /// Generates numbers for numbering.
        /// </summary>
        /// <param name="amount">Amount of numbers.</param>
        /// <param name="startNumber">Number to start with in number sequence.</param>
        /// <param name="step">Step to iterate with in number sequence.</param>
        /// <param name="minimum">Minimum number in number sequence.</param>
        /// <param name="maximum">Maximum number in number sequence.</param>
        /// <param name="decimalRank">Decimal number rank</param>
        /// <param name="repeatingIntervals">Proc for every number to be generated - need for layout sort method</param>
        /// <returns></returns>
        private static List<string> IterateNumber(int amount, double startNumber, double step, double minimum, double maximum, int decimalRank, List<int> repeatingIntervals = null)
        {
            UserConfiguration userConfig = SettingsWindowViewModel.Instance.CurrentConfiguration;
            List<string> result = [];
            int repeatingInterval = 0;
            
            for (int i = 0; i < amount; i++)
            {
                string numberAsString = AlphabetHelper.GetNumberAsString(startNumber);

                // Decimals are shown to the larger of the start value's rank and the step's rank.
                int stepDecimalRank = FormatHelper.GetDecimalRank(step);
                
                if ((decimalRank > 0 || stepDecimalRank > 0) &&
                    userConfig.NumberingMethod is NumberingMethod.Number &&
                    AlphabetHelper.TryParseToDoubleWithCommaChange(numberAsString, out double number))
                {
                    char suppressionSymbol = '0';
                    // The '#' format hides trailing zeros. Start 1.5 with step 0.25 shows "1.50"
                    // by default and "1.5" with suppression.
                    if (userConfig.IsTailingZeroSupressionNeeded)
                    {
                        suppressionSymbol = '#';
                    }

                    int rank = stepDecimalRank > decimalRank ? stepDecimalRank : decimalRank;
                    numberAsString = $"{number.ToString("0." + new string(suppressionSymbol, rank))}";

                    // The decimal separator follows the start value: if the user typed a comma,
                    // the output uses a comma.
                    if (userConfig.StartValue.Contains(','))
                    {
                        numberAsString = numberAsString.Replace('.', ',');
                    }
                }

                numberAsString = FormatHelper.FormatWithLeadingAndTailingZeros(numberAsString);
                numberAsString = FormatHelper.AppendSuffixPrefix(numberAsString);
                
                result.Add(numberAsString);

                // Repeats are skipped entirely if any interval is zero. Otherwise each number is
                // added as many times as its interval, and i moves forward so the repeats count
                // toward amount. Once the intervals run out, the last one is reused.
                if (repeatingIntervals is not null && repeatingIntervals.Count > 0 && !repeatingIntervals.Contains(0))
                {
                    for (int j = 1; j < repeatingIntervals[repeatingInterval]; j++)
                    {
                        result.Add(numberAsString);
                        i++;
                    }

                    if (repeatingInterval < repeatingIntervals.Count - 1)
                    {
                        repeatingInterval++;
                    }
                }

                // Stepping happens after the repeats, so every copy of a number shares one value.
                startNumber += step;
                
                CheckAndSetMinMax(ref startNumber, minimum, maximum);
                
            }
            
            return result;
        }

        private static List<int> GetRepeatingIntervals(List<Entity> entities)
        {
            UserConfiguration userConfig = SettingsWindowViewModel.Instance.CurrentConfiguration;

            // Intervals are produced only for layout sorting. null tells IterateNumber to give
            // each entity its own number.
            if (userConfig.SortMethod is not SortMethod.SortByLayout || entities.Count <= 0)
                return null;
            
            List<int> repeatingIntervals = [];
            
            int currentRepInterval = 0;
            
            Entity currentObject = entities[currentRepInterval];
            var prevLayout = EntityHelper.GetTextObjectsLayout(currentObject);

            for (int i = 1; i < entities.Count; i++)
            {
                Entity nextObject = entities[i];
                var nextLayout = EntityHelper.GetTextObjectsLayout(nextObject);

                // Two entities with no layout count as being on the same layout. Otherwise layouts
                // are compared by name.
                if (prevLayout == null && nextLayout == null || (prevLayout != null && nextLayout != null && prevLayout.LayoutName.Equals(nextLayout.LayoutName)))
                {
                    if (i == entities.Count - 1)
                    {
                        // The final run is closed at the last entity. For example, layouts A, A,
                        // B, B, B give [2, 3].
                        repeatingIntervals.Add(i - currentRepInterval + 1);
                    }
                }
                else
                {
                    repeatingIntervals.Add(i - currentRepInterval);
                    currentRepInterval = i;
                    prevLayout = nextLayout;
                }
            }

            return repeatingIntervals;
        }
    }
}
