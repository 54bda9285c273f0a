namespace calsaNex.Model;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Autodesk.Revit.DB;
using calsaNex.Enums;
using ModPlusAPI;
using ModPlusAPI.Enums;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Services;

/// <summary>
/// Группа листов дерева (папка диспетчера проекта, набор листов, сборка или все листы): ее подгруппы и листы,
/// перенумерация ее листов в модели
/// </summary>
public class BrowserSheetGroup : ObservableObject, IBrowserItem
{
    private readonly List<string> _cachedSheetNumbers = new();
    private bool _isExpanded;
    private bool _isSelected;

    /// <summary>
    /// Initializes a new instance of the <see cref="BrowserSheetGroup"/> class.
    /// </summary>
    /// <param name="name">Имя</param>
    /// <param name="parentGroup">Родительская группа</param>
    /// <param name="level">Глубина в дереве (0 - верхний уровень)</param>
    public BrowserSheetGroup(string name, BrowserSheetGroup parentGroup, int level)
    {
        Name = name;
        ParentGroup = parentGroup;
        Level = level;
    }

    /// <summary>Имя</summary>
    public string Name { get; }

    /// <inheritdoc />
    public BrowserSheetGroup ParentGroup { get; }

    /// <summary>Глубина в дереве</summary>
    public int Level { get; }

    /// <summary>Набор листов группы (или неверный id)</summary>
    public ElementId SheetCollectionId { get; set; } = ElementId.InvalidElementId;

    /// <summary>Группа - набор листов</summary>
    public bool IsSheetCollection => SheetCollectionId != null && SheetCollectionId != ElementId.InvalidElementId;

    /// <summary>Сборка группы (или неверный id)</summary>
    public ElementId AssemblyId { get; set; } = ElementId.InvalidElementId;

    /// <summary>Подгруппы и листы</summary>
    public ObservableCollection<IBrowserItem> SubItems { get; } = new();

    /// <summary>Развернута</summary>
    public bool IsExpanded
    {
        get => _isExpanded;
        set
        {
            if (_isExpanded == value)
                return;
            _isExpanded = value;
            OnPropertyChanged();
        }
    }

    /// <summary>Выбрана</summary>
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

    /// <summary>Путь группы в дереве: имена от верхней группы через "/"</summary>
    public string GetFullPath() => ParentGroup == null ? Name : ParentGroup.GetFullPath() + "/" + Name;

    /// <summary>Набор листов верхней группы</summary>
    public ElementId GetTopSheetCollectionId() => ParentGroup == null ? SheetCollectionId : ParentGroup.GetTopSheetCollectionId();

    /// <summary>Упорядочить подгруппы (сначала) и листы, всех уровней</summary>
    /// <param name="sorting">Порядок диспетчера проекта</param>
    public void Sort(IComparer<IBrowserItem> sorting)
    {
        var ordered = SubItems.OfType<BrowserSheetGroup>().OrderBy(g => (IBrowserItem)g, sorting).Cast<IBrowserItem>()
            .Concat(SubItems.OfType<BrowserSheet>().OrderBy(s => (IBrowserItem)s, sorting))
            .ToList();
        SubItems.Clear();
        foreach (var item in ordered)
        {
            SubItems.Add(item);
            (item as BrowserSheetGroup)?.Sort(sorting);
        }
    }

    /// <summary>Запомнить номера листов группы (всех уровней) по порядку: их получат листы на этих местах при обмене</summary>
    public void SaveSheetNumbersToCachedList()
    {
        _cachedSheetNumbers.Clear();
        _cachedSheetNumbers.AddRange(Sheets().Select(s => s.InitSheetNumber));
        foreach (var group in SubItems.OfType<BrowserSheetGroup>())
            group.SaveSheetNumbersToCachedList();
    }

    /// <summary>
    /// Перенумерация обменом: листы группы получают запомненные номера по своим новым местам
    /// </summary>
    /// <param name="doc">Документ</param>
    /// <returns>False, если номера не записаны (изменения отменены)</returns>
    public bool SwapRenumber(Document doc)
    {
        var sheets = SubItems.OfType<BrowserSheet>().ToList();
        var numbers = _cachedSheetNumbers.Take(sheets.Count).ToList();
        if (numbers.Count != sheets.Count)
            return false;
        for (var i = 0; i < sheets.Count; i++)
            sheets[i].SheetNumber = numbers[i];
        var result = new ResultService();
        if (!Write(doc, sheets, false, false, CountToParameterVariant.ToAllSheets, result))
        {
            foreach (var sheet in sheets)
                sheet.SheetNumber = sheet.InitSheetNumber;
            return false;
        }

        return true;
    }

