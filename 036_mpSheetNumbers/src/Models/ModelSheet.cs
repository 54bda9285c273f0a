/*
 * Holds the bindable state of one sheet found in the drawing: selection, stamp and sheet-name
 * flags, the sheet name, the two number strings, whether a field for the number exists, and the
 * AutoCAD ObjectIds of its format and stamp objects. Unlike the layout sheet it has no name, no
 * tab order and no format flag, so the two ObjectIds are what tie it back to database objects.
 */
using ModPlusAPI.Mvvm;

namespace mpSheetNumbers.Models;

using Autodesk.AutoCAD.DatabaseServices;

public class ModelSheet : ObservableObject
{
    private bool _hasFieldForNumber;
    private bool _selected;
    private bool _hasMpStamp;
    private bool _hasSheetName;
    private string _sheetName;
    private string _numberInDoc;
    private string _numberInVolume;

    public bool Selected
    {
        get => _selected;
        set
        {
            // Only Selected compares before notifying; every other setter here raises
            // PropertyChanged even when the value is unchanged.
            if (value == _selected) return;
            _selected = value;
            OnPropertyChanged(nameof(Selected));
        }
    }
    public bool HasMpStamp
    {
        get => _hasMpStamp;
        set
        {
            _hasMpStamp = value;
            OnPropertyChanged(nameof(HasMpStamp));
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
    public bool HasFieldForNumber
    {
        get => _hasFieldForNumber;
        set
        {
            _hasFieldForNumber = value;
            OnPropertyChanged(nameof(HasFieldForNumber));
        }
    }
    /// <summary>
    /// ObjectId is a struct, so an unassigned property holds ObjectId.Null; neither property
    /// notifies, so a bound view does not see later changes.
    /// </summary>
    public ObjectId FormatObjectId { get; set; }
    public ObjectId StampObjectId { get; set; }
}
