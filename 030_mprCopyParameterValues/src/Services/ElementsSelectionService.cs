/*
 * Collects Revit elements to process and finds elements related to a given one. GetElements
 * gathers candidates from the whole model, the active view or an interactive pick, optionally
 * narrowed to family instances or groups. It then applies the element filter unless the pick was
 * requested without filtering or the filter is empty. The other public methods follow
 * relationships from one element: hosted children within a supplied set, nested family instances
 * found recursively, and group members. The filtered path and the relationship methods produce
 * lazy sequences that are evaluated on each enumeration.
 */
namespace mprCopyParameterValues.Services;

using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using RenbeRia.Utils;
using mprCopyParameterValues.Enums;

public class ElementsSelectionService
{
    private readonly UIApplication _uiApplication;

    public ElementsSelectionService(UIApplication uiApplication)
    {
        _uiApplication = uiApplication;
    }

    public IEnumerable<Element> GetElements(
        SelectionVariant selectionVariant, ElementApplyFilter elementApplyFilter, bool onlyFamilies, bool onlyGroups)
    {
        var unfilteredElements = GetUnfilteredElements(selectionVariant, onlyFamilies, onlyGroups);
        // The filtered branch returns a lazy iterator over the collector or picked set, while the
        // unfiltered branch is materialized with ToList. For example, PickedNoFilter with a
        // non-empty filter still returns every picked element.
        return selectionVariant != SelectionVariant.PickedNoFilter && !elementApplyFilter.IsEmpty()
            ? GetElementsByFilter(elementApplyFilter, unfilteredElements)
            : unfilteredElements.ToList();
    }

    /// <summary>
    /// Compares host ids as integers and yields each element in allElements hosted by hostElement.
    /// Family instances and openings are matched by Host; rebar, area and path reinforcement and
    /// rebar containers by a valid GetHostId; stacked wall members by their stacked wall owner.
    /// Elements of any other type are skipped.
    /// </summary>
    public IEnumerable<Element> GetChildElements(Element hostElement, IEnumerable<Element> allElements)
    {
        var hostId = hostElement.Id.IntegerValue;
        foreach (var element in allElements)
        {
            switch (element)
            {
                // All cases share one body, so any matching pattern yields the element; a null
                // Host fails the property pattern instead of throwing.
                case FamilyInstance familyInstance when familyInstance.Host is { Id.IntegerValue: var fHostId } &&
                                                        fHostId == hostId:
                case Rebar rebar when rebar.GetHostId() is var rHostId &&
                                      rHostId != ElementId.InvalidElementId &&
                                      rHostId.IntegerValue == hostId:
                case AreaReinforcement areaReinforcement when
                    areaReinforcement.GetHostId() is var arHostId &&
                    arHostId != ElementId.InvalidElementId &&
                    arHostId.IntegerValue == hostId:
                case PathReinforcement pathReinforcement when
                    pathReinforcement.GetHostId() is var prHostId &&
                    prHostId != ElementId.InvalidElementId &&
                    prHostId.IntegerValue == hostId:
                case RebarContainer rebarContainer when
                    rebarContainer.GetHostId() is var rcHostId &&
                    rcHostId != ElementId.InvalidElementId &&
                    rcHostId.IntegerValue == hostId:
                case Opening { Host.Id.IntegerValue: var openingHostId } when openingHostId == hostId:
                case Wall { IsStackedWallMember: true } wall when wall.StackedWallOwnerId.IntegerValue == hostId:
                    yield return element;
                    break;
            }
        }
    }

    /// <summary>
    /// Depth-first: each nested family instance is yielded before its own nested instances,
    /// recursing through GetSubComponentIds. Sub-components that are not family instances are
    /// skipped together with their subtrees.
    /// </summary>
    public IEnumerable<FamilyInstance> GetNestedFamilies(FamilyInstance parentFamilyInstance)
    {
        foreach (var subComponentId in parentFamilyInstance.GetSubComponentIds())
        {
            if (parentFamilyInstance.Document.GetElement(subComponentId) is not FamilyInstance nestedFamilyInstance)
                continue;

            yield return nestedFamilyInstance;

            foreach (var nestedFamily in GetNestedFamilies(nestedFamilyInstance))
            {
                yield return nestedFamily;
            }
        }
    }

    /// <summary>
    /// Resolves every member id in the group's own document; the sequence is lazy.
    /// </summary>
    public IEnumerable<Element> GetChildren(Group group) =>
        group.GetMemberIds().Select(elementId => group.Document.GetElement(elementId));

    private IEnumerable<Element> GetUnfilteredElements(
        SelectionVariant selectionVariant, bool onlyFamilies, bool onlyGroups)
    {
        var uiDocument = _uiApplication.ActiveUIDocument;
        var doc = uiDocument.Document;

        switch (selectionVariant)
        {
            case SelectionVariant.InModel:
                // onlyFamilies is checked first, so it wins when both flags are true.
                if (onlyFamilies)
                    return new FilteredElementCollector(doc)
                        .WhereElementIsNotElementType()
                        .OfClass(typeof(FamilyInstance));

                return onlyGroups
                    ? new FilteredElementCollector(doc).WhereElementIsNotElementType().OfClass(typeof(Group))
                    : new FilteredElementCollector(doc).WhereElementIsNotElementType();
            // Same as the model case, but the collector is limited to elements visible in the
            // active view.
            case SelectionVariant.OnView:
                if (onlyFamilies)
                    return new FilteredElementCollector(doc, doc.ActiveView.Id)
                        .WhereElementIsNotElementType()
                        .OfClass(typeof(FamilyInstance));

                return onlyGroups
                    ? new FilteredElementCollector(doc, doc.ActiveView.Id)
                        .WhereElementIsNotElementType()
                        .OfClass(typeof(Group))
                    : new FilteredElementCollector(doc, doc.ActiveView.Id)
                        .WhereElementIsNotElementType();
            case SelectionVariant.Picked:
            case SelectionVariant.PickedNoFilter:
                // Both pick variants prompt the user the same way; only GetElements treats them
                // differently. Cancelling the pick yields an empty sequence instead of propagating
                // the exception.
                try
                {
                    if (onlyFamilies)
                        return uiDocument.Selection
                            .PickObjects(ObjectType.Element, new OnlyFamiliesSelectionFilter())
                            .Select(r => doc.GetElement(r));

                    return onlyGroups
                        ? uiDocument.Selection
                            .PickObjects(ObjectType.Element, new OnlyGroupsSelectionFilter())
                            .Select(r => doc.GetElement(r))
                        : uiDocument.Selection
                            .PickObjects(ObjectType.Element)
                            .Select(r => doc.GetElement(r));
                }
                catch (Autodesk.Revit.Exceptions.OperationCanceledException)
                {
                    return Enumerable.Empty<Element>();
                }

            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Lazily yields the elements the filter matches, keeping their order.
    /// </summary>
    private IEnumerable<Element> GetElementsByFilter(ElementApplyFilter applyFilter, IEnumerable<Element> elements)
    {
        foreach (var element in elements)
        {
            if (applyFilter.IsMatch(element))
                yield return element;
        }
    }
}
