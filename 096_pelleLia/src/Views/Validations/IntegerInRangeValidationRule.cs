/*
 * Checks that a bound value converts to an int within MinValue to MaxValue inclusive. Input that
 * cannot be converted and input out of range both get the same localized message stating the
 * range.
 */
using System;
using System.Windows.Controls;
using ModPlusAPI;

namespace pelleLia.Views.Validations
{
    public class IntegerInRangeValidationRule : ValidationRule
    {
        public int MinValue { get; set; }

        public int MaxValue { get; set; }

        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            int intValue;
            try
            {
                // Strings are parsed, so "12" gives 12, and a null value converts to 0. The three
                // exception types of a failed conversion are caught below.
                intValue = Convert.ToInt32(value);
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
            {
                return new ValidationResult(false, $"{Language.GetItem("m1")} {MinValue} {Language.GetItem("m2")} " +
                                                   $"{MaxValue} {Language.GetCommonItem("mm")}");
            }

            // Both bounds are inclusive: with a range of 10 to 500, the values 10 and 500 pass and
            // 501 fails.
            if (intValue < MinValue || intValue > MaxValue)
            {
                return new ValidationResult(false, $"{Language.GetItem("m1")} {MinValue} {Language.GetItem("m2")} " +
                                                   $"{MaxValue} {Language.GetCommonItem("mm")}");
            }

            return ValidationResult.ValidResult;
        }
    }
}
