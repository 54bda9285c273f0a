/*
 * Finds element types whose own name meets the search criteria and lets the user rename them.
 * Family symbols are filtered out after the collector query. Each hit carries a label from
 * BuildName and an action that validates the new name before assigning it.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using mibeBex.SearchResultItems;
using ModPlusAPI;
using System.Collections.Generic;
using System.Linq;

namespace mibeBex.SearchScopes;

/// <summary>
/// Типы
/// </summary>
public class TypeName : SearchScope
{
    /// <inheritdoc />
    public override string Name => nameof(TypeName);

    /// <inheritdoc />
    public override string DisplayName => Language.GetItem("ss7");

    /// <inheritdoc />
    public override IEnumerable<SearchResultItem> Search(UIApplication uiApplication, SearchSettings searchSettings)
    {
        foreach (ElementType elementType in
                 GetCollector(uiApplication, searchSettings, false)
                     .WhereElementIsElementType()
                     .OfClass(typeof(ElementType))
                     .OfType<ElementType>()
                     .Where(t => t is not FamilySymbol))
        {
            string? isMatch = IsMatchSearchCriteria(elementType.Name, searchSettings);
            if (string.IsNullOrEmpty(isMatch))
                continue;

            yield return new ElementSearchResultItem(
                elementType,
                BuildName(elementType),
                isMatch,
                DisplayName,
                (element, newValue) =>
                {
                    // Validation runs first, so an invalid name throws before Name is touched and
                    // the type keeps its old name.
                    RevitNameValidator.ThrowIfInvalid(newValue);
                    element.Name = newValue;
                });
        }
    }

    private string BuildName(ElementType elementType)
    {
        var familyName = elementType.Category?.Name ?? string.Empty;
        var f = elementType.FamilyName;
        var t = elementType.Name;
        // A type with no category, or with an empty category name, gets "Family - Type". Otherwise
        // the category comes first: category Walls, family Basic Wall and type Generic give "Walls
        // - Basic Wall - Generic".
        return string.IsNullOrEmpty(familyName)
            ? f + " - " + t
            : $"{familyName} - {f} - {t}";
    }
}
