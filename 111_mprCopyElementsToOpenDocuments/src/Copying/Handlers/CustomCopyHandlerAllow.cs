/*
 * Duplicate-type handler that tells Revit to reuse the target document's same-named types.
 */
using Autodesk.Revit.DB;

namespace mprCopyElementsToOpenDocuments.Copying.Handlers;

public class CustomCopyHandlerAllow : IDuplicateTypeNamesHandler
{
    public DuplicateTypeAction OnDuplicateTypeNamesFound(DuplicateTypeNamesHandlerArgs args) => DuplicateTypeAction.UseDestinationTypes;
}
