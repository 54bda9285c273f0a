/*
 * Wraps one Revit element, either from the open document or from a linked model, and derives from
 * it lazily cached geometry (solid, bounding box, 2D curves, vertical range, axis angle), which is
 * always mapped through the wrapper's link transform so results share one coordinate space.
 * Related elements (hosts, room boundaries, insulation, MEP systems, rebar, group members, curtain
 * and stair parts, levels, part sources) are wrapped through WrapRelated, so they inherit the same
 * link and transform; WrapFromLink composes transforms when a reference crosses into a further
 * linked model. The unpack methods build a parent/child graph inside a shared ElementCollection,
 * reusing wrappers already registered under an element's special id. SolidTouch and GetContactArea
 * compare pairs of opposite-facing planar faces within a tolerance, and contact areas are cached
 * on both wrappers at once.
 */
namespace belviRex.Models.Wrappers {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Architecture;
    using Autodesk.Revit.DB.Electrical;
    using Autodesk.Revit.DB.Mechanical;
    using Autodesk.Revit.DB.Structure;
    using Collections;
    using Expression.Core.Enums;
    using Expression.Core.Geometry;
    using RenbeRia.Utils;
    using ModPlusAPI;
    using Services;
    using Level = Autodesk.Revit.DB.Level;
    using MEPSystem = Autodesk.Revit.DB.MEPSystem;
    using Options = Autodesk.Revit.DB.Options;

    /// <summary>
    /// Wrapper of Revit instance with parsed family parameters
    /// </summary>
    internal class ElementWrapper : ElementWrapperLight {
        /// <summary>
        /// Candidate parameters that may hold an element's level when Element.LevelId is invalid.
        /// FindLevelParameter takes the first one present with ElementId storage, so the order of
        /// this array decides which wins.
        /// </summary>
        private static readonly BuiltInParameter[] LevelParameters = new[] {
            BuiltInParameter.FAMILY_LEVEL_PARAM,
            (BuiltInParameter)(-1002062),
            (BuiltInParameter)(-1001952),
            (BuiltInParameter)(-1001383),
            (BuiltInParameter)(-1114000),
            (BuiltInParameter)(-1001350),
            BuiltInParameter.WALL_BASE_CONSTRAINT,
            (BuiltInParameter)(-1001708),
            (BuiltInParameter)(-1007200),
            (BuiltInParameter)(-1133500)
        };

        /// <summary>
        /// Null for elements of the open document. When set, WrapRelated keeps the link and
        /// transform, geometry options are requested for a link, and the bounding box is moved by
        /// the transform.
        /// </summary>
        private readonly RevitLinkInstance _sourceRevitLinkInstance;

        /// <summary>
        /// Stays identity for open-document elements. Every point, vector and geometry this wrapper
        /// returns is passed through it.
        /// </summary>
        private readonly Transform _transform = Transform.Identity;

        /// <summary>
        /// Raw geometry shared by Solid, TwoDGeometry and the Z range. A null result is not
        /// remembered, so RetrieveGeometry asks Revit again on the next call.
        /// </summary>
        private GeometryElement _geometry;
        /// <summary>
        /// Bottom and top are computed together on the first read of BottomZ or TopZ, then served
        /// from this field.
        /// </summary>
        private (double, double)? _zRangeInMm;
        private double? _axisAngleToHorizon;
        private SolidWrapper _solid;
        /// <summary>
        /// A separate flag is needed because a null solid is a valid result for elements with no
        /// volume, and without the flag it would be recomputed on every access.
        /// </summary>
        private bool _solidComputed;
        private BoundingBoxWrapper _boundingBox;
        private bool _boundingBoxComputed;
        /// <summary>
        /// Keyed by the other wrapper; GetContactArea fills both sides' dictionaries, so either
        /// order of call hits the cache.
        /// </summary>
        private Dictionary<ElementWrapper, double> _contactAreas;
        private BuiltInParameter? _levelParameter;
        /// <summary>
        /// Distinguishes "searched and found none" (null parameter) from "not searched yet".
        /// </summary>
        private bool _levelParameterResolved;
        /// <summary>
        /// Built once by GetLevelViews and returned as the same list instance afterwards.
        /// </summary>
        private List<ElementWrapper> _levelViews;

        /// <summary>
        /// The link instance must not be null here, because its total transform is read before any
        /// other field is set.
        /// </summary>
        public ElementWrapper(Element element, RevitLinkInstance sourceRevitLinkInstance)
            : this(element, sourceRevitLinkInstance, sourceRevitLinkInstance.GetTotalTransform()) {
        }

        /// <summary>
        /// Lets WrapRelated and WrapFromLink pass an already composed transform instead of only
        /// this link's own, which nested links need.
        /// </summary>
        private ElementWrapper(Element element, RevitLinkInstance sourceRevitLinkInstance, Transform transform)
            : this(element) {
            _sourceRevitLinkInstance = sourceRevitLinkInstance;
            _transform = transform;
            IsFromLink = true;
        }

        /// <summary>
        /// Filled only by the unpack methods of this wrapper or of its neighbours in the same
        /// collection.
        /// </summary>
        public ElementParents Parents { get; } = new ElementParents();

        public ElementChildren Children { get; } = new ElementChildren();

        /// <summary>
        /// An open-document element keeps the identity transform and a null link.
        /// </summary>
        public ElementWrapper(Element element) : base(element) {
            IsFromLink = false;
        }

        public bool IsFromLink { get; }

        internal Transform LinkTransform => _transform;

        /// <summary>
        /// A related element lives in the same document as this one, so it gets the same link and
        /// transform. A new wrapper is created on every call, and nothing here checks for an
        /// existing one.
        /// </summary>
        internal override ElementWrapper WrapRelated(Element element) {
            return _sourceRevitLinkInstance != null
                ? new ElementWrapper(element, _sourceRevitLinkInstance, _transform)
                : new ElementWrapper(element);
        }

        /// <summary>
        /// Used when an element is found inside linkInstance's own document. If this wrapper is
        /// already from a link, the outer transform is multiplied by the inner link's transform.
        /// For example, an outer translation of (10,0,0) and an inner one of (0,5,0) give (10,5,0),
        /// placing the element in top-level coordinates.
        /// </summary>
        private ElementWrapper WrapFromLink(Element element, RevitLinkInstance linkInstance) {
            return new ElementWrapper(
                element,
                linkInstance,
                IsFromLink
                    ? _transform.Multiply(linkInstance.GetTotalTransform())
                    : linkInstance.GetTotalTransform());
        }

