/*
 * Moves drawing entities to a given elevation. In incremental mode it instead raises entities by a
 * fixed step, in order along a picked fence line. Start saves any pre-selected objects and asks
 * for the elevation through AskSettings, which can also open the settings window. It then gets ids
 * from the pre-selection, from an interactive filtered selection, or from a fence sorted by
 * distance from its first point. Every id is checked by IsAllowed, and those that pass go to
 * ElevationSetter.SetElevation inside one transaction. The failures are then counted and reported
 * grouped by status. AllowedDxfNames feeds both the type check and the selection filter.
 */
namespace mpSetHeight
{
    using Autodesk.AutoCAD.ApplicationServices.Core;
    using Autodesk.AutoCAD.DatabaseServices;
    using Autodesk.AutoCAD.EditorInput;
    using Autodesk.AutoCAD.Geometry;
    using Autodesk.AutoCAD.Runtime;
    using Enum;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Exception = Autodesk.AutoCAD.Runtime.Exception;

    // ReSharper disable once ClassNeverInstantiated.Global
    /// <summary>
    /// Команда
    /// </summary>
    public static class Command
    {
        // ReSharper disable once InconsistentNaming
        private const string SettingsGlobalName = "Settings";

        // ReSharper disable once StringLiteralTypo
        private static readonly string[] AllowedDxfNames = new[]
            {
                typeof(Line),
                typeof(Polyline),
                typeof(Polyline2d),
                typeof(Polyline3d),
                typeof(Spline),
                typeof(Arc),
                typeof(Circle),
                typeof(Ellipse),
                typeof(Hatch),
                typeof(BlockReference),
                typeof(DBText),
                typeof(MText),
                typeof(DBPoint),
                typeof(MLeader),
                typeof(Leader),
                typeof(RotatedDimension)
            }
            .Select(type => RXObject.GetClass(type).DxfName)
            .Distinct()
            .ToArray();

        // ReSharper disable once InconsistentNaming
        /// <summary>
        /// ModPlus Изменить отметки
        /// </summary>
        [CommandMethod("ModPlus", "mpSetHeight", CommandFlags.UsePickSet)]
        public static void Start()
        {
            ModPlusAPI.SafeExecute.Execute(() =>
            {
                ModPlusAPI.Statistic.SendCommandStarting(ModPlusConnector.Instance);

                var doc = Application.DocumentManager.MdiActiveDocument;
                var ed = doc.Editor;
                // This is read before AskSettings prompts. When nothing is pre-selected, Value is
                // null and an empty array is used.
                var selectedIds = ed.SelectImplied().Value?.GetObjectIds() ?? Array.Empty<ObjectId>();

                var settings = new Settings();
                // If the elevation prompt is cancelled, the command ends before any transaction is
                // started.
                if (!AskSettings(ed, settings))
                    return;

                // One transaction covers reading, checking and modifying. If an exception escapes
                // before Commit, the transaction is disposed uncommitted and the changes are
                // discarded.
                using (var tr = doc.TransactionManager.StartTransaction())
                {
                    var incrementalMode = settings.Mode == Mode.Incremental;
                    // Incremental mode always asks for a fence line and ignores the pre-selection.
                    // Single mode uses the pre-selection when it has any ids, and only otherwise
                    // prompts.
                    var objectIds = incrementalMode
                        ? SelectByLineIntersection(ed, tr)
                        : selectedIds.Length > 0 ? selectedIds.ToList() : SelectObjects(ed);
                    if (objectIds.Count == 0)
                        return;

                    var statusList = new List<EntityStatus>();
                    var entities = new List<Entity>();
                    // All entities are first opened for read and classified. Unsupported types and
                    // entities on locked layers go straight into statusList and never reach the
                    // setter.
                    foreach (var objectId in objectIds)
                    {
                        var entity = (Entity)tr.GetObject(objectId, OpenMode.ForRead);
                        var entityStatus = IsAllowed(entity, tr);
                        if (entityStatus == EntityStatus.Ok)
                            entities.Add(entity);
                        else
                            statusList.Add(entityStatus);
                    }

                    var baseElevation = settings.Elevation;
                    var step = settings.Step;
                    // count grows only on a successful set, so it is both the success tally and
                    // the index of the next step.
                    var count = 0;
                    foreach (var entity in entities)
                    {
                        // The entity was opened for read above, so it must be switched to write
                        // before it is modified.
                        entity.UpgradeOpen();

                        // For example, elevation 10 and step 2.5 give 10, 12.5, 15 in fence order.
                        // An entity the setter rejects does not use up a step, so the next entity
                        // gets the same height.
                        var newZ = incrementalMode ? baseElevation + step * count : baseElevation;

                        var status = ElevationSetter.SetElevation(
                            entity, 
                            newZ, 
                            settings.IsFlattenOn, 
                            settings.ReferencePointType);
                        if (status == EntityStatus.Ok)
                            count++;
                        else
                            statusList.Add(status);
                    }

                    // Commit runs even when some entities failed, so the successful changes are
                    // kept.
                    tr.Commit();

                    ed.WriteMessage("\n" + string.Format(ModPlusAPI.Language.GetItem("msg5"), count));
                    if (statusList.Count > 0)
                    {
                        ed.WriteMessage("\n" + string.Format(ModPlusAPI.Language.GetItem("msg6"), statusList.Count));
                        // Failures are printed grouped by status in enum order, with one count per
                        // group. Any status other than a locked layer or a vertical plane uses the
                        // generic message.
                        foreach (var grouping in
                            statusList.GroupBy(r => r).OrderBy(g => g.Key))
                        {
                            // ReSharper disable once StringLiteralTypo
                            var msgName = grouping.Key switch
                            {
                                EntityStatus.OnLockedLayer => "msg10",
                                EntityStatus.InVerticalPlane => "msg11",
                                _ => "msg9"
                            };
                            ed.WriteMessage(
                                "\n" + string.Format(
                                    ModPlusAPI.Language.GetItem(msgName),
                                    grouping.Count()));
                        }
                    }
                }
            });
        }

