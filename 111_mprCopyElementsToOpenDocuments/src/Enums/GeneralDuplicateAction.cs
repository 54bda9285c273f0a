/*
 * Chooses which duplicate-type handler CreateCopyPasteOptionsByDuplicateAction sets on the paste
 * options.
 */
namespace mprCopyElementsToOpenDocuments.Enums;

public enum GeneralDuplicateAction
{
    UseDestinationTypes,
    Abort,
    DefaultBehavior
}
