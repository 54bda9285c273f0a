/*
 * Removes diacritics by decomposing to FormD, dropping non-spacing marks and recomposing to FormC,
 * so "é" becomes "e". Null or empty input is returned unchanged.
 */
using System.Globalization;
using System.Text;

namespace obmeRio.ServerClient
{
	internal static class StringExtensions
	{
		internal static string ConvertToLatin(this string input)
		{
			if (string.IsNullOrEmpty(input))
				return input;

			var normalized = input.Normalize(NormalizationForm.FormD);
			var sb = new StringBuilder();

			foreach (var c in normalized)
			{
				var category = CharUnicodeInfo.GetUnicodeCategory(c);
				if (category != UnicodeCategory.NonSpacingMark)
				{
					sb.Append(c);
				}
			}

			return sb.ToString().Normalize(NormalizationForm.FormC);
		}
	}
}
