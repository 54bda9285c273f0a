/*
 * Point the insertion transform is taken from; the values are fixed at 0 to 2.
 */
namespace mprCopyElementsToOpenDocuments.Enums;

public enum InsertionReference
{
    InternalOrigin = 0,
    ProjectBasePoint = 1,
    SharedCoordinates = 2
}
