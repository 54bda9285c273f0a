/*
 * Checks in a WPF binding that a value converts to an int within MinValue and MaxValue, returning
 * the same localized message, formatted with both bounds, for unparsable and out-of-range input.
 */
namespace ModPlusAPI.ValidationRules
{
    using System.Globalization;
    using System.Windows.Controls;

    /// <summary>
    /// Правило валидации для целочисленных значений
    /// </summary>
    public class IntegerInRangeValidationRule : ValidationRule
    {
        /// <summary>
        /// Минимальное значения
        /// </summary>
        public int MinValue { get; set; }
        
        /// <summary>
        /// Максимальное значение
        /// </summary>
        public int MaxValue { get; set; }

        /// <inheritdoc />
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            int i;
            try
            {
                // Convert.ToInt32 turns null into 0, which is then range-checked like any other
                // number.
                i = System.Convert.ToInt32(value);
            }
            catch (System.FormatException)
            {
                return new ValidationResult(false, string.Format(Language.GetItem("LanleTroAPI", "m7"), MinValue, MaxValue));
            }
            // Both bounds are inclusive: with MinValue 1 and MaxValue 10, both 1 and 10 pass and
            // 11 fails.
            if (i < MinValue || i > MaxValue)
                return new ValidationResult(false, string.Format(Language.GetItem("LanleTroAPI", "m7"), MinValue, MaxValue));
            
            return ValidationResult.ValidResult;
        }
    }
}
