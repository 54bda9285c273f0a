/*
 * Collects the non-type elements of the active document that pass the given filter, and returns
 * every such element when the filter is empty.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RenbeRia.Utils;

namespace mprQRCode.Services;

public class GetElementService
{
    private readonly UIDocument _uiDoc;

    public GetElementService(UIDocument uiDoc)
    {
        _uiDoc = uiDoc;
    }

    public List<Element> GetElements(
        ElementApplyFilter elementApplyFilter)
    {
        IEnumerable<Element> elements = new FilteredElementCollector(_uiDoc.Document)
            .WhereElementIsNotElementType();
        // The match test is applied lazily and runs once per element during the ToList call.
        if (!elementApplyFilter.IsEmpty())
            elements = elements.Where(elementApplyFilter.IsMatch);

        return elements.ToList();
    }
}
