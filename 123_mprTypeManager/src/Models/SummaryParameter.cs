using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Autodesk.Revit.DB;
using mprTypeManager.Enum;
using ModPlusAPI;
using ModPlusAPI.IO;
using ModPlusAPI.Mvvm;

namespace mprTypeManager.Models;

/// <summary>
/// Суммарное представление параметра (для чтения и редактирования)
/// </summary>
public class SummaryParameter
{
    private readonly ParamItem _baseParameter;
    private readonly List<ParamItem> _parameters;

    /// <summary>
    /// Создание объекта <see cref="SummaryParameter"/>
    /// </summary>
    /// <param name="baseParameter">Базовый параметр - параметр на основе которого создается <see cref="SummaryParameter"/></param>
    public SummaryParameter(ParamItem baseParameter)
    {
        _baseParameter = baseParameter;
        _parameters = new List<ParamItem> { baseParameter };
        Name = baseParameter.Name;
        DataType = baseParameter.ParamDataType;

        if (baseParameter.IsTypeName)
        {
            // The type name is editable even though Revit reports it as read-only, because
            // renaming is expected to go through a separate path.
            IsNotReadOnly = true;
        }
        else
        {
            IsNotReadOnly = !baseParameter.IsReadOnly;
        }
        GroupParameter = LabelUtils.GetLabelForGroup(baseParameter.GroupParameter);
    }

    /// <summary>
    /// Заголовок параметра
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Имя группы параметра
    /// </summary>
    public string GroupParameter { get; }

    /// <summary>
    /// Тип данных параметра
    /// </summary>
    public ParamDataType DataType { get; }

    /// <summary>
    /// Отображаемое на экране значение
    /// </summary>
    public object DisplayValue
    {
        get
        {
            // All values are equal here, so the first one stands for every parameter in the group.
            if (!IsDifferent) return _parameters.Select(p => p.Value).First();
            // When values differ, a localized placeholder is shown instead of any single value.
            return Language.GetItem("t4");
        }
    }

    /// <summary>
    /// Является ли доступным для редактирования
    /// </summary>
    public bool IsNotReadOnly { get; }

    /// <summary>
    /// Отображается ли различие значений
    /// </summary>
    public bool IsDifferent
    {
        get
        {
            var all = _parameters.Select(p => p.Value).ToList();
            // Distinct uses each value's Equals, so boxed doubles or strings with equal content
            // count as one value.
            if (all.Distinct().Count() == 1)
            {
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Целочисленное значение (в том числе и для флажков с выбором нескольких значений)
    /// </summary>
    public int IntegerValue
    {
        // The casts assume DataType matches the binding that is used. A getter bound to the wrong
        // type throws InvalidCastException.
        get => !IsDifferent ? (int)DisplayValue : 0;
        set => SetValue(value);
    }

    /// <summary>
    /// Вещественное значение
    /// </summary>
    public double DoubleValue
    {
        get => !IsDifferent ? (double)DisplayValue : 0;
        set => SetValue(value);
    }

    /// <summary>
    /// Строчное значение
    /// </summary>
    public string StringValue
    {
        get => !IsDifferent ? (string)DisplayValue : string.Empty;
        set => SetValue(value);
    }

    /// <summary>
    /// Булево значение
    /// </summary>
    public bool? BoolValue
    {
        // Null puts a bound checkbox into its indeterminate state when the types disagree.
        get => !IsDifferent ? (bool)_parameters.Select(p => p.Value).First() : null;
        set => SetValue(value);
    }

    /// <summary>
    /// Общее количество параметров
    /// </summary>
    public int Count => _parameters.Count;

    /// <summary>
    /// Команда для копирования значения параметра в буфер обмена
    /// </summary>
    public ICommand CopyValueToClipboardCommand
    {
        get => new RelayCommand(() => SafeExecute.Execute(() =>
        {
            var v = DisplayValue?.ToString() ?? string.Empty;
            ClipboardUtils.CopyToClipboard(v);
        }), null);
    }

    /// <summary>
    /// Добавление параметра во внутреннюю коллекцию, если параметр подходит под данный <see cref="SummaryParameter"/>
    /// </summary>
    /// <param name="parameter">Добавляемый параметр</param>
    /// <returns></returns>
    public bool TryAdd(ParamItem parameter)
    {
        // Name, data type and Id must all match, so parameters that share a name but differ in
        // kind are never merged into one row.
        if (_baseParameter.Name == parameter.Name &&
            _baseParameter.ParamDataType == parameter.ParamDataType &&
            _baseParameter.Id == parameter.Id)
        {
            _parameters.Add(parameter);
            return true;
        }

        return false;
    }

    private void SetValue(object value)
    {
        // A single edit is written to every grouped parameter, so each one's IsChanged is judged
        // against its own snapshot.
        foreach (var paramItem in _parameters)
            paramItem.Value = value;
    }
}
