/*
 * Finds the project's image-reference parameters and URL text parameters, and answers per-element
 * questions about them. GetParameters scans non-type elements that have a category. For each
 * category and type pair it reads the instance parameters of the first element, plus that type's
 * own parameters. Equal parameters are merged by name and by instance-or-type kind, and every
 * category they were seen in is recorded. Those category sets drive
 * IsParameterAvailableInCategories, while GetUrl and GetWritableImageParameter read or locate the
 * matching parameter on an element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using mprQRCode.Models;
using RenbeRia.Utils;

namespace mprQRCode.Services;

public class ParameterService
{
    public void GetParameters(
        Document doc,
        out List<ParameterInfo> imageParameters,
        out List<ParameterInfo> urlParameters)
    {
        var paramList = new List<ParameterInfo>();
        var urlParamList = new List<ParameterInfo>();
        var addedParameters = new Dictionary<string, ParameterInfo>();

        // Collect parameters per category and element type, reading only one element per
        // unique category/type pair.
        var processedTypesByCategory = new Dictionary<ElementId, HashSet<ElementId>>();
        foreach (var element in new FilteredElementCollector(doc)
                     .WhereElementIsNotElementType()
                     .Where(e => e.Category != null))
        {
            var elementTypeId = element.GetTypeId();
            // A category and type pair that was already seen is skipped, so only the first element
            // of a new category, or of a new type within a known category, is read.
            if (processedTypesByCategory.TryGetValue(element.Category.Id, out var processedTypeIds))
            {
                if (!processedTypeIds.Add(elementTypeId))
                    continue;
            }
            else
            {
                processedTypesByCategory.Add(element.Category.Id, new HashSet<ElementId> { elementTypeId });
            }

            CollectParameters(
                element,
                true,
                paramList,
                urlParamList,
                addedParameters,
                element.Category.Id);

            // Elements without a type, or whose type id does not resolve to an ElementType,
            // contribute only instance parameters.
            if (elementTypeId != ElementId.InvalidElementId
                && doc.GetElement(elementTypeId) is ElementType elementType)
            {
                CollectParameters(
                    elementType,
                    false,
                    paramList,
                    urlParamList,
                    addedParameters,
                    element.Category.Id);
            }
        }

        imageParameters = paramList
            .OrderBy(p => p.Name, StringComparer.CurrentCulture)
            .ToList();
        urlParameters = urlParamList
            .OrderBy(p => p.Name, StringComparer.CurrentCulture)
            .ToList();
    }

    public bool IsParameterAvailableInCategories(
        Document doc,
        ElementApplyFilter elementApplyFilter,
        ParameterInfo parameterInfo)
    {
        // With no categories in the filter, every parameter counts as available.
        if (elementApplyFilter.Categories.Count == 0)
            return true;

        // True when at least one filter category resolves in this document and the parameter was
        // seen in it; categories that Category.GetCategory cannot resolve are ignored.
        return elementApplyFilter.Categories
            .Select(c => Category.GetCategory(doc, c.SourceBuiltInCategory))
            .Any(c => c != null && parameterInfo.CategoryIds.Contains(c.Id));
    }

    public string GetUrl(
        Element element,
        ParameterInfo parameterInfo)
    {
        var parameter = parameterInfo?.GetSameParameter(element);
        if (parameter == null ||
            !parameter.HasValue)
            return null;

        // Empty or whitespace-only text counts as no URL; other text is trimmed, e.g. " abc "
        // becomes "abc".
        var url = parameter.AsString();
        return string.IsNullOrWhiteSpace(url)
            ? null
            : url.Trim();
    }

    public Parameter GetWritableImageParameter(
        Element element,
        ParameterInfo parameterInfo)
    {
        // Null is returned for a missing, read-only, non-ElementId or non-image parameter, and
        // QrCodeService reports that case as an error.
        var parameter = parameterInfo?.GetSameParameter(element);
        if (parameter == null ||
            parameter.IsReadOnly)
            return null;

        if (parameter.StorageType != StorageType.ElementId)
            return null;

        return IsImageParameter(parameter)
            ? parameter
            : null;
    }

    private void CollectParameters(
        Element element,
        bool isInstanceParameter,
        ICollection<ParameterInfo> imageParameters,
        ICollection<ParameterInfo> urlParameters,
        IDictionary<string, ParameterInfo> addedParameters,
        ElementId categoryId)
    {
        // An exception while reading an element's parameters drops that element's remaining
        // parameters silently; entries already added stay.
        try
        {
            foreach (var parameter in element.Parameters.OfType<Parameter>())
            {
                var isImageParameter = IsImageParameter(parameter);
                if (!isImageParameter &&
                    !IsUrlParameter(parameter))
                    continue;

                // Example: an instance parameter named Link gets the key "Link|True", and a type
                // parameter with the same name gets "Link|False", so the two stay separate
                // entries.
                var key = $"{parameter.Definition.Name}|{isInstanceParameter}";
                if (addedParameters.TryGetValue(key, out var parameterInfo))
                {
                    // A repeat only records the extra category; the first ParameterInfo and the
                    // list it went into are kept.
                    parameterInfo.CategoryIds.Add(categoryId);
                    continue;
                }

                parameterInfo = new ParameterInfo(parameter, isInstanceParameter);
                parameterInfo.CategoryIds.Add(categoryId);
                addedParameters.Add(key, parameterInfo);

                if (isImageParameter)
                    imageParameters.Add(parameterInfo);
                else
                    urlParameters.Add(parameterInfo);
            }
        }
        catch (Exception)
        {
        }
    }

    private bool IsImageParameter(Parameter parameter)
    {
        if (parameter?.Definition == null)
            return false;

        // The kind is decided by the definition's spec type alone; a parameter without a
        // definition is neither kind.
        return parameter.Definition.GetDataType() == SpecTypeId.Reference.Image;
    }

    private bool IsUrlParameter(Parameter parameter)
    {
        if (parameter?.Definition == null)
            return false;

        return parameter.Definition.GetDataType() == SpecTypeId.String.Url;
    }
}
