/*
 * Finds the door and window instances that open into a given room or space. GetRoomOpenings
 * calculates the room's boundary faces and resolves each bounding element, in the host document or
 * a loaded link, to the wall, face wall, curtain system or roof that carries openings. It then
 * gathers that host's door and window candidates from its inserts, from the elements that generate
 * its faces, and from its curtain panels. A host-document candidate is accepted or rejected by its
 * to-room, from-room and room properties where these decide. Otherwise, short help lines through
 * the opening are tested against the room solid. Per-document and per-host results are built once
 * and reused by later calls on the same instance.
 */
namespace belviRex.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Architecture;
    using RenbeRia.Utils;
    using Models.Wrappers;

    /// <summary>
    /// Finds openings that intersect a spatial element, uses opening properties instead of geometry tolerances.
    /// </summary>
    internal sealed class RoomOpeningsService
    {
        /// <summary>
        /// Only doors and windows count as openings. The array feeds both the collector filter in
        /// GetCurtainOpenings and the IsAnyOf checks.
        /// </summary>
        private static readonly BuiltInCategory[] OpeningCategories =
        {
            BuiltInCategory.OST_Doors,
            BuiltInCategory.OST_Windows
        };

        /// <summary>
        /// Used only to read host solids whose faces are passed to GetGeneratingElementIds, so
        /// references are not computed.
        /// </summary>
        private static readonly Options GeometryOptions = new Options
        {
            ComputeReferences = false,
            IncludeNonVisibleObjects = false,
            DetailLevel = ViewDetailLevel.Fine
        };

        /// <summary>
        /// Distance in millimetres that a help line reaches past each face of the host. MmToFt
        /// converts it to feet before use.
        /// </summary>
        private const double TailMm = 700.0;
        /// <summary>
        /// Used as both the side offset and the rise of help lines when the width or height
        /// parameter cannot be read.
        /// </summary>
        private const double FallbackOffsetMm = 200.0;
        /// <summary>
        /// Host thickness assumed when no positive wall or face-wall type width is found.
        /// </summary>
        private const double FallbackThicknessMm = 300.0;

        private readonly Document _hostDocument;
        /// <summary>
        /// Per document, maps a curtain panel id to the id of the wall or curtain system whose grid
        /// holds it.
        /// </summary>
        private readonly Dictionary<Document, Dictionary<ElementId, ElementId>> _curtainPanelOwners;
        /// <summary>
        /// Per document, lists the door and window instances whose host resolves to a curtain
        /// owner.
        /// </summary>
        private readonly Dictionary<Document, List<CurtainOpening>> _curtainOpenings;
        /// <summary>
        /// Keyed by GetKey, so an instance seen through the same link is one shared
        /// OpeningCandidate, and its lazily built help lines are reused across rooms.
        /// </summary>
        private readonly Dictionary<string, OpeningCandidate> _candidates;
        /// <summary>
        /// Keyed by host key; the value is that host's candidates after filtering.
        /// </summary>
        private readonly Dictionary<string, List<OpeningCandidate>> _hostOpenings;
        /// <summary>
        /// Keyed by host key; the value is the distinct ids of elements that generate the host's
        /// faces, excluding the host itself.
        /// </summary>
        private readonly Dictionary<string, List<ElementId>> _generatingElementIds;

        /// <summary>
        /// Initializes a new instance of the <see cref="RoomOpeningsService"/> class
        /// </summary>
        /// <param name="hostDocument">Source document</param>
        public RoomOpeningsService(Document hostDocument)
        {
            _hostDocument = hostDocument;
            // Every cache starts empty, is filled on first lookup, and nothing in this class
            // removes entries.
            _curtainPanelOwners = new Dictionary<Document, Dictionary<ElementId, ElementId>>();
            _curtainOpenings = new Dictionary<Document, List<CurtainOpening>>();
            _candidates = new Dictionary<string, OpeningCandidate>();
            _hostOpenings = new Dictionary<string, List<OpeningCandidate>>();
            _generatingElementIds = new Dictionary<string, List<ElementId>>();
        }

        /// <summary>
        /// Gets openings that intersect the boundary of <paramref name="roomWrapper"/> and belong to it by properties
        /// </summary>
        public List<ElementWrapper> GetRoomOpenings(
            ElementWrapper roomWrapper,
            SpatialElementGeometryCalculator? calculator)
        {
            // Every rejected case returns this empty list, so callers never receive null.
            var openings = new List<ElementWrapper>();
            if (calculator is null || !(roomWrapper.Element is SpatialElement room))
                return openings;

            // Boundary element ids are resolved against _hostDocument, so rooms from another
            // document are rejected.
            if (!_hostDocument.Equals(room.Document))
                return openings;

            if (!SpatialElementGeometryCalculator.CanCalculateGeometry(room))
                return openings;

            SpatialElementGeometryResults geometryResults;
            try
            {
                // A failed calculation is treated as a room with no openings.
                geometryResults = calculator.CalculateSpatialElementGeometry(room);
            }
            catch (Exception)
            {
                return openings;
            }

            // The phase is resolved once per room and reused for every candidate's property check.
            var roomPhase = GetRoomPhase(room);
            // hostKeys stops a host from being processed twice when many faces share it. addedKeys
            // stops a candidate from being tested twice when two hosts both return it.
            var hostKeys = new HashSet<string>();
            var addedKeys = new HashSet<string>();
            var geometry = geometryResults.GetGeometry();
            var faces = geometry.Faces.OfType<Face>();
            foreach (var face in faces)
            {
                // One room face can be bounded by several elements, each reported as its own
                // sub-face.
                foreach (var boundaryFaceInfo in geometryResults.GetBoundaryFaceInfo(face))
                {
                    var linkElementId = boundaryFaceInfo.SpatialBoundaryElement;
                    Element? boundaryElement = null;
                    RevitLinkInstance? link = null;
                    // A linked boundary needs valid link-instance and linked-element ids and a
                    // loaded link document. The link is kept for keys, design-option checks and
                    // the transform of help lines.
                    if (linkElementId.LinkInstanceId != ElementId.InvalidElementId
                        && linkElementId.LinkedElementId != ElementId.InvalidElementId
                        && _hostDocument.GetElement(linkElementId.LinkInstanceId) is RevitLinkInstance instance
                        && instance.GetLinkDocument() is { } linkDocument)
                    {
                        boundaryElement = linkDocument.GetElement(linkElementId.LinkedElementId);
                        link = instance;
                    }
                    else if (linkElementId.HostElementId != ElementId.InvalidElementId)
                    {
                        boundaryElement = _hostDocument.GetElement(linkElementId.HostElementId);
                    }

                    // A link instance itself as the boundary element gives nothing to search, so
                    // it is skipped.
                    if (boundaryElement is RevitLinkInstance)
                        continue;

                    // Linked hosts are filtered by the link instance's design option here.
                    // Host-document instances are filtered per instance in AddCandidate.
                    if (link is not null && !SelectionService.IsInActiveDesignOption(link))
                        continue;

                    // Null means the element has no opening-carrying host, such as a floor that
                    // AsOpeningHost rejects.
                    var host = ResolveBoundaryHost(boundaryElement);
                    if (host is null)
                        continue;

                    // The link id is part of the key, so the same linked wall seen through two
                    // link instances is processed once for each.
                    var hostKey = GetKey(host, link);
                    if (!hostKeys.Add(hostKey))
                        continue;

                    // The host's candidates are cached by hostKey, so later rooms bounded by the
                    // same host reuse the list.
                    foreach (var candidate in GetHostOpenings(host, link, hostKey))
                    {
                        if (!addedKeys.Add(candidate.Key))
                            continue;

                        if (BelongsToRoom(candidate, roomWrapper, room, roomPhase))
                            openings.Add(candidate.CreateWrapper());
                    }
                }
            }

            return openings;
        }

        private static string GetKey(Element element, RevitLinkInstance? link)
        {
            return $"{element.Document.GetHashCode()}_{link?.Id}_{element.Id}";
        }

        /// <summary>
        /// Prefers the room's ROOM_PHASE parameter and then its created phase. On failure it
        /// returns null, and CheckByProperties then uses the instance's created phase.
        /// </summary>
        private static Phase? GetRoomPhase(SpatialElement room)
        {
            var document = room.Document;
            try
            {
                var phaseId = room.get_Parameter(BuiltInParameter.ROOM_PHASE)?.AsElementId();
                if (phaseId is not null && phaseId != ElementId.InvalidElementId
                    && document.GetElement(phaseId) is Phase phase)
                {
                    return phase;
                }

                if (document.GetElement(room.CreatedPhaseId) is Phase createdPhase)
                    return createdPhase;
            }
            catch (Exception)
            {
                // ignore
            }

            return null;
        }

        /// <summary>
        /// Unknown means the room properties cannot decide, and the geometric help-line test is
        /// used.
        /// </summary>
        private enum PropertyVerdict
        {
            Match,
            Mismatch,
            Unknown
        }

        /// <summary>
        /// A linked instance's room properties are resolved inside the link document, so comparing
        /// their ids with a host room would prove nothing. Linked candidates always use the
        /// geometric test.
        /// </summary>
        private bool BelongsToRoom(OpeningCandidate candidate, ElementWrapper roomWrapper, SpatialElement room, Phase? roomPhase)
        {
            if (!candidate.IsFromLink)
            {
                switch (CheckByProperties(candidate.Instance, room, roomPhase))
                {
                    case PropertyVerdict.Match:
                        return true;
                    case PropertyVerdict.Mismatch:
                        return false;
                }
            }

            // Reached for linked candidates and for an Unknown verdict.
            return IsIntersectRoom(roomWrapper.Solid, candidate.HelpLines);
        }

        /// <summary>
        /// Reads the phase-specific getters when a phase is known, or the phase-less properties if
        /// no phase is known or the getters throw. A door between rooms A and B gives Match when
        /// tested for A or B, and Mismatch when tested for C. A door with only ToRoom set to B
        /// gives Unknown for C, so geometry decides.
        /// </summary>
        private static PropertyVerdict CheckByProperties(FamilyInstance instance, SpatialElement room, Phase? roomPhase)
        {
            Room? toRoom = null;
            Room? fromRoom = null;
            Room? singleRoom = null;

            var phase = roomPhase ?? instance.Document.GetElement(instance.CreatedPhaseId) as Phase;
            var phaseResolved = false;
            if (phase is not null)
            {
                try
                {
                    toRoom = instance.get_ToRoom(phase);
                    fromRoom = instance.get_FromRoom(phase);
                    singleRoom = instance.get_Room(phase);
                    phaseResolved = true;
                }
                catch (Exception)
                {
                    // ignore
                }
            }

            if (!phaseResolved)
            {
                try
                {
                    toRoom = instance.ToRoom;
                    fromRoom = instance.FromRoom;
                    singleRoom = instance.Room;
                }
                catch (Exception)
                {
                    return PropertyVerdict.Unknown;
                }
            }

            // Any of the three properties matching is enough. Windows and doors may fill only some
            // of them.
            if (IsSameRoom(toRoom, room) || IsSameRoom(fromRoom, room) || IsSameRoom(singleRoom, room))
                return PropertyVerdict.Match;

            // Mismatch is claimed only when both sides are known, because a null side could still
            // be this room.
            if (toRoom is not null && fromRoom is not null)
                return PropertyVerdict.Mismatch;

            return PropertyVerdict.Unknown;
        }

        /// <summary>
        /// Compares by element id only, so the candidate and the room must come from the same
        /// document.
        /// </summary>
        private static bool IsSameRoom(Room? candidate, SpatialElement room)
        {
            return candidate is not null && candidate.Id.Equals(room.Id);
        }

        /// <summary>
        /// Returns true as soon as any help line has an inside segment in any solid part. Null or
        /// empty input gives false, so an opening with no help lines never matches geometrically.
        /// </summary>
        private static bool IsIntersectRoom(SolidWrapper? roomSolid, List<Line>? helpLines)
        {
            if (roomSolid is null || helpLines is null || helpLines.Count == 0)
                return false;

            foreach (var roomSolidPart in roomSolid.Solids)
            {
                // Empty solid parts cannot contain a segment and are skipped.
                if (roomSolidPart is null || roomSolidPart.Faces.Size == 0)
                    continue;

                foreach (var helpLine in helpLines)
                {
                    try
                    {
                        // An exception on one line is swallowed, and the remaining lines and parts
                        // are still tried.
                        var intersection = roomSolidPart.IntersectWithCurve(helpLine, GeometryUtils.CurveInsideIntersectionOptions);
                        if (intersection is not null && intersection.SegmentCount > 0)
                            return true;
                    }
                    catch (Exception)
                    {
                        // ignore
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// A curtain-panel wall resolves to its curtain owner, or to itself if none is found. A
        /// Panel resolves to its curtain owner, or to its host if that host can carry openings.
        /// Other host objects pass only through AsOpeningHost, and any other element is looked up
        /// in the panel-owner map.
        /// </summary>
        private HostObject? ResolveBoundaryHost(Element? element)
        {
            switch (element)
            {
                case null:
                    return null;
                case Wall wall when wall.Is(BuiltInCategory.OST_CurtainWallPanels):
                    return ResolveCurtainHost(wall) ?? wall;
                case Panel panel:
                    return ResolveCurtainHost(panel) ?? AsOpeningHost(panel.Host);
                case HostObject hostObject:
                    return AsOpeningHost(hostObject);
                default:
                    return ResolveCurtainHost(element);
            }
        }

        /// <summary>
        /// Floors, ceilings and other host objects outside these four types give null, so their
        /// openings are never searched.
        /// </summary>
        private static HostObject? AsOpeningHost(Element? element)
        {
            return element is Wall or FaceWall or CurtainSystem or RoofBase ? (HostObject)element : null;
        }

        /// <summary>
        /// visitedIds is shared through the recursion, so each element id is entered once per
        /// top-level call. This stops loops through stacked-wall owners and panel hosts.
        /// </summary>
        private HostObject? ResolveCurtainHost(Element? element, HashSet<ElementId>? visitedIds = null)
        {
            if (element is null)
                return null;

            visitedIds ??= new HashSet<ElementId>();
            if (!visitedIds.Add(element.Id))
                return null;

            switch (element)
            {
                case Wall wall when wall.Is(BuiltInCategory.OST_CurtainWallPanels):
                    // A panel that belongs to a stacked wall is resolved through that owner first,
                    // then through the panel map.
                    return ResolveStackedWallOwner(wall, visitedIds) ?? GetCurtainOwnerOfPanel(wall);
                // A wall with a curtain grid is the curtain owner itself.
                case Wall wall when wall.CurtainGrid is not null:
                    return wall;
                case CurtainSystem curtainSystem:
                    return curtainSystem;
                case Panel panel:
                    return ResolveCurtainHost(panel.Host, visitedIds) ?? GetCurtainOwnerOfPanel(panel);
                default:
                    return GetCurtainOwnerOfPanel(element);
            }
        }

        /// <summary>
        /// A missing, invalid or self-referencing owner id gives null so that the caller falls back
        /// to the panel map.
        /// </summary>
        private HostObject? ResolveStackedWallOwner(Wall wall, HashSet<ElementId> visitedIds)
        {
            var ownerId = wall.StackedWallOwnerId;
            if (ownerId is null
                || ownerId == ElementId.InvalidElementId
                || ownerId.Equals(wall.Id))
            {
                return null;
            }

            return ResolveCurtainHost(wall.Document.GetElement(ownerId), visitedIds);
        }

        /// <summary>
        /// The owner must still resolve to a HostObject in the same document, or null is returned.
        /// </summary>
        private HostObject? GetCurtainOwnerOfPanel(Element? element)
        {
            if (element is null)
                return null;

            if (GetCurtainPanelOwners(element.Document).TryGetValue(element.Id, out var ownerId)
                && element.Document.GetElement(ownerId) is HostObject owner)
            {
                return owner;
            }

            return null;
        }

        /// <summary>
        /// Built once per document by scanning the curtain grids of every wall and every curtain
        /// system. AddPanelsToMap overwrites by key, so a panel id found in two grids keeps the
        /// owner scanned last.
        /// </summary>
        private Dictionary<ElementId, ElementId> GetCurtainPanelOwners(Document document)
        {
            if (_curtainPanelOwners.TryGetValue(document, out var cached))
                return cached;

            cached = new Dictionary<ElementId, ElementId>();

            var walls = new FilteredElementCollector(document)
                .WhereElementIsNotElementType()
                .OfClass(typeof(Wall))
                .OfType<Wall>();

            foreach (var wall in walls)
            {
                AddPanelsToMap(cached, wall.Id, wall.CurtainGrid);
            }

            var curtainSystems = new FilteredElementCollector(document)
                .WhereElementIsNotElementType()
                .OfClass(typeof(CurtainSystem))
                .OfType<CurtainSystem>();

            foreach (var curtainSystem in curtainSystems)
            {
                if (curtainSystem.CurtainGrids is null)
                    continue;

                foreach (CurtainGrid curtainGrid in curtainSystem.CurtainGrids)
                {
                    AddPanelsToMap(cached, curtainSystem.Id, curtainGrid);
                }
            }

            _curtainPanelOwners.Add(document, cached);
            return cached;
        }

        private static void AddPanelsToMap(Dictionary<ElementId, ElementId> map, ElementId ownerId, CurtainGrid? curtainGrid)
        {
            if (curtainGrid is null)
                return;

            foreach (var panelId in curtainGrid.GetPanelIds())
            {
                map[panelId] = ownerId;
            }
        }

        /// <summary>
        /// Collects every door and window in the document that has a location or bounding box and
        /// whose host resolves to a curtain owner. Instances in ordinary walls give null from
        /// ResolveCurtainHost and are left out.
        /// </summary>
        private List<CurtainOpening> GetCurtainOpenings(Document document)
        {
            if (_curtainOpenings.TryGetValue(document, out var cached))
                return cached;

            cached = new List<CurtainOpening>();
            var categoryFilter = new ElementMulticategoryFilter(OpeningCategories.ToList());

            var instances = new FilteredElementCollector(document)
                .WhereElementIsNotElementType()
                .WherePasses(categoryFilter)
                .OfClass(typeof(FamilyInstance))
                .OfType<FamilyInstance>()
                .Where(e => e.Location is not null || e.get_BoundingBox(null) is not null);

            foreach (var instance in instances)
            {
                var curtainHost = ResolveCurtainHost(instance.Host);
                if (curtainHost is null)
                    continue;

                cached.Add(new CurtainOpening(instance, curtainHost));
            }

            _curtainOpenings.Add(document, cached);
            return cached;
        }

        /// <summary>
        /// Gathers candidates from three sources in order: the host's inserts, the elements that
        /// generate its faces, and, for curtain hosts, the curtain openings the host owns.
        /// AddCandidate removes duplicates within the list. An empty result is cached as well.
        /// </summary>
        private List<OpeningCandidate> GetHostOpenings(HostObject host, RevitLinkInstance? link, string hostKey)
        {
            if (_hostOpenings.TryGetValue(hostKey, out var cached))
                return cached;

            var document = host.Document;
            var result = new List<OpeningCandidate>();
            IList<ElementId>? insertIds = null;
            try
            {
                // The arguments request rectangular openings, shadows, embedded walls and shared
                // embedded inserts. A failure leaves insertIds null, and the later sources still
                // run.
                insertIds = host.FindInserts(true, true, true, true);
            }
            catch (Exception)
            {
                // ignore
            }

            if (insertIds is not null)
            {
                foreach (var id in insertIds)
                {
                    var element = document.GetElement(id);
                    switch (element)
                    {
                        case FamilyInstance instance when instance.IsAnyOf(OpeningCategories):
                            AddCandidate(result, instance, host, link);
                            break;
                        // For a curtain wall embedded in this host, its curtain openings are added
                        // with the embedded wall as host. That wall's orientation and width then
                        // shape the help lines.
                        case Wall wall when wall.CurtainGrid is not null:
                            foreach (var curtainOpening in GetCurtainOpenings(document))
                            {
                                if (curtainOpening.CurtainHost.Id.Equals(wall.Id))
                                    AddCandidate(result, curtainOpening.Instance, wall, link);
                            }

                            break;
                    }
                }
            }

            // Picks up doors and windows that cut the host's faces but are not returned by
            // FindInserts.
            foreach (var generatingId in GetGeneratingElementIds(host, hostKey))
            {
                if (document.GetElement(generatingId) is FamilyInstance instance
                    && instance.IsAnyOf(OpeningCategories))
                {
                    AddCandidate(result, instance, host, link);
                }
            }

            if (host is Wall { CurtainGrid: not null } or CurtainSystem)
            {
                foreach (var curtainOpening in GetCurtainOpenings(document))
                {
                    if (curtainOpening.CurtainHost.Id.Equals(host.Id))
                        AddCandidate(result, curtainOpening.Instance, host, link);
                }
            }

            _hostOpenings.Add(hostKey, result);
            return result;
        }

        /// <summary>
        /// Host-document instances outside the active design option are dropped, while linked ones
        /// were already filtered through their link. The host first used to create a shared
        /// candidate stays its host for help lines, even when the candidate is reached again
        /// through another host.
        /// </summary>
        private void AddCandidate(
            List<OpeningCandidate> result,
            FamilyInstance instance,
            HostObject host,
            RevitLinkInstance? link)
        {
            if (link is null && !SelectionService.IsInActiveDesignOption(instance))
                return;

            if (IsSideAdjacent(instance, host))
                return;

            var key = GetKey(instance, link);
            if (!_candidates.TryGetValue(key, out var candidate))
            {
                candidate = new OpeningCandidate(key, instance, host, link);
                _candidates.Add(key, candidate);
            }

            // OpeningCandidate does not override Equals, so this is a reference check. It works
            // because _candidates hands out one object per key.
            if (!result.Contains(candidate))
                result.Add(candidate);
        }

        /// <summary>
        /// Only straight walls are checked. An instance facing along the wall line instead of
        /// through it is dropped, while curved walls and other hosts never drop anything here.
        /// </summary>
        private static bool IsSideAdjacent(FamilyInstance instance, HostObject host)
        {
            if (host is Wall wall
                && wall.Location is LocationCurve locationCurve
                && locationCurve.Curve is Line line)
            {
                return IsParallel(instance.FacingOrientation, line.Direction);
            }

            return false;
        }

        /// <summary>
        /// The cross product of two unit vectors has length equal to the sine of the angle between
        /// them, so under 0.001 means within about 0.057 degrees. This covers both same and
        /// opposite directions; (1,0,0) and (-1,0,0) give a zero cross product, which counts as
        /// parallel.
        /// </summary>
        private static bool IsParallel(XYZ? first, XYZ? second)
        {
            return first is not null
                && second is not null
                && !first.IsZeroLength()
                && !second.IsZeroLength()
                && first.Normalize().CrossProduct(second.Normalize()).GetLength() < 0.001;
        }

        /// <summary>
        /// Any failure on one face skips that face. A failure reading the whole geometry leaves the
        /// list empty, and that empty list is still cached for the host key.
        /// </summary>
        private List<ElementId> GetGeneratingElementIds(HostObject host, string hostKey)
        {
            if (_generatingElementIds.TryGetValue(hostKey, out var cached))
                return cached;

            var result = new List<ElementId>();
            var resultKeys = new HashSet<ElementId>();

            try
            {
                var geometry = host.get_Geometry(GeometryOptions);
                if (geometry is not null)
                {
                    foreach (var geometryObject in geometry)
                    {
                        if (geometryObject is not Solid solid)
                            continue;

                        foreach (Face face in solid.Faces)
                        {
                            try
                            {
                                foreach (var id in host.GetGeneratingElementIds(face))
                                {
                                    if (id is null || id.Equals(host.Id))
                                        continue;

                                    if (resultKeys.Add(id))
                                        result.Add(id);
                                }
                            }
                            catch (Exception)
                            {
                                // ignore
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // ignore
            }

            _generatingElementIds.Add(hostKey, result);
            return result;
        }

        /// <summary>
        /// Pairs a door or window with the curtain owner its host resolved to.
        /// </summary>
        private sealed class CurtainOpening(FamilyInstance instance, HostObject curtainHost)
        {
            public FamilyInstance Instance { get; } = instance;

            public HostObject CurtainHost { get; } = curtainHost;
        }

        /// <summary>
        /// Keeps the host and link so that help lines are built only when a geometric test first
        /// needs them.
        /// </summary>
        private sealed class OpeningCandidate
        {
            private readonly FamilyInstance _instance;
            private readonly HostObject _host;
            private readonly RevitLinkInstance? _link;
            private List<Line>? _helpLines;

            public OpeningCandidate(string key, FamilyInstance instance, HostObject host, RevitLinkInstance? link)
            {
                _instance = instance;
                _host = host;
                _link = link;
                Key = key;
                Instance = _instance;
                IsFromLink = _link is not null;
            }

            public string Key { get; }

            public FamilyInstance Instance { get; }

            public bool IsFromLink { get; }

            /// <summary>
            /// Built on first access in link coordinates and moved into host coordinates by the
            /// link's total transform. An empty list is also kept, since BuildHelpLines never
            /// returns null.
            /// </summary>
            public List<Line> HelpLines => _helpLines ??= BuildHelpLines(_instance, _host, _link?.GetTotalTransform());

            public ElementWrapper CreateWrapper()
            {
                return _link is null
                    ? new ElementWrapper(_instance)
                    : new ElementWrapper(_instance, _link);
            }
        }

        /// <summary>
        /// Builds up to six lines. The main line runs through the location point along the host
        /// normal, and each line gets a copy raised by half the height. Two side copies are shifted
        /// along the wall by plus and minus a quarter of the width. For a 200 mm wall, the tail is
        /// 100 + 700 = 800 mm, so the main line is 1600 mm long. A 900 by 2100 mm door gives a 225
        /// mm side shift and a 1050 mm rise.
        /// </summary>
        private static List<Line> BuildHelpLines(FamilyInstance instance, HostObject host, Transform? transform)
        {
            var lines = new List<Line>();
            var locationPoint = GetLocationPoint(instance);
            if (locationPoint is null)
                return lines;

            var facingOrientation = instance.FacingOrientation;
            XYZ? hostOrientation = null;
            XYZ? hostDirection = null;

            if (host is Wall wall)
            {
                try
                {
                    hostOrientation = wall.Orientation;
                }
                catch (Exception)
                {
                    // ignore
                }

                if (wall.Location is LocationCurve locationCurve && locationCurve.Curve is Line wallLine)
                    hostDirection = wallLine.Direction;
            }

            // Linked instances are read in link coordinates, so the point and all direction
            // vectors are moved into the host's frame.
            if (transform is not null && !transform.IsIdentity)
            {
                locationPoint = transform.OfPoint(locationPoint);
                facingOrientation = facingOrientation is null ? null : transform.OfVector(facingOrientation);
                hostOrientation = hostOrientation is null ? null : transform.OfVector(hostOrientation);
                hostDirection = hostDirection is null ? null : transform.OfVector(hostDirection);
            }

            // Non-wall hosts, or a wall whose Orientation threw, fall back to the instance's
            // facing direction.
            if (hostOrientation is null || hostOrientation.IsZeroLength())
                hostOrientation = facingOrientation;

            // With no usable normal, no lines are built, and the geometric test for this candidate
            // returns false.
            if (hostOrientation is null || hostOrientation.IsZeroLength())
                return lines;

            hostOrientation = hostOrientation.Normalize();

            // Without a straight wall line, the side direction is taken as horizontal and
            // perpendicular to the normal.
            if (hostDirection is null || hostDirection.IsZeroLength())
                hostDirection = hostOrientation.CrossProduct(XYZ.BasisZ);

            // A vertical normal crossed with Z is zero length, so BasisX is used to keep the side
            // shift defined.
            hostDirection = hostDirection.IsZeroLength() ? XYZ.BasisX : hostDirection.Normalize();

            var halfThickness = GetHostThickness(host) / 2.0;
            var tail = halfThickness + TailMm.MmToFt();
            var mainLine = TryCreateLine(
                locationPoint - (tail * hostOrientation),
                locationPoint + (tail * hostOrientation));
            if (mainLine is null)
                return lines;

            var width = GetOpeningSize(instance, true);
            var height = GetOpeningSize(instance, false);
            // NaN marks a missing parameter, and the 200 mm fallback is used instead.
            var sideOffset = double.IsNaN(width) ? FallbackOffsetMm.MmToFt() : width / 4.0;
            var riseFromBase = double.IsNaN(height) ? FallbackOffsetMm.MmToFt() : height / 2.0;

            var riseTransform = Transform.CreateTranslation(XYZ.BasisZ * riseFromBase);

            // Adds each line together with its raised copy, so the opening is also sampled above
            // its location point.
            void FillLines(Line line)
            {
                lines.Add(line);
                if (line.CreateTransformed(riseTransform) is Line risedLine)
                    lines.Add(risedLine);
            }

            FillLines(mainLine);

            foreach (var direction in new[] { 1.0, -1.0 })
            {
                // CreateTransformed returns a Curve, so the cast keeps only results that are still
                // lines.
                var offsetLine = mainLine.CreateTransformed(Transform.CreateTranslation(hostDirection * (sideOffset * direction))) as Line;
                if (offsetLine is not null)
                    FillLines(offsetLine);
            }

            return lines;
        }

        /// <summary>
        /// Instances without a point location use the bounding-box centre in plan, at the box's
        /// lower Z.
        /// </summary>
        private static XYZ? GetLocationPoint(FamilyInstance instance)
        {
            if (instance.Location is LocationPoint locationPoint)
                return locationPoint.Point;

            var boundingBox = instance.get_BoundingBox(null);
            if (boundingBox is null)
                return null;

            var center = (boundingBox.Min + boundingBox.Max) / 2.0;
            return new XYZ(center.X, center.Y, Math.Min(boundingBox.Min.Z, boundingBox.Max.Z));
        }

        /// <summary>
        /// Uses the wall's width, or the face wall's type width, when positive. Curtain systems,
        /// roofs and any failure fall back to 300 mm, converted to feet.
        /// </summary>
        private static double GetHostThickness(HostObject host)
        {
            try
            {
                switch (host)
                {
                    case Wall wall when wall.Width > 0:
                        return wall.Width;
                    case FaceWall faceWall when faceWall.Document.GetElement(faceWall.GetTypeId()) is WallType wallType
                                                && wallType.Width > 0:
                        return wallType.Width;
                }
            }
            catch (Exception)
            {
                // ignore
            }

            return FallbackThicknessMm.MmToFt();
        }

        /// <summary>
        /// Tries each parameter in order, first on the instance and then on its type, and returns
        /// the first positive double. Width checks generic, door and window width, while height
        /// checks only generic height. NaN is returned when nothing is found.
        /// </summary>
        private static double GetOpeningSize(FamilyInstance instance, bool isWidth)
        {
            var parameters = isWidth
                ? new[] { BuiltInParameter.GENERIC_WIDTH, BuiltInParameter.DOOR_WIDTH, BuiltInParameter.WINDOW_WIDTH }
                : new[] { BuiltInParameter.GENERIC_HEIGHT };

            var type = instance.Document.GetElement(instance.GetTypeId());
            foreach (var parameterBi in parameters)
            {
                var parameter = instance.get_Parameter(parameterBi);
                if (parameter is not null
                    && parameter.StorageType == StorageType.Double
                    && parameter.AsDouble() > 0)
                {
                    return parameter.AsDouble();
                }

                var typeParameter = type?.get_Parameter(parameterBi);
                if (typeParameter is not null
                    && typeParameter.StorageType == StorageType.Double
                    && typeParameter.AsDouble() > 0)
                {
                    return typeParameter.AsDouble();
                }
            }

            return double.NaN;
        }

        /// <summary>
        /// Line.CreateBound throws when the two points are too close together, and null lets the
        /// caller skip the line.
        /// </summary>
        private static Line? TryCreateLine(XYZ start, XYZ end)
        {
            try
            {
                return Line.CreateBound(start, end);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
