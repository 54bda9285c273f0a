namespace jalviTec.Views.Validations
{
    /// <summary>
    /// Правило проверки целочисленного значения на вхождение в диапазон (правило библиотеки API)
    /// </summary>
    public class IntegerInRangeValidationRule : ModPlusAPI.ValidationRules.IntegerInRangeValidationRule
    {
    }
}
