/*
 * A WPF validation rule for configuration names that rejects an empty value or a name already in
 * the supplied list, compares names case-insensitively, and returns localized messages.
 */
using System.Windows.Controls;
using System.Globalization;
using System.Collections.Generic;

using System;
using System.Linq;

namespace mpNumbering.Validation
{
	public class UserConfigurationValidation : ValidationRule
	{
		private readonly IEnumerable<string> _usedNames;

		public UserConfigurationValidation(IEnumerable<string> usedNames)
		{
			_usedNames = usedNames;
		}

		public override ValidationResult Validate(object value, CultureInfo cultureInfo)
		{
			// Tests the string form for emptiness, so a name made only of whitespace passes this
			// check.
			if (string.IsNullOrEmpty(value.ToString()))
				return new ValidationResult(false, /*"Имя не может быть пустым"*/ModPlusAPI.Language.GetItem("msg10"));

			// Both sides are lowercased, so "Config" fails when "config" is used; the name
			// sequence is enumerated again on each call.
			if (_usedNames.Select(n => n.ToLower()).Contains(value.ToString().ToLower()))
				return new ValidationResult(
					false,
					// "Конфигурация {0} уже существует");
					string.Format(ModPlusAPI.Language.GetItem("msg11"), value));

			return new ValidationResult(true, null);
		}
	}
}
