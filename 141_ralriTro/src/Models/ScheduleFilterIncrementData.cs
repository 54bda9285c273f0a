/*
 * Holds one prefix and suffix pair, kept as a row of
 * Configuration.ScheduleFilterIncrementDataItems; setters notify only on a new value, and Clone
 * returns an independent copy.
 */
namespace ralriTro.Models;

using System;
using System.Diagnostics;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Mvvm;

public class ScheduleFilterIncrementData : ObservableObject, ICloneable<ScheduleFilterIncrementData>
{
    /// <summary>
    /// No initializer, so both start null, unlike the empty-string defaults in FindAndReplace.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string _prefix;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string _suffix;

    public string Prefix
    {
        get => _prefix;
        set
        {
            if (_prefix == value)
                return;
            _prefix = value;
            OnPropertyChanged(nameof(Prefix));
        }
    }

    public string Suffix
    {
        get => _suffix;
        set
        {
            if (_suffix == value)
                return;
            _suffix = value;
            OnPropertyChanged(nameof(Suffix));
        }
    }

    /// <summary>
    /// Глубокое клонирование
    /// </summary>
    public ScheduleFilterIncrementData Clone() => new()
    {
        Prefix = Prefix,
        Suffix = Suffix
    };
}
