/*
 * Takes a snapshot of a Revit ElementType: its family and type names, its category name (null when
 * the type has no category) and the parameter list from RevitDataFactory.
 */
namespace norroLio.Models.Types;

using Autodesk.Revit.DB;
using Factories;
using Generic;

/// <summary>
/// Обертка для типа
/// </summary>
public class TypeWrapper
{
    public TypeWrapper(ElementType elementType)
    {
        CategoryName = elementType.Category?.Name;
        FamilyName = elementType.FamilyName;
        ParamItems = RevitDataFactory.GetParametersItems(elementType);
        TypeName = elementType.Name;
    }

    public string FamilyName { get; }
    
    public List<ParamItem> ParamItems { get; }

    public string TypeName { get; }

    public string? CategoryName { get; }
}
