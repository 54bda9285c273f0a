/*
 * Reads and writes the Layers section of the user's standards file, where each LayersList element
 * holds one named list of layers. Loading turns every LayersList element into a model whose layers
 * come from its LayerTableRecord children. Saving writes only deletable lists back and has
 * StandardsFunctions replace the whole section. Errors are caught and shown: loading then returns
 * null, and saving returns without rethrowing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using ModPlusAPI.Windows;
using peldeNia.Models;
using peldeNia.Services;

namespace peldeNia.Standards
{
    /// <summary>
    /// Функции списков слоев
    /// </summary>
    public static class LayersFunctions
    {
        /// <summary>
        /// Списки слоев из файла стандартов пользователя
        /// </summary>
        public static List<LayersList> GetListOfLayers()
        {
            try
            {
                var xLayers = StandardsFunctions.LoadSection("Layers");
                // A file without a Layers section yields an empty list rather than null; null
                // means loading failed.
                return xLayers is null ? new List<LayersList>() : GetLayersListsFromXElement(xLayers).ToList();
            }
            catch (System.Exception exception)
            {
                ExceptionBox.Show(exception);
                return null;
            }
        }

        /// <summary>
        /// Сохранение списков слоев
        /// </summary>
        public static void SaveLayersToStorageFile(List<LayersList> layersLists)
        {
            try
            {
                // ToList forces the lazy builder inside the try, so errors from layer
                // serialization are shown here and the file is not touched.
                StandardsFunctions.SaveSection("Layers", GetLayersListXElements(layersLists).ToList());
            }
            catch (System.Exception exception)
            {
                ExceptionBox.Show(exception);
            }
        }

        /// <summary>
        /// Элементы XML списков слоев, которые можно удалить
        /// </summary>
        public static IEnumerable<XElement> GetLayersListXElements(List<LayersList> layersLists)
        {
            // Lists with CanDelete false are not written; everything read back is flagged
            // deletable.
            foreach (var layersList in layersLists.Where(l => l.CanDelete))
            {
                var element = new XElement("LayersList");
                element.SetAttributeValue("Name", layersList.Name);
                element.SetAttributeValue("Selected", layersList.Selected);
                // Each layer becomes its own child element, and GetLayersListsFromXElement reads
                // them back only from LayerTableRecord children, so both sides must agree on that
                // element name.
                foreach (var layer in layersList.Layers)
                    element.Add(layer.ToXml());
                yield return element;
            }
        }

        /// <summary>
        /// Списки слоев из раздела Layers
        /// </summary>
        public static IEnumerable<LayersList> GetLayersListsFromXElement(XElement xLayers)
        {
            foreach (var element in xLayers.Elements("LayersList"))
            {
                // Name is null when the attribute is missing, and a list with no LayerTableRecord
                // children reads back with an empty Layers list, never null.
                yield return new LayersList
                {
                    Name = element.Attribute("Name")?.Value,
                    CanDelete = true,
                    Selected = bool.TryParse(element.Attribute("Selected")?.Value, out var b) && b,
                    Layers = element.Elements("LayerTableRecord").Select(e => e.GetLayerData()).ToList()
                };
            }
        }
    }
}