        /// <summary>
        /// Cached by reference; ComputeHostId returns InvalidElementId rather than null for
        /// unhosted elements, so the lookup normally runs once.
        /// </summary>
        private ElementId _hostId;
        private List<Curve> _twoDGeometry;

        public ElementId HostId {
            get { return _hostId ?? (_hostId = ComputeHostId()); }
        }

        /// <summary>
        /// Computed at most once even when the result is null; see _solidComputed.
        /// </summary>
        public SolidWrapper Solid {
            get
            {
                if (!_solidComputed) {
                    _solid = GetSolid();
                    _solidComputed = true;
                }
                return _solid;
            }
        }

        public BoundingBoxWrapper BoundingBox {
            get
            {
                if (!_boundingBoxComputed) {
                    _boundingBox = GetBoundingBox();
                    _boundingBoxComputed = true;
                }
                return _boundingBox;
            }
        }

        /// <summary>
        /// Only top-level curves of the element's geometry; the empty list for elements without
        /// curves is cached too.
        /// </summary>
        public List<Curve> TwoDGeometry {
            get { return _twoDGeometry ?? (_twoDGeometry = GetTwoDGeometry()); }
        }

        /// <summary>
        /// The first access computes the whole range through GetZRangeInMm, stores it, and takes
        /// the bottom value; later reads reuse the stored tuple.
        /// </summary>
        public double BottomZ {
            get
            {
                var (bottom, _) = _zRangeInMm ?? (_zRangeInMm = GetZRangeInMm()).Value;
                return bottom;
            }
        }

        public double TopZ {
            get
            {
                var (_, top) = _zRangeInMm ?? (_zRangeInMm = GetZRangeInMm()).Value;
                return top;
            }
        }

        /// <summary>
        /// Degrees above horizontal, cached after the first success. Failures throw from
        /// GetAxisAngleToHorizon and are not cached, so they are thrown again on each read.
        /// </summary>
        public double AxisAngleToHorizon {
            get
            {
                return _axisAngleToHorizon ?? (_axisAngleToHorizon = GetAxisAngleToHorizon()).Value;
            }
        }

        /// <summary>
        /// Throws with the localized err133 message for anything that is not a family instance. The
        /// chosen vector is mapped with OfVector, which applies the link's rotation but not its
        /// translation.
        /// </summary>
        public XYZ GetFamilyInstanceOrientation(FamilyInstanceOrientation orientation) {
            if (!(Element is FamilyInstance familyInstance)) {
                throw new Exception(string.Format(Language.GetItem("err133"), IdString));
            }

            // Hand and Facing come straight from the instance; Up is the Z basis of the instance's
            // own transform.
            var value = orientation switch {
                FamilyInstanceOrientation.Hand => familyInstance.HandOrientation,
                FamilyInstanceOrientation.Facing => familyInstance.FacingOrientation,
                FamilyInstanceOrientation.Up => familyInstance.GetTransform().BasisZ,
                _ => throw new ArgumentOutOfRangeException(nameof(orientation), orientation, null)
            };
            return _transform.OfVector(value);
        }

        /// <summary>
        /// Nested families are unpacked recursively from depth 0. Railing hand rails and their
        /// supports are then attached to this wrapper only, not to the nested wrappers found by the
        /// first step.
        /// </summary>
        public void UnpackNestedFamilies(ElementCollection instanceCollection) {
            UnpackNestedFamilies(this, instanceCollection, 0);
            UnpackRailingsAsFamilies(this, instanceCollection);
        }

        public void UnpackParentFamilies(ElementCollection instanceCollection) {
            UnpackParentFamilies(this, instanceCollection);
        }

        public void UnpackTrussMembers(ElementCollection instanceCollection) {
            UnpackTrussMembers(this, instanceCollection);
        }

        /// <summary>
        /// Yields at most one host, and only when the id resolves to an existing element in this
        /// wrapper's document.
        /// </summary>
        public IEnumerable<ElementWrapper> GetHostElements() {
            var hostId = HostId;
            if (hostId is not null
                && hostId != ElementId.InvalidElementId
                && Document.GetElement(hostId) is { } hostElement) {
                yield return WrapRelated(hostElement);
            }
        }

        /// <summary>
        /// Yields nothing for non-spatial elements and for ones the calculator rejects. The
        /// calculator is supplied by the caller, so its boundary settings apply to every room
        /// passed to it.
        /// </summary>
        public IEnumerable<ElementWrapper> GetRoomBoundaries(SpatialElementGeometryCalculator calculator) {
            var element = Element;
            if (element is not SpatialElement spatialElement
                || !SpatialElementGeometryCalculator.CanCalculateGeometry(spatialElement)) {
                yield break;
            }

            var geometryResults = calculator.CalculateSpatialElementGeometry(spatialElement);
            // Each face can list several boundary elements, and one wall can bound several faces,
            // so the same element may be yielded more than once.
            foreach (var face in geometryResults.GetGeometry().Faces.OfType<Face>()) {
                foreach (var info in geometryResults.GetBoundaryFaceInfo(face)) {
                    var roomBoundary = info.SpatialBoundaryElement;
                    // A valid host id means the boundary lies in this wrapper's own document.
                    if (roomBoundary.HostElementId != ElementId.InvalidElementId) {
                        yield return WrapRelated(Document.GetElement(roomBoundary.HostElementId));
                        continue;
                    }

                    // Otherwise the boundary may come from a link loaded in this document; it is
                    // wrapped with the link transform chained onto this wrapper's own transform.
                    if (roomBoundary.LinkInstanceId != ElementId.InvalidElementId
                        && Document.GetElement(roomBoundary.LinkInstanceId) is RevitLinkInstance linkInstance
                        && linkInstance.GetLinkDocument() is { } linkDocument) {
                        yield return WrapFromLink(
                            linkDocument.GetElement(roomBoundary.LinkedElementId),
                            linkInstance);
                    }
                }
            }
        }

