/*
 * Picks one MEP element, gathers every element joined to it through connectors of the system
 * nearest the picked point, and detaches that group from the system inside one transaction group.
 * The first transaction removes the group's boundary connectors from the system; if that fails and
 * the system is dividable, the elements are copied in place and the originals deleted. The second
 * transaction runs only if the group still shares exactly one system: it retries removal (only
 * after recreation), or else clears a curve's system type and deletes the system the curve then
 * reports. The outcome is reported per element and the resulting ids are selected.
 */
namespace syriRix.Commands
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Mechanical;
    using Autodesk.Revit.DB.Plumbing;
    using Autodesk.Revit.UI;
    using Autodesk.Revit.UI.Selection;
    using RenbeRia;
    using ModPlusAPI;
    using ModPlusAPI.Enums;
    using ModPlusAPI.Services;
    using ModPlusAPI.Windows;
    using SelectionFilters;
    using Element = Autodesk.Revit.DB.Element;
    using Mechanical = Autodesk.Revit.DB.Mechanical;
    using MepSystem = Autodesk.Revit.DB.MEPSystem;
    using Plumbing = Autodesk.Revit.DB.Plumbing;

    /// <summary>
    /// Отключить элемент от системы
    /// </summary>
    [Regeneration(RegenerationOption.Manual)]
    [Transaction(TransactionMode.Manual)]
    public class DisconnectFromSystemCommand : IExternalCommand
    {
        /// <inheritdoc/>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // Sent before the try block, so it runs even when the user cancels the pick.
            Statistic.SendCommandStarting(ModPlusConnector.Instance, 5);
            try
            {
                var uiDoc = commandData.Application.ActiveUIDocument;
                var doc = uiDoc.Document;
                var result = new ResultService();

                // Pressing Esc here throws Revit's OperationCanceledException, which is caught
                // below and turned into Cancelled.
                var element = PickMepElement(uiDoc, Language.GetItem("msg9"), out XYZ pickedPoint);
                // The ids are collected before any change, so they describe the network as it was
                // picked.
                var ids = GetAllConnectedElements(element, pickedPoint);

                var mepSystem = GetMepSystem(doc, element, pickedPoint);
                if (mepSystem == null)
                {
                    result.Add(Language.GetItem("msg10"), ResultItemType.Error);
                    result.Show(ModPlus.GetRevitWindowHandle());
                    return Result.Cancelled;
                }

                // Name and dividability are read now because the system object may be deleted or
                // replaced by the transactions below.
                var systemName = mepSystem.Name;
                var systemIsDividable = mepSystem.IsSystemDividable();

                var isSystemRecreated = false;
                using (var tg = new TransactionGroup(doc, Language.GetPluginLocalName(ModPlusConnector.Instance.Name, 5)))
                {
                    tg.Start();
                    using (var t = new Transaction(doc, "Remove elements from system"))
                    {
                        t.Start();
                        // Success is judged by what the elements report afterwards, not by whether
                        // Remove threw.
                        var removed = TryRemoveElementsFromSystem(doc, mepSystem, ids);
                        if (!removed && systemIsDividable)
                        {
                            // Recreated copies get new ids, so every later step must use this
                            // returned list instead of the original ids.
                            ids = RecreateElements(doc, ids);
                            isSystemRecreated = true;
                        }

                        // Re-read from the current ids: null means the elements no longer share a
                        // single system.
                        mepSystem = GetMepSystem(doc, ids);
                        t.Commit();
                    }

                    if (mepSystem != null)
                    {
                        using var t = new Transaction(doc, "Reset system");
                        t.Start();

                        // The short-circuit means removal is retried only for recreated elements;
                        // otherwise it falls straight to resetting the curve's system type.
                        var removedAndRecreate = isSystemRecreated && TryRemoveElementsFromSystem(doc, mepSystem, ids);
                        if (!removedAndRecreate)
                        {
                            if (ids.Select(i => doc.GetElement(i))
                                .OfType<MEPCurve>().FirstOrDefault() is MEPCurve mepCurve)
                            {
                                ResetSystemType(mepCurve);
                                // Regeneration is needed so the curve's connectors report the
                                // system created after the reset before it is looked up and
                                // deleted.
                                doc.Regenerate();
                                var resultIdToEdit = GetMepSystem(mepCurve)?.Id;
                                if (resultIdToEdit != null)
                                    doc.Delete(resultIdToEdit);
                            }
                        }

                        t.Commit();
                        // Read after commit so the report reflects the final state of the group.
                        mepSystem = GetMepSystem(doc, ids);
                    }

                    // Assimilate merges both transactions into one undo step named after the
                    // plugin.
                    tg.Assimilate();
                }

                // A different name counts as success, no system is informational, and the same
                // name means the elements stayed in their system.
                if (mepSystem != null && systemName != mepSystem.Name)
                {
                    foreach (var elementId in ids)
                    {
                        result.Add(string.Format(Language.GetItem("msg11"), systemName, mepSystem.Name), $"{elementId}", ResultItemType.Successfully);
                    }
                }
                else if (mepSystem == null)
                {
                    foreach (var elementId in ids)
                    {
                        result.Add(string.Format(Language.GetItem("msg12"), systemName), $"{elementId}", ResultItemType.Information);
                    }
                }
                else
                {
                    foreach (var elementId in ids)
                    {
                        result.Add(string.Format(Language.GetItem("msg13"), mepSystem.Name), $"{elementId}", ResultItemType.Error);
                    }
                }

                result.Show(ModPlus.GetRevitWindowHandle());
                // After recreation these are the ids of the copies, so the new elements end up
                // selected.
                uiDoc.Selection.SetElementIds(ids);
                return Result.Succeeded;
            }
            catch (OperationCanceledException)
            {
                return Result.Cancelled;
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                return Result.Cancelled;
            }
            catch (Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
                return Result.Failed;
            }
        }

        /// <summary>
        /// Copies the still-existing elements with a zero offset and then deletes the originals;
        /// the copy must come first because it reads the originals. Ids that no longer resolve are
        /// dropped, and an all-missing input yields an empty list without touching the document.
        /// </summary>
        private List<ElementId> RecreateElements(Document doc, ICollection<ElementId> elementIds)
        {
            var elements = elementIds.Where(id => doc.GetElement(id) != null).ToList();
            if (elements.Count == 0)
                return new List<ElementId>();

            var copied = ElementTransformUtils.CopyElements(doc, elements, XYZ.Zero);
            doc.Delete(elements);
            return copied.ToList();
        }

        /// <summary>
        /// Returns false at once for a null system or an empty id list, and when no connector
        /// qualifies for removal.
        /// </summary>
        private bool TryRemoveElementsFromSystem(Document doc, MepSystem system, ICollection<ElementId> elementIds)
        {
            if (system == null || elementIds == null || elementIds.Count == 0)
                return false;

            // ToList forces the lazy enumeration now, before system.Remove changes the connectors
            // it reads.
            var connectorsForRemoval = GetConnectorsForSystemRemoval(doc, system, elementIds).ToList();
            if (connectorsForRemoval.Count == 0)
                return false;

            var connectors = new ConnectorSet();
            foreach (var connector in connectorsForRemoval.Skip(0))
            {
                connectors.Insert(connector);
            }

            var oldSystemId = system.Id;

            // Exceptions from Remove are swallowed; the checks after regeneration decide the
            // result instead.
            try
            {
                system.Remove(connectors);
            }
            catch
            {
                // ignore
            }

            doc.Regenerate();
            // The system can be deleted outright when it loses its connectors, which counts as
            // success.
            if (!system.IsValidObject)
                return true;

            if (doc.GetElement(oldSystemId) == null)
                return true;
            // Otherwise success only if none of the elements still has a connector in the old
            // system.
            return !HasMepSystem(doc, elementIds, oldSystemId);
        }

        /// <summary>
        /// Duplicate ids are collapsed by the set, so each element's connectors are examined once.
        /// </summary>
        private IEnumerable<Autodesk.Revit.DB.Connector> GetConnectorsForSystemRemoval(
            Document doc,
            MepSystem system,
            IEnumerable<ElementId> elementIds)
        {
            var selectedElementIds = new HashSet<ElementId>(elementIds);

            foreach (var elementId in selectedElementIds)
            {
                var connectorManager = GetConnectorManager(doc.GetElement(elementId));
                if (connectorManager == null)
                    continue;

                foreach (var connector in connectorManager.Connectors.OfType<Autodesk.Revit.DB.Connector>()
                             .Where(c => IsConnectorValidForSystemRemoval(c, system, selectedElementIds)))
                {
                    yield return connector;
                }
            }
        }

        /// <summary>
        /// Keeps only End connectors of the given system that lie on the group's edge: a connector
        /// with no End connector of another element attached, or one whose neighbour is outside the
        /// selection. For a selected chain A–B, A's free end qualifies, but the A–B joint does not
        /// because B is selected too.
        /// </summary>
        private bool IsConnectorValidForSystemRemoval(
            Autodesk.Revit.DB.Connector connector,
            MepSystem system,
            ISet<ElementId> selectedElementIds)
        {
            if (connector.ConnectorType != ConnectorType.End
                || connector.MEPSystem?.Id != system.Id)
            {
                return false;
            }

            var connectedConnectors = connector.AllRefs.OfType<Autodesk.Revit.DB.Connector>()
                .Where(c => c.Owner.Id != connector.Owner.Id && c.ConnectorType == ConnectorType.End)
                .ToList();

            return connectedConnectors.Count == 0
                   || connectedConnectors.Any(c => !selectedElementIds.Contains(c.Owner.Id));
        }

        /// <summary>
        /// Returns the picked element and the point on it where the user clicked, used later to
        /// choose the nearest connector.
        /// </summary>
        private Element PickMepElement(UIDocument uiDoc, string promptMessage, out XYZ pickedPoint)
        {
            var selectedObject = uiDoc.Selection.PickObject(
                ObjectType.Element,
                new FittingConnectSelectionFilter(),
                promptMessage);
            pickedPoint = selectedObject.GlobalPoint;
            return uiDoc.Document.GetElement(selectedObject);
        }

        /// <summary>
        /// Takes the first connector of any type that has a system; returns null for elements
        /// without a connector manager.
        /// </summary>
        private MepSystem GetMepSystem(Element element)
        {
            var connectorManager = GetConnectorManager(element);

            return connectorManager?.Connectors.OfType<Autodesk.Revit.DB.Connector>()
                .FirstOrDefault(c => c.MEPSystem != null)?.MEPSystem;
        }

        /// <summary>
        /// Resolves the system of the End connector nearest the picked point; null when there is
        /// none or the id is not an MEPSystem.
        /// </summary>
        private MepSystem GetMepSystem(Document doc, Element element, XYZ pickedPoint)
        {
            var systemId = GetSystemId(element, pickedPoint);
            return systemId == null ? null : doc.GetElement(systemId) as MepSystem;
        }

        /// <summary>
        /// Returns a system only if every existing element shares exactly one. For example, A in
        /// {S1, S2} and B in {S1} gives S1; any element with no system, an empty intersection, or
        /// more than one common system gives null. Ids that no longer resolve are skipped, and if
        /// none resolve the result is null.
        /// </summary>
        private MepSystem GetMepSystem(Document doc, IEnumerable<ElementId> elementIds)
        {
            if (doc == null || elementIds == null)
                return null;

            HashSet<ElementId> commonSystemIds = null;

            foreach (var element in elementIds.Select(doc.GetElement).Where(existingElement => existingElement != null))
            {
                var systemIds = new HashSet<ElementId>(GetMepSystemIds(element));
                if (systemIds.Count == 0)
                    return null;

                if (commonSystemIds == null)
                    commonSystemIds = systemIds;
                else
                    commonSystemIds.IntersectWith(systemIds);

                if (commonSystemIds.Count == 0)
                    return null;
            }

            return commonSystemIds?.Count == 1
                ? doc.GetElement(commonSystemIds.First()) as MepSystem
                : null;
        }

        /// <summary>
        /// True as soon as any existing element has a connector in the given system.
        /// </summary>
        private bool HasMepSystem(Document doc, IEnumerable<ElementId> elementIds, ElementId systemId)
        {
            if (doc == null || elementIds == null || systemId == null)
                return false;

            return elementIds.Select(doc.GetElement)
                .Where(element => element != null)
                .Any(element => GetMepSystemIds(element).Contains(systemId));
        }

        /// <summary>
        /// Distinct system ids across all connectors of the element; empty, not null, when it has
        /// no connector manager.
        /// </summary>
        private IEnumerable<ElementId> GetMepSystemIds(Element element)
        {
            var connectorManager = GetConnectorManager(element);

            return connectorManager?.Connectors.OfType<Autodesk.Revit.DB.Connector>()
                .Where(c => c.MEPSystem != null)
                .Select(c => c.MEPSystem.Id)
                .Distinct()
                ?? Enumerable.Empty<ElementId>();
        }

        /// <summary>
        /// Only MEP curves and family instances with an MEP model have connectors here; every other
        /// element yields null, which callers treat as having no connectors.
        /// </summary>
        private ConnectorManager GetConnectorManager(Element element)
        {
            switch (element)
            {
                case MEPCurve mepCurve:
                    return mepCurve.ConnectorManager;
                case FamilyInstance familyInstance:
                    return familyInstance.MEPModel?.ConnectorManager;
                default:
                    return null;
            }
        }

        /// <summary>
        /// The start element is always included, even if it has no connectors. A null system id
        /// makes the walk follow only connectors that have no system.
        /// </summary>
        private ICollection<ElementId> GetAllConnectedElements(Element startElement, XYZ pickedPoint)
        {
            var connectedElements = new List<ElementId>();

            if (startElement == null)
                return connectedElements;

            var targetSystemId = GetSystemId(startElement, pickedPoint);
            ProcessConnector(new HashSet<ElementId>(), connectedElements, startElement, targetSystemId);

            return connectedElements;
        }

        private void ProcessConnector(
            HashSet<ElementId> visitedElements,
            List<ElementId> connectedElements,
            Element element,
            ElementId targetSystemId)
        {
            // Add returns false for an already visited element, which stops loops in the network;
            // recursion depth grows with the length of the connected chain.
            if (element == null || !visitedElements.Add(element.Id))
                return;

            connectedElements.Add(element.Id);
            var connectorManager = GetConnectorManager(element);
            if (connectorManager == null)
                return;

            foreach (var connector in connectorManager.Connectors.OfType<Autodesk.Revit.DB.Connector>())
            {
                // Connectors of the start element outside the target system are not followed, so
                // branches of other systems are left out.
                if (!IsConnectorInSystem(connector, targetSystemId))
                    continue;
                foreach (var relatedConnector in connector.AllRefs.OfType<Autodesk.Revit.DB.Connector>())
                {
                    if (!IsValidConnection(connector, relatedConnector, targetSystemId))
                        continue;

                    ProcessConnector(visitedElements, connectedElements, relatedConnector.Owner, targetSystemId);
                }
            }
        }

        /// <summary>
        /// Only End connectors count; among those with a system, the one whose origin is closest to
        /// the picked point decides. Returns null if the element has no End connectors or none of
        /// them is in a system.
        /// </summary>
        private ElementId GetSystemId(Element startElement, XYZ pickedPoint)
        {
            var connectorManager = GetConnectorManager(startElement);

            var connectors = connectorManager?.Connectors.OfType<Autodesk.Revit.DB.Connector>()
                .Where(c => c.ConnectorType == ConnectorType.End)
                .ToList();
            if (connectors == null || connectors.Count == 0)
                return null;

            var systemConnectors = connectors.Where(c => c.MEPSystem != null);
            return systemConnectors.OrderBy(c => c.Origin.DistanceTo(pickedPoint)).Select(c => c.MEPSystem.Id).FirstOrDefault();
        }

        /// <summary>
        /// Rejects references back to the same element and non-End connectors, so only real links
        /// to other elements are followed.
        /// </summary>
        private bool IsValidConnection(
            Autodesk.Revit.DB.Connector sourceConnector,
            Autodesk.Revit.DB.Connector relatedConnector,
            ElementId targetSystemId)
        {
            if (relatedConnector.Owner.Id == sourceConnector.Owner.Id
                || relatedConnector.ConnectorType != ConnectorType.End)
            {
                return false;
            }

            return IsConnectorInSystem(relatedConnector, targetSystemId);
        }

        /// <summary>
        /// With a null target, connectors match only when they have no system.
        /// </summary>
        private bool IsConnectorInSystem(Autodesk.Revit.DB.Connector connector, ElementId targetSystemId)
        {
            return targetSystemId == null
                ? connector.MEPSystem == null
                : connector.MEPSystem?.Id == targetSystemId;
        }

        /// <summary>
        /// Only ducts and pipes are handled; other curves are left unchanged. The parameter is set
        /// only when it is writable and stores an element id.
        /// </summary>
        private static void ResetSystemType(MEPCurve mepCurve)
        {
            var systemTypeParameter = mepCurve switch
            {
                Mechanical.Duct duct => duct.get_Parameter(BuiltInParameter.RBS_DUCT_SYSTEM_TYPE_PARAM),
                Plumbing.Pipe pipe => pipe.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM),
                _ => null
            };
            
            if (systemTypeParameter is { IsReadOnly: false } && systemTypeParameter.StorageType == StorageType.ElementId)
                systemTypeParameter.Set(ElementId.InvalidElementId);
        }
    }
}