        /// <summary>
        /// The type test comes first, so a locked layer is reported only for entities of an allowed
        /// type.
        /// </summary>
        private static EntityStatus IsAllowed(Entity entity, Transaction tr)
        {
            // Meshes are rejected explicitly because, like old-style 2D and 3D polylines, they use
            // the POLYLINE DXF name, which is in the allowed list.
            if (!AllowedDxfNames.Contains(entity.ObjectId.ObjectClass.DxfName) ||
                entity is PolyFaceMesh or PolygonMesh)
            {
                return EntityStatus.UnsupportedType;
            }

            var layer = (LayerTableRecord)tr.GetObject(entity.LayerId, OpenMode.ForRead);
            // ReSharper disable once ConvertIfStatementToReturnStatement
            return layer.IsLocked ? EntityStatus.OnLockedLayer : EntityStatus.Ok;
        }

        /// <summary>
        /// Loops so the settings window can be opened any number of times. Returns true for a typed
        /// value or for Enter, which keeps the stored elevation. Returns false on cancel or any
        /// other status.
        /// </summary>
        private static bool AskSettings(Editor ed, Settings settings)
        {
            while (true)
            {
                // The default is the stored Elevation, so pressing Enter reuses the last value.
                var promptDistance = new PromptDoubleOptions("\n" + ModPlusAPI.Language.GetItem("msg1"))
                {
                    DefaultValue = settings.Elevation,
                    UseDefaultValue = true,
                    AllowNone = true
                };
                promptDistance.Keywords.Add(SettingsGlobalName, ModPlusAPI.Language.GetItem("h4ln"), ModPlusAPI.Language.GetItem("h4"));

                var result = ed.GetDouble(promptDistance);

                switch (result.Status)
                {
                    case PromptStatus.Keyword:
                        // After the modal window closes, the loop prompts again, and any elevation
                        // changed in the window becomes the new default.
                        Application.ShowModalWindow(new SettingsWindow(settings));
                        break;
                    case PromptStatus.OK:
                        // This assignment writes through Settings into the user config.
                        settings.Elevation = result.Value;
                        return true;
                    case PromptStatus.None:
                        return true;
                    default:
                        return false;
                }
            }
        }
        
