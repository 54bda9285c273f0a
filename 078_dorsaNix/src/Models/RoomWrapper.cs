/*
 * Wraps a Revit room and derives, from its geometry and boundary segments, the shapes and related
 * elements that the rest of the program works with. The constructor and RetrieveRoomData both run
 * RetrieveRoomDataInternal. It takes the first solid with positive volume, builds one curve loop
 * per list of boundary segments, records bounding elements and room separators, and collects doors
 * and windows nested inside bounding family instances. The longest loop becomes BoundaryCurves,
 * and the perimeter, a copy on the XY plane at zero height and a thin solid around that plane all
 * come from it. GetBoundaryOpenings later walks BoundaryElements and the nested list once, caching
 * the doors and windows whose flat geometry intersects the room. The type, area factor, number,
 * lock and mezzanine members read and write room parameters through the base class and raise
 * change notifications.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using RenbeRia;
using RenbeRia.Utils;
using ModPlusAPI;
using dorsaNix.Enums;
using dorsaNix.Services;
using dorsaNix.Utils;
using RoomType = dorsaNix.Enums.RoomType;
using Constants = dorsaNix.Utils.Constants;

namespace dorsaNix.Models
{
    /// <summary>
    /// С функционалом проектной комнаты
    /// </summary>
    public class RoomWrapper : RoomWrapperLight
    {
        /// <summary>
        /// Doors and windows found inside bounding family instances that are not themselves
        /// openings, each with the bounding instance that holds it and the link instance (null for
        /// elements of the room's own document). CollectNestedOpenings fills it while boundary data
        /// is read, and GetBoundaryOpenings turns each entry into an OpeningWrapper.
        /// </summary>
        private readonly List<(FamilyInstance NestedFamilyInstance, FamilyInstance BoundaryFamilyInstance, RevitLinkInstance RevitLinkInstance)> _nestedBoundaryOpenings
            = new List<(FamilyInstance NestedFamilyInstance, FamilyInstance BoundaryFamilyInstance, RevitLinkInstance RevitLinkInstance)>();
        
        /// <summary>
        /// The room type and area factor caches are not reset by RetrieveRoomData, so they keep
        /// their values across it.
        /// </summary>
        private RoomType? _roomType;
        /// <summary>
        /// NaN means the factor has not been read yet, so the getter can tell an empty cache from a
        /// real factor of zero.
        /// </summary>
        private double _areaFactor = double.NaN;
        /// <summary>
        /// Stays null until the first GetBoundaryOpenings call, then holds that call's result.
        /// Being a set, it stores a wrapper again only when OpeningWrapper's equality sees it as
        /// new.
        /// </summary>
        private HashSet<OpeningWrapper> _boundaryOpenings;

        /// <summary>
        /// Номер по порядку, задается пользователем
        /// </summary>
        public string RoomNumberOrderValue { get; set; } = string.Empty;
        
        /// <summary>Initializes a new instance of the <see cref="RoomWrapper"/> class.</summary>
        /// <param name="sourceRoom">Комнат</param>
        public RoomWrapper(Room sourceRoom)
            : base(sourceRoom)
        {
            // The collections exist before RetrieveRoomDataInternal adds to them. They are
            // get-only properties, so a later refresh clears them in place rather than replacing
            // them.
            InternalBoundaryLoops = new List<List<Curve>>();
            RoomSeparators = new List<RoomSeparatorWrapper>();
            BoundaryElements = new HashSet<BoundaryElementExt>();
            HelpZeroPlaneBoundaryCurves = new List<Curve>();
            
            // Geometry is read once here; RetrieveRoomData repeats the read on demand.
            RetrieveRoomDataInternal();
        }
        
        /// <summary>
        /// Hidden from debugger variable windows, so only the IsChecked property shows there.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _isChecked;
        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                // Setting the same value returns early, so no change notification is raised for a
                // no-op.
                if (_isChecked == value)
                    return;
                _isChecked = value;
                OnPropertyChanged(nameof(IsChecked));
            }
        }

        /// <summary>
        /// Тело помещения в плоскости 0
        /// </summary>
        public Solid HelpZeroPlaneSolid { get; private set; }
        
        /// <summary>
        /// Тело помещения
        /// </summary>
        public Solid ClosedShellSolid { get; private set; }
        
        /// <summary>
        /// Контур помещения
        /// </summary>
        public CurveLoop BoundaryCurves { get; private set; }
        
        /// <summary>
        /// Контур помещения в плоскости 0-ого уровня
        /// </summary>
        public List<Curve> HelpZeroPlaneBoundaryCurves { get; }
        
        /// <summary>
        /// Периметр контура комнаты
        /// </summary>
        public double BoundaryPerimeterFt { get; private set; }
        
        /// <summary>
        /// Элементы, которые ограничивают помещение
        /// </summary>
        public HashSet<BoundaryElementExt> BoundaryElements { get; }
        
        /// <summary>
        /// Внутренние контуры помещения
        /// </summary>
        public List<List<Curve>> InternalBoundaryLoops { get; }
        
        /// <summary>
        /// Разделители квартир
        /// </summary>
        public List<RoomSeparatorWrapper> RoomSeparators { get; }
        
        /// <summary>
        /// Тип комнаты
        /// </summary>
        public RoomType RoomType
        {
            get
            {
                // The parameter is parsed again while nothing is cached or the cached value equals
                // the enum default, so a default type is never treated as cached and each read of
                // such a room goes back to the parameter.
                if (_roomType == null || _roomType == default(RoomType))
                    _roomType = RoomTypeUtils.GetFromString(GetParameterValueString(ParameterKeyName.RoomType));
                // After the branch above _roomType holds a value, so this only unwraps it.
                return _roomType.GetValueOrDefault();
            }
            set
            {
                // The cache is set first, so the getter returns this value without parsing back
                // the localized string written below.
                _roomType = value;
                // This writes the localized name of the assigned value.
                SetParameterValue(ParameterKeyName.RoomType, RoomTypeUtils.GetLocalized(value));
            }
        }

        /// <summary>
        /// Коэффициент площади для комнаты
        /// </summary>
        public double AreaFactor
        {
            get
            {
                // Only the first read goes to the parameter; later reads return the cached number
                // until the setter changes it.
                if (double.IsNaN(_areaFactor))
                    _areaFactor = GetParameterDoubleValue(ParameterKeyName.AreaFactor);
                return _areaFactor;
            }

            set
            {
                _areaFactor = value;
                // The setter updates both the cache and the room parameter, keeping the two in
                // step.
                SetParameterValue(ParameterKeyName.AreaFactor, value);
            }
        }

        
        /// <summary>
        /// Номер помещения
        /// </summary>
        public string RoomNumber { get; private set; }

        /// <summary>
        /// Комната закрыта на редактирование
        /// </summary>
        public bool Locked
        {
            // Read from the room on every access rather than cached, so it reflects changes made
            // elsewhere.
            get => SourceRoom.IsLocked();
            set
            {
                // True locks and false unlocks; the notification below is raised in both cases,
                // even if the state did not change.
                if (value)
                    SourceRoom.Lock();
                else
                    SourceRoom.Unlock();
                
                OnPropertyChanged(nameof(Locked));
            }
        }
        
        /// <summary>
        /// Признак мезанина
        /// </summary>
        public bool IsMezzanine
        {
            // HasParameter is checked first, so a room without the mezzanine parameter reads as
            // false instead of querying a parameter it lacks.
            get => HasParameter(ParameterKeyName.Additional_Mezzanine) && GetParameterBooleanValue(ParameterKeyName.Additional_Mezzanine);
            set
            {
                // Unlike the getter, the setter writes without checking that the parameter exists.
                SetParameterValue(ParameterKeyName.Additional_Mezzanine, value);
                OnPropertyChanged(nameof(IsMezzanine));
            }
        }

        /// <summary>
        /// Полное удаление отметки блокировки. Необходимо для того, чтобы разблокировать комнату из главной модели
        /// </summary>
        public void DeleteLockMark()
        {
            // Removes the mark itself, not just its locked state as the Locked setter does.
            SourceRoom.DeleteLockMark();
        }

        /// <summary>Периметры и формы проемов, которые пересакают данное помещение</summary>
        /// <param name="doorsAndWindowsStorage">Кэш для хранения видов с дверьми и окнами из связанных файлов. Важно для производительности!</param>
        public List<OpeningWrapper> GetBoundaryOpenings(DoorsAndWindowsStorage doorsAndWindowsStorage)
        {
            // The search runs once per data load; ClearProperties sets the field back to null, so
            // the first call after RetrieveRoomData searches again.
            if (_boundaryOpenings == null)
            {
                _boundaryOpenings = new HashSet<OpeningWrapper>();
                // The room's own document resolves ids of bounding elements that are not from a
                // link.
                Document document = SourceRoom.Document;
                foreach (var boundaryElementExt in BoundaryElements)
                {
                    // For linked elements the stored id belongs to the link's document, so lookups
                    // go through LinkDocument and each wrapper carries the RevitLinkInstance.
                    if (boundaryElementExt.IsFromLink)
                    {
                        // Only walls, face walls and curtain systems are searched for inserts;
                        // other bounding elements add openings only through the nested list.
                        if (boundaryElementExt.LinkDocument.GetElement(boundaryElementExt.Id) is HostObject hostObject
                            && (hostObject is Wall || hostObject is FaceWall || hostObject is CurtainSystem))
                        {
                            // The Revit flags exclude rectangular openings, shadows and shared
                            // embedded inserts but include embedded walls, which is why an
                            // embedded curtain wall can come back here.
                            foreach (var insertId in hostObject.FindInserts(false, false, true, false))
                            {
                                Element insert = boundaryElementExt.LinkDocument.GetElement(insertId);
                                // Only family instances in the door or window category are
                                // wrapped; an insert with a null Category would fail on the Is
                                // call.
                                if (insert is FamilyInstance doorWindowFamilyInstance
                                    && (insert.Category.Is(BuiltInCategory.OST_Doors) || insert.Category.Is(BuiltInCategory.OST_Windows)))
                                {
                                    // A door or window normally faces across its wall, so one
                                    // whose facing orientation runs parallel to a straight wall's
                                    // line is skipped.
                                    if (hostObject is Wall wall 
                                        && wall.Location is LocationCurve lc
                                        && lc.Curve is Line wallLine
                                        && doorWindowFamilyInstance.FacingOrientation.IsParallelTo(wallLine.Direction))
                                    {
                                        continue;
                                    }
                                    
                                    // Each candidate is wrapped first and kept only if its flat
                                    // geometry intersects this room.
                                    var wrapper = new OpeningWrapper(doorWindowFamilyInstance, boundaryElementExt.RevitLinkInstance, hostObject);
                                    if (FlatGeometryUtils.IsIntersect(this, wrapper))
                                        _boundaryOpenings.Add(wrapper);
                                }
                                else if (insert is Wall curtainWall && curtainWall.CurtainGrid != null)
                                {
                                    // Doors and windows of an embedded curtain wall come from the
                                    // shared storage, which is queried per document and link
                                    // instance; entries hosted elsewhere are skipped by id.
                                    foreach (var openingWithLines in doorsAndWindowsStorage.GetDoorsAndWindows(curtainWall.Document, boundaryElementExt.RevitLinkInstance))
                                    {
                                        if (openingWithLines.Item1.Host.Id != curtainWall.Id)
                                            continue;

                                        // Item1 of each storage entry is the opening wrapper
                                        // itself, tested against the room like the others.
                                        if (FlatGeometryUtils.IsIntersect(this, openingWithLines.Item1))
                                            _boundaryOpenings.Add(openingWithLines.Item1);
                                    }
                                }
                            }

                            // The ids are those of the link's document, whatever the link's transform.
                            foreach (var insertId in FlatGeometryUtils.GetGeometryGeneratingElementIds(hostObject, boundaryElementExt.RevitLinkInstance.GetTotalTransform()))
                            {
                                // A second pass over the elements that generate the host's
                                // geometry; only doors and windows are taken, and the set decides
                                // whether a wrapper already added by FindInserts is stored again.
                                if (boundaryElementExt.LinkDocument.GetElement(insertId) is FamilyInstance doorWindowFamilyInstance
                                    && (doorWindowFamilyInstance.Category.Is(BuiltInCategory.OST_Doors) || doorWindowFamilyInstance.Category.Is(BuiltInCategory.OST_Windows)))
                                {
                                    // The same parallel-facing test as the first pass skips
                                    // openings that run along a straight wall.
                                    if (hostObject is Wall wall
                                        && wall.Location is LocationCurve lc
                                        && lc.Curve is Line wallLine
                                        && doorWindowFamilyInstance.FacingOrientation.IsParallelTo(wallLine.Direction))
                                    {
                                        continue;
                                    }

                                    var wrapper = new OpeningWrapper(doorWindowFamilyInstance,
                                        boundaryElementExt.RevitLinkInstance,
                                        hostObject);

                                    if (FlatGeometryUtils.IsIntersect(this, wrapper))
                                        _boundaryOpenings.Add(wrapper);
                                }
                            }

                            // When the bounding element is itself a curtain wall or curtain
                            // system, its doors and windows also come from the storage, filtered
                            // by this host's id.
                            if ((hostObject is Wall wallHost && wallHost.CurtainGrid != null) || hostObject is CurtainSystem)
                            {
                                foreach (var openingWithLines in doorsAndWindowsStorage.GetDoorsAndWindows(hostObject.Document, boundaryElementExt.RevitLinkInstance))
                                {
                                    if (openingWithLines.Item1.Host.Id != hostObject.Id)
                                        continue;

                                    if (FlatGeometryUtils.IsIntersect(this, openingWithLines.Item1))
                                        _boundaryOpenings.Add(openingWithLines.Item1);
                                }
                            }
                        }
                    }
                    else
                    {
                        // The host-document branch repeats the linked one with a null link
                        // instance and the room's own document.
                        if (document.GetElement(boundaryElementExt.Id) is HostObject hostObject
                            && (hostObject is Wall || hostObject is FaceWall || hostObject is CurtainSystem))
                        {
                            foreach (var insertId in hostObject.FindInserts(false, false, true, false))
                            {
                                var insert = document.GetElement(insertId);
                                if (insert is FamilyInstance familyInstance
                                    && (insert.Category.Is(BuiltInCategory.OST_Doors) || insert.Category.Is(BuiltInCategory.OST_Windows)))
                                {
                                    if (hostObject is Wall wall
                                        && wall.Location is LocationCurve lc
                                        && lc.Curve is Line wallLine
                                        && familyInstance.FacingOrientation.IsParallelTo(wallLine.Direction))
                                    {
                                        continue;
                                    }

                                    var wrapper = new OpeningWrapper(familyInstance, null, hostObject);
                                    if (FlatGeometryUtils.IsIntersect(this, wrapper))
                                        _boundaryOpenings.Add(wrapper);
                                }
                                else if (insert is Wall curtainWall && curtainWall.CurtainGrid != null)
                                {
                                    foreach (var openingWithLines in doorsAndWindowsStorage.GetDoorsAndWindows(curtainWall.Document, null))
                                    {
                                        if (openingWithLines.Item1.Host.Id != curtainWall.Id)
                                            continue;

                                        if (FlatGeometryUtils.IsIntersect(this, openingWithLines.Item1))
                                            _boundaryOpenings.Add(openingWithLines.Item1);
                                    }
                                }
                            }

                            // Host elements already sit in model coordinates, so the identity
                            // transform is passed instead of a link transform.
                            foreach (var insertId in FlatGeometryUtils.GetGeometryGeneratingElementIds(hostObject, Transform.Identity))
                            {
                                if (document.GetElement(insertId) is FamilyInstance doorWindowFamilyInstance
                                    && (doorWindowFamilyInstance.Category.Is(BuiltInCategory.OST_Doors) || doorWindowFamilyInstance.Category.Is(BuiltInCategory.OST_Windows)))
                                {
                                    // Same parallel-facing skip as in the linked branch.
                                    if (hostObject is Wall wall 
                                        && wall.Location is LocationCurve lc
                                        && lc.Curve is Line wallLine
                                        && doorWindowFamilyInstance.FacingOrientation.IsParallelTo(wallLine.Direction))
                                    {
                                        continue;
                                    }

                                    var wrapper = new OpeningWrapper(doorWindowFamilyInstance,
                                        null,
                                        hostObject);

                                    if (FlatGeometryUtils.IsIntersect(this, wrapper))
                                        _boundaryOpenings.Add(wrapper);
                                }
                            }

                            if ((hostObject is Wall wallHost && wallHost.CurtainGrid != null) || hostObject is CurtainSystem)
                            {
                                // Null as the link instance asks the storage for openings of the
                                // host document itself.
                                foreach (var openingWithLines in doorsAndWindowsStorage.GetDoorsAndWindows(hostObject.Document, null))
                                {
                                    if (openingWithLines.Item1.Host.Id != hostObject.Id)
                                        continue;

                                    if (FlatGeometryUtils.IsIntersect(this, openingWithLines.Item1))
                                        _boundaryOpenings.Add(openingWithLines.Item1);
                                }
                            }
                        }
                    }
                }

                // Nested openings use the bounding family instance as their host and are tested
                // against the room like the rest.
                foreach (var nestedOpening in _nestedBoundaryOpenings)
                {
                    var wrapper = new OpeningWrapper(nestedOpening.NestedFamilyInstance, 
                        nestedOpening.RevitLinkInstance, 
                        nestedOpening.BoundaryFamilyInstance);
                    if (FlatGeometryUtils.IsIntersect(this, wrapper))
                        _boundaryOpenings.Add(wrapper);
                }
            }

            // A new list is returned each time, so callers can change it without touching the
            // cache.
            return _boundaryOpenings.ToList();
        }
        
        /// <summary>
        /// Задать номер помещения
        /// </summary>
        /// <param name="number">Номер</param>
        /// <param name="settings">Настройки</param>
        public void SetRoomNumber(string number, Settings settings)
        {
            // The in-memory number is set before the parameter write, whichever parameter the
            // settings pick.
            RoomNumber = number;
            // Only one parameter receives the number: the built-in room name when the setting is
            // on, otherwise the program's own room number parameter.
            if (settings.UseBuiltinParameterForRoomNumber)
                SetParameterValue(BuiltInParameter.ROOM_NAME, number);
            else
                SetParameterValue(ParameterKeyName.RoomNumber, number);

            OnPropertyChanged(nameof(RoomNumber));
        }

        /// <summary>
        /// Полная очистка параметров
        /// </summary>
        /// <param name="useBuiltinParameterForRoomNumber">Использовать встроенный параметр нмомера</param>
        public void ClearParameters(bool useBuiltinParameterForRoomNumber)
        {
            // Each numeric parameter is reset only when it currently holds a value, so empty ones
            // stay empty.
            if (ParameterHasValue(ParameterKeyName.FlatId))
                SetParameterValue(ParameterKeyName.FlatId, 0d);

            if (ParameterHasValue(ParameterKeyName.FinishingThickness))
                SetParameterValue(ParameterKeyName.FinishingThickness, 0d);

            if (ParameterHasValue(ParameterKeyName.AreaFactor))
                SetParameterValue(ParameterKeyName.AreaFactor, 0d);

            if (ParameterHasValue(ParameterKeyName.FlatTag))
                SetParameterValue(ParameterKeyName.FlatTag, 0d);

            if (ParameterHasValue(ParameterKeyName.LivingRoomsCount))
                SetParameterValue(ParameterKeyName.LivingRoomsCount, 0d);

            if (ParameterHasValue(ParameterKeyName.AreaWithFactor))
                SetParameterValue(ParameterKeyName.AreaWithFactor, 0d);

            if (ParameterHasValue(ParameterKeyName.TotalArea))
                SetParameterValue(ParameterKeyName.TotalArea, 0d);

            if (ParameterHasValue(ParameterKeyName.TotalAreaWithoutFactor))
                SetParameterValue(ParameterKeyName.TotalAreaWithoutFactor, 0d);

            if (ParameterHasValue(ParameterKeyName.FlatArea))
                SetParameterValue(ParameterKeyName.FlatArea, 0d);

            if (ParameterHasValue(ParameterKeyName.UnheatedRoomsAreaWithFactor))
                SetParameterValue(ParameterKeyName.UnheatedRoomsAreaWithFactor, 0d);

            if (ParameterHasValue(ParameterKeyName.RoundedArea))
                SetParameterValue(ParameterKeyName.RoundedArea, 0d);

            if (ParameterHasValue(ParameterKeyName.UnheatedRoomsArea))
                SetParameterValue(ParameterKeyName.UnheatedRoomsArea, 0d);

            if (ParameterHasValue(ParameterKeyName.LivingArea))
                SetParameterValue(ParameterKeyName.LivingArea, 0d);

            // The levels count goes back to 1, not 0.
            if (ParameterHasValue(ParameterKeyName.LevelsCount))
                SetParameterValue(ParameterKeyName.LevelsCount, 1d);

            // From here the text parameters are written without checking for a value first.
            SetParameterValue(ParameterKeyName.RoomType, string.Empty);

            // The room number is cleared only when the parameter exists on the room.
            if (HasParameter(ParameterKeyName.RoomNumber))
                SetParameterValue(ParameterKeyName.RoomNumber, string.Empty);

            // The built-in room name is cleared only when it is the one used for numbers, matching
            // SetRoomNumber.
            if (useBuiltinParameterForRoomNumber)
                SetParameterValue(BuiltInParameter.ROOM_NAME, string.Empty);

            SetParameterValue(ParameterKeyName.RoomIndex, string.Empty);
            SetParameterValue(ParameterKeyName.FlatType, string.Empty);
            SetParameterValue(ParameterKeyName.FlatNumber, string.Empty);

            // The mezzanine flag is cleared by writing 0, in the same way as the numeric values
            // above.
            if (ParameterHasValue(ParameterKeyName.Additional_Mezzanine))
                SetParameterValue(ParameterKeyName.Additional_Mezzanine, 0d);
        }

        /// <summary>Заново считать данные о помещении, включая внутренние контуры (для проемов в нем)</summary>
        public void RetrieveRoomData()
        {
            // Clearing must come first, because RetrieveRoomDataInternal only adds to the lists
            // and sets and would otherwise append to the previous data.
            ClearProperties();
            Initialize();

            RetrieveRoomDataInternal();
        }

        /// <summary>
        /// Resets every value derived from the boundary, along with the opening caches and problem
        /// messages, but not the type and area factor caches.
        /// </summary>
        private void ClearProperties()
        {
            ClosedShellSolid = null;
            BoundaryCurves = null;
            // NaN stands for a missing perimeter, as when no boundary loop is built.
            BoundaryPerimeterFt = double.NaN;
            HelpZeroPlaneSolid = null;
            HelpZeroPlaneBoundaryCurves.Clear();
            InternalBoundaryLoops.Clear();
            RoomSeparators.Clear();
            BoundaryElements.Clear();
            // The cached opening set is reset, so GetBoundaryOpenings recomputes it.
            _nestedBoundaryOpenings.Clear();
            _boundaryOpenings = null;
            ProblemMessages.Clear();
        }

        private void RetrieveRoomDataInternal()
        {
            try
            {
                // The solid is taken first from the room's geometry under the options from
                // Constants.
                var geometryElement = SourceRoom.get_Geometry(Constants.GetOptions(false, false));
                if (geometryElement != null)
                {
                    // Transforming by identity gives a copy of the geometry in the same
                    // coordinates.
                    geometryElement = geometryElement.GetTransformed(Transform.Identity);
                    if (geometryElement != null)
                    {
                        foreach (GeometryObject geometryObject in geometryElement)
                        {
                            // The first solid with positive volume is used; empty solids, meshes
                            // and other objects are skipped.
                            if (geometryObject is Solid solid
                                && solid.Volume > 0)
                            {
                                ClosedShellSolid = solid;
                                break;
                            }
                        }
                    }
                }
                
                // When the geometry yields no usable solid, the room's closed shell is tried the
                // same way.
                if (ClosedShellSolid == null)
                {
                    foreach (GeometryObject geometryObject in SourceRoom.ClosedShell)
                    {
                        if (geometryObject is Solid solid
                            && solid.Volume > 0)
                        {
                            ClosedShellSolid = solid;
                            break;
                        }
                    }
                }

                // One inner list of segments per boundary loop of the room.
                var fullBoundary = SourceRoom.GetBoundarySegments(Constants.RoomBoundaryOptions);
                // With no segments no geometry is built, and a problem message is logged instead.
                if (fullBoundary.Any())
                {
                    var curveLoops = new List<CurveLoop>();
                    foreach (var boundarySegments in fullBoundary)
                    {
                        var curves = new List<Curve>();
                        foreach (var boundarySegment in boundarySegments)
                        {
                            var element = SourceRoom.Document.GetElement(boundarySegment.ElementId);
                            var curve = boundarySegment.GetCurve();

                            // For a segment from a linked element, ElementId is the link instance
                            // and LinkElementId the element inside the link document.
                            if (element is RevitLinkInstance revitLinkInstance)
                            {
                                // isAdded is false when the set already holds an equal entry, so
                                // nested openings are gathered only for a newly added bounding
                                // element.
                                var isAdded = BoundaryElements.Add(new BoundaryElementExt(boundarySegment.LinkElementId, revitLinkInstance, curve));

                                // The link element is looked up only when the segment names a real
                                // element in the link.
                                if (boundarySegment.LinkElementId != ElementId.InvalidElementId)
                                {
                                    var linkElement = revitLinkInstance.GetLinkDocument().GetElement(boundarySegment.LinkElementId);
                                    // Room separation lines, straight or arc, go to
                                    // RoomSeparators; any other family instance is searched for
                                    // nested doors and windows.
                                    if (linkElement is ModelLine modelLineSeparator
                                        && modelLineSeparator.Category != null
                                        && modelLineSeparator.Category.Is(BuiltInCategory.OST_RoomSeparationLines))
                                    {
                                        RoomSeparators.Add(new RoomSeparatorWrapper(modelLineSeparator, revitLinkInstance));
                                    }
                                    else if (linkElement is ModelArc modelArcSeparator
                                        && modelArcSeparator.Category != null
                                        && modelArcSeparator.Category.Is(BuiltInCategory.OST_RoomSeparationLines))
                                    {
                                        RoomSeparators.Add(new RoomSeparatorWrapper(modelArcSeparator, revitLinkInstance));
                                    }
                                    else if (isAdded
                                             && linkElement is FamilyInstance boundaryFamilyInstance)
                                    {
                                        CollectNestedOpenings(boundaryFamilyInstance, revitLinkInstance);
                                    }
                                }
                            }
                            else
                            {
                                // Host-document elements are handled the same way, with a null
                                // link instance.
                                var element1 = SourceRoom.Document.GetElement(boundarySegment.ElementId);
                                var isAdded = BoundaryElements.Add(new BoundaryElementExt(boundarySegment.ElementId, null, curve));

                                if (element1 is ModelLine modelLineSeparator
                                    && modelLineSeparator.Category != null
                                    && modelLineSeparator.Category.Is(BuiltInCategory.OST_RoomSeparationLines))
                                {
                                    RoomSeparators.Add(new RoomSeparatorWrapper(modelLineSeparator, null));
                                }
                                else if (element1 is ModelArc modelArcSeparator
                                         && modelArcSeparator.Category != null
                                         && modelArcSeparator.Category.Is(BuiltInCategory.OST_RoomSeparationLines))
                                {
                                    RoomSeparators.Add(new RoomSeparatorWrapper(modelArcSeparator, null));
                                }
                                else if (isAdded
                                         && element1 is FamilyInstance boundaryFamilyInstance)
                                {
                                    CollectNestedOpenings(boundaryFamilyInstance, null);
                                }
                            }

                            // Each segment curve enters the loop whatever element it came from.
                            curves.Add(curve);
                        }

                        // The plain attempt orients the curves and builds the loop; if either step
                        // throws, the repair path below runs.
                        var isOrient = false;
                        try
                        {
                            GeometryUtils.Orient(curves);
                            curveLoops.Add(CurveLoop.Create(curves));
                            isOrient = true;
                        }
                        catch (Exception)
                        {
                        }

                        if (!isOrient)
                        {
                            // В редких случаях при получении контуров помещения приходят повторяющиеся линии. 
                            // Исходя из этого контур помещения не замкнут
                            try
                            {
                                var tolerance = NumericExtensions.MmToFt(1);
                                // Scans adjacent pairs from the end and drops both curves when
                                // they coincide within 1 mm, in the same or reversed direction.
                                // With 5 curves, i starts at 3 comparing curves 3 and 4; if both
                                // are removed the extra decrement makes the next pass compare
                                // curves 1 and 2 of the 3 left.
                                for (int i = curves.Count - 2; !(i < 0); i--)
                                {
                                    // Если совпадают обе точки
                                    var current = curves[i + 1];
                                    var prev = curves[i];
                                    if (Math.Abs(
                                            current.GetEndPoint(0).DistanceTo(prev.GetEndPoint(0))) <=
                                        tolerance)
                                    {
                                        if (Math.Abs(current.GetEndPoint(1).DistanceTo(
                                                prev.GetEndPoint(1))) <= tolerance)
                                        {
                                            curves.RemoveAt(i + 1);
                                            curves.RemoveAt(i);
                                            i--;
                                        }
                                    }
                                    else if (Math.Abs(current.GetEndPoint(1).DistanceTo(
                                            prev.GetEndPoint(1))) <= tolerance)
                                    {
                                        if (Math.Abs(current.GetEndPoint(0).DistanceTo(
                                                prev.GetEndPoint(0))) <= tolerance)
                                        {
                                            curves.RemoveAt(i + 1);
                                            curves.RemoveAt(i);
                                            i--;
                                        }
                                    }
                                    else if (Math.Abs(current.GetEndPoint(1).DistanceTo(
                                            prev.GetEndPoint(0))) <= tolerance)
                                    {
                                        if (Math.Abs(current.GetEndPoint(0).DistanceTo(
                                                prev.GetEndPoint(1))) <= tolerance)
                                        {
                                            curves.RemoveAt(i + 1);
                                            curves.RemoveAt(i);
                                            i--;
                                        }
                                    }
                                    else if (Math.Abs(current.GetEndPoint(0).DistanceTo(
                                            prev.GetEndPoint(1))) <= tolerance)
                                    {
                                        if (Math.Abs(current.GetEndPoint(1).DistanceTo(
                                                prev.GetEndPoint(0))) <= tolerance)
                                        {
                                            curves.RemoveAt(i + 1);
                                            curves.RemoveAt(i);
                                            i--;
                                        }
                                    }
                                }

                                // Straight lines shorter than 1 mm are removed next.
                                for (int i = curves.Count - 1; !(i < 0); i--)
                                {
                                    if (curves[i] is Line l && l.Length < tolerance)
                                        curves.RemoveAt(i);
                                }

                                // Then any curve shorter than 10 mm is dropped before the
                                // remaining curves are rejoined with the same tolerance.
                                var curveMinLength = NumericExtensions.MmToFt(10);
                                for (int i = curves.Count - 1; !(i < 0); i--)
                                {
                                    if (curves[i].Length < curveMinLength)
                                        curves.RemoveAt(i);
                                }

                                // The rejoined curves are passed through the geometry helpers,
                                // oriented and built into a loop again.
                                curves.PutTogetherCurveEnds(curveMinLength);
                                curves = GeometryUtils.MergeStraightLines(curves, false);
                                curves = GeometryUtils.GetClosed(curves);
                                GeometryUtils.Orient(curves);
                                curveLoops.Add(CurveLoop.Create(curves));
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }

                    // The loop with the greatest exact length is taken as the outer boundary; with
                    // loops of 40 ft and 12 ft, the 40 ft one is chosen.
                    BoundaryCurves = curveLoops
                        .OrderByDescending(l => l.GetExactLength())
                        .FirstOrDefault();
                    // A loop that failed both attempts was never added, so a null here means no
                    // loop was built at all.
                    if (BoundaryCurves != null)
                    {
                        BoundaryPerimeterFt = BoundaryCurves.GetExactLength();
                        // The XY plane through the origin is the zero plane used for both the flat
                        // curves and the thin solid.
                        var planeXy = Plane.CreateByNormalAndOrigin(XYZ.BasisZ, XYZ.Zero);
                        HelpZeroPlaneBoundaryCurves.AddRange(GeometryUtils.GetOnPlane(BoundaryCurves,
                            planeXy).ToList());
                        
                        // The error text is kept so the problem message below can say why the
                        // solid failed.
                        HelpZeroPlaneSolid = CreateSolidOnPlane(planeXy, out var error);
                        // A problem message is logged only when both the projected curves and the
                        // solid are missing.
                        if (!HelpZeroPlaneBoundaryCurves.Any() && HelpZeroPlaneSolid == null)
                        {
                            ProblemMessages.Add(new ProblemMessage($"{Language.GetItem("msg16")}: {error}", ProblemMessageType.RoomInit));
                        }
                    }
                    else
                    {
                        ProblemMessages.Add(new ProblemMessage(Language.GetItem("msg17"), ProblemMessageType.RoomInit));
                    }
                    
                    // Every loop after the first, in the order built, is stored as an internal
                    // loop.
                    foreach (var internalLoop in curveLoops.Skip(1))
                    {
                        InternalBoundaryLoops.Add(internalLoop.ToList());
                    }
                }
                else
                {
                    ProblemMessages.Add(new ProblemMessage(Language.GetItem("msg18"), ProblemMessageType.RoomInit));
                }
            }
            catch (Exception ex)
            {
                // Any failure is rethrown with the room id in the message and the original
                // exception kept as the inner one.
                throw new Exception($"Failed retrieve room data: {Id}: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Walks the subcomponent tree of a bounding family instance depth-first with a stack,
        /// recording each door or window it finds and descending into other family instances. An
        /// instance that is itself a door or window records nothing.
        /// </summary>
        private void CollectNestedOpenings(FamilyInstance boundaryFamilyInstance, RevitLinkInstance revitLinkInstance)
        {
            if (IsDoorOrWindow(boundaryFamilyInstance))
                return;
            
            // The instance's own document is used, which is the link document for linked
            // instances, so subcomponent ids resolve correctly.
            var document = boundaryFamilyInstance.Document;
            // Visited ids, starting with the root, stop an id from being processed twice.
            var usedIds = new HashSet<ElementId> { boundaryFamilyInstance.Id };
            var groups = new Stack<FamilyInstance>();
            groups.Push(boundaryFamilyInstance);
            while (groups.Count > 0)
            {
                var current = groups.Pop();
                foreach (var id in current.GetSubComponentIds())
                {
                    // HashSet.Add returns false for an id already seen, and that subcomponent is
                    // skipped.
                    if (!usedIds.Add(id))
                        continue;

                    if (!(document.GetElement(id) is FamilyInstance nestedInstance))
                        continue;

                    // A door or window is recorded and not searched further; any other family
                    // instance is pushed to be searched.
                    if (IsDoorOrWindow(nestedInstance))
                        _nestedBoundaryOpenings.Add((nestedInstance, boundaryFamilyInstance, revitLinkInstance));
                    else
                        groups.Push(nestedInstance);
                }
            }
        }
        
        /// <summary>
        /// A null category counts as neither door nor window.
        /// </summary>
        private static bool IsDoorOrWindow(FamilyInstance familyInstance)
        {
            var category = familyInstance.Category;
            return category != null
                && (category.Is(BuiltInCategory.OST_Doors) || category.Is(BuiltInCategory.OST_Windows));
        }
        
        /// <summary>
        /// Moves the plane back along its normal by offset, projects the boundary onto that plane
        /// and extrudes it by twice the offset. For the XY plane with the default offset of 1
        /// (Revit feet), the solid runs from z = -1 to z = 1.
        /// </summary>
        private Solid CreateSolidOnPlane(Plane plane, out string error, double offset = 1.0)
        {
            var normal = plane.Normal;
            var origin = plane.Origin;
            var offsetPlane = Plane.CreateByNormalAndOrigin(normal, origin - normal * offset);
            var boundary = GetBoundaryOnPlane(offsetPlane);
            try
            {
                // Any exception from the extrusion becomes a null result, with its message passed
                // out through error.
                var solid = GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop>() { boundary }, normal,
                    offset * 2);
                error = string.Empty;
                return solid;
            }
            catch (Exception exception)
            {
                error = exception.Message;
                return null;
            }
        }
        
        private CurveLoop GetBoundaryOnPlane(Plane plane)
        {
            try
            {
                // Any exception while projecting the boundary or building the loop yields null
                // instead of propagating.
                return CurveLoop.Create(GeometryUtils.GetOnPlane(BoundaryCurves, plane));
            }
            catch
            {
                return null;
            }
        }
    }
}
