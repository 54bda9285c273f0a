namespace calsaNex.Model;

using Autodesk.Revit.DB;
using ModPlusAPI.Mvvm;

/// <summary>
/// Лист в дереве: его номер и имя в модели и номер и имя после перенумерации (предпросмотр)
/// </summary>
public class BrowserSheet : ObservableObject, IBrowserItem
{
    private string _sheetNumber;
    private string _sheetName;
    private bool _isSelected;
    private bool _isVisibleWrongNumberMessage;

    /// <summary>
    /// Initializes a new instance of the <see cref="BrowserSheet"/> class.
    /// </summary>
    /// <param name="sheet">Лист</param>
    /// <param name="parentGroup">Группа</param>
    public BrowserSheet(ViewSheet sheet, BrowserSheetGroup parentGroup)
    {
        Id = sheet.Id;
        ParentGroup = parentGroup;
        InitSheetNumber = _sheetNumber = sheet.SheetNumber;
        InitSheetName = _sheetName = sheet.Name;
    }

    /// <summary>Id листа</summary>
    public ElementId Id { get; }

    /// <inheritdoc />
    public BrowserSheetGroup ParentGroup { get; }

    /// <summary>Сборка листа (или неверный id)</summary>
    public ElementId AssemblyId { get; set; } = ElementId.InvalidElementId;

    /// <summary>Номер в модели</summary>
    public string InitSheetNumber { get; internal set; }

    /// <summary>Имя в модели</summary>
    public string InitSheetName { get; internal set; }

    /// <summary>Номер (после перенумерации)</summary>
    public string SheetNumber
    {
        get => _sheetNumber;
        set
        {
            if (_sheetNumber == value)
                return;
            _sheetNumber = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(IsChanged));
        }
    }

    /// <summary>Имя (после перенумерации)</summary>
    public string SheetName
    {
        get => _sheetName;
        set
        {
            if (_sheetName == value)
                return;
            _sheetName = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(IsChanged));
        }
    }

    /// <summary>Номер или имя меняются</summary>
    public bool IsChanged => SheetNumber != InitSheetNumber || SheetName != InitSheetName;

    /// <summary>Номер совпадает с номером другого листа</summary>
    public bool IsVisibleWrongNumberMessage
    {
        get => _isVisibleWrongNumberMessage;
        set
        {
            if (_isVisibleWrongNumberMessage == value)
                return;
            _isVisibleWrongNumberMessage = value;
            OnPropertyChanged();
        }
    }

    /// <summary>Выбран в дереве</summary>
    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            if (_isSelected == value)
                return;
            _isSelected = value;
            OnPropertyChanged();
        }
    }

    /// <summary>Значение для записи в параметр листа</summary>
    public string SetParameterValue { get; set; }

    /// <summary>Параметр листа для значения</summary>
    public string SetParameterName { get; set; }

    /// <summary>Параметр листа для числа листов группы</summary>
    public string SetSheetsCountParameterName { get; set; }
}
