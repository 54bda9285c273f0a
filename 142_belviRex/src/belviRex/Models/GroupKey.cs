/*
 * Stores one group expression with its case and sort settings as observable, XML-serializable
 * properties. Every setter skips equal values and otherwise also notifies DisplayValue and
 * ToolTipValue, which are rebuilt from the fields on each read. Normalize turns a raw value into
 * the comparison text used for grouping. GetStringRepresent and SetFromStringRepresent round-trip
 * the five settings through one delimited string.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Expression.Core.Expression;
using ModPlusAPI;
using ModPlusAPI.Abstractions;

namespace belviRex.Models;

/// <summary>Выражение группы (источник или приёмник): значение, учёт регистра и сортировка</summary>
[System.Serializable]
public class GroupKey : ModPlusAPI.Mvvm.ObservableObject, ModPlusAPI.Abstractions.ICloneable<GroupKey>
{
    /// <summary>
    /// Joins the five fields. It differs from the separator MatchKey puts around whole GroupKey
    /// strings.
    /// </summary>
    private const string Separator = "~#~";
    private string _value = string.Empty;
    private string _sortValue = string.Empty;
    private bool _ignoreCase;
    private bool _sort;
    private bool _sortDescending;

    /// <summary>Значение выражения-группы</summary>
    public string Value
    {
        get => _value;
        set
        {
            if (_value == value)
                return;
            _value = value;
            OnPropertyChanged(nameof(Value));
            // IsEmpty, DisplayValue and ToolTipValue are computed from Value, so bindings to them
            // are told to refresh.
            OnPropertyChanged(nameof(IsEmpty));
            OnPropertyChanged(nameof(DisplayValue));
            OnPropertyChanged(nameof(ToolTipValue));
        }
    }

    /// <summary>Не различать регистр (только для текстовых значений)</summary>
    public bool IgnoreCase
    {
        get => _ignoreCase;
        set
        {
            if (_ignoreCase == value)
                return;
            _ignoreCase = value;
            OnPropertyChanged(nameof(IgnoreCase));
            OnPropertyChanged(nameof(DisplayValue));
            OnPropertyChanged(nameof(ToolTipValue));
        }
    }

    /// <summary>Необязательное выражение сортировки вместо значения</summary>
    public string SortValue
    {
        get => _sortValue;
        set
        {
            if (_sortValue == value)
                return;
            _sortValue = value;
            OnPropertyChanged(nameof(SortValue));
            OnPropertyChanged(nameof(DisplayValue));
            OnPropertyChanged(nameof(ToolTipValue));
        }
    }

    /// <summary>
    /// Сортировать значения по группе
    /// </summary>
    public bool Sort
    {
        get => _sort;
        set
        {
            if (_sort == value)
                return;
            _sort = value;
            OnPropertyChanged(nameof(Sort));
            OnPropertyChanged(nameof(DisplayValue));
            OnPropertyChanged(nameof(ToolTipValue));
        }
    }

    /// <summary>Порядок сортировки по убыванию</summary>
    public bool SortDescending
    {
        get => _sortDescending;
        set
        {
            if (_sortDescending == value)
                return;
            _sortDescending = value;
            OnPropertyChanged(nameof(SortDescending));
            OnPropertyChanged(nameof(DisplayValue));
            OnPropertyChanged(nameof(ToolTipValue));
        }
    }

    /// <summary>
    /// Пусто ли выражение
    /// </summary>
    [XmlIgnore]
    public bool IsEmpty => string.IsNullOrWhiteSpace(Value);

    /// <summary>
    /// Lines: the expression; then localized flags joined by commas when case or sort is on; then
    /// SortValue, only when sorting is on and it is not blank.
    /// </summary>
    [XmlIgnore]
    public string DisplayValue
    {
        get
        {
            if (IsEmpty)
                return string.Empty;

            var value = new List<string>() { Value };
            var flags = new List<string>();
            if (IgnoreCase)
                flags.Add(Language.GetItem("t189"));
            if (Sort)
                flags.Add(Language.GetItem(SortDescending ? "t191" : "t190"));
            if (flags.Count > 0)
                value.Add(string.Join(", ", flags));
            if (Sort && !string.IsNullOrWhiteSpace(SortValue))
                value.Add(SortValue);
            return string.Join("\n", value);
        }
    }

    /// <summary>
    /// With sorting on, the last line shows SortValue, or Value when SortValue is blank.
    /// </summary>
    [XmlIgnore]
    public string ToolTipValue
    {
        get
        {
            if (IsEmpty)
                return Language.GetItem("t173");

            var yes = Language.GetCommonItem("yes");
            var no = Language.GetCommonItem("no");
            var parts = new List<string>
            {
                $"{Language.GetItem("t174")}: {Value}",
                $"{Language.GetItem("t168")}: {(IgnoreCase ? yes : no)}",
                $"{Language.GetItem("t169")}: {(Sort ? yes : no)}"
            };
            if (Sort)
            {
                parts.Add($"{Language.GetItem("t170")}: {(SortDescending ? yes : no)}");
                parts.Add($"{Language.GetItem("t178")}: {(string.IsNullOrWhiteSpace(SortValue) ? Value : SortValue)}");
            }

            return string.Join("\n", parts);
        }
    }

    /// <inheritdoc />
    public GroupKey Clone()
    {
        // Goes through the setters; on a fresh instance only values differing from the defaults
        // raise notifications.
        return new GroupKey()
        {
            Value = Value,
            SortValue = SortValue,
            IgnoreCase = IgnoreCase,
            Sort = Sort,
            SortDescending = SortDescending
        };
    }

    /// <summary>
    /// Нормализация значения для сравнения в группе: округление числовых до допуска, trim и регистр.
    /// </summary>
    /// <returns>The <see cref="string"/></returns>
    internal string Normalize(string value, double numericTolerance)
    {
        // Blank input, including null, normalizes to an empty string, so all valueless elements
        // share one key.
        if (string.IsNullOrWhiteSpace(value))
            return string.Empty;

        value = value.Trim();

        // Numbers are rounded to the tolerance's decimal places and printed with invariant
        // culture, dropping trailing zeros; IgnoreCase does not apply to them. With tolerance
        // 0.01, text parsed as 3.14159 becomes "3.14".
        if (Utils.TryToDouble(value, out var numeric))
        {
            // Math.Round without a mode rounds midpoints to the even digit.
            return Math.Round(numeric, GetDigits(numericTolerance)).ToString("0.###############", System.Globalization.CultureInfo.InvariantCulture);
        }

        // Upper-casing with the invariant culture puts "abc" and "ABC" in one group when
        // IgnoreCase is set.
        return IgnoreCase ? value.ToUpperInvariant() : value;
    }

    /// <summary>
    /// Decimal places are the rounded negative base-10 log of the tolerance, clamped to 0..15. For
    /// example, 0.005 gives 2.30 → 2, 10 gives -1 → 0, and a zero or negative tolerance gives 15.
    /// </summary>
    private static int GetDigits(double numericTolerance)
    {
        if (numericTolerance <= 0)
            return 15;
        return Math.Max(0, Math.Min(15, (int)Math.Round(-Math.Log10(numericTolerance))));
    }

    internal string GetStringRepresent()
    {
        // Booleans are written as True or False, which bool.TryParse reads back.
        return string.Join(Separator,
            Value,
            SortValue,
            IgnoreCase.ToString(),
            Sort.ToString(),
            SortDescending.ToString());
    }

    /// <summary>
    /// Null or empty input changes nothing. Value always comes from the first field. Each later
    /// field is applied only if it is present and, for booleans, parseable; otherwise the current
    /// value stays.
    /// </summary>
    internal void SetFromStringRepresent(string str)
    {
        if (string.IsNullOrEmpty(str))
            return;

        var s = str.Split(new[] { Separator }, StringSplitOptions.None);
        Value = s[0];
        if (s.Length > 1)
            SortValue = s[1];
        if (s.Length > 2 && bool.TryParse(s[2], out var ignoreCase))
            IgnoreCase = ignoreCase;
        if (s.Length > 3 && bool.TryParse(s[3], out var sort))
            Sort = sort;
        if (s.Length > 4 && bool.TryParse(s[4], out var sortDescending))
            SortDescending = sortDescending;
    }
}
