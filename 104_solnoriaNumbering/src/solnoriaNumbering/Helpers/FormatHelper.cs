/*
 * Shapes the text of a generated number according to the current configuration. It pads with
 * leading zeros, trims trailing decimal zeros, adds prefix and suffix, and combines the number
 * with an entity's existing text. The decimal-rank helpers report how many digits follow the
 * separator in numeric numbering. Every method reads
 * SettingsWindowViewModel.Instance.CurrentConfiguration at call time, so results follow whatever
 * settings are current then.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using solnoriaNumbering.Enum;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.GraphicsInterface;
using Teigha.Runtime;

namespace solnoriaNumbering.Helpers;

public class FormatHelper
{
    /// <summary>
    /// Проверка на нужные дополнительные символы для формирования нумерации. Добавление или удаление лишних символов
    /// </summary>
    /// <param name="text"></param>
    /// <returns></returns>
    public static string FormatWithLeadingAndTailingZeros(string text)
    {
        var settings = SettingsWindowViewModel.Instance.CurrentConfiguration;
        string result = text;
        // Numeric padding is used only when the method is Number and the text parses. Any other
        // text, including non-numeric text under Number, is padded with the first alphabet letter.
        if (settings.IsLeadingZerosNeeded)
        {
            if (settings.NumberingMethod == NumberingMethod.Number
                && AlphabetHelper.TryParseToDoubleWithCommaChange(result, out var number))
            {
                result = AddLeadingZerosToNumber(number, text, settings.LeadingZerosRank);
            }
            else
            {
                result = AddLeadingZerosToAlphabet(result, settings.LeadingZerosRank);
            }
        }

        // Trimming applies only to numeric text that contains a separator. So "100" stays intact,
        // "12.500" becomes "12.5" and "3.000" becomes "3".
        if (settings.IsTailingZeroSupressionNeeded
            && settings.NumberingMethod == NumberingMethod.Number
            && AlphabetHelper.TryParseToDoubleWithCommaChange(result, out _)
            && (result.Contains('.') || result.Contains(',')))
        {
            result = result.TrimEnd('0');
            result = result.TrimEnd('.');
            result = result.TrimEnd(',');
        }
        
        return result;
    }

    /// <summary>
    /// Добавление к числу незначащих нулей.
    /// </summary>
    /// <param name="number"></param>
    /// <param name="text"></param>
    /// <param name="rank"></param>
    /// <returns></returns>
    private static string AddLeadingZerosToNumber(double number, string text, int rank)
    {
        // Pads the integer part to rank digits, counting the digits of the truncated absolute
        // value and keeping the fraction. For number -7.5, text "-7.5" and rank 3 it adds 3 - 1 =
        // 2 zeros, giving "007.5", and the sign restored at the end makes "-007.5". A rank of 1 or
        // less returns the text unchanged.
        if (rank <= 1)
            return text;

        double absoluteValue = Math.Abs(Math.Truncate(number));
        // The minus sign is stripped so the zeros go between it and the digits; it is put back
        // from the sign of number.
        string result = text.Replace("-", "");
        
        // Если целая часть числа меньше ранга, добавим нули
        if (absoluteValue.ToString(CultureInfo.InvariantCulture).Length < rank)
        {
            for (var i = 0; i < rank - absoluteValue.ToString(CultureInfo.InvariantCulture).Length; i++)
            {
                result = "0" + result;
            }
        }
        
        // Добавляем обратно символ отрицательного числа
        return number < 0 ? "-" + result : result;
    }
    
    /// <summary>
    /// Left-pads to rank with the alphabet's first letter, lowercased when IsLowerCase is set. For
    /// text "B", rank 3 and first letter 'A' it builds "AAA", writes the reversed text over its
    /// start to get "BAA", then reverses to "AAB". Text longer than rank, or an empty alphabet,
    /// returns the text unchanged.
    /// </summary>
    private static string AddLeadingZerosToAlphabet(string text, int rank)
    {
        if (text.Length > rank)
            return text;
        
        var settings = SettingsWindowViewModel.Instance.CurrentConfiguration;
        List<char> alphabet = AlphabetHelper.GetAlphabetForNumberingMethod(settings.NumberingMethod);
        if (alphabet.Count == 0)
            return text;
        
        char firstChar = alphabet[0];
        firstChar = settings.IsLowerCase ? char.ToLower(firstChar) : firstChar;
        char[] textEmpty = (new string(firstChar, rank) ?? "").ToCharArray();
        char[] textChangable = text.ToCharArray();
        
        // reverse changable chars
        Array.Reverse(textChangable);
        for (var i = 0; i < textChangable.Length; i++)
        {
            if (!textEmpty[i].Equals(textChangable[i]))
                textEmpty[i] = textChangable[i];
        }

        // reverse empty chars with changed elements
        Array.Reverse(textEmpty);
        
        return new string(textEmpty);
    }
    
    /// <summary>
    /// Добавление префикса и суффикса
    /// </summary>
    /// <param name="text"></param>
    /// <returns></returns>
    public static string AppendSuffixPrefix(string text)
    {
        var settings = SettingsWindowViewModel.Instance.CurrentConfiguration;
        text = settings.Prefix + text + settings.Suffix;
        return text;
    }
    
    /// <summary>
    /// ReplaceAll uses the numbering alone, and the two append methods put it before or after the
    /// entity's text. Any other ReplacementMethod value yields an empty string.
    /// </summary>
    public static string AppendNumbering(string numbering, string entityText)
    {
        var settings = SettingsWindowViewModel.Instance.CurrentConfiguration;
        string result = string.Empty;
        switch (settings.ReplacementMethod)
        {
            case ReplacementMethod.ReplaceAll:
                result = numbering;
                break;
            case ReplacementMethod.AppendToStart:
                result = numbering + entityText;
                break;
            case ReplacementMethod.AppendToEnd:
                result = entityText + numbering;
                break;
        }

        return result;
    }
    
    /// <summary>
    /// Проверка на ноль и преобразование числа в целое, если необходимо
    /// </summary>
    /// <param name="startNumber"></param>
    /// <returns></returns>
    public static double FormatNumber(double startNumber, bool zeroToOne = true)
    {
        // The cast truncates toward zero, so 2.9 gives 2 and 0.7 gives 0, which becomes 1 when
        // zeroToOne is true. The result is always a whole number.
        int intValue = (int)startNumber;
        if (intValue == 0 & zeroToOne)
            intValue = 1;
        return intValue;
    }

    /// <summary>
    /// Возвращает кол-во знаков после запятой
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static int GetDecimalRank(string value)
    {
        var settings = SettingsWindowViewModel.Instance.CurrentConfiguration;

        // Returns -1 unless numbering is Number, the value parses and it contains '.' or ','.
        // Otherwise it counts the digits after the separator: "12.345" gives 6 - 1 - 2 = 3.
        if (settings.NumberingMethod != NumberingMethod.Number ||
            !AlphabetHelper.TryParseToDoubleWithCommaChange(value, out _)
            || (!value.Contains(".") && !value.Contains(",")))
            return -1;

        int result = -1;
        if (value.Contains("."))
        {
            result = value.Length - 1 - value.IndexOf('.');
        }

        if (value.Contains(","))
        {
            result = value.Length - 1 - value.IndexOf(',');
        }

        return result;
    }

    public static int GetDecimalRank(double number)
    {
        // The custom format prints up to 18 fractional digits without trailing zeros, so 2.5 gives
        // "2.5" (rank 1) and 3.0 gives "3" (rank -1). The separator follows the current culture,
        // which is why both '.' and ',' are checked.
        string strNumber = number.ToString("0." + new string('#', 18));
        var settings = SettingsWindowViewModel.Instance.CurrentConfiguration;

        if (settings.NumberingMethod != NumberingMethod.Number ||
            !AlphabetHelper.TryParseToDoubleWithCommaChange(strNumber, out _)
            || (!strNumber.Contains(".") && !strNumber.Contains(",")))
            return -1;

        int result = -1;
        if (strNumber.Contains("."))
        {
            result = strNumber.Length - 1 - strNumber.IndexOf('.');
        }

        if (strNumber.Contains(","))
        {
            result = strNumber.Length - 1 - strNumber.IndexOf(',');
        }

        return result;
    }
}
