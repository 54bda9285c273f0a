/*
 * Where elements are picked: current document, linked document, or active view.
 */
namespace lanvaZo.Enums;

public enum SelectionOptions
{
    CurDocument,
    LinkDocument,
    ActiveViewCurDoc
}
