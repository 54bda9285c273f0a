/*
 * Limits interactive picking to vertical structural columns from concrete or precast concrete
 * families. The same test is available as a static method for checking elements obtained in other
 * ways. References such as faces or edges are never allowed.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI.Selection;
using RenbeRia.Utils;

namespace elmeVio.Revit
{
    public class ColumnsSelectionFilter : ISelectionFilter
    {
        public bool AllowElement(Element elem)
        {
            return IsAllowableElement(elem);
        }

        public bool AllowReference(Reference reference, XYZ position)
        {
            return false;
        }

        public static bool IsAllowableElement(Element elem)
        {
            // Category is checked for null before Category.Is is called on it.
            if (elem is FamilyInstance fi
                && fi.Category != null
                && fi.IsValidObject
                && fi.StructuralType == StructuralType.Column
                && fi.Category.Is(BuiltInCategory.OST_StructuralColumns)
                && !fi.IsSlantedColumn
                && fi.Symbol.Family.StructuralMaterialType
                    is StructuralMaterialType.Concrete
                    or StructuralMaterialType.PrecastConcrete)
            {
                return true;
            }

            return false;
        }
    }
}