        /// <summary>
        /// Returns at most one insulation and one lining wrapper. The list is empty for a null
        /// element or when neither is found.
        /// </summary>
        public List<ElementWrapper> GetInsulation() {
            var list = new List<ElementWrapper>();
            var element = Element;
            if (element == null) {
                return list;
            }

            // Insulation
            if (element.get_Parameter(
                    (BuiltInParameter)(-1150430))
                != null) {
                // Only the first insulation id is used. Revit's ArgumentException is swallowed, so
                // element kinds that cannot carry insulation add nothing instead of failing.
                try {
                    var insulationId = InsulationLiningBase.GetInsulationIds(
                            element.Document,
                            element.Id)
                        .FirstOrDefault();
                    if (insulationId is not null
                        && insulationId != ElementId.InvalidElementId
                        && element.Document.GetElement(insulationId) is { } insulationElement) {
                        list.Add(WrapRelated(insulationElement));
                    }
                } catch (Autodesk.Revit.Exceptions.ArgumentException) {
                }
            }

            // Lining
            if (element.get_Parameter(
                    (BuiltInParameter)(-1150432))
                != null) {
                // Same pattern as insulation: only the first lining id, and an ArgumentException
                // adds nothing.
                try {
                    var liningId = InsulationLiningBase.GetLiningIds(
                            element.Document,
                            element.Id)
                        .FirstOrDefault();
                    if (liningId is not null
                        && liningId != ElementId.InvalidElementId
                        && element.Document.GetElement(liningId) is { } liningElement) {
                        list.Add(WrapRelated(liningElement));
                    }
                } catch (Autodesk.Revit.Exceptions.ArgumentException) {
                }
            }

            return list;
        }

        /// <summary>
        /// InvalidElementId for anything that is not rebar placed inside a reinforcement system.
        /// </summary>
        public ElementId GetParentReinforcementSystemId() {
            return Element is RebarInSystem rebarInSystem
                ? rebarInSystem.SystemId
                : ElementId.InvalidElementId;
        }

        /// <summary>
        /// Systems are collected in a dictionary keyed by id, so each system appears once, whether
        /// it was reached through a curve, a connector or the electrical lists.
        /// </summary>
        public List<MEPSystem> GetMEPSystems() {
            var ids = new Dictionary<ElementId, MEPSystem>();

            switch (Element) {
                case MEPCurve mepCurve:
                    if (mepCurve.MEPSystem != null
                        && !ids.ContainsKey(mepCurve.MEPSystem.Id)) {
                        ids.Add(mepCurve.MEPSystem.Id, mepCurve.MEPSystem);
                    }

                    break;
                case FamilyInstance familyInstance when familyInstance.MEPModel != null: {
                    if (familyInstance.MEPModel.ConnectorManager != null) {
                        var connectors = familyInstance.MEPModel.ConnectorManager.Connectors;
                        // Reading a connector's system can throw, and each failing connector is
                        // skipped on its own so the others are still read.
                        foreach (Connector c in connectors) {
                            try {
                                if (c.MEPSystem != null
                                    && !ids.ContainsKey(c.MEPSystem.Id)) {
                                    ids.Add(c.MEPSystem.Id, c.MEPSystem);
                                }
                            } catch {
                                // ignore
                            }
                        }
                    }

                    foreach (ElectricalSystem electricalSystem in familyInstance.MEPModel.GetElectricalSystems()) {
                        if (!ids.ContainsKey(electricalSystem.Id)) {
                            ids.Add(electricalSystem.Id, electricalSystem);
                        }
                    }

                    // Runs after every addition, so any system returned by
                    // GetAssignedElectricalSystems is removed from the result, even one that was
                    // first found through a connector.
                    foreach (ElectricalSystem electricalSystem in familyInstance.MEPModel.GetAssignedElectricalSystems()) {
                        if (ids.ContainsKey(electricalSystem.Id)) {
                            ids.Remove(electricalSystem.Id);
                        }
                    }

                    break;
                }
            }

            return ids.Values.ToList();
        }

        public IEnumerable<ElementWrapper> GetMEPSystemElements() {
            foreach (var mepSystem in GetMEPSystems()) {
                yield return WrapRelated(mepSystem);
            }
        }

        /// <summary>
        /// Only area and path reinforcement have rebar-in-system ids; every other element gives an
        /// empty sequence.
        /// </summary>
        public IEnumerable<ElementId> GetRebarInSystemIds() {
            switch (Element) {
                case AreaReinforcement areaReinforcement:
                    return areaReinforcement.GetRebarInSystemIds();
                case PathReinforcement pathReinforcement:
                    return pathReinforcement.GetRebarInSystemIds();
                default:
                    return Array.Empty<ElementId>();
            }
        }

        /// <summary>
        /// Invalid ids and ids that no longer resolve are skipped; the set removes duplicates only
        /// as far as ElementWrapper equality allows.
        /// </summary>
        public HashSet<ElementWrapper> GetRebarsInSystem() {
            var result = new HashSet<ElementWrapper>();
            foreach (var id in GetRebarInSystemIds()) {
                if (id is null || id == ElementId.InvalidElementId) {
                    continue;
                }

                if (Document.GetElement(id) is { } rebarElement) {
                    result.Add(WrapRelated(rebarElement));
                }
            }

            return result;
        }

        /// <summary>
        /// Only coupler entries that are RebarReinforcementData with a resolvable rebar id become
        /// wrappers; anything else is skipped.
        /// </summary>
        public HashSet<ElementWrapper> GetCoupledRebars() {
            if (!(Element is RebarCoupler coupler)) {
                return new HashSet<ElementWrapper>();
            }

            var result = new HashSet<ElementWrapper>();
            foreach (var rebarData in coupler.GetCoupledReinforcementData()) {
                if (!(rebarData is RebarReinforcementData reinforcement)) {
                    continue;
                }

                var id = reinforcement.RebarId;
                if (id is null || id == ElementId.InvalidElementId) {
                    continue;
                }

                if (Document.GetElement(id) is not { } rebarElement) {
                    continue;
                }

                result.Add(WrapRelated(rebarElement));
            }

            return result;
        }

        /// <summary>
        /// Groups and assemblies list member ids; every other element kind returns an empty set.
        /// Ids that no longer resolve are skipped.
        /// </summary>
        public HashSet<ElementWrapper> GetMembers() {
            var members = new HashSet<ElementWrapper>();
            ICollection<ElementId> ids = Element switch {
                Group group => group.GetMemberIds(),
                AssemblyInstance assemblyInstance => assemblyInstance.GetMemberIds(),
                _ => null
            };
            if (ids is null) {
                return members;
            }

            foreach (var id in ids) {
                if (Element.Document.GetElement(id) is not { } member) {
                    continue;
                }

                members.Add(WrapRelated(member));
            }

            return members;
        }

