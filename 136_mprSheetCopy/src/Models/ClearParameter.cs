using ModPlusAPI.Abstractions;

namespace mprSheetCopy.Models;

/// <summary>
/// Параметр, который нужно очистить
/// </summary>
public class ClearParameter : ParameterBase, ICloneable<ClearParameter>
{
    /// <summary>
    /// Валидность
    /// </summary>
    public bool Valid => Parameter != null;

    /// <inheritdoc />
    public ClearParameter Clone() => new ClearParameter
        {Parameter = Parameter?.Clone(), ParameterKey = ParameterKey, ParameterName = ParameterName};
}
