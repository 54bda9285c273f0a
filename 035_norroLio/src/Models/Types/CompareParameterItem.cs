namespace norroLio.Models.Types;

using Generic;

/// <summary>
/// Элемент сравнения параметров
/// </summary>
public class CompareParameterItem
{
    public CompareParameterItem(List<ParamItem> paramItems)
    {
        // The name comes from the first item that has one, since a parameter may be missing (null)
        // in some documents.
        Name = paramItems.FirstOrDefault(p => p?.Name != null)?.Name;
        // A null item or value becomes a localized placeholder, so a parameter missing in one
        // document still counts as a difference.
        Values = paramItems.Select(p => p?.Value ?? ModPlusAPI.Language.GetItem("t18")).ToList();
        if (Values.Distinct().Count() > 1)
            IsDifferent = true;
    }

    /// <summary>
    /// Значение параметра в документах слева направо
    /// </summary>
    public List<string> Values { get; set; }

    /// <summary>
    /// Название параметра
    /// </summary>
    public string? Name { get; }

    /// <summary>
    /// Различны ли значения в документах или нет
    /// </summary>
    public bool IsDifferent { get; }
}