        /// <summary>
        /// Empty for walls without a curtain grid and for non-walls.
        /// </summary>
        public HashSet<ElementWrapper> GetMullions() {
            var members = new HashSet<ElementWrapper>();
            if (Element is Wall wall
                && wall.CurtainGrid is { } curtainGrid) {
                foreach (var id in curtainGrid.GetMullionIds()) {
                    members.Add(WrapRelated(Element.Document.GetElement(id)));
                }
            }

            return members;
        }

        /// <summary>
        /// Same lookup as GetMullions, reading the grid's panel ids instead.
        /// </summary>
        public HashSet<ElementWrapper> GetPanels() {
            var members = new HashSet<ElementWrapper>();
            if (Element is Wall wall
                && wall.CurtainGrid is { } curtainGrid) {
                foreach (var id in curtainGrid.GetPanelIds()) {
                    members.Add(WrapRelated(Element.Document.GetElement(id)));
                }
            }

            return members;
        }

        /// <summary>
        /// Runs, landings, supports and associated railings are collected through the local Add,
        /// which skips null collections, invalid ids and missing elements.
        /// </summary>
        public HashSet<ElementWrapper> GetStairComponents() {
            var components = new HashSet<ElementWrapper>();
            if (Element is not Stairs stairs) {
                return components;
            }

            Add(stairs.GetStairsRuns());
            Add(stairs.GetStairsLandings());
            Add(stairs.GetStairsSupports());
            Add(stairs.GetAssociatedRailings());

            return components;

            void Add(ICollection<ElementId> ids) {
                if (ids == null) {
                    return;
                }

                foreach (var id in ids) {
                    if (id is null || id == ElementId.InvalidElementId) {
                        continue;
                    }

                    if (Element.Document.GetElement(id) is { } elem) {
                        components.Add(WrapRelated(elem));
                    }
                }
            }
        }

        /// <summary>
        /// A finishing element is skipped when it is missing or when its stored parent room is set
        /// and differs from this room. Elements with no stored parent are accepted.
        /// </summary>
        public IEnumerable<ElementWrapper> GetRoomFinishing() {
            var element = Element;
            if (element is not Room room) {
                yield break;
            }

            var document = room.Document;
            foreach (var finishingElementId in RoomFinishingStorageService.GetFinishingElementIds(room)) {
                if (finishingElementId is null || finishingElementId == ElementId.InvalidElementId) {
                    continue;
                }

                if (document.GetElement(finishingElementId) is not { } finishingElement) {
                    continue;
                }

                var parentRoomId = RoomFinishingStorageService.GetParentRoomId(finishingElement);
                if (parentRoomId is not null && parentRoomId != room.Id) {
                    continue;
                }

                // For a room in a link, elements are returned without the design option check,
                // wrapped with the link transform.
                if (_sourceRevitLinkInstance != null) {
                    yield return WrapRelated(finishingElement);
                    continue;
                }

                // For open-document rooms, only elements in the active design option are returned;
                // the plain constructor is used because there is no link to carry.
                if (!SelectionService.IsInActiveDesignOption(finishingElement)) {
                    continue;
                }

                yield return new ElementWrapper(finishingElement);
            }
        }

        /// <summary>
        /// Element.LevelId is tried first. Otherwise the parameter found by FindLevelParameter is
        /// read. The choice of parameter is cached per wrapper, but its value is read again on
        /// every call.
        /// </summary>
        public ElementId GetLevelId() {
            if (Element is not { } element) {
                return ElementId.InvalidElementId;
            }

            var direct = element.LevelId;
            if (IsValidLevelId(direct)) {
                return direct;
            }

            if (!_levelParameterResolved) {
                _levelParameter = FindLevelParameter(element);
                _levelParameterResolved = true;
            }

            if (!_levelParameter.HasValue) {
                return ElementId.InvalidElementId;
            }

            var byParameter = element.get_Parameter(_levelParameter.Value)?.AsElementId();
            return IsValidLevelId(byParameter) ? byParameter : ElementId.InvalidElementId;
        }

        /// <summary>
        /// Null when no valid level id is found or when the id points to something other than a
        /// Level.
        /// </summary>
        public ElementWrapper GetLevelElement() {
            var levelId = GetLevelId();
            if (levelId == ElementId.InvalidElementId) {
                return null;
            }

            if (Document.GetElement(levelId) is not Level level) {
                return null;
            }

            return WrapRelated(level);
        }

        /// <summary>
        /// Only Level elements get views: every non-template plan view whose generating level is
        /// this one. The list is built on the first call and returned as the same instance
        /// afterwards, so views created later are not seen.
        /// </summary>
        public List<ElementWrapper> GetLevelViews() {
            if (Element is not Level level) {
                return new List<ElementWrapper>();
            }

            if (_levelViews != null) {
                return _levelViews;
            }

            _levelViews = new List<ElementWrapper>();

            var plans = new FilteredElementCollector(Document)
                .OfClass(typeof(ViewPlan))
                .Cast<ViewPlan>();
            foreach (var view in plans) {
                if (view.IsTemplate) {
                    continue;
                }

                if (view.GenLevel is not { } viewLevel
                    || viewLevel.Id != level.Id) {
                    continue;
                }

                _levelViews.Add(WrapRelated(view));
            }

            return _levelViews;
        }

