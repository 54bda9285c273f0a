/*
 * Builds an undirected graph of MEP elements physically connected to a start element, limited to
 * one MEP system chosen near the picked point. The constructor first resolves that system, then
 * Build walks connector references breadth-first and fills an adjacency map and a parent map.
 * GetPathTo follows the parent map back from a target, giving a route with the fewest hops.
 * GetLongestPath builds a depth-first spanning tree from the start and follows, at each fork, the
 * subtree that reaches the most elements passing the numbering filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RenbeRia.Utils;

namespace mprNumbering.Services
{
    /// <summary>
    /// Service for (pipeline) systems
    /// </summary>
    public class RouteService
    {
        /// <summary>
        /// Once the graph holds this many elements, no new elements are added. Edges between
        /// elements already in the graph are still recorded.
        /// </summary>
        private const int MaxRouteElements = 100000;
        private readonly Document _doc;
        private readonly ElementApplyFilter _elementApplyFilter;
        private readonly ElementId _systemId;
        /// <summary>
        /// Symmetric adjacency. Each list holds distinct neighbors, and the keys are every reached
        /// element, including the start.
        /// </summary>
        private readonly Dictionary<ElementId, List<ElementId>> _adjacency = new Dictionary<ElementId, List<ElementId>>();
        /// <summary>
        /// BFS discovery parent of every reached element except the start, so each chain back to
        /// the start has the fewest hops.
        /// </summary>
        private readonly Dictionary<ElementId, ElementId> _bfsParents = new Dictionary<ElementId, ElementId>();

        /// <summary>
        /// Initializes a new instance of the <see cref="RouteService"/> class.
        /// </summary>
        /// <param name="startElement">Start element</param>
        /// <param name="pickPoint">Picked point</param>
        /// <param name="elementApplyFilter">Filter for numbering elements</param>
        public RouteService(Element startElement, XYZ pickPoint, ElementApplyFilter elementApplyFilter)
        {
            _doc = startElement.Document;
            _elementApplyFilter = elementApplyFilter;
            StartId = startElement.Id;
            // Must run before Build, because IsAllowedBySystem reads _systemId during the walk.
            _systemId = GetSystemId(startElement, pickPoint);
            Build();
        }

        /// <summary>
        /// Start element id
        /// </summary>
        public ElementId StartId { get; }

        /// <summary>
        /// All elements that are connected as a single graph
        /// </summary>
        public IEnumerable<ElementId> ElementIds => _adjacency.Keys;

        /// <summary>
        /// Represents that system has tails or branches
        /// </summary>
        public bool HasBranches => _adjacency[StartId].Count > 1 || _adjacency.Values.Any(n => n.Count > 2);

        /// <summary>
        /// Returns value that shows that element is element on composite route
        /// </summary>
        /// <param name="element">Element for check</param>
        public static bool IsRouteElement(Element element)
        {
            // True when the element has at least one End or Curve connector in the HVAC, piping or
            // cable tray/conduit domain.
            return GetPhysicalConnectors(element).Any();
        }

        /// <summary>
        /// Get longest path by iterations
        /// </summary>
        public List<Element> GetLongestPath()
        {
            // First pass: an iterative depth-first search from the start. children records the
            // spanning tree, and order receives each element only after all its tree children are
            // finished (post-order).
            var children = new Dictionary<ElementId, List<ElementId>>();
            var order = new List<ElementId>(_adjacency.Count);
            var visited = new HashSet<ElementId> { StartId };
            // Each frame pairs an element with the index of the next neighbor to try, so a popped
            // frame resumes where it stopped.
            var stack = new Stack<KeyValuePair<ElementId, int>>();

            children[StartId] = new List<ElementId>();
            stack.Push(new KeyValuePair<ElementId, int>(StartId, 0));

            // Do not use recursion. Revit element counts can exceed the default thread stack size.
            while (stack.Count > 0)
            {
                var frame = stack.Pop();
                var neighbors = _adjacency[frame.Key];
                var neighborIndex = frame.Value;
                while (neighborIndex < neighbors.Count && visited.Contains(neighbors[neighborIndex]))
                    neighborIndex++;

                // With no unvisited neighbors left, the element is finished and can enter the
                // post-order.
                if (neighborIndex >= neighbors.Count)
                {
                    order.Add(frame.Key);
                    continue;
                }

                var next = neighbors[neighborIndex];
                visited.Add(next);
                children[frame.Key].Add(next);
                children[next] = new List<ElementId>();
                // The parent is pushed back with the advanced index before the child is pushed, so
                // the child is explored first.
                stack.Push(new KeyValuePair<ElementId, int>(frame.Key, neighborIndex + 1));
                stack.Push(new KeyValuePair<ElementId, int>(next, 0));
            }

            var distances = new Dictionary<ElementId, int>();
            var childCounts = new Dictionary<ElementId, int>();
            var nextInPath = new Dictionary<ElementId, ElementId>();

            // Post-order pass builds the farthest route from every element to a leaf.
            foreach (var id in order)
            {
                var distance = 0;
                var childCount = 0;
                ElementId next = null;

                foreach (var child in children[id])
                {
                    // Prefers the child reaching more filtered elements. On a tie, it prefers the
                    // child whose chain holds more elements in total.
                    var isBetterPath = distances[child] > distance
                        || (distances[child] == distance && childCounts[child] > childCount);

                    if (isBetterPath)
                    {
                        distance = distances[child];
                        childCount = childCounts[child];
                        next = child;
                    }
                }

                // Only filtered elements add to distance, but childCounts counts every element in
                // the chain. Example: start S has children A (numbered leaf) and B, and B has
                // numbered leaf C. A and C get (1,1) and B gets (1,2), so B wins the tie and the
                // path is S, B, C.
                distances[id] = distance + (IsNumbered(id) ? 1 : 0);
                childCounts[id] = childCount + 1;
                if (next != null)
                    nextInPath[id] = next;
            }

            var path = new List<Element>();
            var current = StartId;

            // The path always begins at the start and ends at a tree leaf. It includes elements
            // that fail the filter.
            while (current != null)
            {
                path.Add(_doc.GetElement(current));
                current = nextInPath.TryGetValue(current, out var next) ? next : null;
            }

            return path;
        }

        /// <summary>
        /// Returns route from origin element to <paramref name="endId"/> using BFS graph
        /// </summary>
        /// <param name="endId">End element id</param>
        public List<Element> GetPathTo(ElementId endId)
        {
            // Returns null for a null id or for an element outside the graph.
            if (endId == null || !_adjacency.ContainsKey(endId))
                return null;

            var path = new List<Element>();
            var current = endId;
            while (current != null)
            {
                path.Add(_doc.GetElement(current));
                // The start has no parent, so the walk ends there. The list is then reversed to
                // run from the start to the target.
                current = _bfsParents.TryGetValue(current, out var parent) ? parent : null;
            }

            path.Reverse();
            return path;
        }

        /// <summary>
        /// Returns true if element exists and passes the numbering filter
        /// </summary>
        /// <param name="element">Element for check</param>
        public bool IsNumbered(Element element)
        {
            // A missing or empty filter accepts any existing element.
            return element != null && (_elementApplyFilter == null || _elementApplyFilter.IsEmpty() || _elementApplyFilter.IsMatch(element));
        }

        private bool IsNumbered(ElementId id) => IsNumbered(_doc.GetElement(id));

        private void Build()
        {
            // Only newly seen ids are enqueued, so each element is expanded once.
            _adjacency[StartId] = new List<ElementId>();
            var queue = new Queue<ElementId>();
            queue.Enqueue(StartId);

            while (queue.Count > 0)
            {
                var currentId = queue.Dequeue();
                var current = _doc.GetElement(currentId);
                foreach (var nextId in GetConnectedElementIds(current))
                {
                    if (!_adjacency.ContainsKey(nextId))
                    {
                        if (_adjacency.Count >= MaxRouteElements)
                            continue;

                        _adjacency[nextId] = new List<ElementId>();
                        _bfsParents[nextId] = currentId;
                        queue.Enqueue(nextId);
                    }

                    // Edges are added in both directions even when nextId is already known, so
                    // loops are recorded without changing existing parents.
                    AddEdge(currentId, nextId);
                    AddEdge(nextId, currentId);
                }
            }
        }

        private void AddEdge(ElementId from, ElementId to)
        {
            var list = _adjacency[from];
            // Several connectors can join the same pair of elements; this check keeps each
            // neighbor list unique.
            if (!list.Contains(to))
                list.Add(to);
        }

        private IEnumerable<ElementId> GetConnectedElementIds(Element element)
        {
            if (element == null)
                yield break;

            foreach (var connector in GetPhysicalConnectors(element))
            {
                // Skips connectors that are unconnected or belong to another system.
                if (!IsAllowedBySystem(connector) || !IsConnected(connector))
                    continue;

                ConnectorSet refs;
                // Connector properties can throw. A failure skips that connector instead of
                // aborting the walk.
                try
                {
                    refs = connector.AllRefs;
                }
                catch
                {
                    continue;
                }

                if (refs == null)
                    continue;

                foreach (Connector reference in refs)
                {
                    Element owner;
                    try
                    {
                        owner = reference.Owner;
                    }
                    catch
                    {
                        continue;
                    }

                    // Skips system objects and references back to the element itself.
                    if (owner == null || owner is MEPSystem || owner.Id == element.Id)
                        continue;

                    // The connector on the other end must also be physical and pass the system
                    // check.
                    if (!IsPhysical(reference) || !IsAllowedBySystem(reference))
                        continue;

                    yield return owner.Id;
                }
            }
        }

        private bool IsAllowedBySystem(Connector connector)
        {
            // When the start element has no system, connectors from any system are allowed.
            if (_systemId == ElementId.InvalidElementId)
                return true;

            var systemId = GetSystemId(connector);
            // Connectors with no system are also allowed.
            return systemId == ElementId.InvalidElementId || systemId == _systemId;
        }

        private static ElementId GetSystemId(Element element, XYZ pickPoint)
        {
            var systems = GetPhysicalConnectors(element)
                .Select(c => new { Connector = c, SystemId = GetSystemId(c) })
                .Where(i => i.SystemId != ElementId.InvalidElementId)
                .ToList();

            if (systems.Count == 0)
                return ElementId.InvalidElementId;

            // With no pick point, or when all connectors share one system, the first connector's
            // system is used.
            if (pickPoint == null || systems.Select(i => i.SystemId).Distinct().Count() == 1)
                return systems[0].SystemId;

            // Otherwise the system of the connector nearest the pick point is used. Connectors
            // whose origin cannot be read sort last.
            return systems.OrderBy(i => GetOrigin(i.Connector)?.DistanceTo(pickPoint) ?? double.MaxValue).First().SystemId;
        }

        private static ElementId GetSystemId(Connector connector)
        {
            try
            {
                // A connector without a system, or one whose system cannot be read, yields
                // InvalidElementId.
                return connector.MEPSystem?.Id ?? ElementId.InvalidElementId;
            }
            catch
            {
                return ElementId.InvalidElementId;
            }
        }

        private static XYZ GetOrigin(Connector connector)
        {
            try
            {
                return connector.Origin;
            }
            catch
            {
                return null;
            }
        }

        private static bool IsConnected(Connector connector)
        {
            try
            {
                return connector.IsConnected;
            }
            catch
            {
                return false;
            }
        }

        private static bool IsPhysical(Connector connector)
        {
            try
            {
                return (connector.ConnectorType == ConnectorType.End || connector.ConnectorType == ConnectorType.Curve)
                       && (connector.Domain == Domain.DomainHvac || connector.Domain == Domain.DomainPiping
                           || connector.Domain == Domain.DomainCableTrayConduit);
            }
            catch
            {
                return false;
            }
        }

        private static IEnumerable<Connector> GetPhysicalConnectors(Element element)
        {
            ConnectorSet connectors;

            try
            {
                // Reads the connector manager according to the element kind; any other kind of
                // element has no connectors.
                connectors = element switch
                {
                    MEPCurve mepCurve => mepCurve.ConnectorManager?.Connectors,
                    FamilyInstance familyInstance => familyInstance.MEPModel?.ConnectorManager?.Connectors,
                    FabricationPart fabricationPart => fabricationPart.ConnectorManager?.Connectors,
                    _ => null
                };
            }
            catch
            {
                connectors = null;
            }

            if (connectors == null)
                yield break;

            foreach (Connector connector in connectors)
            {
                // Only End or Curve connectors in the HVAC, piping or cable tray/conduit domains
                // are yielded.
                if (connector != null && IsPhysical(connector))
                    yield return connector;
            }
        }
    }
}
