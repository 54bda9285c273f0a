using System.ComponentModel;
using mprContextFilter.Enums;

namespace mprContextFilter.Models;

/// <summary>
/// Preset value entry: the shown text plus the kind that tells a real value apart from special
/// entries such as the no-parameter group.
/// </summary>
public class PreSetRevitParameterValue
{
    /// <summary>
    /// Отображаемое значение
    /// </summary>
    public string DisplayValue { get; set; }

    /// <summary>
    /// Тип значения
    /// </summary>
    [DefaultValue(ParameterValueKind.Value)]
    public ParameterValueKind Kind { get; set; }
}
