/*
 * Validation rule that accepts an integer only when it lies within the inclusive range MinValue to
 * MaxValue. Out-of-range or unparsable input yields a localized message that states both limits.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using ModPlusAPI;

namespace elmeVio.Views.Validations {
    public class IntegerInRangeValidationRule : ValidationRule {
        public int MinValue { get; set; }
        public int MaxValue { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo) {
            // Non-numeric text fails like a value out of range; null converts to 0.
            int intValue;
            try {
                intValue = Convert.ToInt32(value);
            } catch (Exception ex) when (ex is FormatException || ex is OverflowException) {
                // Invalid text becomes a number just below the range, so the range check rejects
                // it as well.
                intValue = MinValue - 1;
            }

            // Both limits are inclusive. For example, with MinValue 1 and MaxValue 10, the inputs
            // 1 and 10 pass, while 0 and "12" fail.
            if (intValue < MinValue || intValue > MaxValue)
                return new ValidationResult(
                    false, $"{Language.GetItem("m1")} {MinValue} {Language.GetItem("m2")} {MaxValue} {Language.GetCommonItem("mm")}");

            return ValidationResult.ValidResult;
        }
    }
}
