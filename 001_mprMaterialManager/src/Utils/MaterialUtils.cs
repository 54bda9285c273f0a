/*
 * Collects the ids of every material an element refers to, from three sources: the materials of
 * its geometry, the paint applied to its faces, and any material-typed parameter that holds a
 * value. GetAllMaterialIds merges them into one set, so a material reached by more than one path
 * appears only once.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace mprMaterialManager.Utils
{
    public static class MaterialUtils
    {
        public static bool IsMaterialDataType(Definition definition)
        {
            if (definition is null)
                return false;
            return definition.ParameterType == ParameterType.Material;
        }
        
        public static IEnumerable<ElementId> GetMaterialIdsFromParameters(Element element)
        {
            foreach (Parameter parameter in element.Parameters.OfType<Parameter>())
            {
                if (!IsMaterialDataType(parameter.Definition))
                    continue;

                ElementId materialId = parameter.AsElementId();
                // A material-typed parameter with no material set holds InvalidElementId, so it is
                // skipped and only real assignments are returned.
                if (materialId != ElementId.InvalidElementId)
                    yield return materialId;
            }
        }

        public static HashSet<ElementId> GetAllMaterialIds(Element element)
        {
            HashSet<ElementId> materialIds = new HashSet<ElementId>(element.GetMaterialIds(false));
            // Passing true returns painted materials, which the call with false leaves out.
            materialIds.UnionWith(element.GetMaterialIds(true));
            materialIds.UnionWith(GetMaterialIdsFromParameters(element));
            return materialIds;
        }
    }
}
