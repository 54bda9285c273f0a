/*
 * Element sources: whole model, active view, or user pick with or without filtering.
 */
namespace mprCopyParameterValues.Enums;

public enum SelectionVariant
{
    InModel,
    OnView,
    Picked,
    PickedNoFilter
}
