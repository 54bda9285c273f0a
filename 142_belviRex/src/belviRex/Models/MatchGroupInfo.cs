using ModPlusAPI;

namespace belviRex.Models;

/// <summary>Информация о группе, образованной выражением группы</summary>
public class MatchGroupInfo
{
    /// <summary>Исходное строковое значение группы</summary>
    public string Key { get; set; }

    /// <summary>Отображаемое значение группы</summary>
    public string DisplayValue { get; set; }

    /// <summary>Количество исходных элементов в группе</summary>
    public int SourceCount { get; set; }

    /// <summary>Количество целевых элементов в группе</summary>
    public int TargetCount { get; set; }

    /// <summary>Пример значения исходной группы</summary>
    public string SourceSample { get; set; }

    /// <summary>Пример значения целевой группы</summary>
    public string TargetSample { get; set; }

    /// <summary>Ошибка группы</summary>
    public string Error { get; set; }

    /// <summary>
    /// Any non-empty Error counts, regardless of counts.
    /// </summary>
    public bool HasError => !string.IsNullOrEmpty(Error);

    /// <summary>
    /// Needs at least one element on each side and no error.
    /// </summary>
    public bool IsMatched => !HasError && SourceCount > 0 && TargetCount > 0;

    /// <summary>Причина, по которой эта группа не будет обработана (пусто, если группа сопоставлена)</summary>
    public string Problem
    {
        get
        {
            if (HasError)
                return Error;
            if (IsMatched)
                return string.Empty;
            // A group with no targets gets t207; otherwise it has targets but no sources and gets
            // t208.
            return Language.GetItem(TargetCount == 0 ? "t207" : "t208");
        }
    }
}
