/*
 * Holds two bindable models: a named configuration with a set of wipe option strings, and a
 * wrapper that pairs a size-table name and a usage flag with a visibility toggle. Each setter
 * raises change notification only when the value actually changes.
 */
using System.Diagnostics;
using ModPlusAPI.Mvvm;

namespace miveNix.Models;

public class Configuration : ObservableObject
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string _name;

    public string Name
    {
        get => _name;
        set
        {
            // Returning early on an equal value keeps bound views from receiving redundant change
            // notifications.
            if (value == _name)
            {
                return;
            }

            _name = value;
            OnPropertyChanged(nameof(Name));
        }
    }

    public HashSet<string> IncludeWipeOptions { get; set; } = new HashSet<string>();
}

public class FamilySizeTableWrapper : ObservableObject
{
    /// <summary>
    /// Each new wrapper starts visible until something sets IsVisible to false.
    /// </summary>
    private bool _isVisible = true;

    public FamilySizeTableWrapper(string familySizeTableName, bool isUsed)
    {
        Name = familySizeTableName;
        IsUsed = isUsed;
    }

    public string Name { get; }

    public bool IsUsed { get; }

    public bool IsVisible
    {
        get => _isVisible;
        set
        {
            if (_isVisible == value)
                return;

            _isVisible = value;
            OnPropertyChanged(nameof(IsVisible));
        }
    }
}
