/*
 * Collects drawing input for the numbering commands through the active document's editor: text and
 * dimension objects chosen by filter or prompt, a nested pick, a direction vector, points, curves
 * and table cells. Object selection goes through a SelectionFilter, built either by FilterHelper
 * or from the DXF names of given RXClasses, and yields ObjectIds or objects opened in the
 * database's current top transaction. Callers of the curve and multi-curve methods must therefore
 * already have a transaction started. Interactive prompts attach a PointMonitor handler that draws
 * temporary preview geometry while the cursor moves, and remove it once the prompt returns. Each
 * public method reports success as a bool and leaves the out values empty, null, Null or at the
 * origin when the user cancels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HostMgd.ApplicationServices;
using HostMgd.EditorInput;
using ModPlusAPI;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.Runtime;
using TDA = Teigha.DatabaseServices;

namespace solnoriaNumbering.Helpers
{
    /// <summary>
    /// Класс для получения объектов от пользователя
    /// </summary>
    public static class SelectionHelper
    {
        /// <summary>
        /// Получение допустимых объектов
        /// </summary>
        /// <param name="ids">Список идентификаторов</param>
        /// <returns>True if success</returns>
        public static bool SelectTextObjects(out List<ObjectId> ids)
        {
            // When the configuration asks for selected objects, the user is prompted with a
            // filtered selection. Any other search method takes every matching object in the
            // drawing without asking.
            if (SettingsWindowViewModel.Instance.CurrentConfiguration.SearchMethod == Enum.SearchMethod.Selected)
                return GetAllowedObjectsFromUser(out ids);
            return GetAllowedObjectsIds(out ids);
        }

        /// <summary>
        /// Получение всех допустимых объектов
        /// </summary>
        /// <param name="ids">Список идентификаторов</param>
        /// <returns>True if success</returns>
        public static bool SelectAllTextObjects(out List<ObjectId> ids)
        {
            // Passing true makes FilterHelper build the filter for all allowed object types,
            // whatever the current configuration says.
            return GetAllowedObjectsIds(out ids, true);
        }

        /// <summary>
        /// Основной метод для получения допустимых объектов без выбора пользователя
        /// </summary>
        /// <param name="ids">Список идентификаторов</param>
        /// <param name="ignoreUserSettings">
        /// Флаг, указывающий на то, что будут отфильтрованы все объекты вне зависимости от настроек пользователя
        /// </param>
        /// <returns>True if success</returns>
        private static bool GetAllowedObjectsIds(out List<ObjectId> ids, bool ignoreUserSettings = false)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var ed = doc.Editor;

            // The filter depends on the user configuration unless ignoreUserSettings is true.
            var filter = FilterHelper.GetFilterForAllowedObjects(ignoreUserSettings);
            // SelectAll runs without user interaction. When nothing matches, Value is null, and
            // the method returns false with an empty list rather than null so callers can still
            // iterate.
            var selection = ed.SelectAll(filter);
            if (selection.Value is null)
            {
                ids = new List<ObjectId>();
                return false;
            }

            ids = selection.Value.GetObjectIds().ToList();
            return true;
        }

        /// <summary>
        /// Основной метод для получения объектов с выбором пользователя
        /// </summary>
        /// <param name="ids">Список идентификаторов</param>
        /// <returns>True if success</returns>
        private static bool GetAllowedObjectsFromUser(out List<ObjectId> ids)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var ed = doc.Editor;

            // This is called without the flag, so the configured filtering applies to what the
            // user may pick.
            var filter = FilterHelper.GetFilterForAllowedObjects();
            var pso = new PromptSelectionOptions
            {
                MessageForAdding = "\n" + Language.GetItem("msg2"),
                MessageForRemoval = "\n" + Language.GetItem("msg3")
            };
            // Cancel, Escape or an empty selection leaves Status other than OK. The method then
            // returns false with an empty list.
            var selection = ed.GetSelection(pso, filter);
            if (selection.Status != PromptStatus.OK)
            {
                ids = new List<ObjectId>();
                return false;
            }

            ids = selection.Value.GetObjectIds().ToList();
            return true;
        }

        /// <summary>
        /// Выбор объекта (возможно вложенный блок)
        /// </summary>
        /// <param name="id">Идентификатор объекта</param>
        /// <returns>True if success</returns>
        public static bool GetSingleObjectsFromUserWithNested(out ObjectId id)
        {
            var settings = SettingsWindowViewModel.Instance.CurrentConfiguration;
            
            var doc = Application.DocumentManager.MdiActiveDocument;
            var ed = doc.Editor;

            // The prompt text is shared with the plain selection prompt used by
            // GetAllowedObjectsFromUser.
            var options = new PromptNestedEntityOptions("\n" + Language.GetItem("msg2"));
            var textTypes = settings.GetTextObjectTypes(false);
            var dimensionTypes = settings.GetDimensionTypes();

            // GetNestedEntity lets the user pick an entity that lies inside a block reference.
            // ObjectId is the picked entity itself, not its container.
            var res = ed.GetNestedEntity(options);
            if (res.Status != PromptStatus.OK)
            {
                id = ObjectId.Null;
                return false;
            }

            var selectedId = res.ObjectId;
            // GetContainers lists the block references or other owners that enclose the picked
            // entity, and may be empty for a top-level pick.
            var containers = res.GetContainers();
            // If the first container is one of the configured dimension types, the whole dimension
            // counts as the pick. For example, clicking a dimension's text returns an entity
            // inside the dimension, and its first container is the dimension.
            var isDimensionSelected = containers != null && containers.Length > 0 && dimensionTypes.Any(t => RXObject.GetClass(t).Equals(containers[0].ObjectClass));
            selectedId = isDimensionSelected ? containers[0] : selectedId;

            // The final id, whether the picked entity or the substituted dimension, must match one
            // of the text object types exactly by RXClass. An empty type list therefore permits
            // nothing.
            var isPermittedSelected = textTypes.Any() && textTypes.Any(t => RXObject.GetClass(t).Equals(selectedId.ObjectClass));
            // An unsuitable pick still returns true, but with ObjectId.Null, while only a
            // cancelled prompt returns false. Callers must therefore check id.IsNull as well as
            // the result.
            if (!isPermittedSelected)
            {
                id = ObjectId.Null;
                return true;
            }

            id = selectedId;
            return true;
        }

        /// <summary>
        /// Выбор вектора пользователем двумя точками
        /// </summary>
        /// <returns>
        /// Если точки совпадают, то возвратить ось Z, если пользователь не выбрал точек, то ось X
        /// В других случаях - вектор по указанным точкам
        /// </returns>
        public static Vector3d GetVectorFromUser()
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var ed = doc.Editor;

            var getPointOptions = new PromptPointOptions("\n" + Language.GetItem("msg4"))
            {
                AllowNone = false
            };

            // If the first point is cancelled, the X axis is returned as the default direction and
            // no preview is attached.
            var result = ed.GetPoint(getPointOptions);
            if (result.Status != PromptStatus.OK)
                return Vector3d.XAxis;

            var start = result.Value;

            // The lambda captures start, so on every cursor move the preview line runs from the
            // first point to the cursor.
            PointMonitorEventHandler onOneLinePreview = (_, e) => OneLinePreview_EdOnPointMonitor(e, start);

            ed.PointMonitor += onOneLinePreview;

            // The same options object is reused and only its message changes, so AllowNone stays
            // false for the second point.
            getPointOptions.Message = "\n" + Language.GetItem("msg5");
            result = ed.GetPoint(getPointOptions);
            if (result.Status != PromptStatus.OK)
            {
                // The handler is detached on this early return as well; otherwise the line preview
                // would keep drawing on later prompts.
                ed.PointMonitor -= onOneLinePreview;
                return Vector3d.XAxis;
            }

            ed.PointMonitor -= onOneLinePreview;
            var end = result.Value;
            // The vector is not normalised. For example, start (1,2,0) and end (4,6,0) give
            // (3,4,0), which has length 5.
            var vector = end - start;
            // When both points coincide the difference has zero length and cannot serve as a
            // direction, so the Z axis is returned instead.
            vector = vector.Length == 0 ? Vector3d.ZAxis : vector;
            return vector;
        }
        
        /// <summary>
        /// Выбор точки на чертеже
        /// </summary>
        /// <param name="point">Выбранная пользователем точка</param>
        /// <returns>True if success</returns>
        public static bool GetPointFromUser(out Point3d point)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var ed = doc.Editor;

            var getPointOptions = new PromptPointOptions("\n" + Language.GetItem("msg6"))
            {
                AllowNone = false
            };

            // With AllowNone false, a bare Enter is not accepted as a point. Only a cancel ends
            // the prompt, returning false and the origin.
            var result = ed.GetPoint(getPointOptions);
            if (result.Status != PromptStatus.OK)
            {
                point = Point3d.Origin;
                return false;
            }

            point = result.Value;
            return true;
        }

        /// <summary>
        /// Выбор точки на чертеже с превью (окружность)
        /// </summary>
        /// <param name="point">Выбранная пользователем точка</param>
        /// <param name="previewCircleRadius">Радиус окружности предпросмотра</param>
        /// <returns>True if success</returns>
        public static bool GetPointFromUser(double previewCircleRadius, out Point3d point)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var ed = doc.Editor;

            // The radius is captured, so each cursor move draws a circle of that radius centred on
            // the cursor.
            PointMonitorEventHandler onPointMonItor = (_, e) => OneCirclePreview_EdOnPointMonitor(e, previewCircleRadius);

            // The handler is attached before the prompt so the preview is visible for the whole
            // point request.
            ed.PointMonitor += onPointMonItor;

            var getPointOptions = new PromptPointOptions("\n" + Language.GetItem("msg6"))
            {
                AllowNone = false
            };

            var result = ed.GetPoint(getPointOptions);
            if (result.Status != PromptStatus.OK)
            {
                // Both exit paths detach the handler before returning.
                ed.PointMonitor -= onPointMonItor;
                point = Point3d.Origin;
                return false;
            }

            ed.PointMonitor -= onPointMonItor;
            point = result.Value;
            return true;
        }

        /// <summary>
        /// Выбор множества кривых от пользователя при условии, что выбранные объекты могут быть только кривыми
        /// (или вложенные блоки с кривыми - полилинии и т.д.)
        /// </summary>
        /// <param name="curves">Выбранные кривые</param>
        /// <returns>True if success</returns>
        public static bool GetMultipleCurves(out List<Curve> curves)
        {
            curves = new List<Curve>();

            // These eight curve classes supply the DXF names used in the selection filter of
            // GetSelectionIfOnlyAllowedObjects.
            var allowedClasses = new List<RXClass>(8)
            {
                RXObject.GetClass(typeof(Polyline2d)),
                RXObject.GetClass(typeof(Polyline3d)),
                RXObject.GetClass(typeof(Polyline)),
                RXObject.GetClass(typeof(Line)),
                RXObject.GetClass(typeof(TDA.Spline)),
                RXObject.GetClass(typeof(Arc)),
                RXObject.GetClass(typeof(Circle)),
                RXObject.GetClass(typeof(Ellipse))
            };

            if (!GetSelectionIfOnlyAllowedObjects(allowedClasses, out var objects))
                return false;

            // The cast to Curve relies on the selection filter admitting only the DXF names of the
            // classes listed above.
            curves = objects.Cast<Curve>().ToList();
            return true;
        }

        /// <summary>
        /// Выбор кривой от пользователя при условии, что выбираемый объект может быть только кривой
        /// (или вложенный блок с кривыми - полилинии и т.д.)
        /// </summary>
        /// <param name="curve">Выбранная кривая</param>
        /// <param name="withDistPreview">
        /// Использовать предпросмотр? true - со смещениями, false - с указанием начала и направления текста
        /// По-умолчанию false
        /// </param>
        /// <returns>True if success</returns>
        public static bool GetCurveFromUser(out Curve curve, bool withDistPreview = false)
        {
            // true shows offset lines at the filter distance around the hovered curve. false shows
            // arrows marking the curve's start and direction.
            if (withDistPreview)
                return GetCurveFromUserWithDistPreview(out curve);
            return GetCurveFromUserWithOrientationPreview(out curve);
        }

        /// <summary>
        /// Выбор кривой от пользователя при условии, что выбираемый объект может быть только кривой
        /// (или вложенный блок с кривыми - полилинии и т.д.) с предпросмотром смещений
        /// </summary>
        /// <param name="curve">Выбранная кривая</param>
        /// <returns>True if success</returns>
        private static bool GetCurveFromUserWithDistPreview(out Curve curve)
        {
            var settings = SettingsWindowViewModel.Instance.CurrentConfiguration;

            var doc = Application.DocumentManager.MdiActiveDocument;
            var ed = doc.Editor;
            var db = doc.Database;

            // settings.FilterDistance is read inside the handler on every monitor event, so the
            // preview uses the value current at that moment.
            PointMonitorEventHandler pointMonItor = (_, e) => DrawDistPreviewOnCurve_EdOnPointMonitor(e, settings.FilterDistance);

            ed.PointMonitor += pointMonItor;
            // The finally block removes the handler on every return or exception from the prompt.
            try
            {
                var peo = new PromptEntityOptions("\n" + Language.GetItem("msg7"));
                peo.SetRejectMessage("\n" + Language.GetItem("msg8"));
                peo.AllowNone = false;
                // With exactMatch false, any class derived from Curve is accepted. Other picks are
                // refused with the reject message and the prompt repeats.
                peo.AddAllowedClass(typeof(Curve), false);

                var per = ed.GetEntity(peo);

                if (per.Status != PromptStatus.OK)
                {
                    curve = null;
                    return false;
                }

                var id = per.ObjectId;
                // The curve is opened in the current top transaction, which must exist before this
                // call. The returned object is usable only while that transaction stays open.
                var tr = db.TransactionManager.TopTransaction;
                curve = (Curve)tr.GetObject(id, OpenMode.ForRead);
                return true;
            }
            finally
            {
                ed.PointMonitor -= pointMonItor;
            }
        }

        /// <summary>
        /// Выбор кривой от пользователя при условии, что выбираемый объект может быть только кривой
        /// (или вложенный блок с кривыми - полилинии и т.д.) с превью направления и начала текста
        /// </summary>
        /// <param name="curve">Выбранная кривая</param>
        /// <returns>True if success</returns>
        private static bool GetCurveFromUserWithOrientationPreview(out Curve curve)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var ed = doc.Editor;
            var db = doc.Database;

            // The handler takes no parameters beyond the event args; arrow size comes from the
            // current view instead.
            PointMonitorEventHandler pointMonItor = (_, e) => DrawOrientationPreviewOnCurve_EdOnPointMonitor(e);

            ed.PointMonitor += pointMonItor;
            try
            {
                var peo = new PromptEntityOptions("\n" + Language.GetItem("msg7"));
                peo.SetRejectMessage("\n" + Language.GetItem("msg8"));
                peo.AllowNone = false;
                // Like the distance variant, this accepts any Curve subclass and reads the curve
                // from the top transaction, which the caller must keep open.
                peo.AddAllowedClass(typeof(Curve), false);

                var per = ed.GetEntity(peo);

                if (per.Status != PromptStatus.OK)
                {
                    curve = null;
                    return false;
                }

                var id = per.ObjectId;
                var tr = db.TransactionManager.TopTransaction;
                curve = (Curve)tr.GetObject(id, OpenMode.ForRead);
                return true;
            }
            finally
            {
                ed.PointMonitor -= pointMonItor;
            }
        }

        /// <summary>
        /// Выбор таблицы и информации о попадании точки в таблицу от пользователя
        /// </summary>
        /// <param name="table">Выбранная таблица</param>
        /// <param name="hitInfo"><see cref="TableHitTestInfo"/></param>
        /// <param name="messageTag">Тэг для сообщения к запросу (по-умолчанию msg9)</param>
        /// <returns>True if success</returns>
        public static bool GetTableAndHitInfoFromUser(out Table table, out TableHitTestInfo hitInfo, string messageTag = "msg9")
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var ed = doc.Editor;

            // If the drawing has no tables, the method fails immediately without prompting for a
            // point.
            if (!GetAllTables(out var tableIds))
            {
                table = null;
                hitInfo = default;
                return false;
            }

            // The table entities are loaded once and reused for every point the user gives in the
            // loop below.
            var entities = EntityHelper.GetEntitiesFromIds(tableIds, true);

            // The prompt repeats until a point hits a table. With AllowNone true, Enter yields a
            // status other than OK, which ends the loop with false, as does cancel.
            while (true)
            {
                var getPointOptions = new PromptPointOptions("\n" + Language.GetItem(messageTag))
                {
                    AllowNone = true
                };

                var result = ed.GetPoint(getPointOptions);
                if (result.Status != PromptStatus.OK)
                {
                    table = null;
                    hitInfo = default;
                    return false;
                }

                var point = result.Value;
                // The first table whose extents contain the point and whose hit test is valid
                // wins, so with overlapping tables the order of the id list decides.
                for (int i = 0; i < entities.Count; i++)
                {
                    var tbl = (Table)entities[i];
                    if (GetTableHitTestInfo(tbl, point, out var info))
                    {
                        table = tbl;
                        hitInfo = info;
                        return true;
                    }
                }
            }
        }

        /// <summary>
        /// Определение в какую часть таблицы было брошено пользовательской координатой
        /// </summary>
        /// <param name="table">Таблица</param>
        /// <param name="point">Указанная точка</param>
        /// <param name="info"><see cref="TableHitTestInfo"/></param>
        /// <returns>True if success</returns>
        private static bool GetTableHitTestInfo(Table table, Point3d point, out TableHitTestInfo info)
        {
            // The cheap bounding-box test rejects distant tables before the more expensive HitTest
            // call.
            var extents = table.GeometricExtents;
            if (IsPointInsideExtents(point, extents))
            {
                // HitTest is given the Z axis as the view direction and returns the cell or other
                // table part under the point.
                var hitInfo = table.HitTest(point, Vector3d.ZAxis);
                if (hitInfo.Type != TableHitTestType.Invalid)
                {
                    info = hitInfo;
                    return true;
                }
            }
            info = default;
            return false;
        }

        /// <summary>
        /// Проверка, что координата находится внутри контура
        /// </summary>
        /// <param name="point">Координата</param>
        /// <param name="extents">Контур</param>
        private static bool IsPointInsideExtents(Point3d point, Extents3d extents)
        {
            var maxPoint = extents.MaxPoint;
            var minPoint = extents.MinPoint;
            // Only X and Y are compared, so Z is ignored and the bounds are inclusive. For extents
            // (0,0)-(10,5), the point (10,3) counts as inside.
            bool isInsideByX = point.X <= maxPoint.X && point.X >= minPoint.X;
            bool isInsideByY = point.Y <= maxPoint.Y && point.Y >= minPoint.Y;
            return isInsideByX && isInsideByY;
        }

        /// <summary>
        /// Получение всех таблиц
        /// </summary>
        /// <param name="ids">Список идентификаторов</param>
        /// <returns>True if success</returns>
        private static bool GetAllTables(out List<ObjectId> ids)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var ed = doc.Editor;

            // FilterHelper supplies a filter limited to table entities, which SelectAll applies
            // across the whole drawing.
            var filter = FilterHelper.GetFilterForTables();
            var selection = ed.SelectAll(filter);
            if (selection.Value is null)
            {
                ids = new List<ObjectId>();
                return false;
            }

            ids = selection.Value.GetObjectIds().ToList();
            return true;
        }

        #region OnMonitor

        /// <summary>
        /// PointMonitor обработчик для предпросмотра отрезка
        /// </summary>
        private static void OneLinePreview_EdOnPointMonitor(PointMonitorEventArgs pointMonitorEventArgs, Point3d staticPoint)
        {
            // Any exception inside the preview is swallowed so that drawing problems never
            // interrupt the running prompt.
            try
            {
                // PointComputed is false before the editor has a cursor point, and in that case
                // nothing is drawn.
                if (pointMonitorEventArgs.Context.PointComputed)
                {
                    // The temporary line is drawn with colour index 150 into the transient draw
                    // context only; it is never added to the database.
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
        /// PointMonitor обработчик для предпросмотра окружности
        /// </summary>
        /// <param name="radius">Радиус окружности</param>
        private static void OneCirclePreview_EdOnPointMonitor(PointMonitorEventArgs pointMonitorEventArgs, double radius)
        {
            try
            {
                if (pointMonitorEventArgs.Context.PointComputed)
                {
                    // The circle lies in the XY plane with the cursor as its centre.
                    var circle = new Circle(pointMonitorEventArgs.Context.ComputedPoint, Vector3d.ZAxis, radius)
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
        /// PointMonitor обработчик для предпросмотра кривой со смещениями
        /// </summary>
        /// <param name="dist">Смещение</param>
        private static void DrawDistPreviewOnCurve_EdOnPointMonitor(PointMonitorEventArgs pointMonitorEventArgs, double dist)
        {
            try
            {
                var doc = Application.DocumentManager.MdiActiveDocument;
                var db = doc.Database;
                // The top transaction is needed here because the picked objects are opened inside
                // it on every cursor move.
                var tr = db.TransactionManager.TopTransaction;

                // GetPickedEntities returns one object-id path for each entity under the cursor
                // aperture.
                var entities = pointMonitorEventArgs.Context.GetPickedEntities();
                foreach (var path in entities)
                {
                    var ids = path.GetObjectIds();
                    if (ids.Length > 0)
                    {
                        // Only the last id of each path is opened and tested. Non-curves are
                        // skipped, and the break below stops after the first curve, so one curve
                        // is previewed at a time.
                        var topId = ids[ids.GetUpperBound(0)];
                        var obj = tr.GetObject(topId, OpenMode.ForWrite);
                        if (!(obj is null) && obj is Curve curve)
                        {
                            // Offsets at +dist and -dist outline a band of width 2·dist around the
                            // curve. For example, dist 2 draws copies 2 units to either side.
                            var offset = curve.GetOffsetCurves(dist);
                            var offset1 = curve.GetOffsetCurves(-dist);
                            foreach (Entity entity in offset)
                            {
                                entity.ColorIndex = 150;
                                pointMonitorEventArgs.Context.DrawContext.Geometry.Draw(entity);
                            }
                            foreach (Entity entity in offset1)
                            {
                                entity.ColorIndex = 150;
                                pointMonitorEventArgs.Context.DrawContext.Geometry.Draw(entity);
                            }

                            // Open curves get semicircular caps of radius dist at both ends so the
                            // band outline closes. Closed curves, or curves whose start equals
                            // their end, need no caps.
                            if(!curve.Closed && curve.StartPoint != curve.EndPoint)
                            {
                                var startPoint = curve.StartPoint;
                                // The unit perpendicular to the tangent gives the cap's first
                                // angle, and its negation gives an angle π away, so each arc spans
                                // exactly half a circle.
                                var startTangent = curve.GetFirstDerivative(curve.StartParam).GetPerpendicularVector().GetNormal();
                                var sTan = startTangent.Negate();
                                var startAngle = Math.Atan2(startTangent.Y, startTangent.X);
                                var endAngle = Math.Atan2(sTan.Y, sTan.X);

                                var sarc = new Arc(startPoint, dist, startAngle, endAngle);
                                sarc.ColorIndex = 150;

                                pointMonitorEventArgs.Context.DrawContext.Geometry.Draw(sarc);

                                var endPoint = curve.EndPoint;
                                var endTangent = curve.GetFirstDerivative(curve.EndParam);
                                var eTan = endTangent.GetPerpendicularVector().GetNormal();
                                var eTanN = eTan.Negate();
                                var eStartAngle = Math.Atan2(eTan.Y, eTan.X);
                                var eEndAngle = Math.Atan2(eTanN.Y, eTanN.X);
                                // The angle pair is swapped relative to the start cap, so the end
                                // cap uses the complementary half circle, running from the
                                // opposite perpendicular back to the first one.
                                var earc = new Arc(endPoint, dist, eEndAngle, eStartAngle);
                                earc.ColorIndex = 150;

                                pointMonitorEventArgs.Context.DrawContext.Geometry.Draw(earc);
                            }

                            break;
                        }
                    }
                }
            }
            catch
            {
                // ignore
            }
        }

        /// <summary>
        /// PointMonitor обработчик для предпросмотра кривой с указанием направления и начала
        /// </summary>
        private static void DrawOrientationPreviewOnCurve_EdOnPointMonitor(PointMonitorEventArgs pointMonitorEventArgs)
        {
            try
            {
                var doc = Application.DocumentManager.MdiActiveDocument;
                var db = doc.Database;
                var tr = db.TransactionManager.TopTransaction;

                var entities = pointMonitorEventArgs.Context.GetPickedEntities();
                foreach (var path in entities)
                {
                    var ids = path.GetObjectIds();
                    if (ids.Length > 0)
                    {
                        var topId = ids[ids.GetUpperBound(0)];
                        var obj = tr.GetObject(topId, OpenMode.ForWrite);
                        if (!(obj is null) && obj is Curve curve)
                        {
                            // A chevron is drawn at the end point to show which way the curve
                            // runs.
                            var point = curve.EndPoint;
                            var point2d = new Point2d(point.X, point.Y);

                            var firstDerivative = curve.GetFirstDerivative(curve.EndParam);
                            // Preview sizes scale with the view. For a view width of 200, scale is
                            // 10 and vertexRadius, used as the polyline's start and end width, is
                            // 0.2.
                            var scale = GetCurrentViewPortKoef();
                            var vertexRadius = scale / 50;

                            var arrow = new Polyline();
                            arrow.ColorIndex = 1;

                            // kA and kB point back-left and back-right at 45°. With the tip at the
                            // end point, the chevron points along +X before rotation, and each arm
                            // has length scale.
                            var kA = new Vector2d(-1, 1).GetNormal();
                            var kB = new Vector2d(-1, -1).GetNormal();

                            arrow.AddVertexAt(0, point2d + (kA * scale), 0, vertexRadius, vertexRadius);
                            arrow.AddVertexAt(1, point2d, 0, vertexRadius, vertexRadius);
                            arrow.AddVertexAt(2, point2d + (kB * scale), 0, vertexRadius, vertexRadius);

                            // Rotating by the angle of the end derivative around the end point
                            // turns the chevron to point along the curve's direction at its end.
                            double angle = Math.Atan2(firstDerivative.Y, firstDerivative.X);
                            var transformMatrix = Matrix3d.Rotation(angle, Vector3d.ZAxis, point);
                            arrow.TransformBy(transformMatrix);

                            pointMonitorEventArgs.Context.DrawContext.Geometry.Draw(arrow);


                            // On open curves a green circle at the start point marks where the
                            // curve begins. Closed curves show only the red chevron.
                            if (!curve.Closed && curve.StartPoint != curve.EndPoint)
                            {
                                var start = curve.StartPoint;
                                var start2d = new Point2d(start.X, start.Y);

                                var startTangent = curve.GetFirstDerivative(curve.StartParam).GetPerpendicularVector().GetNormal();
                                var angle2 = Math.Atan2(startTangent.Y, startTangent.X);
                                var arrow2 = new Polyline();
                                arrow2.ColorIndex = 3;
                                arrow2.Closed = true;

                                var kC = new Vector2d(Math.Cos(angle2), Math.Sin(angle2)).GetNormal();
                                var kD = kC.Negate();

                                // Two vertices opposite each other about the start, each with
                                // bulge 1, form two semicircles, and with Closed set they make a
                                // full circle centred on the start. Its radius is scale/1.5, for
                                // example 6.67 when scale is 10.
                                arrow2.AddVertexAt(0, start2d + (kC * scale / 1.5), 1, vertexRadius, vertexRadius);
                                arrow2.AddVertexAt(1, start2d + (kD * scale / 1.5), 1, vertexRadius, vertexRadius);

                                pointMonitorEventArgs.Context.DrawContext.Geometry.Draw(arrow2);
                            }

                            break;
                        }
                    }
                }
            }
            catch
            {
                // ignore
            }
        }

        /// <summary>
        /// Получение коэффициента по текущему экрану для определения размеров отрисовки
        /// </summary>
        private static double GetCurrentViewPortKoef()
        {
            try
            {
                // The coefficient is 5% of the current view width in drawing units. If reading the
                // view fails, 1 is used so previews still get a size.
                const double KUnit = .05;

                var doc = Application.DocumentManager.MdiActiveDocument;
                var ed = doc.Editor;

                var view = ed.GetCurrentView();
                var width = view.Width * KUnit;
                return width;
            }
            catch
            {
                return 1;
            }
        }
        #endregion

        /// <summary>
        /// Получение выбора только из разрешённых объектов входящих в аргумент
        /// </summary>
        /// <param name="allowedClasses">Разрешённые объекты для выбора</param>
        /// <param name="objects">Выбранные объекты</param>
        /// <returns>True if success</returns>
        private static bool GetSelectionIfOnlyAllowedObjects(List<RXClass> allowedClasses, out List<DBObject> objects)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var ed = doc.Editor;
            var db = doc.Database;
            var tr = db.TransactionManager.TopTransaction;
            // The list is created first so that it is empty, not null, on every false return.
            objects = new List<DBObject>();

            var pso = new PromptSelectionOptions
                    {
                        AllowDuplicates = false,
                        AllowSubSelections = true,
                        MessageForAdding = "\n" + Language.GetItem("msg15"),
                        MessageForRemoval = "\n" + Language.GetItem("msg16")
                    };

            // Any implied selection is cleared before prompting, so the user chooses the curves
            // now rather than reusing objects that were already selected.
            doc.Editor.SetImpliedSelection(Array.Empty<ObjectId>());
            var typedValues = new[]
            {
                new TypedValue((int)DxfCode.Start,
                    string.Join(",", allowedClasses.Select(c => c.DxfName))),
            };
            var filter = new SelectionFilter(typedValues);

            var selection = ed.GetSelection(pso, filter);
            // Cancel or Escape returns false with the empty list.
            if (selection.Status != PromptStatus.OK)
                return false;

            var sel = selection.Value;
            if (sel is null || sel.Count == 0)
                return false;

            var ids = sel.GetObjectIds().ToList();
            // Each id is opened ForRead in the top transaction, so the returned objects are valid
            // only while the caller's transaction remains open.
            objects.AddRange(ids.Select(t => tr.GetObject(t, OpenMode.ForRead)));

            return true;
        }
    }
}
