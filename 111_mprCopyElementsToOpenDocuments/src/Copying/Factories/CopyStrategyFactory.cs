/*
 * Picks the copy strategy for a Revit element. Elements in one fixed category go to the conduit
 * strategy. Any other element gets the first entry in an ordered type list whose type its runtime
 * type derives from. Every strategy is built once in the constructor and reused, so repeated calls
 * for like elements return the same instance, which lets callers group elements by strategy.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using mprCopyElementsToOpenDocuments.Copying.Strategies;
using mprCopyElementsToOpenDocuments.Copying.Strategies.Impl;

namespace mprCopyElementsToOpenDocuments.Copying.Factories;

public class CopyStrategyFactory
{
    private readonly DefaultCopyStrategy _defaultCopyStrategy;
    private readonly ConduitStandardCopyStrategy _conduitStandardCopyStrategy;
    /// <summary>
    /// Order matters because the first match wins: derived types sit before their bases, so a
    /// ViewSheet matches ViewSheet before reaching View, and a GroupType matches before
    /// ElementType.
    /// </summary>
    private readonly List<(Type type, IElementCopyStrategy)> _strategies;

    public IElementCopyStrategy GetStrategy(Element element)
    {
        if (IsConduitStandard(element))
            return _conduitStandardCopyStrategy;

        var elementType = element.GetType();

        foreach (var (type, strategy) in _strategies)
        {
            if (type.IsAssignableFrom(elementType))
                return strategy;
        }

        return _defaultCopyStrategy;
    }

    private static bool IsConduitStandard(Element element) => element?.Category?.Id.Value == -2008144L;

    public CopyStrategyFactory()
    {
        _defaultCopyStrategy = new DefaultCopyStrategy();
        _conduitStandardCopyStrategy = new ConduitStandardCopyStrategy();

        _strategies =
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
            (typeof(Element), new DefaultCopyStrategy())
        ];
    }
}
