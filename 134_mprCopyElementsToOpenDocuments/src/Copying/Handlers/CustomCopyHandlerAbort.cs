using Autodesk.Revit.DB;

namespace mprCopyElementsToOpenDocuments.Copying.Handlers;

/// <inheritdoc />
public class CustomCopyHandlerAbort : IDuplicateTypeNamesHandler
{
    /// <inheritdoc />
    public DuplicateTypeAction OnDuplicateTypeNamesFound(DuplicateTypeNamesHandlerArgs args) => DuplicateTypeAction.Abort;
}
