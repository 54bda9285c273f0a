/*
 * Writes QR code images into elements' image parameters inside one transaction. Execute walks the
 * filtered elements and handles each type only once when the image parameter is a type parameter.
 * ProcessElement checks for a writable image parameter and a URL, then generates or reuses an
 * image type for that URL and assigns it. Problems are recorded in the shared ResultService
 * instead of being thrown, and Execute returns the number of parameters that were set.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using ModPlusAPI;
using ModPlusAPI.Enums;
using mprQRCode.Models;
using ModPlusAPI.Services;

namespace mprQRCode.Services;

public class QrCodeService
{
    private readonly Document _doc;
    private readonly IQrCodeGenerator _qrCodeGenerator;
    private readonly ParameterService _parameterService;
    private readonly ImageService _imageService;
    private readonly ResultService _resultService;

    public QrCodeService(
        Document doc,
        IQrCodeGenerator qrCodeGenerator,
        ResultService resultService)
    {
        _doc = doc;
        _qrCodeGenerator = qrCodeGenerator;
        _resultService = resultService;
        _parameterService = new ParameterService();
        _imageService = new ImageService(doc);
    }

    public int Execute(
        List<Element> elements,
        Configuration configuration)
    {
        // Holds one image type per URL for this run, matched without regard to case, so a repeated
        // URL creates only one image.
        var imageTypeCache = new Dictionary<string, ImageType>(StringComparer.OrdinalIgnoreCase);
        // With no image parameter selected, the flag falls back to false.
        var isInstanceParameter = configuration.ImageParameter?.IsInstanceParameter ?? false;
        var processedTypes = new HashSet<ElementId>();
        var count = 0;

        using var transaction = new Transaction(_doc, Language.GetItem("m9"));
        transaction.Start();

        foreach (var element in elements)
        {
            // For type parameters, only the first element of each type id is processed; e.g. ten
            // elements of one type give a single attempt.
            if (!isInstanceParameter &&
                !processedTypes.Add(element.GetTypeId()))
                continue;

            if (ProcessElement(element, configuration, imageTypeCache, isInstanceParameter))
                count++;
        }

        // Per-element problems are logged rather than thrown, so the transaction commits whatever
        // values were set.
        transaction.Commit();
        return count;
    }

    private bool ProcessElement(
        Element element,
        Configuration configuration,
        IDictionary<string, ImageType> imageTypeCache,
        bool isInstanceParameter)
    {
        var elementName = GetElementName(element, isInstanceParameter);
        var imageParameter = _parameterService.GetWritableImageParameter(element, configuration.ImageParameter);
        if (imageParameter == null)
        {
            _resultService.Add(
                string.Format(Language.GetItem("m4"), configuration.ImageParameter.Name),
                elementName,
                ResultItemType.Error);
            return false;
        }

        // With SkipExistingImages on, a parameter that already refers to an element is left alone
        // and is neither counted nor logged.
        if (configuration.SkipExistingImages &&
            imageParameter.AsElementId() != ElementId.InvalidElementId)
            return false;

        var url = _parameterService.GetUrl(element, configuration.UrlParameter);
        if (url == null)
        {
            _resultService.Add(
                string.Format(Language.GetItem("m5"), configuration.UrlParameter.Name),
                elementName,
                ResultItemType.Warning);
            return false;
        }

        try
        {
            // A cached image type is reused, and only a cache miss generates a PNG and imports it.
            if (!imageTypeCache.TryGetValue(url, out var imageType))
            {
                var imageBytes = _qrCodeGenerator.CreatePngImage(url, configuration.PixelsPerModule);
                imageType = _imageService.CreateImageType(imageBytes, GetImageName(url));
                imageTypeCache.Add(url, imageType);
            }

            imageParameter.Set(imageType.Id);
            return true;
        }
        catch (Exception exception)
        {
            // Generation, import or assignment errors become an error entry with the exception
            // message, and the loop moves on to the next element.
            _resultService.Add(
                string.Format(Language.GetItem("m6"), exception.Message),
                elementName,
                ResultItemType.Error);
            return false;
        }
    }

    private string GetElementName(Element element, bool isInstanceParameter)
    {
        var elementName = GetTypeName(_doc.GetElement(element.GetTypeId()) as ElementType) ?? element.Name;
        // Instance-level entries append the element id so that results for elements of the same
        // type can be told apart.
        return isInstanceParameter ? $"{elementName} [{element.Id}]" : elementName;
    }

    private string GetTypeName(ElementType elementType)
    {
        if (elementType == null)
            return null;

        var familyName = elementType.FamilyName;
        return string.IsNullOrEmpty(familyName)
            ? elementType.Name
            : familyName + ": " + elementType.Name;
    }

    private string GetImageName(string url)
    {
        // The name is "QR_" plus the URL's hash code as eight hex digits, so equal URLs get equal
        // names; e.g. a hash of 255 gives "QR_000000ff".
        var hash = url.GetHashCode().ToString("x8");
        return "QR_" + hash;
    }
}
