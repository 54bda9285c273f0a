/*
 * Picks the copy strategy for a Revit element. Elements whose category id equals one fixed
 * built-in value get a dedicated strategy. Any other element gets the strategy of the first list
 * entry whose type the element's runtime type is assignable to.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using mprCopyElementsToOpenDocuments.Copying.Strategies;
using mprCopyElementsToOpenDocuments.Copying.Strategies.Impl;

namespace mprCopyElementsToOpenDocuments.Copying.Factories;

public class CopyStrategyFactory
{
    private readonly DefaultCopyStrategy _defaultCopyStrategy = new();
    private readonly ConduitStandardCopyStrategy _conduitStandardCopyStrategy = new();

    /// <summary>
    /// The first match wins, so order matters: GroupType comes before ElementType and ViewSheet
    /// before View, so these subclasses reach their own strategies. The Element entry matches any
    /// element. The instances are created once per factory, so callers can group elements by
    /// strategy reference.
    /// </summary>
    private readonly List<(Type Type, IElementCopyStrategy Strategy)> _strategies =
    [
        (typeof(GroupType), new GroupTypeCopyStrategy()),
        (typeof(ElementType), new ElementTypeCopyStrategy()),
        (typeof(FilterElement), new FilterElementCopyStrategy()),
        (typeof(ViewSheet), new SheetCopyStrategy()),
        (typeof(View), new ViewCopyStrategy()),
        (typeof(Family), new FamilyCopyStrategy()),
        (typeof(Material), new MaterialCopyStrategy()),
        (typeof(ColorFillScheme), new ColorFillSchemeCopyStrategy()),
        (typeof(AssemblyInstance), new AssemblyCopyStrategy()),
        (typeof(Element), new DefaultCopyStrategy()) // default
    ];

    public IElementCopyStrategy GetStrategy(Element element)
    {
        if (IsConduitStandard(element))
        {
            return _conduitStandardCopyStrategy;
        }

        var elementType = element.GetType();

        foreach (var (type, strategy) in _strategies)
        {
            if (type.IsAssignableFrom(elementType))
            {
                return strategy;
            }
        }

        return _defaultCopyStrategy;
    }
    
    /// <summary>
    /// The null-conditional makes a null element or an element without a category return false.
    /// </summary>
    private static bool IsConduitStandard(Element element) =>
        element?.Category != null && element.Category.Id.Value == -2008144L;
}
