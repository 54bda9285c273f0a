/*
 * A WPF validation rule that rejects a table name longer than 28 characters or containing any of
 * seven listed characters.
 */
namespace dorsaNix.Utils;

using System.Globalization;
using System.Windows.Controls;
using ModPlusAPI;

/// <summary>
/// Проверка имени таблицы на соответствие требованиями
/// </summary>
public class SourceTableNameValidationRule : ValidationRule
{
    private readonly string[] _prohibitedCharacters = ["\\", "/", "*", "?", ":", "[", "]"];

    public override ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
        var v = (string)value;

        // The length is checked first, so a name that is too long and also has a listed character
        // reports msg31.
        if (v.Length > 28)
            return new ValidationResult(false, Language.GetItem("msg31"));

        foreach (var prohibitedCharacter in _prohibitedCharacters)
        {
            if (v.Contains(prohibitedCharacter))
            {
                return new ValidationResult(false, Language.GetItem("msg32"));
            }
        }

        return ValidationResult.ValidResult;
    }
}
