/*
 * WPF validation rule for a configuration name. It rejects an empty value with message msg10. It
 * also rejects a name already in the given list, compared case-insensitively through ToLower, with
 * msg11 formatted with the value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;
using ModPlusAPI;

namespace solnoriaNumbering.Validation;

public class UserConfigurationValidation : ValidationRule
{
    private readonly IEnumerable<string> _usedNames;

    public UserConfigurationValidation(IEnumerable<string> usedNames)
    {
        _usedNames = usedNames;
    }

    public override ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
        // A null value throws instead of returning a failed result.
        if (value is null) throw new NullReferenceException();
        if (string.IsNullOrEmpty(value.ToString()))
        {
            return new ValidationResult(false, Language.GetItem("msg10"));
        }

        if (_usedNames.Select(n => n.ToLower()).Contains(value.ToString()?.ToLower()))
        {
            return new ValidationResult(false, string.Format(Language.GetItem("msg11"), value));
        }

        return ValidationResult.ValidResult;
    }
}
