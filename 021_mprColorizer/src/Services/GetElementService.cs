/*
 * Gathers Revit elements that pass an ElementApplyFilter from different scopes (the whole active
 * document, its loaded links, the active view or a given set of views) and finds sample parameters
 * and ElementId values for filter setup. The constructor captures the active document and active
 * graphical view once, and every method works against that snapshot. Element queries run a Revit
 * collector over non-type elements and then test each one in memory with filter.IsMatch. The
 * parameter helpers instead narrow elements by the filter's built-in categories and return the
 * first parameter found by name.
 */
namespace mprColorizer.Services;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using RenbeRia;
using RenbeRia.Utils;
using mprColorizer.Extensions;
using System.Linq;

public class GetElementService
{
    private readonly Document _doc;
    private readonly View _view;
    
    /// <summary>
    /// Reads the active document and view only here, so switching documents or views later is not
    /// reflected; create a new instance to pick them up.
    /// </summary>
    public GetElementService()
    {
        _doc = ModPlus.UiApplication.ActiveUIDocument.Document;
        _view = ModPlus.UiApplication.ActiveUIDocument.ActiveGraphicalView;
    }

    public List<Element> GetElementsByFilterInModel(ElementApplyFilter filter)
    {
        // IsMatch runs as a LINQ predicate over every non-type element, so its cost grows with
        // model size.
        var result = new FilteredElementCollector(_doc)
            .WhereElementIsNotElementType()
            .Where(filter.IsMatch).ToList();
        return result;
    }
    
    public List<Element> GetElementsByFilterInModelAndLinkFiles(ElementApplyFilter filter)
    {
        var result = new List<Element>();
        result.AddRange(new FilteredElementCollector(_doc)
            .WhereElementIsNotElementType()
            .Where(filter.IsMatch));
        // Each link instance is visited, but several instances can point at the same linked
        // document.
        var links = new FilteredElementCollector(_doc).OfClass(typeof(RevitLinkInstance)).OfType<RevitLinkInstance>();
        var linkDocuments = new HashSet<Document>();
        foreach (var link in links)
        {
            var linkDocument = link.GetLinkDocument();
            // Unloaded links have no document and are skipped. HashSet.Add returns false for a
            // document already seen, so a file placed three times is scanned once.
            if (linkDocument == null || !linkDocuments.Add(linkDocument))
                continue;
            // Host and link elements are appended without id deduplication, because element ids
            // are only unique within one document.
            result.AddRange(new FilteredElementCollector(linkDocument)
                .WhereElementIsNotElementType()
                .Where(filter.IsMatch));
        }

        return result;
    }
    
    public List<Element> GetElementsByFilterInCurrentView(ElementApplyFilter filter)
    {
        // A view-scoped collector yields only elements visible in the captured active view.
        return new FilteredElementCollector(_doc, _view.Id)
            .WhereElementIsNotElementType()
            .Where(filter.IsMatch).ToList();
    }

    public List<Element> GetElementsByFilterInViews(ElementApplyFilter filter, List<View> views)
    {
        var result = new List<Element>();
        var resultIds = new HashSet<ElementId>();
        foreach (var view in views)
        {
            var elements = new FilteredElementCollector(_doc, view.Id)
                .WhereElementIsNotElementType()
                .Where(filter.IsMatch);
            foreach (var element in elements)
            {
                // Deduplicates across views while keeping first-seen order: views A {1,2} and B
                // {2,3} give [1,2,3]. An empty view list returns an empty list.
                if (resultIds.Add(element.Id))
                    result.Add(element);
            }
        }

        return result;
    }

    /// <summary>
    /// Получить первый найденный экземпляр параметра с соблюдением фильтра
    /// </summary>
    public Parameter GetParameter(ElementApplyFilter filter)
    {
        // Only the first equality parameter's name is used. First() throws
        // InvalidOperationException if the filter has none.
        var parameterName = filter.EqualityParameters.First().Name;
        var filterByBic = new ElementMulticategoryFilter(
            filter.Categories.Select(i => i.SourceBuiltInCategory).ToList());

        var collector = new FilteredElementCollector(_doc)
            .WhereElementIsNotElementType()
            .WherePasses(filterByBic);
        // Returns the parameter from the first element in the filter's categories that has it, or
        // null if no element does.
        foreach (Element element in collector)
        {
            var parameter = element.GetParameterFromInstanceOrType(parameterName);
            if (parameter == null)
                continue;
            return parameter;
        }

        return null;
    }
    
    /// <summary>
    /// Получить ElementId для фильтра на основе StorageType.ElementId
    /// </summary>
    /// <param name="categories">Фильтр по категории</param>
    /// <param name="parameterName">Имя параметра</param>
    /// <param name="parameterDisplayValue">Текстовое значение параметра. Так как для категорий уровень и разделы можно указать только одним параметром - я сравниваю только по нему.
    /// В теории, можно использовать ParameterValueProvider, но мне показалось, что такой вариант - больше запутывает</param>
    public ElementId GetParameterElementIdValue(IList<BuiltInCategory> categories, string parameterName, string parameterDisplayValue)
    {
        var filterByBic = new ElementMulticategoryFilter(categories);
        foreach (var element in new FilteredElementCollector(_doc).WhereElementIsNotElementType().WherePasses(filterByBic))
        {
            var parameter = element.GetParameterFromInstanceOrType(parameterName);
            // Matches on the displayed text from AsValueString, not on the stored id, and returns
            // the first element whose text equals parameterDisplayValue.
            if (parameter != null && parameter.AsValueString() == parameterDisplayValue)
                return parameter.AsElementId();
        }

        // InvalidElementId signals that no element showed that display value.
        return ElementId.InvalidElementId;
    }

    /// <summary>
    /// Получить словарь параметров, содержащий только первые найденные экземпляры параметров фильтра
    /// </summary>
    /// <param name="filter">Фильтр</param>
    /// <returns>Ключ: Имя параметра, Values: Найденный параметр</returns>
    public Dictionary<string, Parameter> GetParametersFromElements(ElementApplyFilter filter)
    {
        // Empty names are dropped and duplicates merged, so the Add below never hits an existing
        // key.
        var allParameterNames = filter.EqualityParameters.Select(i => i.Name)
            .Where(i => !string.IsNullOrEmpty(i)).Distinct().ToList();
        var filterByBic = new ElementMulticategoryFilter(
            filter.Categories.Select(i => i.SourceBuiltInCategory).ToList());
        // ToList materializes the collector once so each parameter name can rescan the same
        // elements.
        var elements = new FilteredElementCollector(_doc)
            .WhereElementIsNotElementType()
            .WherePasses(filterByBic)
            .ToList();
        var result = new Dictionary<string, Parameter>();
        foreach (string paramName in allParameterNames)
        {
            foreach (Element element in elements)
            {
                var parameter = element.GetParameterFromInstanceOrType(paramName);
                if (parameter == null)
                    continue;
                // The first element that has the parameter wins and the scan stops. Names found on
                // no element are left out of the dictionary.
                result.Add(paramName, parameter);
                break;
            }
        }

        return result;
    }
}
