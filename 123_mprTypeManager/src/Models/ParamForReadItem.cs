using System.Windows.Input;
using Autodesk.Revit.DB;
using ModPlusAPI;
using ModPlusAPI.IO;
using ModPlusAPI.Mvvm;

namespace mprTypeManager.Models;

/// <summary>
/// Параметр типа для окна вывода параметров по ID элементов
/// </summary>
public class ParamForReadItem
{
    /// <summary>
    /// Создание нового параметра для чтения
    /// </summary>
    /// <param name="parameter"></param>
    public ParamForReadItem(Parameter parameter)
    {
        Name = parameter.Definition.Name;
        // AsValueString returns a formatted display string, so the copied text matches what Revit
        // shows rather than a raw stored value; it may be null.
        Value = parameter.AsValueString();
        Id = parameter.Id.Value;
    }

    /// <summary>
    /// Имя параметра
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Возвращает значение параметра в виде строки из Parameter.AsValueString()
    /// </summary>
    public string Value { get; }

    /// <summary>
    /// Получает id параметра
    /// </summary>
    public long Id { get; }

    /// <summary>
    /// Команда для копирования значения параметра в буфер обмена
    /// </summary>
    public ICommand CopyValueToClipboardCommand
    {
        get => new RelayCommand(() => SafeExecute.Execute(() =>
        {
            // Value can be null when Revit has no display string, so an empty string is copied
            // instead.
            ClipboardUtils.CopyToClipboard(Value ?? string.Empty);
        }), null);
    }
}
