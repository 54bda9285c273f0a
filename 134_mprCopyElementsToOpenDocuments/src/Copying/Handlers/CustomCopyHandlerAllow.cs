using Autodesk.Revit.DB;

namespace mprCopyElementsToOpenDocuments.Copying.Handlers;

/// <inheritdoc />
public class CustomCopyHandlerAllow : IDuplicateTypeNamesHandler
{
    /// <inheritdoc />
    public DuplicateTypeAction OnDuplicateTypeNamesFound(DuplicateTypeNamesHandlerArgs args) => DuplicateTypeAction.UseDestinationTypes;
}
