/*
 * One find/replace row tied to a parameter. Only ParameterKey, ParameterName and the two strings
 * are written to XML; the ViewParameter object itself is excluded and, when set to an existing
 * parameter, refreshes the stored key and name.
 */
namespace ralriTro.Models;

using System;
using System.Xml.Serialization;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Mvvm;

/// <summary>
/// Параметры замены
/// </summary>
public class FindAndReplaceParameter : ObservableObject, ICloneable<FindAndReplaceParameter>
{
    private string _parameterKey = string.Empty;
    private string _toFind = string.Empty;
    private string _toReplace = string.Empty;
    private ViewParameter _parameter;

    /// <summary>
    /// Valid requires Parameter to be non-null, and Parameter is not read back from XML, so a
    /// loaded row stays invalid until Parameter is assigned again.
    /// </summary>
    [XmlIgnore]
    public ViewParameter Parameter
    {
        get => _parameter;
        set
        {
            if (_parameter == value)
                return;
            _parameter = value;
            OnPropertyChanged(nameof(Parameter));
            // Key and name are overwritten only for a non-null parameter whose Exists is true;
            // setting null or a missing parameter keeps the previous key and name.
            if (_parameter is { Exists: true })
            {
                ParameterKey = _parameter.Key;
                ParameterName = _parameter.Name;
            }
        }
    }

    /// <summary>
    /// Ключ параметра
    /// </summary>
    public string ParameterKey { get; set; }

    /// <summary>
    /// Имя параметра
    /// </summary>
    public string ParameterName { get; set; }

    /// <summary>
    /// Строка, что заменяем (поиск)
    /// </summary>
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

    /// <summary>
    /// Строка, на которую заменяем (замена)
    /// </summary>
    public string ToReplace
    {
        get => _toReplace;
        set
        {
            if (_toReplace == value)
                return;
            // In Clone, the cloned ViewParameter has Exists false, so assigning it does not
            // overwrite the ParameterKey and ParameterName copied just before.
            _toReplace = value;
            OnPropertyChanged(nameof(ToReplace));
        }
    }

    /// <summary>
    /// Правильная запись
    /// </summary>
    public bool Valid => Parameter != null && !string.IsNullOrEmpty(ToFind) && ToReplace != null;

    /// <summary>
    /// Глубокое клонирование
    /// </summary>
    public FindAndReplaceParameter Clone() => new()
    {
        ParameterKey = ParameterKey,
        ParameterName = ParameterName,
        Parameter = Parameter?.Clone(),
        ToFind = ToFind,
        ToReplace = ToReplace
    };
}
