namespace mprMaterialManager.Services
{
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Models;
    using ModPlusAPI;
    using ModPlusAPI.Enums;
    using ModPlusAPI.Services;
    using Utils;

    /// <summary>
    /// Замена материалов в элементах, которые их используют
    /// </summary>
    public class ChangeMaterialService
    {
        /// <summary>
        /// Итоги последней замены: элементы, в которых материал заменен, и элементы, где он задан не
        /// параметром или слоем типа (окраска, геометрия семейства) и остался прежним
        /// </summary>
        public ResultService ResultService { get; } = new ResultService();

        /// <summary>
        /// Заменить материалы на новый в параметрах материала элементов, их типов и в слоях
        /// многослойных типов, в одной транзакции
        /// </summary>
        /// <param name="doc">Документ</param>
        /// <param name="materialsToChange">Заменяемые материалы</param>
        /// <param name="newMaterial">Новый материал</param>
        public void ChangeMaterialInElements(Document doc, IList<MaterialWrapper> materialsToChange, MaterialWrapper newMaterial)
        {
            ResultService.Clear();
            var oldIds = new HashSet<ElementId>(materialsToChange.Select(m => m.Id));
            using (var t = new Transaction(doc))
            {
                t.Start(Language.GetPluginLocalName(ModPlusConnector.Instance.Name));
                foreach (var elementId in materialsToChange.SelectMany(m => m.ElementIds).Distinct())
                {
                    var element = doc.GetElement(elementId);
                    if (element == null)
                        continue;

                    // The element's own material parameters, then those of its type and the layers of a
                    // layered type: a wall's material is usually set in its type.
                    var changed = ChangeInParameters(element, oldIds, newMaterial.Id);
                    if (doc.GetElement(element.GetTypeId()) is ElementType type)
                        changed |= ChangeInParameters(type, oldIds, newMaterial.Id) | ChangeInLayers(type, oldIds, newMaterial.Id);
                    if (element is ElementType elementType)
                        changed |= ChangeInLayers(elementType, oldIds, newMaterial.Id);

                    // The report lists each element by name and id, as changed or as left with its material
                    ResultService.Add(element.Name, elementId.ToString(), changed ? ResultItemType.Success : ResultItemType.Warning);
                }

                t.Commit();
            }
        }

        private static bool ChangeInParameters(Element element, HashSet<ElementId> oldIds, ElementId newId)
        {
            var changed = false;
            foreach (var parameter in element.Parameters.OfType<Parameter>())
            {
                if (parameter.IsReadOnly || !MaterialUtils.IsMaterialDataType(parameter.Definition) ||
                    !oldIds.Contains(parameter.AsElementId()))
                    continue;
                parameter.Set(newId);
                changed = true;
            }

            return changed;
        }

        private static bool ChangeInLayers(ElementType type, HashSet<ElementId> oldIds, ElementId newId)
        {
            if (!(type is HostObjAttributes host) || !(host.GetCompoundStructure() is { } structure))
                return false;
            var layers = structure.GetLayers();
            var changed = false;
            foreach (var layer in layers.Where(l => oldIds.Contains(l.MaterialId)))
            {
                layer.MaterialId = newId;
                changed = true;
            }

            if (changed)
            {
                structure.SetLayers(layers);
                host.SetCompoundStructure(structure);
            }

            return changed;
        }
    }
}
