using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace RenbeRia.Models
{
    /// <summary>
    /// Аргументы события изменения списка выбранных элементов
    /// </summary>
    public class ElementSelectionChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Аргументы события изменения списка выбранных элементов
        /// </summary>
        /// <param name="document">Документ</param>
        /// <param name="elementIds">Список идентификаторов элементов</param>
        public ElementSelectionChangedEventArgs(Document document, ISet<ElementId> elementIds)
        {
            Document = document;
            SelectedElementIds = elementIds;
        }

        /// <summary>
        /// Документ
        /// </summary>
        public Document Document { get; }

        /// <summary>
        /// Список идентификаторов элементов
        /// </summary>
        public ISet<ElementId> SelectedElementIds { get; }
    }
}