        /// <summary>
        /// Only Parts have sources. Each source is taken from this document when it has a host id,
        /// and otherwise from the linked document with the link transform chained on.
        /// </summary>
        public HashSet<ElementWrapper> GetSourceElements() {
            var result = new HashSet<ElementWrapper>();
            if (Element is Part part) {
                foreach (var ide in part.GetSourceElementIds()) {
                    if (ide.HostElementId != ElementId.InvalidElementId
                        && Document.GetElement(ide.HostElementId) is { } hostElement) {
                        result.Add(WrapRelated(hostElement));
                        continue;
                    }

                    if (Document.GetElement(ide.LinkInstanceId) is RevitLinkInstance linkInstance
                        && linkInstance.GetLinkDocument() is { } linkDocument
                        && linkDocument.GetElement(ide.LinkedElementId) is { } linkedElement) {
                        result.Add(WrapFromLink(linkedElement, linkInstance));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Pairs of planar faces are first filtered to ones facing each other within tolerance. The
        /// tests then run in order: crossing edges, projection of each face's centre onto the
        /// other, projection of tessellated edge points, and finally matching faces. The first test
        /// that succeeds returns true; solids missing on either side mean no touch.
        /// </summary>
        public bool SolidTouch(ElementWrapper otherElement, double tolerance) {
            if (Solid == null || otherElement.Solid == null) {
                return false;
            }

            foreach (var planarFace1 in Solid.PlanarFaces) {
                foreach (var planarFace2 in otherElement.Solid.PlanarFaces) {
                    if (!AreFacingWithinTolerance(planarFace1, planarFace2, tolerance, out var shift)) {
                        continue;
                    }

                    // Face2's edges are moved by shift onto face1's plane before crossing is
                    // tested, so a small gap does not hide the crossing.
                    if (EdgeIntersects(planarFace1, planarFace2, shift)) {
                        return true;
                    }

                    /********** Project *********/

                    var result1To2 = planarFace2.Project(planarFace1.CenterPoint);
                    // A projection that lands on an edge does not count; only an interior hit
                    // whose distance is within tolerance means the faces meet there.
                    if (result1To2 != null
                        && !HasEdge(result1To2)
                        && Math.Abs(result1To2.XYZPoint.DistanceTo(planarFace1.CenterPoint)) <= tolerance) {
                        return true;
                    }

                    var result2To1 = planarFace1.Project(planarFace2.CenterPoint);
                    if (result2To1 != null
                        && !HasEdge(result2To1)
                        && Math.Abs(result2To1.XYZPoint.DistanceTo(planarFace2.CenterPoint)) <= tolerance) {
                        return true;
                    }

                    // Covers partial overlaps where neither centre lies over the other face but
                    // some boundary point does.
                    foreach (var point1 in planarFace1.EdgeTessellatePoints) {
                        var result = planarFace2.Project(point1);
                        if (result != null
                            && !HasEdge(result)
                            && Math.Abs(result.XYZPoint.DistanceTo(point1)) <= tolerance) {
                            return true;
                        }
                    }

                    foreach (var point2 in planarFace2.EdgeTessellatePoints) {
                        var result = planarFace1.Project(point2);
                        if (result != null
                            && !HasEdge(result)
                            && Math.Abs(result.XYZPoint.DistanceTo(point2)) <= tolerance) {
                            return true;
                        }
                    }

                    /********** Planar faces compare *********/

                    if (Math.Abs(planarFace1.Area - planarFace2.Area) < 0.0001
                        && planarFace1.EdgeTessellatePoints.Count == planarFace2.EdgeTessellatePoints.Count
                        && planarFace1.CenterPoint.DistanceTo(Shifted(planarFace2.CenterPoint, shift)) <= 0.0001) {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// The cache lookup ignores tolerance, so a later call for the same pair with a different
        /// tolerance returns the first value. The result is stored on both wrappers, so
        /// otherElement.GetContactArea(this, …) hits the cache.
        /// </summary>
        public double GetContactArea(ElementWrapper otherElement, double tolerance) {
            if (_contactAreas != null && _contactAreas.TryGetValue(otherElement, out var cached)) {
                return cached;
            }

            var area = ComputeContactArea(otherElement, tolerance);
            _contactAreas ??= new Dictionary<ElementWrapper, double>();
            _contactAreas[otherElement] = area;
            otherElement._contactAreas ??= new Dictionary<ElementWrapper, double>();
            otherElement._contactAreas[this] = area;
            return area;
        }

        public override string ToString() {
            return $"{Element.GetType()} [{Id}]";
        }

        /// <summary>
        /// The order of cases matters. A stacked wall member returns its owner before the curtain
        /// check runs. A family instance or opening without a host falls through to
        /// InvalidElementId, because no later case matches it.
        /// </summary>
        private ElementId ComputeHostId() {
            switch (Element) {
                case Rebar rebar: {
                    return rebar.GetHostId();
                }
                case AreaReinforcement areaReinforcement: {
                    return areaReinforcement.GetHostId();
                }
                case PathReinforcement pathReinforcement: {
                    return pathReinforcement.GetHostId();
                }
                case RebarContainer rebarContainer: {
                    return rebarContainer.GetHostId();
                }
                case FamilyInstance {Host: not null} familyInstance:
                    return familyInstance.Host.Id;
                case Opening {Host: not null} opening:
                    return opening.Host.Id;
                case Wall {IsStackedWallMember: true} wall:
                    return wall.StackedWallOwnerId;
                case Wall
                    {
                        WallType.Kind: WallKind.Curtain
                    } curtainWall:
                    return FindEmbeddingWallId(curtainWall);
                case DividedSurface {Host: not null} dividedSurface:
                    return dividedSurface.Host.Id;
                default:
                    return ElementId.InvalidElementId;
            }
        }

        /// <summary>
        /// Uses the curtain wall's model bounding box to narrow the search. The box is in this
        /// document's coordinates, and no link transform is involved.
        /// </summary>
        private static ElementId FindEmbeddingWallId(Wall curtainWall) {
            var box = curtainWall.get_BoundingBox(null);
            if (box is null) {
                return ElementId.InvalidElementId;
            }

            // Candidate walls are every wall except the curtain wall itself whose box intersects
            // its outline.
            var walls = new FilteredElementCollector(curtainWall.Document)
                .OfClass(typeof(Wall))
                .Excluding(new List<ElementId>() {
                    curtainWall.Id
                }).WherePasses(new BoundingBoxIntersectsFilter(new Outline(
                    box.Min,
                    box.Max)))
                .Cast<Wall>();
            foreach (var wall in walls) {
                // Curtain walls are skipped because only a basic or stacked wall can embed this
                // one.
                if (wall.WallType?.Kind == WallKind.Curtain) {
                    continue;
                }

                // FindInserts is called with its third flag, for embedded walls, as the only one
                // set. The first wall whose inserts include this curtain wall is returned.
                var embeded = wall.FindInserts(false, false, true, false);
                if (embeded.Contains(curtainWall.Id)) {
                    return wall.Id;
                }
            }

            return ElementId.InvalidElementId;
        }

        private IEnumerable<ElementId> GetSubComponentIds() {
            if (Element is FamilyInstance familyInstance) {
                return familyInstance.GetSubComponentIds();
            }

            return Array.Empty<ElementId>();
        }

        private Element GetSuperComponent() {
            if (Element is FamilyInstance familyInstance) {
                return familyInstance.SuperComponent;
            }

            return null;
        }

        /// <summary>
        /// Depth-first walk over sub-components. Each child is either reused from the collection
        /// (looked up by its special id) or wrapped and registered, then linked both ways to its
        /// parent. Recursion continues into reused children as well. A depth above 100 throws, so
        /// chains of up to 101 levels are accepted.
        /// </summary>
        private void UnpackNestedFamilies(
            ElementWrapper parentFamily,
            ElementCollection instanceCollection,
            int recursionDepth) {
            if (recursionDepth > 100) {
                throw new Exception($"Overflow in family {parentFamily.Id}");
            }

            foreach (var id in parentFamily.GetSubComponentIds()) {
                ElementWrapper subElement = null;

                var subComponent = Document.GetElement(id);

                if (instanceCollection[subComponent.GetSpecialId()] is
                    ElementWrapper existingInstance) {
                    subElement = existingInstance;
                    parentFamily.Children.NestedFamilies.Add(
                        subElement);
                    subElement.Parents.ParentFamily = parentFamily;
                } else if (subComponent != null) {
                    subElement = parentFamily.WrapRelated(subComponent);
                    parentFamily.Children.NestedFamilies.Add(
                        subElement);
                    subElement.Parents.ParentFamily = parentFamily;
                    instanceCollection.Add(subElement);
                }

                if (subElement != null) {
                    UnpackNestedFamilies(
                        subElement,
                        instanceCollection,
                        recursionDepth + 1);
                }
            }
        }

        private IEnumerable<ElementId> GetHandRailIds() {
            if (Element is Autodesk.Revit.DB.Architecture.Railing railing) {
                return railing.GetHandRails();
            }

            return Array.Empty<ElementId>();
        }

        private IEnumerable<ElementId> GetSupportIds() {
            if (Element is HandRail handRail) {
                return handRail.GetSupports();
            }

            return Array.Empty<ElementId>();
        }

        /// <summary>
        /// Hand rails and their supports are all attached directly to the railing as nested
        /// families; a support is never made a child of its hand rail. A non-railing wrapper has no
        /// hand rails, so nothing happens.
        /// </summary>
        private void UnpackRailingsAsFamilies(ElementWrapper railing, ElementCollection instanceCollection) {
            foreach (var handRailId in railing.GetHandRailIds()) {
                ElementWrapper handRail;
                var subComponent = Document.GetElement(handRailId);
                if (instanceCollection[subComponent.GetSpecialId()] is
                    ElementWrapper existingInstance) {
                    handRail = existingInstance;
                    railing.Children.NestedFamilies.Add(handRail);
                    handRail.Parents.ParentFamily = railing;
                } else {
                    if (subComponent == null) {
                        continue;
                    }
                    handRail = railing.WrapRelated(subComponent);
                    railing.Children.NestedFamilies.Add(handRail);
                    handRail.Parents.ParentFamily = railing;
                    instanceCollection.Add(handRail);
                }

                foreach (var supportId in handRail.GetSupportIds()) {
                    subComponent = Document.GetElement(supportId);
                    if (instanceCollection[subComponent.GetSpecialId()] is
                        ElementWrapper existingInstance1) {
                        railing.Children.NestedFamilies.Add(existingInstance1);
                        existingInstance1.Parents.ParentFamily = railing;
                    } else if (subComponent != null) {
                        var support = railing.WrapRelated(subComponent);
                        railing.Children.NestedFamilies.Add(support);
                        support.Parents.ParentFamily = railing;
                        instanceCollection.Add(support);
                    }
                }
            }
        }

        /// <summary>
        /// Walks up the super-component chain, reusing or creating and registering each parent, and
        /// links each level to the one below. The walk ends when the super component is not a
        /// family instance.
        /// </summary>
        private void UnpackParentFamilies(ElementWrapper nestedFamily, ElementCollection instanceCollection) {
            if (nestedFamily.GetSuperComponent() is FamilyInstance parentFamilyInstance) {
                ElementWrapper parentElement;
                if (instanceCollection[parentFamilyInstance.GetSpecialId()] is
                    ElementWrapper existingInstance) {
                    parentElement = existingInstance;
                    parentElement.Children.NestedFamilies.Add(nestedFamily);
                    nestedFamily.Parents.ParentFamily = parentElement;
                } else {
                    parentElement = nestedFamily.WrapRelated(parentFamilyInstance);
                    parentElement.Children.NestedFamilies.Add(nestedFamily);
                    nestedFamily.Parents.ParentFamily = parentElement;
                    instanceCollection.Add(parentElement);
                }

                UnpackParentFamilies(parentElement, instanceCollection);
            }
        }

        /// <summary>
        /// Truss members are recorded as hosted children (HostChildren/ParentHost), not as nested
        /// families. An already registered member is relinked and nothing new is added to the
        /// collection.
        /// </summary>
        private void UnpackTrussMembers(ElementWrapper truss, ElementCollection instanceCollection) {
            foreach (var trussMemberId in truss.GetTrussMembers()) {
                ElementWrapper trussMember;
                var member = Document.GetElement(trussMemberId);
                if (instanceCollection[member.GetSpecialId()] is
                    ElementWrapper existingInstance) {
                    trussMember = existingInstance;
                    truss.Children.HostChildren.Add(trussMember);
                    trussMember.Parents.ParentHost = truss;
                    continue;
                }

                if (member != null) {
                    trussMember = truss.WrapRelated(member);
                    truss.Children.HostChildren.Add(trussMember);
                    trussMember.Parents.ParentHost = truss;
                    instanceCollection.Add(trussMember);
                }
            }
        }

        private IEnumerable<ElementId> GetTrussMembers() {
            var element = Element;
            if (element is not Truss truss) {
                yield break;
            }

            foreach (var id in truss.Members) {
                yield return id;
            }
        }

        /// <summary>
        /// Null when no solids qualify; SolidTouch and ComputeContactArea treat a null solid as no
        /// contact.
        /// </summary>
        private SolidWrapper GetSolid() {
            var solids = GetSolids();
            return solids.Any() ? new SolidWrapper(solids) : null;
        }

        /// <summary>
        /// For curtain walls the solid is made only from mullion and panel geometry, each moved by
        /// this wrapper's transform, and the wall's own geometry is not used.
        /// </summary>
        private List<Solid> GetSolids() {
            var solids = new List<Solid>();
            if (Element is Wall wall
                && wall.CurtainGrid is { } curtainGrid) {
                foreach (var id in curtainGrid.GetMullionIds()) {
                    if (Document.GetElement(id) is not { } mullion
                        || GetGeometryElement(mullion) is not { } mullionGeometry) {
                        continue;
                    }

                    solids.AddRange(GetSolids(mullionGeometry));
                }

                foreach (var id in curtainGrid.GetPanelIds()) {
                    if (Document.GetElement(id) is not { } panel
                        || GetGeometryElement(panel) is not { } panelGeometry) {
                        continue;
                    }

                    solids.AddRange(GetSolids(panelGeometry));
                }

                return solids;
            }

            RetrieveGeometry();

            if (_geometry != null) {
                solids.AddRange(GetSolids(_geometry));
            }

            // space
            if (Element is Space space && space.Location != null
                                       && !solids.Any()) {
                foreach (var geometryObject in space.ClosedShell) {
                    if (geometryObject is Solid solid) {
                        solids.Add(solid);
                        break;
                    }
                }
            }

            // room
            if (Element is Room room && room.Location != null
                                     && !solids.Any()) {
                foreach (var geometryObject in room.ClosedShell) {
                    if (geometryObject is Solid solid) {
                        solids.Add(solid);
                        break;
                    }
                }
            }

            // nested families
            if (Element is FamilyInstance && !solids.Any()
                                          && Interop.CurrentConfiguration.GetNestedFamiliesGeometryForEmptyParent) {
                solids.AddRange(Children.NestedFamilies.SelectMany(f => f.GetSolids()));
            }

            return solids;
        }

        /// <summary>
        /// Only curves directly in the top-level geometry are returned; curves nested inside
        /// geometry instances are not read here.
        /// </summary>
        private List<Curve> GetTwoDGeometry() {
            RetrieveGeometry();
            var result = new List<Curve>();
            if (_geometry != null) {
                foreach (var geometryObj in _geometry) {
                    if (geometryObj is Curve curve) {
                        result.Add(curve);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Gets bounding box for element
        /// </summary>
        /// <returns>BoundingBoxWrapper</returns>
        private BoundingBoxWrapper GetBoundingBox() {
            var box = Element.get_BoundingBox(null);

            if (box != null) {
                var transform = _sourceRevitLinkInstance != null
                    ? _transform
                    : Transform.Identity;
                // A rotated link turns the box, so the moved box bounds all eight moved corners.
                var corners = new[] { box.Min.X, box.Max.X }
                    .SelectMany(x => new[] { box.Min.Y, box.Max.Y }.SelectMany(y => new[] { box.Min.Z, box.Max.Z }
                        .Select(z => transform.OfPoint(new XYZ(x, y, z)))))
                    .ToList();
                // The axis-aligned box of the eight moved corners.
                var min = new XYZ(corners.Min(p => p.X), corners.Min(p => p.Y), corners.Min(p => p.Z));
                var max = new XYZ(corners.Max(p => p.X), corners.Max(p => p.Y), corners.Max(p => p.Z));
                // Each corner is pushed out by one unit along the box diagonal. For a box from
                // (0,0,0) to (3,4,0), the diagonal direction is (0.6,0.8,0), giving (-0.6,-0.8,0)
                // to (3.6,4.8,0); the Z extent stays unchanged.
                var direction = (max - min).Normalize();
                max += direction * 1;
                min -= direction * 1;
                box = new BoundingBoxXYZ {
                    Min = min,
                    Max = max
                };
            }

            return box != null ? new BoundingBoxWrapper(box) : null;
        }

        private void RetrieveGeometry() {
            if (_geometry != null) {
                return;
            }

            _geometry = GetGeometryElement(Element);
        }

        /// <summary>
        /// The options depend on whether the element comes from a link. The returned geometry is a
        /// transformed copy in this wrapper's coordinates, which for open-document elements means
        /// the identity.
        /// </summary>
        private GeometryElement GetGeometryElement(Element element) {
            Options options = GeometryHelper.GetGeometryOptions(_sourceRevitLinkInstance != null);
            var geometry = element.get_Geometry(options);
            if (geometry != null) {
                geometry = geometry.GetTransformed(_transform);
            }

            return geometry;
        }

        /// <summary>
        /// Only top-level solids that have surface area and a centroid are considered. Solids with
        /// volume are kept as they are. A ceiling's volumeless solid is replaced by a 1 mm
        /// extrusion, and all other objects are dropped.
        /// </summary>
        private IEnumerable<Solid> GetSolids(GeometryElement geometry) {
            foreach (var geometryObject in geometry) {
                switch (geometryObject) {
                    case Solid solid when GeometryHelper.HasSurfaceArea(solid) && GeometryHelper.HasCentroid(solid):
                        if (solid.HasVolume()) {
                            yield return solid;
                            continue;
                        }

                        if (Element is Ceiling && TryExtrudeCeiling(solid, out var newCeilingSolid)) {
                            yield return newCeilingSolid;
                            continue;
                        }

                        continue;
                    default:
                        continue;
                }
            }
        }

        private double GetAxisAngleToHorizon() {
            if (!(LocationCurve is Line line)) {
                throw new Exception(string.Format(Language.GetItem("err108"), IdString));
            }

            var transformedDirection = _transform.OfVector(line.Direction);
            var v = transformedDirection.GetLength();
            if (v < 1e-9) {
                throw new Exception(string.Format(Language.GetItem("err108"), IdString));
            }

            const double twoPi = 2 * Math.PI;
            // Clamped to 1 so that rounding slightly above 1 cannot make Asin return NaN.
            var cosV = Math.Min(Math.Abs(transformedDirection.Z) / v, 1);
            return Math.Asin(cosV) * 360 / twoPi;
        }

        /// <summary>
        /// RetrieveGeometry runs first so that EnumerateZ can see _geometry; IdString is passed to
        /// the helper together with the values.
        /// </summary>
        private (double Bottom, double Top) GetZRangeInMm() {
            RetrieveGeometry();
            return GeometryHelper.GetZRangeInMm(EnumerateZ(), IdString);
        }

        /// <summary>
        /// Rebar uses only the two Z values of its bounding-box corners. Other elements yield their
        /// solid's Z values and then the raw geometry's. The location point or tessellated location
        /// curve is used only when there is no geometry at all.
        /// </summary>
        private IEnumerable<double> EnumerateZ() {
            if (Element is Rebar rebar) {
                var rebarBoundingBox = rebar.get_BoundingBox(null);
                if (rebarBoundingBox != null) {
                    yield return _transform.OfPoint(rebarBoundingBox.Min).Z;
                    yield return _transform.OfPoint(rebarBoundingBox.Max).Z;
                }

                yield break;
            }

            if (Solid != null) {
                foreach (var z in GeometryHelper.EnumerateZ(Solid.Solids)) {
                    yield return z;
                }
            }

            if (_geometry != null) {
                foreach (var z in GeometryHelper.EnumerateZ(_geometry)) {
                    yield return z;
                }

                yield break;
            }

            if (LocationPoint != null) {
                yield return _transform.OfPoint(LocationPoint).Z;
            }
            else if (LocationCurve != null) {
                foreach (var point in LocationCurve.Tessellate()) {
                    yield return _transform.OfPoint(point).Z;
                }
            }
        }

        /// <summary>
        /// Extrudes the edge loops of the first planar face 1 mm along +Z. Any failure, including a
        /// solid with no planar face, returns false with a null solid.
        /// </summary>
        private static bool TryExtrudeCeiling(Solid solid, out Solid newCeilingSolid) {
            try {
                var face = solid.Faces.OfType<PlanarFace>().First();
                var profile = face.GetEdgesAsCurveLoops();
                newCeilingSolid = GeometryCreationUtilities.CreateExtrusionGeometry(profile, XYZ.BasisZ, 1.MmToFt());
                return true;
            } catch {
                newCeilingSolid = null;
                return false;
            }
        }

        private static bool IsValidLevelId(ElementId levelId) {
            return levelId is not null && levelId != ElementId.InvalidElementId;
        }

        /// <summary>
        /// Returns the first parameter in LevelParameters that exists on the element and stores an
        /// ElementId, or null when none does.
        /// </summary>
        private static BuiltInParameter? FindLevelParameter(Element element) {
            foreach (var bip in LevelParameters) {
                var p = element.get_Parameter(bip);
                if (p != null && p.StorageType == StorageType.ElementId) {
                    return bip;
                }
            }

            return null;
        }

        /// <summary>
        /// If reading EdgeObject throws, the result is treated as having no edge, so it counts as
        /// an interior hit.
        /// </summary>
        private static bool HasEdge(IntersectionResult result) {
            try {
                return result.EdgeObject != null;
            } catch {
                return false;
            }
        }

        /// <summary>
        /// The faces count as facing when their normals' dot product is within 0.0001 of -1 and
        /// face2's plane lies within tolerance of face1's plane along face1's normal. shift then
        /// moves face2 onto face1's plane. For normal (0,0,1), a gap of 0.002 and tolerance 0.01,
        /// shift is (0,0,-0.002); it stays null when the gap is at most 1e-9.
        /// </summary>
        private static bool AreFacingWithinTolerance(
            PlanarFaceWrapper face1,
            PlanarFaceWrapper face2,
            double tolerance,
            out XYZ shift) {
            shift = null;
            if (Math.Abs(face1.FaceNormal.DotProduct(face2.FaceNormal) - -1) > .0001) {
                return false;
            }

            var signedDistance = (face2.Origin - face1.Origin).DotProduct(face1.FaceNormal);
            if (Math.Abs(signedDistance) > tolerance) {
                return false;
            }

            if (Math.Abs(signedDistance) > 1e-9) {
                shift = face1.FaceNormal.Multiply(-signedDistance);
            }

            return true;
        }

        private static XYZ Shifted(XYZ point, XYZ shift) {
            return shift == null ? point : point + shift;
        }

        /// <summary>
        /// Face2's edges are translated once by shift before the loop. Parallel pairs are skipped.
        /// A crossing counts only when it is not an endpoint of either edge, so faces that merely
        /// share a corner are not reported. The endpoint check for edge2 uses the point moved back
        /// to its original plane.
        /// </summary>
        private static bool EdgeIntersects(
            PlanarFaceWrapper planarFace1,
            PlanarFaceWrapper planarFace2,
            XYZ shift) {
            var otherEdges = planarFace2.Edges;

            List<Curve> shiftedOtherCurves = null;
            if (shift != null) {
                var transform = Transform.CreateTranslation(shift);
                shiftedOtherCurves = otherEdges.Select(e => e.Curve.CreateTransformed(transform)).ToList();
            }

            foreach (var edge1 in planarFace1.Edges) {
                for (int i = 0; i < otherEdges.Count; i++) {
                    var edge2 = otherEdges[i];
                    if (edge1.ParallelTo(edge2)) {
                        continue;
                    }

                    var comparisonCurve = shiftedOtherCurves != null ? shiftedOtherCurves[i] : edge2.Curve;
                    if (!edge1.IsIntersectCurve(comparisonCurve, out var intersectPoint)) {
                        continue;
                    }

                    var originalIntersectPoint = shift != null ? intersectPoint - shift : intersectPoint;
                    if (!edge1.HasSameEnd(intersectPoint) && !edge2.HasSameEnd(originalIntersectPoint)) {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Sums the overlap of every facing pair of planar faces. Face1 is triangulated at most
        /// once and reused for every face2, and face2 is triangulated in face1's 2D frame so both
        /// sets share coordinates. A pair that throws adds nothing, and null solids give 0.
        /// </summary>
        private double ComputeContactArea(ElementWrapper otherElement, double tolerance) {
            if (Solid == null || otherElement.Solid == null) {
                return 0;
            }

            double total = 0;
            foreach (var planarFace1 in Solid.PlanarFaces) {
                List<Triangle2D> triangles1 = null;
                foreach (var planarFace2 in otherElement.Solid.PlanarFaces) {
                    if (!AreFacingWithinTolerance(planarFace1, planarFace2, tolerance, out _)) {
                        continue;
                    }

                    try {
                        triangles1 ??= planarFace1.GetTriangles2D(planarFace1);
                        total += PlanarOverlap.GetOverlapArea(triangles1, planarFace2.GetTriangles2D(planarFace1));
                    } catch {
                    }
                }
            }

            return total;
        }
    }
}
