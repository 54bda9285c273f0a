using RenbeRia.Utils;

namespace ixriDor.Models;

/// <summary>
/// Условие набора фильтров: линейные элементы, которые проходят фильтр
/// </summary>
public class Condition
{
    /// <summary>
    /// Фильтр элементов (категории и значения параметров)
    /// </summary>
    public ElementApplyFilter ElementApplyFilter { get; set; } = new();

    /// <summary>
    /// Копия условия с копией фильтра
    /// </summary>
    public Condition Clone() => new() { ElementApplyFilter = ElementApplyFilter.Clone() };
}