        /// <summary>
        /// Uses the same DXF filter and skips objects on locked layers. Any result other than OK
        /// gives an empty list, which Start treats as nothing to do.
        /// </summary>
        private static List<ObjectId> SelectObjects(Editor ed)
        {
            var selOptions = new PromptSelectionOptions
            {
                RejectObjectsOnLockedLayers = true,
                MessageForAdding = "\n" + ModPlusAPI.Language.GetItem("msg2") + ": "
            };

            var selRes = ed.GetSelection(selOptions, CreateFilter());

            return selRes.Status == PromptStatus.OK
                ? selRes.Value.GetObjectIds().ToList()
                : new List<ObjectId>();
        }

        /// <summary>
        /// Collects the filtered objects crossed by a two-point fence. It orders them by plan
        /// distance from the first point, so the step heights follow the direction in which the
        /// fence was picked.
        /// </summary>
        private static List<ObjectId> SelectByLineIntersection(Editor ed, Transaction tr)
        {
            var firstPointResult = ed.GetPoint("\n" + ModPlusAPI.Language.GetItem("msg3") + ": ");
            if (firstPointResult.Status != PromptStatus.OK)
                return new List<ObjectId>();

            var secondPointOptions = new PromptPointOptions("\n" + ModPlusAPI.Language.GetItem("msg4") + ": ")
            {
                BasePoint = firstPointResult.Value,
                UseBasePoint = true,
                UseDashedLine = true
            };
            var secondPointResult = ed.GetPoint(secondPointOptions);
            if (secondPointResult.Status != PromptStatus.OK)
                return new List<ObjectId>();

            var fenceSelectionResult = ed.SelectFence(
                new Point3dCollection(new[]
                {
                    firstPointResult.Value,
                    secondPointResult.Value
                }),
                CreateFilter());
            if (fenceSelectionResult.Status != PromptStatus.OK)
            {
                ed.WriteMessage("\n" + ModPlusAPI.Language.GetItem("msg7"));
                return new List<ObjectId>();
            }

            // The picked points are in UCS. The temporary line used for sorting is converted to
            // WCS to match the entity geometry, and it is never added to the drawing.
            var ucsToWcs = ed.CurrentUserCoordinateSystem;
            var selectionLine = new Line(
                firstPointResult.Value.TransformBy(ucsToWcs),
                secondPointResult.Value.TransformBy(ucsToWcs));
            // OrderBy computes the distance key once for each id.
            return fenceSelectionResult.Value.GetObjectIds()
                .OrderBy(id => GetDistanceOnLine(selectionLine, (Entity)tr.GetObject(id, OpenMode.ForRead)))
                .ToList();
        }

        /// <summary>
        /// A comma-joined list under the DXF start code acts as an OR of entity names, for example
        /// "LINE,LWPOLYLINE,...".
        /// </summary>
        private static SelectionFilter CreateFilter()
        {
            var criteria = string.Join(",", AllowedDxfNames);
            return new SelectionFilter(new[] { new TypedValue((int)DxfCode.Start, criteria) });
        }
        
        /// <summary>
        /// Returns the XY distance from the line's start point to the nearest point where the line
        /// and the entity cross. When there is no crossing, or the intersection call throws, it
        /// uses the midpoint of the entity's bounds. An entity without bounds falls back to a
        /// default Extents3d.
        /// </summary>
        private static double GetDistanceOnLine(Line selectionLine, Entity entity)
        {
            var points = new Point3dCollection();
            try
            {
                // Projecting both onto the WCS XY plane lets entities at any height cross the line
                // as seen in plan.
                selectionLine.IntersectWith(
                    entity,
                    Intersect.OnBothOperands,
                    new Plane(Point3d.Origin, Vector3d.ZAxis),
                    points, 
                    IntPtr.Zero,
                    IntPtr.Zero);
            }
            catch (Exception)
            {
            }

            if (points.Count == 0)
            {
                var ext = entity.Bounds ?? new Extents3d();
                points.Add(ext.MinPoint + (ext.MaxPoint - ext.MinPoint) / 2.0);
            }

            // Z is dropped, so the sort order depends only on plan position.
            var jigLinePoint = new Point2d(selectionLine.StartPoint.X, selectionLine.StartPoint.Y);
            var min = points
                .Cast<Point3d>()
                .Min(p => jigLinePoint.GetDistanceTo(new Point2d(p.X, p.Y)));
            return min;
        }
    }
}
