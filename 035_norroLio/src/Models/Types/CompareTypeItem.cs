/*
 * Holds one row of a type comparison across documents. The constructor sets only the type's
 * identity; the parameter comparisons, difference count and per-document presence flags are
 * assigned afterwards through the public setters.
 */
namespace norroLio.Models.Types;

/// <summary>
/// Элемент сравнения типов
/// </summary>
public class CompareTypeItem
{
    public CompareTypeItem(string familyName, string typeName, string? categoryName)
    {
        FamilyName = familyName;
        TypeName = typeName;
        CategoryName = categoryName;
    }

    /// <summary>
    /// Defaults to an empty array, so the property is not null before a caller assigns it.
    /// </summary>
    public IReadOnlyList<CompareParameterItem> CompareParameters { get; set; } = Array.Empty<CompareParameterItem>();

    // Сведения о типе (семейство и имя)
    public string FamilyName { get; }
    public string TypeName { get; }
    public string? CategoryName { get; }

    public int CountDifferences { get; set; }

    public IReadOnlyList<bool> PresenceByDocument { get; set; }
}
