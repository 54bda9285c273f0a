namespace miveNix.Models;

/// <summary>
/// Общий параметр документа
/// </summary>
public class SharedParameter : WipeItem
{
    public SharedParameter(SharedParameterElement sharedParameterElement, bool isBound)
        : base(sharedParameterElement)
    {
        Guid = sharedParameterElement.GuidValue;
        IsBound = isBound;
    }

    /// <summary>
    /// Идентификатор общего параметра
    /// </summary>
    public Guid Guid { get; }

    /// <summary>
    /// Параметр привязан к категориям как параметр проекта
    /// </summary>
    public bool IsBound { get; }

    /// <inheritdoc />
    public override bool IsMatch(string searchText) =>
        base.IsMatch(searchText) || Guid.ToString().IndexOf(searchText.Trim(), StringComparison.OrdinalIgnoreCase) >= 0;
}
