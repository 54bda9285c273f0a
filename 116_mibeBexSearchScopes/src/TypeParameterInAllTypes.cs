/*
 * Searches the string values of type parameters on element types that have a category and pass the
 * element filter, yielding one result per qualifying parameter. The parameter identifier from the
 * settings decides which parameters are checked, and type-name parameters are skipped in both
 * modes. SearchEmptyValues chooses between reporting parameters that have no value and matching
 * values against the criteria. Both branches build the same description and pass
 * ReplaceInParameter to the result.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using mibeBex.SearchResultItems;
using ModPlusAPI;
using System.Collections.Generic;
using System.Linq;

namespace mibeBex.SearchScopes;

/// <summary>
/// Parameter in all types
/// </summary>
[RequiresParameterSettings]
public class TypeParameterInAllTypes : ParameterSearchScope
{
    /// <inheritdoc />
    public override string Name => nameof(TypeParameterInAllTypes);

    /// <inheritdoc />
    public override string DisplayName => Language.GetItem("typeParameterInAllTypes");

    /// <inheritdoc />
    public override IEnumerable<SearchResultItem> Search(
        UIApplication uiApplication,
        SearchSettings searchSettings)
    {
        // With an empty element filter the scope yields nothing. Because Search is an iterator,
        // this check and the clear below run only when enumeration starts, not when Search is
        // called.
        if (searchSettings.ElementApplyFilter.IsEmpty())
            yield break;

        ClearProcessedTypeParameters();
        foreach (ElementType elementType in
                 GetCollector(uiApplication, searchSettings, false)
                     .WhereElementIsElementType().OfClass(typeof(ElementType))
                     .OfType<ElementType>()
                     .Where(t => t.Category != null) // нам нужны только типы, пригодные для фильтров
                     .Where(searchSettings.ElementApplyFilter.IsMatch))
        {
            // Пустые значения - отдельно
            if (searchSettings.SearchEmptyValues)
            {
                foreach (var parameter in GetAllowableParameters(elementType, true)
                             .Where(p => IsMatchParameter(p, searchSettings.ParameterIdentifier))
                             .Where(p => !IsNameParameter(p))
                             .Where(p => string.IsNullOrEmpty(p.AsString())))
                {
                    string descr = DisplayName + ". " + Language.GetItem("h17") + " \"" + parameter.Definition.Name + "\"";
                    yield return new ParameterSearchResultItem(
                        elementType,
                        Language.GetItem("emptyValue"),
                        "|~S~||~E~|",
                        descr,
                        parameter,
                        false,
                        elementType.Id,
                        ReplaceInParameter);
                }
            }
            else
            {
                foreach (var parameter in GetAllowableParameters(elementType, true)
                             .Where(p => IsMatchParameter(p, searchSettings.ParameterIdentifier))
                             .Where(p => !IsNameParameter(p)))
                {
                    var isMatch = IsMatchSearchCriteria(parameter.AsString(), searchSettings);
                    if (string.IsNullOrEmpty(isMatch))
                        continue;

                    // The description combines the scope name, a localized label and the quoted
                    // parameter name, so the user can tell which parameter of the type matched.
                    string descr = DisplayName + ". " + Language.GetItem("h17") + " \"" + parameter.Definition.Name + "\"";
                    yield return new ParameterSearchResultItem(
                        elementType,
                        parameter.AsString(),
                        isMatch,
                        descr,
                        parameter,
                        false,
                        elementType.Id,
                        ReplaceInParameter);
                }
            }
        }
    }

    /// <summary>
    /// Returns true only for internal definitions whose built-in id is one of the two type-name
    /// parameters. Any other definition stays in the search.
    /// </summary>
    private static bool IsNameParameter(Parameter parameter)
    {
        return parameter.Definition is InternalDefinition internalDefinition &&
               internalDefinition.BuiltInParameter is BuiltInParameter.ALL_MODEL_TYPE_NAME or BuiltInParameter.SYMBOL_NAME_PARAM;
    }
}
