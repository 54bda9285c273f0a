/*
 * Contract each copy strategy implements: Copy handles one browser item with its element, and
 * CopyBatch handles a whole group. CopyService calls only CopyBatch, passing the shared paste
 * options and settings.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using mprCopyElementsToOpenDocuments.Models;

namespace mprCopyElementsToOpenDocuments.Copying.Strategies;

public interface IElementCopyStrategy
{
    void Copy(
        RevitDocument originalDocument,
        RevitDocument targetDocument,
        (BrowserItem browserItem, Element element) element,
        CopyPasteOptions copyPasteOptions,
        TabSettings settings);

    void CopyBatch(
        RevitDocument originalDocument,
        RevitDocument targetDocument,
        IEnumerable<(BrowserItem browserItem, Element element)> elements,
        CopyPasteOptions copyPasteOptions,
        TabSettings settings);
}
