namespace miveNix.Models;

/// <summary>
/// Фильтр видов
/// </summary>
public class ViewFilter : WipeItem
{
    public ViewFilter(FilterElement filterElement, bool isUsed)
        : base(filterElement)
    {
        IsUsed = isUsed;
    }

    /// <summary>
    /// Фильтр применен хотя бы на одном виде или шаблоне
    /// </summary>
    public bool IsUsed { get; }
}
