/*
 * Extracts the numeric part of a parameter's displayed value string.
 */
namespace mprCopyParameterValues.Services;

using Autodesk.Revit.DB;

public static class ParameterExtensions
{
    public static string GetNumericString(this Parameter parameter)
    {
        return GetStringWithNumbersAndSeparator(parameter.AsValueString());
    }

    /// <summary>
    /// Keeps digits and the first comma or period, skips other symbols, and stops at the first
    /// letter; if nothing was kept, the input is returned unchanged. For example, "1 250.5 mm"
    /// gives "1250.5", "1.2.3" gives "1.23", and "abc" stays "abc".
    /// </summary>
    private static string GetStringWithNumbersAndSeparator(string stringValue)
    {
        var isInitChar = false;
        var resultString = string.Empty;

        foreach (var symbol in stringValue)
        {
            if (char.IsDigit(symbol))
            {
                resultString += symbol;
                continue;
            }

            if (symbol is ',' or '.' && !isInitChar)
            {
                resultString += symbol;
                isInitChar = true;
                continue;
            }

            if (char.IsLetter(symbol))
                break;
        }

        return !string.IsNullOrEmpty(resultString)
            ? resultString
            : stringValue;
    }
}
