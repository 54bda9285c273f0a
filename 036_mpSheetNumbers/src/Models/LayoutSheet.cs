/*
 * Holds the state of one layout sheet so a view can bind to it: a selection flag, the layout's
 * name and tab position, flags for whether a stamp, a format and a sheet name were found, and the
 * sheet name and the two number strings. Each property with a backing field raises PropertyChanged
 * through ObservableObject, so bound controls refresh when it is set.
 */
using ModPlusAPI.Mvvm;

namespace mpSheetNumbers.Models;

public class LayoutSheet : ObservableObject
{
    private bool _selected;
    private bool _hasMpStamp;
    private bool _hasMpFormat;
    private bool _hasSheetName;
    private string _sheetName;
    private string _numberInDoc;
    private string _numberInVolume;

    public bool Selected
    {
        get => _selected;
        set
        {
            // The early return keeps a control that writes back the same value from raising a
            // second notification; the other setters notify on every assignment, equal or not.
            if (value == _selected) return;
            _selected = value;
            OnPropertyChanged(nameof(Selected));
        }
    }
    /// <summary>
    /// These two are plain auto-properties that raise no notification, so a change made after
    /// binding does not reach the view.
    /// </summary>
    public string LayoutName { get; set; }
    public int LayoutTabOrder { get; set; }
    public bool HasMpStamp
    {
        get => _hasMpStamp;
        set
        {
            _hasMpStamp = value;
            OnPropertyChanged(nameof(HasMpStamp));
        }
    }
    public bool HasMpFormat
    {
        get => _hasMpFormat;
        set
        {
            _hasMpFormat = value;
            OnPropertyChanged(nameof(HasMpFormat));
        }
    }

    public bool HasSheetName
    {
        get => _hasSheetName;
        set
        {
            _hasSheetName = value;
            OnPropertyChanged(nameof(HasSheetName));
        }
    }
    public string SheetName
    {
        get => _sheetName;
        set
        {
            _sheetName = value;
            OnPropertyChanged(nameof(SheetName));
        }
    }
    public string NumberInDoc
    {
        get => _numberInDoc;
        set
        {
            _numberInDoc = value;
            OnPropertyChanged(nameof(NumberInDoc));
        }
    }
    public string NumberInVolume
    {
        get => _numberInVolume;
        set
        {
            _numberInVolume = value;
            OnPropertyChanged(nameof(NumberInVolume));
        }
    }
}
