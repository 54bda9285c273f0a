/*
 * Leaf tree node holding one distinct display value of a parameter, its kind, and the elements
 * that share it.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using mprContextFilter.Enums;

namespace mprContextFilter.Models;

public class RevitParameterValue : BaseTreeItem
{
    public RevitParameterValue(string displayValue, ParameterValueKind kind, RevitParameter parentParameter, List<Element> elements)
    {
        DisplayValue = displayValue;
        Kind = kind;
        ParentParameter = parentParameter;
        Elements = elements;
        // The ids are a separate list built once from the elements received here.
        ElementIds = elements.Select(e => e.Id).ToList();
    }

    public RevitParameter ParentParameter { get; }

    public List<Element> Elements { get; }

    public List<ElementId> ElementIds { get; }

    public string DisplayValue { get; }

    public ParameterValueKind Kind { get; }
}
