/*
 * Collects input from the AutoCAD editor for the numbering commands: ids of text-like objects,
 * single nested picks, points, direction vectors, curves and table cells. Each routine reads the
 * active document's editor. Object filters come from FilterHelper and the current configuration in
 * SettingsWindowViewModel. Rubber-band previews are PointMonitor handlers that are attached for
 * one prompt and detached on every exit path. Curve and multi-curve routines open objects through
 * the database's top transaction, so the caller must already have a transaction running. Routines
 * return false on cancel and report results through out parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;
using mpNumbering.Enum;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Exception = System.Exception;
using Thread = System.Threading.Thread;

namespace mpNumbering.Helpers
{
    public static class SelectionHelper
    {
        /// <summary>
        /// Выбор объектов. В зависимости от настроек метод выбора объектов - в ручную, или пакетно
        /// </summary>
        /// <param name="ids">Выбранные объекты</param>
        /// <returns></returns>
        public static bool SelectTextObjects(out List<ObjectId> ids)
        {
            // The configured search method picks the path: manual selection for
            // SearchMethod.Selected, otherwise every matching object in the current space.
            var settings = SettingsWindowViewModel.Instance.CurrentConfiguration;
            if (settings.SearchMethod == SearchMethod.Selected)
            {
                // Uses the filter with user settings applied, and the user may add or remove
                // objects interactively.
                return GetAllowedObjectsFromUser(out ids);
            }

            // For any method other than Selected, the whole current space is scanned, with user
            // settings passed to the filter.
            return GetAllowedObjectsIds(out ids);
        }

        /// <summary>
        /// Выбор объектов в пространстве модели или в пространстве листа. Только объекты в соответствии с настройками
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public static bool SelectAllTextObjects(out List<ObjectId> ids)
        {
            // при вызове метода - этот метод должен выбирать все объекты из пространства в соответствии с фильтром, но без уже любых выбранных объектов
            // всегда ищем в текущем пространстве
            return GetAllowedObjectsIds(out ids, true);
        }

        /// <summary>
        /// Выбор всех объектов, доступных для обработки, в текущем пространстве модели или в активном листе (видовой экран или в большой форме в пространстве листа)
        /// </summary>
        /// <param name="ids">Идентификаторы объектов доступных для обработки</param>
        /// <param name="ignoreUserSettings">Если Истина - игнорирует настройки пользователя при выборе объектов</param>
        /// <returns></returns>
        private static bool GetAllowedObjectsIds(out List<ObjectId> ids, bool ignoreUserSettings = false)
        {
            // SelectAll searches only the current space. No prompt appears, so the only input is
            // the filter.
            var doc = Application.DocumentManager.MdiActiveDocument;
            var ed = doc.Editor;
            var filter = FilterHelper.GetFilterForAllowedObjects(ignoreUserSettings);
            // SelectAll leaves Value null when nothing matches or the call fails, which is why the
            // result is checked by Value and not by Status.
            var r = ed.SelectAll(filter);
            var selectionSet = r.Value;
            if (selectionSet == null)
            {
                // Callers always get a non-null list, even when false is returned.
                ids = new List<ObjectId>();
                return false;
            }

            ids = selectionSet.GetObjectIds().ToList();
            return true;
        }

        /// <summary>
        /// Выбор вручную объектов
        /// </summary>
        /// <param name="ids">Идентификаторы объектов доступных для обработки</param>
        /// <returns></returns>
        private static bool GetAllowedObjectsFromUser(out List<ObjectId> ids)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var ed = doc.Editor;
            // Called without arguments, so the filter keeps user settings. This differs from
            // SelectAllTextObjects, which passes true.
            var filter = FilterHelper.GetFilterForAllowedObjects();
            var promptSelectionOptions = new PromptSelectionOptions
            {
                MessageForAdding = "\n" + Language.GetItem("msg2"),
                MessageForRemoval = "\n" + Language.GetItem("msg3")
            };
            // Any status other than OK (cancel, empty Enter, error) yields an empty list and
            // false.
            var r = ed.GetSelection(promptSelectionOptions, filter);
            if (r.Status != PromptStatus.OK)
            {
                ids = new List<ObjectId>();
                return false;
            }

            ids = r.Value.GetObjectIds().ToList();
            return true;
        }

        /// <summary>
        /// Lets the user pick one entity, including one nested inside a block or dimension. Returns
        /// false only when the prompt is cancelled. When the pick is not an allowed text class, it
        /// still returns true with ObjectId.Null, so callers must test the id as well as the return
        /// value.
        /// </summary>
        public static bool GetSingleObjectsFromUserWithNested( out ObjectId id)
        {
            var settings = SettingsWindowViewModel.Instance.CurrentConfiguration;
            var doc = Application.DocumentManager.MdiActiveDocument;
            var ed = doc.Editor;
            var options = new PromptNestedEntityOptions("\n" + Language.GetItem("msg2"));

            // These type lists are read before prompting and are used only in the class checks
            // below.
            var textTypes = settings.GetTextObjectTypes(false);
            var dimTypes = settings.GetDimensionTypes();

            var r = ed.GetNestedEntity(options);
            if (r.Status != PromptStatus.OK)
            {
                id = ObjectId.Null;
                return false;
            }

            var selectedId = r.ObjectId;

            // Containers holds the owning objects of a nested pick. It is empty or null for a
            // top-level entity.
            var containers = r.GetContainers();

            // The test applies only to the first container, and the class match is exact: RXClass
            // equality, not inheritance.
            var isDimension = containers != null && containers.Length > 0 &&
                              dimTypes.Any(t => RXObject.GetClass(t).Equals(containers[0].ObjectClass));

            // When the pick lies inside a matching dimension, the dimension itself replaces the
            // picked sub-entity. Later steps therefore see the dimension's class, not that of its
            // inner text.
            selectedId = isDimension ? containers![0] : selectedId;

            // The chosen id, original or dimension, must match one of the configured text types
            // exactly. An empty type list rejects everything.
            var isCorrectClass = textTypes.Any() && textTypes.Any(t =>
                RXObject.GetClass(t).Equals(selectedId.ObjectClass));

            if (!isCorrectClass)
            {
                id = ObjectId.Null;
                return true;
            }
            
            id = selectedId;
            return true;
        }

        /// <summary>
        /// Asks for two points and returns end minus start. Cancelling either prompt returns
        /// Vector3d.XAxis. Two identical points give length 0 and return Vector3d.ZAxis. For
        /// example, start (0,0,0) and end (3,4,0) return (3,4,0).
        /// </summary>
        public static Vector3d GetVectorFromUser()
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var ed = doc.Editor;

            var pPtOpts = new PromptPointOptions("\n" +
                                                 Language.GetItem("msg4"))
            {
                AllowNone = false
            };

            var ptRes = ed.GetPoint(pPtOpts);

            if (ptRes.Status != PromptStatus.OK)
                return Vector3d.XAxis;

            var start = ptRes.Value;

            // The closure captures the first point, so the preview line always runs from that
            // point to the cursor.
            var handler = new PointMonitorEventHandler((_, e) => OneLinePreview_EdOnPointMonitor(e, start));

            ed.PointMonitor += handler;
            // The same options object is reused. Only the message changes, so AllowNone stays
            // false for the second point.
            pPtOpts.Message = "\n" + Language.GetItem("msg5");
            ptRes = ed.GetPoint(pPtOpts);
            if (ptRes.Status != PromptStatus.OK)
            {
                // The handler is removed before the early return. Otherwise the preview would keep
                // drawing during later prompts.
                ed.PointMonitor -= handler;
                return Vector3d.XAxis;
            }

            ed.PointMonitor -= handler;
            var end = ptRes.Value;
            var vector = end - start;
            vector = vector.Length == 0 ? Vector3d.ZAxis : vector;
            return vector;
        }

        /// <summary>
        /// Plain point prompt with no preview. On cancel the out point is Origin and the result is
        /// false.
        /// </summary>
        public static bool GetPointFromUser(out Point3d point)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var ed = doc.Editor;

            var pPtOpts = new PromptPointOptions("\n" + Language.GetItem("msg6"))
            {
                AllowNone = false
            };

            var ptRes = ed.GetPoint(pPtOpts);

            if (ptRes.Status != PromptStatus.OK)
            {
                point = Point3d.Origin;
                return false;
            }

            point = ptRes.Value;
            return true;
        }

        /// <summary>
        /// Same as the overload above, but a circle of previewCircleRadius follows the cursor while
        /// the prompt is active.
        /// </summary>
        public static bool GetPointFromUser(double previewCircleRadius, out Point3d point)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var ed = doc.Editor;

            // The handler is kept in a variable so the exact same delegate can be removed on both
            // exit paths.
            PointMonitorEventHandler handler = (_, e) => OneCirclePreview_EdOnPointMonitor(e, previewCircleRadius);

            ed.PointMonitor += handler;

            var pPtOpts = new PromptPointOptions("\n" + Language.GetItem("msg6"))
            {
                AllowNone = false
            };

            var ptRes = ed.GetPoint(pPtOpts);

            if (ptRes.Status != PromptStatus.OK)
            {
                ed.PointMonitor -= handler;
                point = Point3d.Origin;
                return false;
            }

            ed.PointMonitor -= handler;
            point = ptRes.Value;
            return true;
        }

        /// <summary>
        /// Lets the user select several curves of the eight listed classes. On success every
        /// selected object is returned already opened and cast to Curve. On failure the out list is
        /// empty but not null.
        /// </summary>
        public static bool GetMultipleCurves(out List<Curve> curves)
        {
            curves = new List<Curve>();

            // The selection filter is built from these classes' DXF names, so only these entity
            // types can be selected.
            var allowedClasses = new List<RXClass>(8)
            {
                RXObject.GetClass(typeof(Polyline2d)),
                RXObject.GetClass(typeof(Polyline3d)),
                RXObject.GetClass(typeof(Polyline)),
                RXObject.GetClass(typeof(Line)),
                RXObject.GetClass(typeof(Spline)),
                RXObject.GetClass(typeof(Arc)),
                RXObject.GetClass(typeof(Circle)),
                RXObject.GetClass(typeof(Ellipse))
            };

            if (!GetSelectionIfOnlyAllowedObjects(allowedClasses, out var objectIds))
                return false;

            // The cast works because the filter lets through only Curve-derived classes.
            curves = objectIds.Cast<Curve>().ToList();
            return true;
        }

        /// <summary>
        /// Chooses the preview shown while picking a single curve: offset outlines at the
        /// configured distance, or direction markers at the curve's ends.
        /// </summary>
        public static bool GetCurveFromUser(out Curve curve, bool withDistPreview = false)
        {
            if (withDistPreview)
            {
                return GetCurveFromUserWithDistPreview(out curve);
            }

            return GetCurveFromUserWithOrientationPreview(out curve);
        }

        private static bool GetCurveFromUserWithDistPreview(out Curve curve)
        {
            // The configured distance is read once. The preview uses the value current when the
            // prompt starts.
            var settings = SettingsWindowViewModel.Instance.CurrentConfiguration;
            var doc = Application.DocumentManager.MdiActiveDocument;
            var ed = doc.Editor;
            var db = doc.Database;

            PointMonitorEventHandler handler = (_, e) =>
                DrawDistPreviewOnCurve_EdOnPointMonitor(e, settings.FilterDistance);

            // Forced pick makes the editor collect entities under the cursor during hover. The
            // point monitor reads them through GetPickedEntities, and without this the preview
            // would find nothing.
            ed.TurnForcedPickOn();
            ed.PointMonitor += handler;

            try
            {
                var options = new PromptEntityOptions("\n" + Language.GetItem("msg7"));
                // The AutoCAD API requires the reject message to be set before AddAllowedClass is
                // called.
                options.SetRejectMessage("\n" + Language.GetItem("msg8"));
                options.AllowNone = false;

                // False means not an exact match, so Line, Arc, Polyline and any other Curve
                // subclass are accepted.
                options.AddAllowedClass(typeof(Curve), false);

                var r = ed.GetEntity(options);
                if (r.Status != PromptStatus.OK)
                {
                    curve = null;
                    return false;
                }

                var value = r.ObjectId;
                // No transaction is started here. The curve lives in the caller's top transaction
                // and is valid only while that transaction stays open.
                var tr = db.TransactionManager.TopTransaction;
                curve = (Curve)tr.GetObject(value, OpenMode.ForRead);
                return true;
            }
            finally
            {
                // The finally block restores normal picking and detaches the preview on success,
                // cancel or exception alike.
                ed.TurnForcedPickOff();
                ed.PointMonitor -= handler;
            }
        }

        private static bool GetCurveFromUserWithOrientationPreview(out Curve curve)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var ed = doc.Editor;
            var db = doc.Database;

            PointMonitorEventHandler handler = (_, e) =>
                DrawOrientationPreviewOnCurve_EdOnPointMonitor(e);

            // Same prompt flow as the distance variant. Only the preview handler differs.
            ed.TurnForcedPickOn();
            ed.PointMonitor += handler;

            try
            {
                var options = new PromptEntityOptions("\n" + Language.GetItem("msg7"));
                options.SetRejectMessage("\n" + Language.GetItem("msg8"));
                options.AllowNone = false;

                options.AddAllowedClass(typeof(Curve), false);

                var r = ed.GetEntity(options);
                if (r.Status != PromptStatus.OK)
                {
                    curve = null;
                    return false;
                }

                var value = r.ObjectId;
                // Same requirement as above: an outer transaction must already be running, or the
                // open will fail.
                var tr = db.TransactionManager.TopTransaction;
                curve = (Curve)tr.GetObject(value, OpenMode.ForRead);
                return true;
            }
            finally
            {
                ed.TurnForcedPickOff();
                ed.PointMonitor -= handler;
            }
        }

        /// <summary>
        /// Returns the first table whose extents and hit test contain a picked point. A point that
        /// misses every table re-prompts, and only a cancelled prompt ends the loop with false.
        /// When the drawing has no tables, it returns false without prompting.
        /// </summary>
        public static bool GetTableAndHitInfoFromUser(out Table table, out TableHitTestInfo hitInfo, string messageTag = "msg9")
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var ed = doc.Editor;

            if (!GetAllTables(out var ids))
            {
                table = null;
                hitInfo = default;
                return false;
                // пока нет таблиц в чертеже нет смысла обрабатывать
            }

            // Tables are gathered once, before the loop. Tables added during the prompt are not
            // considered.
            var tables = EntityHelper.GetEntitiesFromIds(ids, true);

            while (true) // вернет Enter, если пользователь не указал точку, поэтому в цикле до завершения функции
            {
                var pPtOpts = new PromptPointOptions("\n" +
                                                     Language.GetItem(messageTag))
                {
                    AllowNone = false
                };

                var ptRes = ed.GetPoint(pPtOpts);

                if (ptRes.Status != PromptStatus.OK)
                {
                    table = null;
                    hitInfo = default;
                    return false;
                }

                var point = ptRes.Value;


                // Tables are tried in selection order. Where tables overlap, the first one that
                // reports a hit wins.
                foreach (Table t in tables)
                {
                    if (GetTableHitTestInfo(t, point, out var info))
                    {
                        table = t;
                        hitInfo = info;
                        return true;
                    }
                }
            }
        }

        /// <summary>
        /// A cheap bounding-box test runs before Table.HitTest. A point inside the extents that
        /// hits no cell part still counts as a miss.
        /// </summary>
        private static bool GetTableHitTestInfo(Table table, Point3d point, out TableHitTestInfo info)
        {
            var ext = table.GeometricExtents;
            if (IsPointInsideExtents(point, ext))
            {
                // если указанная точка находится в габаритах таблицы, проверяем дальше
                var hitInfo = table.HitTest(point, Vector3d.ZAxis);
                if (hitInfo.Type != TableHitTestType.None)
                {
                    info = hitInfo;
                    return true;
                }
            }

            info = default;
            return false;
        }


        /// <summary>
        /// Only X and Y are compared, and both bounds are inclusive. For example, with extents
        /// (0,0)–(10,5), the point (10,5,99) is inside.
        /// </summary>
        private static bool IsPointInsideExtents(Point3d point, Extents3d extents)
        {
            var max = extents.MaxPoint;
            var min = extents.MinPoint;
            var isXInside = point.X <= max.X && point.X >= min.X;
            var isYInside = point.Y <= max.Y && point.Y >= min.Y;

            return isXInside && isYInside;
        }

        /// <summary>
        /// Uses the same null-Value handling as GetAllowedObjectsIds, but with the table filter.
        /// </summary>
        private static bool GetAllTables(out List<ObjectId> ids)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var ed = doc.Editor;
            var filter = FilterHelper.GetFilterForTables();
            var r = ed.SelectAll(filter);
            var selectionSet = r.Value;
            if (selectionSet == null)
            {
                ids = new List<ObjectId>();
                return false;
            }

            ids = selectionSet.GetObjectIds().ToList();
            return true;
        }

        /// <summary>
        /// Динамическое построение отрезка
        /// </summary>
        /// <param name="pointMonitorEventArgs">Аргументы события</param>
        /// <param name="staticPoint">Начальная точка</param>
        private static void OneLinePreview_EdOnPointMonitor(
            PointMonitorEventArgs pointMonitorEventArgs, Point3d staticPoint)
        {
            try
            {
                // PointComputed is false while no cursor point is known yet. Drawing is skipped
                // for that event.
                if (pointMonitorEventArgs.Context.PointComputed)
                {
                    // The Line is temporary and never added to the database. It only feeds the
                    // transient draw call.
                    var line = new Line(staticPoint, pointMonitorEventArgs.Context.ComputedPoint)
                    {
                        ColorIndex = 150
                    };
                    pointMonitorEventArgs.Context.DrawContext.Geometry.Draw(line);
                }
            }
            catch
            {
                // ignore
            }
        }

        /// <summary>
        /// Динамическое построение круга
        /// </summary>
        /// <param name="pointMonitorEventArgs">Аргументы события</param>
        /// <param name="radius">Радиус круга</param>
        private static void OneCirclePreview_EdOnPointMonitor(
            PointMonitorEventArgs pointMonitorEventArgs, double radius)
        {
            try
            {
                if (pointMonitorEventArgs.Context.PointComputed)
                {
                    // The circle lies in the XY plane (normal ZAxis) and is centred on the live
                    // cursor point.
                    var circle = new Circle(
                        pointMonitorEventArgs.Context.ComputedPoint,
                        Vector3d.ZAxis,
                        radius)
                    {
                        ColorIndex = 150
                    };
                    pointMonitorEventArgs.Context.DrawContext.Geometry.Draw(circle);
                }
            }
            catch
            {
                // ignore
            }
        }
        
        /// <summary>
        /// Динамическое построение полилинии параллельной выделенной кривой
        /// </summary>
        /// <param name="pointMonitorEventArgs">Аргументы события</param>
        /// <param name="dist">Дистанция отступа</param>
        private static void DrawDistPreviewOnCurve_EdOnPointMonitor(
            PointMonitorEventArgs pointMonitorEventArgs, double dist)
        {
            // Runs on every cursor move. It draws offset outlines at ±dist around the hovered
            // curve and, for an open curve, half-circles capping both ends. Together these outline
            // the band within dist of the curve.
            try
            {
                var doc = Application.DocumentManager.MdiActiveDocument;
                var db = doc.Database;
                var tr = db.TransactionManager.TopTransaction;
                var sels = pointMonitorEventArgs.Context.GetPickedEntities();

                foreach (var sel in sels)
                {
                    var ids = sel.GetObjectIds();
                    if (ids.Length == 0)
                        continue;
                    // The last id of a pick path is the innermost entity, so a curve inside a
                    // block still previews as itself.
                    var id = ids[ids.GetUpperBound(0)];
                    var obj = tr.GetObject(id, OpenMode.ForWrite);
                    if (obj != null && obj is Curve curve)
                    {
                        // слева
                        var left = curve.GetOffsetCurves(dist);
                        var right = curve.GetOffsetCurves(-dist);
                        foreach (Entity ent in left)
                        {
                            ent.ColorIndex = 150;
                            pointMonitorEventArgs.Context.DrawContext.Geometry.Draw(ent);
                        }

                        foreach (Entity ent in right)
                        {
                            ent.ColorIndex = 150;
                            pointMonitorEventArgs.Context.DrawContext.Geometry.Draw(ent);
                        }

                        // обрабатываем начало и конец разомкнутой кривой исключая случай когда начало и конец совпадают
                        if (!curve.Closed && curve.StartPoint != curve.EndPoint)
                        {
                            var startStrPoint = curve.StartPoint;
                            // The perpendicular of the start tangent is normalised so that only
                            // its angle is used.
                            var startStrPVec = curve.GetFirstDerivative(curve.StartParam).GetPerpendicularVector()
                                .GetNormal();
                            var startStrNegativePVec = startStrPVec.Negate();
                            var startStrDir = Math.Atan2(startStrPVec.Y, startStrPVec.X);
                            var startStrNegativeDir = Math.Atan2(startStrNegativePVec.Y, startStrNegativePVec.X);
                            // An Arc runs counterclockwise from its start angle to its end angle,
                            // and the two angles here differ by π, so the arc is a half circle of
                            // radius dist. If the start tangent is +X and the perpendicular is +Y,
                            // it runs from π/2 to −π/2, sweeping through π, which is the side
                            // behind the start.
                            var startStrCur = new Arc(startStrPoint, dist, startStrDir, startStrNegativeDir);
                            startStrCur.ColorIndex = 150;
                            pointMonitorEventArgs.Context.DrawContext.Geometry.Draw(startStrCur);

                            var endStrPoint = curve.EndPoint;
                            var endStrPVec = curve.GetFirstDerivative(curve.EndParam).GetPerpendicularVector()
                                .GetNormal();
                            var endStrNegativePVec = endStrPVec.Negate();
                            var endStrDir = Math.Atan2(endStrPVec.Y, endStrPVec.X);
                            var endStrNegativeDir = Math.Atan2(endStrNegativePVec.Y, endStrNegativePVec.X);
                            // The angle order is swapped relative to the start cap, so this half
                            // circle covers the opposite side. In the same example it sweeps from
                            // −π/2 through 0 to π/2, ahead of the end point.
                            var endStrCur = new Arc(endStrPoint, dist, endStrNegativeDir, endStrDir);
                            endStrCur.ColorIndex = 150;
                            pointMonitorEventArgs.Context.DrawContext.Geometry.Draw(endStrCur);
                        }

                        // Only the first curve found under the cursor gets a preview.
                        break; // только если кривая - не продолжаем нахождение объекта
                    }
                }
            }
            catch
            {
                // ignore
            }
        }

        /// <summary>
        /// Draws a red chevron at the curve's end, pointing along the end tangent, and, for an open
        /// curve, a green circle at its start. This shows the user which way the curve runs. Sizes
        /// scale with the current view.
        /// </summary>
        private static void DrawOrientationPreviewOnCurve_EdOnPointMonitor(
            PointMonitorEventArgs pointMonitorEventArgs)
        {
            try
            {
                var doc = Application.DocumentManager.MdiActiveDocument;
                var db = doc.Database;
                var tr = db.TransactionManager.TopTransaction;
                var sels = pointMonitorEventArgs.Context.GetPickedEntities();

                foreach (var sel in sels)
                {
                    var ids = sel.GetObjectIds();
                    if (ids.Length == 0)
                        continue;
                    var id = ids[ids.GetUpperBound(0)];
                    var obj = tr.GetObject(id, OpenMode.ForWrite);
                    if (obj != null && obj is Curve curve)
                    {
                        var ePoint = curve.EndPoint;
                        var point2d = new Point2d(ePoint.X, ePoint.Y);

                        var der = curve.GetFirstDerivative(curve.EndParam);

                        var viewportKoef = GetCurrentViewPortKoef();
                        var preliminarySegmentLength = 20.0;
                        // Scale example: a factor of 1 gives arms 20 units long and widths of 0.4.
                        // If the view-size lookup fails, the factor falls back to 1.
                        var segmentLength = viewportKoef * preliminarySegmentLength;
                        var lineWidth = segmentLength / 50;

                        var polyline = new Polyline();
                        polyline.ColorIndex = 1;
                        // The two arms point back at ±135° from +X, forming an arrowhead whose tip
                        // is at the end point and which faces +X before rotation.
                        var v0 = new Vector2d(-1, 1).GetNormal();
                        var v1 = new Vector2d(-1, -1).GetNormal();
                        polyline.AddVertexAt(0, point2d + v0 * segmentLength, 0, lineWidth, lineWidth);
                        polyline.AddVertexAt(1, point2d, 0, lineWidth, lineWidth);
                        polyline.AddVertexAt(2, point2d + v1 * segmentLength, 0, lineWidth, lineWidth);

                        var dir = Math.Atan2(der.Y, der.X);

                        // Rotating about the end point by the tangent angle turns the arrowhead to
                        // face the curve's direction at its end.
                        var matrix = Matrix3d.Rotation(dir, Vector3d.ZAxis, ePoint);

                        polyline.TransformBy(matrix);
                        pointMonitorEventArgs.Context.DrawContext.Geometry.Draw(polyline);

                        if (!curve.Closed && curve.StartPoint != curve.EndPoint)
                        {
                            var sPoint = curve.StartPoint;
                            var point2d2 = new Point2d(sPoint.X, sPoint.Y);

                            var der2 = curve.GetFirstDerivative(curve.StartParam).GetPerpendicularVector().GetNormal();

                            var dir2 = Math.Atan2(der2.Y, der2.X);

                            var polyline2 = new Polyline();
                            polyline2.ColorIndex = 3;
                            // Two vertices with bulge 1 make two semicircles, which close into a
                            // full circle of radius segmentLength/1.5 centred on the start point.
                            // With a factor of 1 that is about 13.33 units.
                            polyline2.Closed = true;
                            var vector0 = new Vector2d(Math.Cos(dir2), Math.Sin(dir2)).GetNormal();
                            var vector1 = vector0.Negate();
                            polyline2.AddVertexAt(
                                0,
                                point2d2 + vector0 * segmentLength / 1.5,
                                1,
                                lineWidth,
                                lineWidth);
                            polyline2.AddVertexAt(
                                1,
                                point2d2 + vector1 * segmentLength / 1.5,
                                1,
                                lineWidth,
                                lineWidth);

                            pointMonitorEventArgs.Context.DrawContext.Geometry.Draw(polyline2);
                        }

                        break; // только если кривая - не продолжаем нахождение объекта
                    }
                }
            }
            catch
            {
                // ignore
            }
        }

        /// <summary>
        /// Returns a size factor for the preview markers. In a model-space viewport it is viewport
        /// Width × 0.2 × annotation scale. Otherwise it is view Width / 850, multiplied by the
        /// annotation scale when the view is not paper space. Example: a paper-space view 1700
        /// units wide gives 2. Any exception gives 1.
        /// </summary>
        private static double GetCurrentViewPortKoef()
        {
            try
            {
                const double paperScale = 1.0 / 850.0;
                const double viewportScale = 0.2;
                var doc = Application.DocumentManager.MdiActiveDocument;
                var db = doc.Database;
                var ed = doc.Editor;

                double result;

                // A separate short transaction is started here, so this lookup does not depend on
                // the caller's one.
                using (var tr = db.TransactionManager.StartTransaction())
                {
                    var view = ed.GetCurrentView();
                    var currentVPort = ed.CurrentViewportObjectId;

                    // This branch is used when there is a current viewport and the view is not a
                    // paper-space view.
                    if (!currentVPort.IsNull && !view.IsPaperspaceView)
                    {
                        var vPort = (Viewport)tr.GetObject(currentVPort, OpenMode.ForRead);
                        result = vPort.Width * viewportScale * vPort.AnnotationScale.Scale;
                        tr.Commit();
                        return result;
                    }

                    result = view.Width * paperScale;

                    if (!view.IsPaperspaceView)
                    {
                        result *= view.AnnotationScale.Scale;
                    }

                    tr.Commit();
                }

                return result;
            }
            catch
            {
                return 1;
            }
        }

        /// <summary>
        /// Prompts for a selection that the filter limits to the given classes. On success it
        /// returns the opened objects, read-only, from the top transaction. It returns false on
        /// cancel or an empty result.
        /// </summary>
        private static bool GetSelectionIfOnlyAllowedObjects(List<RXClass> allowedClasses, out List<DBObject> objects)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var ed = doc.Editor;
            var db = doc.Database;
            var tr = db.TransactionManager.TopTransaction;
            objects = new List<DBObject>();

            var pso = new PromptSelectionOptions
            {
                AllowDuplicates = false,
                AllowSubSelections = true,
                MessageForAdding = "\n" + Language.GetItem("msg15"),
                MessageForRemoval = "\n" + Language.GetItem("msg16")
            };

            // Clearing the implied (pickfirst) selection stops GetSelection from silently taking
            // objects that were selected before the command.
            doc.Editor.SetImpliedSelection(Array.Empty<ObjectId>());

            // DXF group code 0 is the entity type. A comma-separated list matches any of the
            // names. Classes that share a DXF name match together.
            var filter = new SelectionFilter(new[]
            {
                new TypedValue(0, string.Join(",", allowedClasses.Select(c => c.DxfName)))
            });

            var psr = ed.GetSelection(pso, filter);

            if (psr.Status != PromptStatus.OK) return false;

            var selection = psr.Value;
            if (selection is null || selection.Count == 0) return false;

            var ids = selection.GetObjectIds().ToList();
            // These objects belong to the caller's top transaction and must not be used after it
            // ends.
            objects.AddRange(ids.Select(t => tr.GetObject(t, OpenMode.ForRead)));
            return true;
        }
    }
}
