using System;
using System.Globalization;
using System.Windows.Controls;
using ModPlusAPI;

namespace elmeVio.Views.Validations {
    public class IntegerInRangeValidationRule : ValidationRule {
        public int MinValue { get; set; }
        public int MaxValue { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo) {
            // Convert.ToInt32 throws on non-numeric text instead of returning an invalid result;
            // null converts to 0.
            int intValue = Convert.ToInt32(value);
            // Both bounds are inclusive: with MinValue 10 and MaxValue 50, 10 and 50 pass while 9
            // fails.
            if (intValue < MinValue || intValue > MaxValue)
                return new ValidationResult(
                    false, $"{Language.GetItem("m1")} {MinValue} {Language.GetItem("m2")} {MaxValue} {Language.GetCommonItem("mm")}");

            return ValidationResult.ValidResult;
        }
    }
}
