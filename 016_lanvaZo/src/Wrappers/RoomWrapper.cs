/*
 * Wraps a room or space so that its boundary loops, solid and highest point can be read in host
 * coordinates, applying LinkTransform when the room sits in a linked document. Boundary loops are
 * computed once, on first access to Curves. Each loop is first oriented and built directly; only
 * if that throws is it cleaned of doubled, short and gapped curves and rebuilt. The top point
 * comes from the walls bounding the room, and that step also fills DependentWalls.
 */
namespace lanvaZo.Wrappers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.IFC;
    using Models;
    using RenbeRia.Utils;
    using Extensions;
    using ModPlusAPI;

    /// <summary>
    /// Обёртка для помещений
    /// </summary>
    public class RoomWrapper : Wrapper
    {
        /// <summary>
        /// Filled by GetRoomCurves on the first read of Curves and reused afterwards.
        /// </summary>
        private readonly Lazy<List<CurveLoop>> _curve;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="RoomWrapper"/>
        /// </summary>
        /// <param name="room">Помещение</param>
        /// <param name="revitLinkInstance">Экземпляр связи Revit, если помещение находится внутри дочернего документа</param>
        public RoomWrapper(SpatialElement room, RevitLinkInstance revitLinkInstance = null) : base(room, revitLinkInstance)
        {
            RevitRoom = room;
            // For linked rooms, Doc is the link's document, and GetWalls resolves boundary segment
            // ids against it.
            Doc = revitLinkInstance?.GetLinkDocument() ?? room.Document;
            _curve = new Lazy<List<CurveLoop>>(GetRoomCurves);
        }

        /// <summary>
        /// Пространственный элемент
        /// </summary>
        public SpatialElement RevitRoom { get; }

        /// <summary>
        /// Документ помещения
        /// </summary>
        public Document Doc { get; }

        /// <summary>
        /// Увязанные стены
        /// </summary>
        public List<WallWrapper> DependentWalls { get; set; } = new List<WallWrapper>();

        /// <summary>
        /// Границы помещения
        /// </summary>
        public List<CurveLoop> Curves => _curve.Value;

        /// <summary>
        /// Получение границ помещения
        /// </summary>
        private List<CurveLoop> GetRoomCurves()
        {
            // Boundary options come from PluginSettings, not from the fixed center-line options
            // used in GetTopPoint.
            var roomBoundaryAsCurveLoopArray = ExporterIFCUtils.GetRoomBoundaryAsCurveLoopArray(RevitRoom, PluginSettings.SpatialElementBoundaryOptions, true);
            var curves = new List<CurveLoop>();
            
            foreach (var curveLoop in roomBoundaryAsCurveLoopArray)
            {
                var lines = new List<Curve>();
                foreach (Curve curve in curveLoop)
                {
                    lines.Add(curve);
                }

                var done = false;
                // Fast path: orient with a near-zero tolerance and build the loop. Any exception,
                // such as curves that do not join end to end, is swallowed and leaves done false.
                try
                {
                    GeometryUtils.Orient(lines, 1e-09);
                    var orientedLoop = CurveLoop.Create(lines);
                    if (LinkTransform != null)
                        orientedLoop.Transform(LinkTransform);
                    curves.Add(orientedLoop);
                    done = true;
                }
                catch
                {
                }

                if (!done)
                {
                    // 1 mm in feet, the tolerance for treating two endpoints as the same point.
                    var minLength = NumericExtensions.MmToFt(1);
                    // Walks adjacent pairs from the end and removes both curves of any pair that
                    // shares both endpoints. For example, with five curves, i = 3 compares
                    // lines[4] and lines[3]. If they match, both are removed, and the extra i--
                    // plus the loop step give i = 1, which compares the new lines[2] and lines[1].
                    for (var i = lines.Count - 2; i >= 0; i--)
                    {
                        var sl = lines[i + 1];
                        var fl = lines[i];

                        // A pair counts as same-direction when start meets start and end meets
                        // end.
                        if (Math.Abs(sl.GetEndPoint(0).DistanceTo(fl.GetEndPoint(0))) <= minLength)
                        {
                            if (Math.Abs(sl.GetEndPoint(1).DistanceTo(fl.GetEndPoint(1))) <= minLength)
                            {
                                lines.RemoveAt(i + 1);
                                lines.RemoveAt(i);
                                i--;
                            }
                        }
                        else if (Math.Abs(sl.GetEndPoint(1).DistanceTo(fl.GetEndPoint(1))) <= minLength)
                        {
                            if (Math.Abs(sl.GetEndPoint(0).DistanceTo(fl.GetEndPoint(0))) <= minLength)
                            {
                                lines.RemoveAt(i + 1);
                                lines.RemoveAt(i);
                                i--;
                            }
                        }
                        else if (Math.Abs(sl.GetEndPoint(1).DistanceTo(fl.GetEndPoint(0))) <= minLength)
                        {
                            // Reversed direction: one curve's end meets the other's start, and the
                            // other way round.
                            if (Math.Abs(sl.GetEndPoint(0).DistanceTo(fl.GetEndPoint(1))) <= minLength)
                            {
                                lines.RemoveAt(i + 1);
                                lines.RemoveAt(i);
                                i--;
                            }
                        }
                        else if (Math.Abs(sl.GetEndPoint(0).DistanceTo(fl.GetEndPoint(1))) <= minLength)
                        {
                            if (Math.Abs(sl.GetEndPoint(1).DistanceTo(fl.GetEndPoint(0))) <= minLength)
                            {
                                lines.RemoveAt(i + 1);
                                lines.RemoveAt(i);
                                i--;
                            }
                        }
                    }

                    for (var i = lines.Count - 1; i >= 0; i--)
                    {
                        if (lines[i] is Line && lines[i].Length < minLength)
                            lines.RemoveAt(i);
                    }

                    // Every remaining curve, straight or not, shorter than 10 mm is removed, so
                    // only curves of at least 10 mm reach the end-joining step.
                    var delta = NumericExtensions.MmToFt(10);
                    for (var i = lines.Count - 1; i >= 0; i--)
                    {
                        if (lines[i].Length < delta)
                            lines.RemoveAt(i);
                    }

                    // The same 10 mm is the tolerance for joining neighbouring curve ends. The
                    // list is then merged, closed and oriented again; an exception here is not
                    // caught and propagates out through Curves.
                    lanvaZo.Extensions.Extensions.PutTogetherCurveEnds(lines, delta);
                    lines = GeometryUtils.MergeStraightLines(lines, false);
                    lines = GeometryUtils.GetClosed(lines);
                    GeometryUtils.Orient(lines, 1e-09);

                    var loop = CurveLoop.Create(lines);
                    // The repaired loop keeps the orientation the first pass produces; it is
                    // transformed into host coordinates only after it has been built.
                    if (LinkTransform != null)
                        loop.Transform(LinkTransform);
                    curves.Add(loop);
                }
            }
            
            // Holds one loop per boundary loop, in the order returned by the IFC utility.
            return curves;
        }

        /// <inheritdoc />
        protected override Solid GetSolid()
        {
            var solids = new List<Solid>();
            var opt = new Options { DetailLevel = ViewDetailLevel.Fine };
            // Geometry is moved into host coordinates, using the identity transform when the room
            // is not linked.
            var gElem = RevitRoom.get_Geometry(opt).GetTransformed(LinkTransform ?? Transform.Identity);
            foreach (GeometryObject gObj in gElem)
            {
                if (gObj is Solid solid && solid.Volume > 0)
                {
                    solids.Add(solid);
                }
            }

            // Returns the largest solid with positive volume, or null when the room yields none.
            return !solids.Any() ? null : solids.OrderBy(i => i.Volume).Last();
        }

        /// <inheritdoc />
        protected override XYZ GetTopPoint()
        {
            // Получаем стены, которые идут по краям комнаты
            var walls = RevitRoom.GetBoundarySegments(new SpatialElementBoundaryOptions
                    { SpatialElementBoundaryLocation = SpatialElementBoundaryLocation.Center })
                .SelectMany(boundarySegments => GetWalls(boundarySegments, this));

            // Wrappers flagged invalid are dropped; if none remain, the method throws instead of
            // returning a point.
            var wallWrappers = walls.Where(wall => wall.IsValidElement).ToList();
            if (!wallWrappers.Any()) throw new Exception(Language.GetItem("e4"));
            // Replaced on each call, so it reflects the latest top-point computation.
            DependentWalls = wallWrappers;

            // верхняя точка комнаты равна самой высокой из сторон
            var allPoints = wallWrappers.SelectMany(i => GeometryExtensions.GetPointsFromSolid(i.ElementSolid)).ToList();
            // Highest Z over all points of all bounding wall solids; XYZ.Zero when no points are
            // found.
            return allPoints.Any() ? allPoints.OrderBy(p => p.Z).Last() : XYZ.Zero;
        }

        /// <summary>
        /// Получает обертки для всех стен, ограничивающих комнату
        /// </summary>
        /// <param name="segments">"Границы" комнаты</param>
        /// <param name="room">Комната отвечающая за получение стен</param>
        private static IEnumerable<WallWrapper> GetWalls(IEnumerable<BoundarySegment> segments, RoomWrapper room)
        {
            foreach (var segment in segments)
            {
                // A segment is linked when LinkElementId is a real id. In that case ElementId
                // names the link instance in the room's document, and LinkElementId names the wall
                // inside that link.
                var isLinked = segment.LinkElementId != null && segment.LinkElementId != ElementId.InvalidElementId;
                // Unlinked segments without an element produce no wall.
                if (!isLinked && segment.ElementId == ElementId.InvalidElementId)
                {
                    // пропускаем стены без id
                }
                else
                {
                    RevitLinkInstance linkInst = null;
                    Element element;
                    if (!isLinked)
                    {
                        element = room.Doc.GetElement(segment.ElementId);
                    }
                    else
                    {
                        linkInst = room.Doc.GetElement(segment.ElementId) as RevitLinkInstance;
                        // Segments whose id is not a link instance, or whose link document is not
                        // loaded, are skipped.
                        if (linkInst == null)
                        {
                            continue;
                        }

                        var linkDoc = linkInst.GetLinkDocument();
                        if (linkDoc == null)
                        {
                            continue;
                        }

                        element = linkDoc.GetElement(segment.LinkElementId);
                    }

                    // Boundary elements that are not walls, and factory results that are not
                    // WallWrapper, are skipped.
                    if (element is not Wall wall)
                    {
                        continue;
                    }

                    var s = WrapperFactory.CreateWrapper(wall, linkInst);
                    if (s is not WallWrapper wrapper)
                    {
                        continue;
                    }

                    // Gives each wall a back reference to the room it bounds.
                    wrapper.Room = room;
                    yield return wrapper;
                }
            }
        }
    }
}
