using System.Collections.Generic;
using Autodesk.Revit.DB;
using mprCopyElementsToOpenDocuments.Models;

namespace mprCopyElementsToOpenDocuments.Copying.Strategies
{
    /// <summary>
    /// Стратегия копирования элементов
    /// </summary>
    public interface IElementCopyStrategy
    {
        /// <summary>
        /// Выполнить копирование
        /// </summary>
        void Copy(
            RevitDocument originalDocument,
            RevitDocument targetDocument,
            (BrowserItem BrowserItem, Element Element) element,
            CopyPasteOptions copyPasteOptions, 
            TabSettings settings);
        
        /// <summary>
        /// Выполнить групповое копирование элементов
        /// </summary>
        void CopyBatch(
            RevitDocument originalDocument,
            RevitDocument targetDocument,
            IEnumerable<(BrowserItem BrowserItem, Element Element)> elements,
            CopyPasteOptions copyPasteOptions,
            TabSettings settings);
    }
}
