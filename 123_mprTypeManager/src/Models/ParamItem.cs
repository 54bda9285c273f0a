using System;
using Autodesk.Revit.DB;
using mprTypeManager.Enum;
using ModPlusAPI.Mvvm;

namespace mprTypeManager.Models;

/// <summary>
/// Параметр
/// </summary>
public class ParamItem : ObservableObject
{
    private object _value;
    private object _snapshotValue;
    private bool _isAddToColumnsCheked;

    /// <summary>
    /// Создание нового <see cref="ParamItem"/>
    /// </summary>
    /// <param name="parameter">Параметр Revit</param>
    public ParamItem(Parameter parameter)
    {
        Parameter = parameter;
        Name = parameter.Definition.Name;
        IsReadOnly = parameter.IsReadOnly;
        if (parameter.IsShared)
        {
            ParamType = ParamType.Shared;
            Guid = parameter.GUID;
        }
        else
        {
            if (parameter.Definition is InternalDefinition internalDefinition &&
                (int)internalDefinition.BuiltInParameter != -1)
            {
                ParamType = ParamType.Built;
                // Only the built-in parameter with this exact id sets IsTypeName;
                // TypeItem.TypeName and SummaryParameter rely on it to find the type name.
                if ((int)internalDefinition.BuiltInParameter == -1002001) IsTypeName = true;
            }
            else
                ParamType = ParamType.Project;
        }

        Id = parameter.Id.Value;
        GroupParameter = parameter.Definition.GetGroupTypeId();
        switch (parameter.StorageType)
        {
            case StorageType.String:
                ParamDataType = ParamDataType.String;
                _value = parameter.AsString() ?? string.Empty;
                break;
            case StorageType.Double:
                double internalValue;
                try
                {
                    internalValue = parameter.AsDouble();
                }
                catch
                {
                    // В Revit 2021 для формул иногда возникает ошибка "Internal error: Being asked to convert value of a certain storage type using an unsupported unit system."
                    ParamDataType = ParamDataType.String;
                    // A formula parameter whose AsDouble throws is shown as a read-only string
                    // marker instead of failing the whole type.
                    _value = "*ERROR*";
                    IsReadOnly = true;
                    // Leaves the switch before ParamDataType is set to Double, so the String type
                    // and marker value set above are kept.
                    break;
                }

                ParamDataType = ParamDataType.Double;
                try
                {
                    // Перевод из внутренних единиц
                    var forgeTypeId = parameter.GetUnitTypeId();
                    // Values are kept in display units rounded to 5 digits, so a tiny
                    // floating-point difference between types does not count as a change or a
                    // difference. For example, 1000.0000001 mm becomes 1000.0.
                    _value = Math.Round(UnitUtils.ConvertFromInternalUnits(internalValue, forgeTypeId), 5);
                }
                catch (Autodesk.Revit.Exceptions.InvalidOperationException)
                {
                    // Ошибка конвертации для ParameterType.Invalid
                    _value = Math.Round(internalValue, 5);
                }

                break;
            case StorageType.Integer:
                if (parameter.Definition.GetDataType() == SpecTypeId.Boolean.YesNo)
                {
                    ParamDataType = ParamDataType.Bool;
                    // Yes/No parameters are stored as the integer 1 or 0, and only 1 is read as
                    // true.
                    _value = parameter.AsInteger() == 1;
                }
                else
                {
                    // This parameter id is treated as the workset, which is shown by its display
                    // name instead of its raw integer.
                    var paramIsWorkset = parameter.Id.Value == -1002053;
                    if (paramIsWorkset)
                    {
                        ParamDataType = ParamDataType.WorkSet;
                        _value = parameter.AsValueString();
                    }
                    else
                    {
                        ParamDataType = ParamDataType.Integer;
                        _value = parameter.AsInteger();
                    }
                }

                break;
            case StorageType.ElementId:
                ParamDataType = ParamDataType.Reference;
                _value = parameter.AsValueString() ?? string.Empty;
                break;
        }

        // The value read from Revit becomes the baseline, so a new item always starts with
        // IsChanged false.
        TakeSnapshot();
    }

    /// <summary>
    /// Имя параметра
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Значение параметра
    /// </summary>
    public object Value
    {
        get => _value;
        set
        {
            _value = value;
            OnPropertyChanged();
            // IsChanged is raised as well, because TypeItem listens for it to refresh its own
            // change state.
            OnPropertyChanged(nameof(IsChanged));
        }
    }

    /// <summary>
    /// Имя группы парамектра
    /// </summary>
    public ForgeTypeId GroupParameter { get; }

    /// <summary>
    /// Является ли доступным только для чтения
    /// </summary>
    public bool IsReadOnly { get; }

    /// <summary>
    /// Id параметра
    /// </summary>
    public long Id { get; }

    /// <summary>
    /// Тип данных параметра
    /// </summary>
    public ParamDataType ParamDataType { get; }

    /// <summary>
    /// Связка с параметром Revit
    /// </summary>
    public Parameter Parameter { get; }

    /// <summary>
    /// Это значение параметра было изменено?
    /// </summary>
    public bool IsChanged => !Equals(Value, _snapshotValue) ? true : false;

    /// <summary>
    /// Флаг добавления параметра в список колонок в DataGrid
    /// </summary>
    public bool IsAddToColumnsCheked
    {
        get => _isAddToColumnsCheked;
        set
        {
            if (value == _isAddToColumnsCheked)
                return;
            _isAddToColumnsCheked = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Тип параметра - проектный, общий или встроенный
    /// </summary>
    public ParamType ParamType { get; }

    /// <summary>
    /// GUID общего параметра
    /// </summary>
    public Guid Guid { get; }

    /// <summary>
    /// Флаг - параметр имя типа является встроенным в Revit
    /// </summary>
    public bool IsTypeName { get; }

    /// <summary>
    /// Сделать снимок значения параметра
    /// </summary>
    public void TakeSnapshot()
    {
        // After saving, call this so the saved value becomes the new baseline.
        _snapshotValue = _value;
        OnPropertyChanged(nameof(IsChanged));
    }

    /// <summary>
    /// Восстановить значение состояния параметра из снимка
    /// </summary>
    public void RevertChanges()
    {
        // A null snapshot means there is nothing to restore, and the current value is kept.
        if (_snapshotValue == null)
            return;
        Value = _snapshotValue;
    }
}
