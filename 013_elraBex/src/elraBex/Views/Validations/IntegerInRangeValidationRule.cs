namespace elraBex.Views.Validations
{
    using System;
    using System.Globalization;
    using System.Windows.Controls;

    /// <summary>
    /// Правило проверки целочисленного значения на вхождение в диапазон
    /// </summary>
    public class IntegerInRangeValidationRule : ValidationRule
    {
        public int MinValue { get; set; }

        public int MaxValue { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Text that is not an integer or is out of Int32 range fails like a value outside the
            // range, and null becomes 0, which then fails only if 0 lies outside the range.
            int result;
            try
            {
                result = Convert.ToInt32(value);
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException)
            {
                return new ValidationResult(false, $"{ModPlusAPI.Language.GetItem("m1")} {MinValue} {ModPlusAPI.Language.GetItem("m2")} {MaxValue} {ModPlusAPI.Language.GetCommonItem("mm")}");
            }

            // Both bounds are inclusive: with MinValue 10 and MaxValue 50, both 10 and 50 pass and
            // 9 fails.
            if (result < MinValue || result > MaxValue)
            {
                // The message is built from localized parts and always ends with the millimetre
                // unit, so the rule fits only length inputs.
                return new ValidationResult(false, $"{ModPlusAPI.Language.GetItem("m1")} {MinValue} {ModPlusAPI.Language.GetItem("m2")} {MaxValue} {ModPlusAPI.Language.GetCommonItem("mm")}");
            }

            return ValidationResult.ValidResult;
        }
    }
}
