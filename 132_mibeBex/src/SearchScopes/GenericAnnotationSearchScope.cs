/*
 * Searches the text parameters of generic annotation instances and of their types, across the
 * document or only the current view, as the subclass decides. Each instance is checked first on
 * its own parameters. Its type is checked only for the first instance of that type, and those
 * results point at that first instance. Every hit becomes a ParameterSearchResultItem that knows
 * whether it came from the instance or the type, so a later replacement can write to the right
 * element.
 */
namespace mibeBex.SearchScopes
{
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using ModPlusAPI;
    using SearchResultItems;

    /// <summary>
    /// Текст в типовых аннотациях: значения текстовых параметров семейства (которые показывают метки
    /// аннотации) у экземпляров и их типов
    /// </summary>
    public abstract class GenericAnnotationSearchScope : ParameterSearchScope
    {
        /// <summary>
        /// Искать только на текущем виде
        /// </summary>
        protected abstract bool IsByView { get; }

        /// <inheritdoc />
        public override IEnumerable<SearchResultItem> Search(UIApplication uiApplication, SearchSettings searchSettings)
        {
            // Because Search is an iterator, this reset runs when enumeration starts, not when
            // Search is called.
            ClearProcessedTypeParameters();

            // A type shared by several annotations is listed once
            var processedTypes = new HashSet<ElementId>();
            // Only instances in the generic annotation category that are FamilyInstance are
            // visited; element types are excluded here and reached through GetTypeId below.
            foreach (var annotation in GetCollector(uiApplication, searchSettings, IsByView)
                         .WhereElementIsNotElementType()
                         .OfCategory(BuiltInCategory.OST_GenericAnnotation)
                         .OfType<FamilyInstance>())
            {
                // Only family parameters (not built-in ones): these are what the labels show
                foreach (var parameter in GetAllowableParameters(annotation, false))
                {
                    var result = Match(parameter, searchSettings);
                    if (result != null)
                        yield return CreateItem(annotation, parameter, result, true, ElementId.InvalidElementId, searchSettings);
                }

                var typeId = annotation.GetTypeId();
                // HashSet.Add returns false for a type already seen, so that type's parameters are
                // searched only with the first annotation of the type.
                if (!processedTypes.Add(typeId))
                    continue;

                // Type results carry typeId, while instance results above carry InvalidElementId.
                foreach (var parameter in GetAllowableParameters(annotation.Document.GetElement(typeId), false))
                {
                    var result = Match(parameter, searchSettings);
                    if (result != null)
                        yield return CreateItem(annotation, parameter, result, false, typeId, searchSettings);
                }
            }
        }

        private static string Match(Parameter parameter, SearchSettings searchSettings)
        {
            // In empty-value mode only empty or null strings count, and they produce a fixed
            // marker string; any non-empty value is not a result.
            if (searchSettings.SearchEmptyValues)
                return string.IsNullOrEmpty(parameter.AsString()) ? "|~S~||~E~|" : null;

            var result = IsMatchSearchCriteria(parameter.AsString(), searchSettings);
            // An empty result from IsMatchSearchCriteria counts as no match, the same as null.
            return string.IsNullOrEmpty(result) ? null : result;
        }

        private SearchResultItem CreateItem(
            FamilyInstance annotation, Parameter parameter, string result, bool isInstanceParameter, ElementId typeId, SearchSettings searchSettings)
        {
            // The group title joins the scope's DisplayName, an instance or type label and the
            // quoted parameter name, so results are grouped per parameter.
            var displayGroup =
                $"{DisplayName}. {Language.GetItem(isInstanceParameter ? "h16" : "h17")} \"{parameter.Definition.Name}\"";
            // In empty-value mode the shown value is the localized empty label instead of the
            // parameter's string; ReplaceInParameter is handed over for applying replacements
            // later.
            return new ParameterSearchResultItem(
                annotation,
                searchSettings.SearchEmptyValues ? Language.GetItem("emptyValue") : parameter.AsString(),
                result,
                displayGroup,
                parameter,
                isInstanceParameter,
                typeId,
                ReplaceInParameter);
        }
    }
}
