/*
 * One observable find/replace text pair, used as a row in Configuration's lists; setters notify
 * only on a real change, and Clone returns a separate copy of both strings.
 */
namespace ralriTro.Models;

using System;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Mvvm;

public class FindAndReplace : ObservableObject, ICloneable<FindAndReplace>
{
    /// <summary>
    /// Both start empty, so a new row reports Valid false until ToFind gets text; an empty
    /// ToReplace still counts as valid.
    /// </summary>
    private string _toFind = string.Empty;
    private string _toReplace = string.Empty;

    public string ToFind
    {
        get => _toFind;
        set
        {
            if (_toFind == value)
                return;
            _toFind = value;
            OnPropertyChanged(nameof(ToFind));
        }
    }

    public string ToReplace
    {
        get => _toReplace;
        set
        {
            if (_toReplace == value)
                return;
            _toReplace = value;
            OnPropertyChanged(nameof(ToReplace));
        }
    }

    /// <summary>
    /// Правильная запись
    /// </summary>
    public bool Valid => !string.IsNullOrEmpty(ToFind) && ToReplace != null;

    /// <summary>
    /// Глубокое клонирование
    /// </summary>
    public FindAndReplace Clone() => new()
    {
        ToFind = ToFind,
        ToReplace = ToReplace
    };
}
