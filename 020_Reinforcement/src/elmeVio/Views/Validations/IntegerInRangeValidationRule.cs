using System;
using System.Globalization;
using System.Windows.Controls;
using ModPlusAPI;

namespace elmeVio.Views.Validations
{
    public class IntegerInRangeValidationRule : ValidationRule
    {
        public int MinValue { get; set; }
        public int MaxValue { get; set; }

        /// <summary>
        /// Text that is not a number fails with the same message as values out of range.
        /// Both bounds are inclusive; with Min 20 and Max 500, 20 and 500
        /// pass and 501 fails.
        /// </summary>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            int intValue;
            try
            {
                intValue = Convert.ToInt32(value);
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException)
            {
                return new ValidationResult(false, $"{Language.GetItem("m1")} {MinValue} {Language.GetItem("m2")} {MaxValue} {Language.GetCommonItem("mm")}");
            }

            if (intValue < MinValue || intValue > MaxValue)
            {
                return new ValidationResult(false, $"{Language.GetItem("m1")} {MinValue} {Language.GetItem("m2")} {MaxValue} {Language.GetCommonItem("mm")}");
            }

            return ValidationResult.ValidResult;
        }
    }
}
