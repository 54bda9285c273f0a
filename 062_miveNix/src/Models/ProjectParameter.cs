namespace miveNix.Models;

/// <summary>
/// Параметр проекта (привязанный к категориям)
/// </summary>
public class ProjectParameter : WipeItem
{
    public ProjectParameter(ParameterElement parameterElement)
        : base(parameterElement)
    {
        IsShared = parameterElement is SharedParameterElement;
    }

    /// <summary>
    /// Параметр общий
    /// </summary>
    public bool IsShared { get; }
}
