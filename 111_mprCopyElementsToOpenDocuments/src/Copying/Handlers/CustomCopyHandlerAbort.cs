/*
 * Duplicate-type handler that makes Revit cancel the paste when type names clash.
 */
using Autodesk.Revit.DB;

namespace mprCopyElementsToOpenDocuments.Copying.Handlers;

public class CustomCopyHandlerAbort : IDuplicateTypeNamesHandler
{
    public DuplicateTypeAction OnDuplicateTypeNamesFound(DuplicateTypeNamesHandlerArgs args) => DuplicateTypeAction.Abort;
}
