/*
 * Reloads a Revit or CAD link type from a new model path and reports success only when the element
 * afterwards holds an absolute path matching the requested one, ignoring case.
 * UpdateExternalFileReference picks the load call by element type. HasPathUpdated then re-reads
 * the external file reference and compares the user-visible path strings.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using System;

namespace obmeRio.Helpers
{
    using ModPlusAPI;

    /// <summary>
    /// Класс обновляет путь к файлу связи (Revit или CAD) и проверяет, что путь действительно изменился.
    /// </summary>
    internal static class ExternalFileUtilsAdapter
    {
        public static bool UpdateExternalFileReference(Document document, ElementId typeId, ModelPath modelPath)
        {
            if (document is null || typeId == null || modelPath is null)
                return false;

            // Получаем элемент по Id
            Element element = document.GetElement(typeId);
            
            if (element is null)
                return false;
            
            switch (element)
            {
                // Revit links reload with a default WorksetConfiguration. CAD links take the
                // user-visible path string instead of a ModelPath. Any other element type returns
                // false without loading.
                case RevitLinkType revitLinkType:
                    revitLinkType.LoadFrom(modelPath, new WorksetConfiguration());
                    break;
                case CADLinkType cadLinkType:
                    cadLinkType.LoadFrom(ModelPathUtils.ConvertModelPathToUserVisiblePath(modelPath));
                    break;
                default:
                    return false;
            }

            // Exceptions from LoadFrom are not caught here. A load that completes but keeps the
            // old path yields false.
            return HasPathUpdated(element, modelPath);
        }

        private static bool HasPathUpdated(Element element, ModelPath expectedModelPath)
        {
            if (!element.IsExternalFileReference())
                return false;

            ExternalFileReference externalFileReference = element.GetExternalFileReference();
            if (externalFileReference is null)
                return false;

            string expectedPath = ModelPathUtils.ConvertModelPathToUserVisiblePath(expectedModelPath);
            string actualPath = ModelPathUtils.ConvertModelPathToUserVisiblePath(externalFileReference.GetAbsolutePath());
            // A blank actual path counts as failure even when the load call returned normally.
            return !string.IsNullOrWhiteSpace(actualPath)
                   && string.Equals(actualPath, expectedPath, StringComparison.OrdinalIgnoreCase);
        }
    }
}
