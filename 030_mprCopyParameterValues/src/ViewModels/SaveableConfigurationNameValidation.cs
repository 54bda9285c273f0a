using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using ModPlusAPI;

namespace mprCopyParameterValues.ViewModels
{
    /// <summary>
    /// Saveable configuration name validation
    /// </summary>
    public class SaveableConfigurationNameValidation : ValidationRule
    {
        private readonly IEnumerable<string> _usedNames;

        /// <summary>
        /// Initializes a new instance of the <see cref="SaveableConfigurationNameValidation"/> class.
        /// </summary>
        public SaveableConfigurationNameValidation(IEnumerable<string> usedNames)
        {
            _usedNames = usedNames;
        }

        /// <inheritdoc />
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            return IsValid(value, _usedNames, out string errorMessage)
                ? ValidationResult.ValidResult
                : new ValidationResult(false, errorMessage);
        }

        /// <summary>
        /// Name validation
        /// </summary>
        /// <param name="value">Value</param>
        /// <param name="usedNames">Used names</param>
        /// <param name="errorMessage">Error text</param>
        /// <returns></returns>
        public static bool IsValid(object value, IEnumerable<string> usedNames, out string errorMessage)
        {
            // Deferred: upper-casing runs on each Contains call, which makes the duplicate check
            // case-insensitive.
            usedNames = usedNames.Select(n => n.ToUpper());

            var invalidFileNameChars = Path.GetInvalidFileNameChars();

            // Можно сохранить только если:
            // - имя не является пустым
            // - не содержит недопустимых знаков
            // - такое имя конфигурации еще не существует
            if (value is { } o)
            {
                var enteredName = o.ToString();
                if (string.IsNullOrWhiteSpace(enteredName))
                {
                    errorMessage = Language.GetItem("err1");
                    return false;
                }

                // Checks the characters Path.GetInvalidFileNameChars reports, because the name
                // becomes part of the file name. For example "a/b" is rejected on Windows.
                if (enteredName.Intersect(invalidFileNameChars).Any())
                {
                    errorMessage = Language.GetItem("err2");
                    return false;
                }

                // Compared with ToUpper, which uses the current culture, so "walls" and "WALLS"
                // count as the same name.
                enteredName = enteredName.ToUpper();
                if (usedNames.Contains(enteredName))
                {
                    errorMessage = Language.GetItem("err3");
                    return false;
                }

                errorMessage = string.Empty;
                return true;
            }

            // Reached when the dialog is cancelled and the name is null.
            errorMessage = "Null object";
            return false;
        }
    }
}
