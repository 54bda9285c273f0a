namespace renreRa.Models {
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Architecture;
    using Factories;
    using Helpers;
    using Services;
    using RenbeRia.Utils;

    /// <summary>
    /// Помещение
    /// </summary>
    public class RoomWrapper {
        /// <summary>
        /// Солид помещения
        /// </summary>
        private Solid _roomSolid;
        private List<(Document Document, Transform Transform)> _searchDocuments;

        /// <summary>
        /// Стены, задействованные в границах помещения
        /// </summary>
        public List<WallWrapper> BoundaryWalls { get; private set; } = new List<WallWrapper>();

        /// <summary>
        /// Initializes a new instance of the <see cref="RoomWrapper"/> class.
        /// </summary>
        /// <param name="room">Revit-room</param>
        public RoomWrapper(Room room) {
            Initialize(room);
        }

        /// <summary>
        /// Помещение Revit
        /// </summary>
        public Room Room { get; private set; }

        /// <summary>
        /// Документ Revit
        /// </summary>
        public Document Document { get; private set; }

        /// <summary>
        /// Идентификатор
        /// </summary>
        public ElementId Id { get; private set; }

        /// <summary>
        /// Данные о границе помещения (с учетом соединений)
        /// </summary>
        public List<List<BoundarySegmentWrapper>> BoundarySegments { get; private set; }

        /// <summary>
        /// Границы, к которым будут присоединены стены
        /// </summary>
        public List<BoundarySegmentWrapper> BoundarySegmentsForJoinsWalls { get; private set; }

        /// <summary>
        /// границы, к которым будут присоедены плинтусы
        /// </summary>
        public List<BoundarySegmentWrapper> BoundarySegmentsForJoinsBaseboards { get; private set; }

        /// <summary>
        /// Стены для редактирования границ помещения в режиме вида
        /// </summary>
        public List<List<WallWrapper>> WallsForEditSketch { get; private set; }

        /// <summary>
        /// Есть ли среди границ стены из связанных файлов
        /// </summary>
        public bool HasLinkBoundaryWall { get; private set; }

        /// <summary>
        /// Сбрасывает состояние помещения
        /// </summary>
        public void ResetTransientState() {
            WallsForEditSketch.Clear();
            BoundarySegmentsForJoinsWalls.Clear();
            BoundarySegmentsForJoinsBaseboards.Clear();
        }

        /// <summary>
        /// Заполнение задействованных в границах стен
        /// </summary>
        /// <param name="dataCache">Data cache</param>
        public void FillBoundaryWalls(DataCache dataCache) {
            BoundaryWalls = new List<WallWrapper>();
            // Walls are collected from the segments as Revit reports them, with no join processing
            // and no stacked-wall owner lookup. A link segment only adds a wall when the element
            // inside the linked document is itself a Wall.
            foreach (var list in Room.GetBoundarySegments(GeometryOptions.OptionsByFinish)) {
                foreach (var bs in list) {
                    var element = Room.Document.GetElement(bs.ElementId);
                    if (element is RevitLinkInstance revitLinkInstance) {
                        var transform = dataCache.GetTransformFromLink(revitLinkInstance);
                        var linkDoc = revitLinkInstance.GetLinkDocument();
                        // The linked element is looked up by LinkElementId in the link document,
                        // not in the host. Its wall keeps the link transform so its geometry can
                        // be placed in host coordinates.
                        if (linkDoc.GetElement(bs.LinkElementId) is Wall linkWall) {
                            HasLinkBoundaryWall = true;
                            BoundaryWalls.Add(new WallWrapper(linkWall, transform));
                        }
                    }
                    else if (element is Wall wall) {
                        BoundaryWalls.Add(new WallWrapper(wall, Transform.Identity));
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds BoundaryWalls and BoundarySegments from scratch, one inner list per boundary
        /// loop. Segment order inside a loop follows the joined segments, so neighbours at i-1 and
        /// i+1 are real neighbours on the loop.
        /// </summary>
        public void UpdateBoundarySegments() {
            // //// Reset boundary wall lists //// \\\\ //
            BoundaryWalls = new List<WallWrapper>();

            // //// Add new rows to boundaries //// \\\\ //
            BoundarySegments = new List<List<BoundarySegmentWrapper>>();
            foreach (var list in Room.GetBoundarySegments(GeometryOptions.OptionsByFinish)) {
                // Create new boundary segments with joins
                var joinSegments = RevitUtils.GetJoinSegments(list.ToList());

                // Заполнение данными о соединениях
                var boundaryWithJoins = new List<BoundarySegmentWrapper>();
                for (var i = 0; i < joinSegments.Count; i++) {
                    var boundarySegment = joinSegments[i];
                    var boundaryCurve = boundarySegment.Curve;
                    BaseElementWrapper boundaryElementWrapper = null;
                    WallWrapper wallWrapper = null;

                    // определяем высоту помещения в этом сегменте
                    var heightRoom = GetHeightRoomByWall(boundaryCurve, out double maxZ);
                    boundarySegment.HeightRoom = heightRoom;

                    // A segment with no bounding element is an opening or a separation line. It
                    // borrows an element from a neighbouring segment and is flagged IsEmpty. If
                    // either neighbour also has no element, the segment is skipped entirely and is
                    // not added to the loop.
                    if (boundarySegment.BoundaryElement == null) {
                        // Определяем примыкающие к границе проемы двери или окна
                        // для заполнения стороной, где нет стен, элементами, не являющимися стенами
                        var boundaryAddCondition = false;
                        // Wraps around the loop. For example, with 4 segments the neighbours of
                        // index 0 are 3 and 1, and the neighbours of index 3 are 2 and 0.
                        var prevRow = i == 0 ? joinSegments[joinSegments.Count - 1] : joinSegments[i - 1];
                        var nextRow = joinSegments[(i + 1) % joinSegments.Count];
                        if (nextRow.BoundaryElement == null ||
                            prevRow.BoundaryElement == null)
                            continue;

                        var wallElement = (prevRow.BoundaryElement as Wall) ?? (nextRow.BoundaryElement as Wall);

                        // Для стен, которые встыковываются по торцам возвращаем сегмент, к которому
                        // стыкуется стена
                        if (wallElement != null) {

                            // Проверяем сторону, с которой пересекается стена, к коорой хотят присоединить элемент внутренней границы
                            // если сторона чужой стены, то выполняем дополнительные действия,
                            // если со своей, то просто добавляем элемент
                            var nextLine = wallElement.Location is LocationCurve curve && curve.Curve is Line ? (Line)curve.Curve : null;

                            // Проверяем sideRow на факт пересечения со стеной previewRow или previewRow с стеной wallElement
                            var extendedNext = GeometryHelper.GetExtendedCurve(nextRow.Curve, 1);
                            if (prevRow.BoundaryElement is Wall prevWall &&
                                nextRow.BoundaryElement.Id != prevWall.Id) {
                                var wallSolid = GeometryHelper.GetWallSolid(prevWall, Transform.Identity);
                                if (RenbeRia.Utils.GeometryUtils.IsIntersectSolid(extendedNext, wallSolid)) {
                                    boundaryAddCondition = true;
                                    // The neighbour wall butts into the previous wall's body, so
                                    // the segment records which element it abuts instead of
                                    // changing any wall join.
                                    boundarySegment.ButtConnectionElementId = nextRow.BoundaryElementId;
                                }
                            }
                            if (!boundaryAddCondition) {
                                var extendedPrev = GeometryHelper.GetExtendedCurve(prevRow.Curve, 1);
                                if (nextRow.BoundaryElement is Wall nextWall &&
                                    prevRow.BoundaryElement.Id != nextWall.Id) {
                                    var wallSolid = GeometryHelper.GetWallSolid(nextWall, Transform.Identity);
                                    if (RenbeRia.Utils.GeometryUtils.IsIntersectSolid(extendedPrev, wallSolid)) {
                                        boundaryAddCondition = true;
                                        boundarySegment.ButtConnectionElementId = prevRow.BoundaryElementId;
                                    }
                                }
                            }
                            if (!boundaryAddCondition) {
                                if (nextLine != null) {
                                    var sidePointClose = GeometryHelper.IsStartPointCloser(nextLine, boundaryCurve.GetEndPoint(0));
                                    // This modifies the model by disallowing the join at the wall
                                    // end nearer the segment start. The caller must therefore have
                                    // an open transaction.
                                    DisconnectEndWall(wallElement, sidePointClose);
                                }
                            }
                        }

                        // Чтобы не добавлять в список элемент после стены, к которой стоит присоединить этот элемент.
                        var wall1 = prevRow.BoundaryElement as Wall;
                        if (wall1 != null && wall1.CurtainGrid != null) {
                            boundaryElementWrapper = new BaseElementWrapper(nextRow.BoundaryElement, Transform.Identity);
                        }
                        else {
                            var wall2 = nextRow.BoundaryElement as Wall;
                            if (wall2 != null && wall2.CurtainGrid != null) {
                                boundaryElementWrapper = new BaseElementWrapper(prevRow.BoundaryElement, Transform.Identity);
                            }
                            else {
                                boundaryElementWrapper = new BaseElementWrapper(
                                    prevRow.Curve.Length > nextRow.Curve.Length ? prevRow.BoundaryElement : nextRow.BoundaryElement,
                                    Transform.Identity);
                            }
                        }

                        boundaryElementWrapper.IsEmpty = true;
                    }
                    else if (boundarySegment.BoundaryElement is RevitLinkInstance linkInstance) {
                        // source of boundary segment is link instance
                        var linkDoc = linkInstance.GetLinkDocument();
                        Element boundaryElement = null;
                        if (linkDoc.GetElement(boundarySegment.LinkElementId) is Wall wall) {
                            HasLinkBoundaryWall = true;
                            // For a member of a stacked wall, the owner stacked wall represents
                            // the segment, so height and geometry come from the whole stack.
                            if (wall.StackedWallOwnerId != ElementId.InvalidElementId &&
                                linkDoc.GetElement(wall.StackedWallOwnerId) is Wall ownerWall) {
                                wallWrapper = new WallWrapper(ownerWall, linkInstance.GetTotalTransform());
                                boundaryElement = ownerWall;
                            }
                            else {
                                wallWrapper = new WallWrapper(wall, linkInstance.GetTotalTransform());
                                boundaryElement = wall;
                            }
                        }

                        // A non-wall element in the link still gets wrapped, with the link's total
                        // transform applied.
                        if (boundaryElement == null)
                            boundaryElement = linkDoc.GetElement(boundarySegment.LinkElementId);
                        boundaryElementWrapper = new BaseElementWrapper(boundaryElement, linkInstance.GetTotalTransform());
                    }

                    // source of boundary segment is cad or element
                    else if (boundarySegment.BoundaryElement is Wall wall) {
                        if (wall.StackedWallOwnerId != ElementId.InvalidElementId &&
                            wall.Document.GetElement(wall.StackedWallOwnerId) is Wall ownerWall) {
                            wallWrapper = new WallWrapper(ownerWall, Transform.Identity);
                            boundaryElementWrapper = new BaseElementWrapper(ownerWall, Transform.Identity);
                        }
                        else {
                            wallWrapper = new WallWrapper(wall, Transform.Identity);
                            boundaryElementWrapper = new BaseElementWrapper(wall, Transform.Identity);
                        }
                    }

                    // This fallback covers any other element kind, such as room separation lines
                    // or model lines, in host coordinates.
                    if (boundaryElementWrapper == null) {
                        boundaryElementWrapper = new BaseElementWrapper(boundarySegment.BoundaryElement, Transform.Identity);
                    }

                    if (wallWrapper != null) {
                        BoundaryWalls.Add(wallWrapper);

                        // Делаем первым элементом в каждом бортике
                        boundarySegment.BaseElements.Add(boundaryElementWrapper);

                        // Ищем стены выше стены, в случае необходимости добавляем бортику боковых стен
                        if (wallWrapper.GetMaxZ() < maxZ - 0.0001) {
                            FillBaseElementsAboveWall(boundarySegment, wallWrapper, maxZ);
                        }
                    }
                    else {
                        boundarySegment.BaseElements.Add(boundaryElementWrapper);
                    }

                    boundaryWithJoins.Add(boundarySegment);
                }

                BoundarySegments.Add(boundaryWithJoins);
            }
        }

        /// <summary>
        /// Gives the lowest Z found on any upward-facing face of the room solid, tessellated so
        /// curved edges count too. Returns false with topZ 0 when there is no solid or no upward
        /// face.
        /// </summary>
        public bool TryGetTopZ(out double topZ) {
            topZ = double.MaxValue;
            if (_roomSolid != null) {
                // определяем верхнюю плоскость
                foreach (Face face in _roomSolid.Faces) {
                    var exampleRect = face.GetBoundingBox();
                    var faceZCenterUv = new UV((exampleRect.Min.U + exampleRect.Max.U) / 2,
                        (exampleRect.Min.V + exampleRect.Max.V) / 2);
                    XYZ normal = face.ComputeNormal(faceZCenterUv);
                    // Faces whose normal points down or lies horizontal are ignored. Only faces
                    // with a positive Z component count as a top.
                    if (normal.Z < 1e-6)
                        // это не верхняя плоскость
                        continue;

                    foreach (var curve in face.GetEdgesAsCurveLoops().SelectMany(loop => loop)) {
                        topZ = System.Math.Min(topZ, curve.Tessellate().Min(p => p.Z));
                    }
                }
            }

            if (topZ < double.MaxValue)
                return true;

            topZ = 0;
            return false;
        }

        /// <summary>
        /// Заполнение бортика боковых стен элементами выше стены
        /// </summary>
        /// <param name="boundarySegment">Граничный сегмент помещения</param>
        /// <param name="wallWrapper">Обертка для стены, к которой привязан граничный сегмент</param>
        /// <param name="maxZ">Максимальная точка z для помещения</param>
        private void FillBaseElementsAboveWall(BoundarySegmentWrapper boundarySegment, WallWrapper wallWrapper, double maxZ) {
            // This is the gap between the wall top and the room top. For example, a room top at
            // 3.0 and a wall top at 2.5 give a 0.5 tall search box on the wall's top face.
            var heightDelta = maxZ - wallWrapper.GetMaxZ();

            // Создаем куб для поиска пересечений над стеной
            var cube = wallWrapper.CreateSolidFromTopFace(heightDelta);
            if (cube == null)
                return;

            // The wall curve is brought into host coordinates so it can be compared with curves
            // from every searched document.
            var boundarySegmentCurve = TransformCurve(wallWrapper.Curve, wallWrapper.Transform);
            if (boundarySegmentCurve == null)
                return;

            var searchDocuments = GetSearchDocuments();
            foreach (var (searchDocument, searchTransform) in searchDocuments) {
                // Создаем преобразованный солид
                var transformedCube = searchTransform.IsIdentity ? cube : SolidUtils.CreateTransformed(cube, searchTransform.Inverse);

                // Находим все стены в кубе
                var elem = new FilteredElementCollector(searchDocument)
                    .WherePasses(new LogicalOrFilter(
                        new ElementCategoryFilter(BuiltInCategory.OST_Walls),
                        new ElementCategoryFilter((BuiltInCategory)(-2003500))))
                    .WherePasses(new ElementIntersectsSolidFilter(transformedCube))
                    .Where(x => x is Wall wall && wall.CurtainGrid == null);
                foreach (var elemInCube in elem) {
                    if (!(elemInCube is Wall wallInCube))
                        continue;

                    var wallInCubeLocationCurve = wallInCube.Location as LocationCurve;
                    if (wallInCubeLocationCurve == null)
                        continue;

                    // Проверяем, не расположена ли стена, с которой работаем, в кубе
                    if (wallInCube.Id == wallWrapper.Id && Equals(searchDocument, wallWrapper.Document)) {
                        continue;
                    }

                    var cubeCurve = TransformCurve(wallInCubeLocationCurve.Curve, searchTransform);

                    // Только в случае если кривые двигаются в одном направлении
                    if (!GeometryHelper.IsSameDirection(boundarySegmentCurve, cubeCurve))
                        continue;

                    // Add base element
                    boundarySegment.BaseElements.Add(new BaseElementWrapper(wallInCube, searchTransform));
                }
            }
        }

        /// <summary>
        /// The list is built once per room and reused: the host first, then each loaded link with
        /// its total transform. Unloaded links, which have a null document, are left out.
        /// </summary>
        private IEnumerable<(Document Document, Transform Transform)> GetSearchDocuments() {
            if (_searchDocuments != null)
                return _searchDocuments;

            _searchDocuments = new List<(Document Document, Transform Transform)>(1) { (Document, Transform.Identity) };
            var links = RevitDataFactory.GetRevitLinkInstances(Document);
            foreach (var revitLinkInstance in links) {
                var searchDocument = revitLinkInstance.GetLinkDocument();
                if (searchDocument == null)
                    continue;
                _searchDocuments.Add((searchDocument, revitLinkInstance.GetTotalTransform()));
            }

            return _searchDocuments;
        }

        private static Curve TransformCurve(Curve curve, Transform transform) {
            return curve == null ||
                   transform == null ||
                   transform.IsIdentity
                ? curve
                : curve.CreateTransformed(transform);
        }

        /// <summary>
        /// Инициализация
        /// </summary>
        /// <param name="room">Помещение</param>
        private void Initialize(Room room) {
            Room = room;
            Document = room.Document;
            Id = room.Id;
            WallsForEditSketch = new List<List<WallWrapper>>();
            BoundarySegmentsForJoinsWalls = new List<BoundarySegmentWrapper>();
            BoundarySegmentsForJoinsBaseboards = new List<BoundarySegmentWrapper>();

            // The solid is resolved once here. Every later height query returns 0 when no solid
            // with volume was found.
            DeterminateRoomSolid();
        }

        private double GetHeightRoomByWall(Curve boundaryCurve, out double maxZ) {
            if (_roomSolid == null) {
                maxZ = 0;
                return 0;
            }

            // The distance limit is disabled, so the nearest non-horizontal face is always chosen
            // whenever one exists.
            const double tolerance = double.MaxValue; // Отключаем проверку расстояния до грани
            double distance = tolerance;
            Face neededFace = null;

            // Определяем среди 3-D граней помещения ту, к которой границы ближе всего
            foreach (Face face in _roomSolid.Faces) {
                var exampleRect = face.GetBoundingBox();
                var faceZCenterUv = new UV((exampleRect.Min.U + exampleRect.Max.U) / 2,
                    (exampleRect.Min.V + exampleRect.Max.V) / 2);
                XYZ normal = face.ComputeNormal(faceZCenterUv);
                // Floor and ceiling faces are skipped, because the height is measured on a side
                // face facing the boundary.
                if (normal.IsParallelTo(XYZ.BasisZ, 1e-09))
                    // это горизонтальная плоскость
                    continue;

                // Запоминаем ближайшую грань
                XYZ faceZCenter = face.Evaluate(faceZCenterUv);
                double dist = GetFaceToWallDistance(faceZCenter, boundaryCurve);
                if (dist < distance) {
                    distance = dist;
                    neededFace = face;
                }
            }

            // выбираем ближайшую
            if (neededFace != null) {
                // The height is measured from the start point of the boundary curve. On a flat
                // boundary that is the room's base level.
                var minZ = boundaryCurve.GetEndPoint(0).Z;
                return GetFaceHeight(neededFace, minZ, out maxZ);
            }

            maxZ = 0;
            return 0;
        }

        /// <summary>
        /// Определяем расстояние между центральной точкой грани и нормалью проведенной к границе
        /// </summary>
        /// <param name="centralPointFace">Центральная точка грани</param>
        /// <param name="boundaryCurve">Кривая границы</param>
        /// <returns></returns>
        private double GetFaceToWallDistance(XYZ centralPointFace, Curve boundaryCurve) {
            // A null projection yields the maximum distance, so that face is never chosen.
            var extrusionResult = boundaryCurve.Project(centralPointFace);
            if (extrusionResult != null) {
                XYZ curvePoint = extrusionResult.XYZPoint;
                return centralPointFace.DistanceTo(curvePoint);
            }

            return double.MaxValue;
        }

        /// <summary>
        /// Определение солида помещения среди всех солидов, полученных из геометрии по умолчанию
        /// </summary>
        private void DeterminateRoomSolid() {
            var geometryElement = Room.get_Geometry(GeometryOptions.Options);
            if (geometryElement != null) {
                // Transforming by identity turns instance geometry into concrete solids. The first
                // solid with volume is taken as the room.
                geometryElement = geometryElement.GetTransformed(Transform.Identity);
                if (geometryElement != null) {
                    foreach (var geomObject in geometryElement) {
                        if (geomObject is Solid solid && solid.HasVolume()) {
                            _roomSolid = solid;
                            break;
                        }
                    }
                }
            }

            // если не удалось определить солид как часть геометрического элемента, получаем его по замкнутой оболочке
            if (_roomSolid == null) {
                // ClosedShell is the fallback when the default geometry contains no solid with
                // volume.
                foreach (var geomObject in Room.ClosedShell) {
                    if (geomObject is Solid solid && solid.HasVolume()) {
                        _roomSolid = solid;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Разрывает связь между стенами
        /// </summary>
        /// <param name="wall">Стена, которая присоединяется</param>
        /// <param name="startPoint">true - если надо разорвать связь со старта</param>
        private void DisconnectEndWall(Wall wall, bool startPoint) {
            // Index 0 is the wall start and 1 is its end.
            WallUtils.DisallowWallJoinAtEnd(wall, startPoint ? 0 : 1);
        }

        /// <summary>
        /// Получение высоты грани, высота грани определяется разницей между 
        /// максимальной точкой в списках кривых грани и заданной минимальной высотой
        /// </summary>
        /// <param name="face">Грань</param>
        /// <param name="minZ">Минимальная высота для измерения</param>
        /// <param name="maxZ">Возвращает максимальную высоту для измерения</param>
        /// <returns></returns>
        private double GetFaceHeight(Face face, double minZ, out double maxZ) {
            var curveLoops = face.GetEdgesAsCurveLoops();
            var heightList = new List<double>();
            foreach (var curveLoop in curveLoops) {
                foreach (var curve in curveLoop) {
                    XYZ p1 = curve.GetEndPoint(0);
                    XYZ p2 = curve.GetEndPoint(1);
                    heightList.Add(p1.Z);
                    heightList.Add(p2.Z);
                }
            }

            if (heightList.Count == 0) {
                maxZ = 0;
                return 0;
            }

            // Only edge endpoints are sampled, so a curved top edge that rises between its
            // endpoints is not counted. The result is negative if minZ is above every endpoint.
            maxZ = heightList.Max();

            return maxZ - minZ;
        }
    }
}