    /// <summary>
    /// Записать новые номера и имена листов группы в модель, а также значения и число листов в их параметры
    /// </summary>
    /// <param name="doc">Документ</param>
    /// <param name="setParameter">Записать значение в параметр листа</param>
    /// <param name="setSheetsCount">Записать число листов группы в параметр</param>
    /// <param name="countVariant">Каким листам записать число</param>
    /// <param name="resultService">Итоги</param>
    public void ApplyRenumbering(
        Document doc, bool setParameter, bool setSheetsCount, CountToParameterVariant countVariant, ResultService resultService)
    {
        Write(doc, SubItems.OfType<BrowserSheet>().ToList(), setParameter, setSheetsCount, countVariant, resultService);
    }

    private IEnumerable<BrowserSheet> Sheets() =>
        SubItems.SelectMany(i => i is BrowserSheetGroup g ? g.Sheets() : new[] { (BrowserSheet)i });

    /// <summary>
    /// Номера меняются в два шага (сначала на временные), чтобы листы могли обменяться номерами
    /// </summary>
    private static bool Write(
        Document doc, IList<BrowserSheet> sheets, bool setParameter, bool setSheetsCount, CountToParameterVariant countVariant,
        ResultService resultService)
    {
        var changed = sheets.Where(s => s.IsChanged).ToList();
        using var transaction = new Transaction(doc, Language.GetPluginLocalName(ModPlusConnector.Instance));
        transaction.Start();
        try
        {
            foreach (var sheet in changed.Where(s => s.SheetNumber != s.InitSheetNumber))
                ((ViewSheet)doc.GetElement(sheet.Id)).SheetNumber = Guid.NewGuid().ToString("N");
            foreach (var sheet in changed)
            {
                var viewSheet = (ViewSheet)doc.GetElement(sheet.Id);
                viewSheet.SheetNumber = sheet.SheetNumber;
                if (viewSheet.Name != sheet.SheetName)
                    viewSheet.Name = sheet.SheetName;
                resultService.Add($"{sheet.InitSheetNumber} -> {sheet.SheetNumber}", sheet.Id.ToString(), ResultItemType.Success);
            }

            for (var i = 0; i < sheets.Count; i++)
            {
                var viewSheet = (ViewSheet)doc.GetElement(sheets[i].Id);
                if (setParameter && !string.IsNullOrEmpty(sheets[i].SetParameterName))
                    SetValue(viewSheet, sheets[i].SetParameterName, sheets[i].SetParameterValue, resultService);
                if (setSheetsCount && !string.IsNullOrEmpty(sheets[i].SetSheetsCountParameterName) &&
                    (countVariant == CountToParameterVariant.ToAllSheets ||
                     (countVariant == CountToParameterVariant.ToFirstSheet && i == 0) ||
                     (countVariant == CountToParameterVariant.ToLastSheet && i == sheets.Count - 1)))
                    SetValue(viewSheet, sheets[i].SetSheetsCountParameterName, sheets.Count.ToString(CultureInfo.InvariantCulture), resultService);
            }

            transaction.Commit();
        }
        catch (Exception exception)
        {
            transaction.RollBack();
            resultService.Add(exception.Message, ResultItemType.Error);
            return false;
        }

        foreach (var sheet in changed)
        {
            sheet.InitSheetNumber = sheet.SheetNumber;
            sheet.InitSheetName = sheet.SheetName;
        }

        return true;
    }

    private static void SetValue(Element sheet, string parameterName, string value, ResultService resultService)
    {
        var parameter = sheet.LookupParameter(parameterName);
        if (parameter == null || parameter.IsReadOnly)
            return;
        var done = parameter.StorageType switch
        {
            StorageType.String => parameter.Set(value ?? string.Empty),
            StorageType.Integer => int.TryParse(value, out var i) && parameter.Set(i),
            StorageType.Double => double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) && parameter.Set(d),
            _ => false
        };
        if (!done)
            resultService.Add($"{parameterName}: {value}", sheet.Id.ToString(), ResultItemType.Warning);
    }
}
