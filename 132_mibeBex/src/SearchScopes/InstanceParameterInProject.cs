/*
 * Searches the writable string parameters of non-type elements that pass the element filter, and
 * yields one result item for each parameter that matches. In empty-value mode it returns
 * parameters whose string is null or empty. Otherwise it tests each parameter's string against the
 * search criteria. Each item carries ReplaceInParameter with the instance flag set, so a replace
 * writes straight to the parameter. Nothing is returned when the element filter is empty.
 */
namespace mibeBex.SearchScopes;

using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ModPlusAPI;
using SearchResultItems;

/// <summary>
/// Параметр экземпляра в проекте
/// </summary>
[RequiresParameterSettings]
public class InstanceParameterInProject : ParameterSearchScope
{
    /// <inheritdoc/>
    public override string Name => nameof(InstanceParameterInProject);

    /// <inheritdoc/>
    public override string DisplayName => Language.GetItem("ss20");

    /// <inheritdoc/>
    public override IEnumerable<SearchResultItem> Search(UIApplication uiApplication, SearchSettings searchSettings)
    {
        // Filter is empty element
        if (searchSettings.ElementApplyFilter.IsEmpty())
            yield break;

        // Empty-value mode ends with yield break, so the regular matching below never runs in the
        // same call.
        if (searchSettings.SearchEmptyValues)
        {
            // Search empty parameters
            foreach (var element in SearchScope.GetCollector(uiApplication, searchSettings)
                         .WhereElementIsNotElementType()
                         .Where(searchSettings.ElementApplyFilter.IsMatch))
            {
                // Passing true keeps built-in parameters as well as user ones. An empty identifier
                // lets every parameter through; otherwise a parameter matches by shared GUID, by
                // built-in enum name, or by its definition name ignoring case.
                foreach (var parameter in GetAllowableParameters(element, true)
                             .Where(p => IsMatchParameter(p, searchSettings.ParameterIdentifier))
                             .Where(p => string.IsNullOrEmpty(p.AsString())))
                {
                    var displayGroup = $"{DisplayName}. {Language.GetItem("h16")} \"{parameter.Definition.Name}\"";
                    // The shown value is the localized empty-value text with a fixed marker string
                    // as the match result. InvalidElementId is passed as the type, which the
                    // instance branch of ReplaceInParameter ignores.
                    yield return new ParameterSearchResultItem(
                        element,
                        Language.GetItem("emptyValue"),
                        "|~S~||~E~|",
                        displayGroup,
                        parameter,
                        true,
                        ElementId.InvalidElementId,
                        ReplaceInParameter);
                }
            }

            // End search empty parameters
            yield break;
        }

        // Regular search
        foreach (var element in SearchScope.GetCollector(uiApplication, searchSettings)
                     .WhereElementIsNotElementType()
                     .Where(searchSettings.ElementApplyFilter.IsMatch))
        {
            foreach (var parameter in GetAllowableParameters(element, true)
                         .Where(p => IsMatchParameter(p, searchSettings.ParameterIdentifier)))
            {
                // A null or empty result means no match, and the parameter is skipped.
                string searchResult = SearchScope.IsMatchSearchCriteria(parameter.AsString(), searchSettings);
                if (string.IsNullOrEmpty(searchResult))
                    continue;
                
                var displayGroup = $"{DisplayName}. {Language.GetItem("h16")} \"{parameter.Definition.Name}\"";
                yield return new ParameterSearchResultItem(
                    element,
                    parameter.AsString(),
                    searchResult,
                    displayGroup,
                    parameter,
                    true,
                    ElementId.InvalidElementId,
                    ReplaceInParameter);
            }
        }
    }
}
