/*
 * Runs the solnoriaMultiScale command, which scales every selected entity by one factor about its
 * own base point. Start gets a selection and then shows SettingsWindow bound to a new Settings.
 * When Copy is on, SetCopy first clones the entities into the current space, and the clones are
 * what get scaled. Each entity's base point comes from its geometric extents and the chosen
 * BasePoint. Then Matrix3d.Scaling is applied, and the outer transaction is committed once after
 * the loop.
 */
namespace solnoriaMultiScale;

using System;
using System.Collections.Generic;
using System.Windows;
using HostMgd.ApplicationServices;
using HostMgd.EditorInput;
using ModPlusAPI;
using ModPlusAPI.Windows;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.Runtime;
using Application = HostMgd.ApplicationServices.Application;

/// <summary>
/// Команда
/// </summary>
public class Command
{
    /// <summary>
    /// Запуск команды
    /// </summary>
    [CommandMethod("ModPlus", "solnoriaMultiScale", CommandFlags.UsePickSet)]
    // ReSharper disable once UnusedMember.Global
    public void Start()
    {
        // Запись статистики
        Statistic.SendCommandStarting(new ModPlusConnector());

        // ReSharper disable once NotAccessedVariable
        Document doc = Application.DocumentManager.MdiActiveDocument;
        Database db = doc.Database;
        Editor ed = doc.Editor;

        // ReSharper disable once AssignmentIsFullyDiscarded
        _ = SafeExecute.Execute(() =>
        {
            // This transaction covers selection, dialog and scaling. Each early return below
            // disposes it without Commit, so it writes nothing unless the loop finishes.
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                // Выбор объектов
                PromptSelectionOptions pso = new PromptSelectionOptions
                {
                    RejectObjectsOnLockedLayers = true,
                    MessageForAdding = "\n" + Language.GetItem("h3")
                };
                // Because of CommandFlags.UsePickSet, objects already selected before the command
                // starts can be used as the selection.
                PromptSelectionResult psr = ed.GetSelection(pso);
                if (psr.Status != PromptStatus.OK)
                    return;

                SelectionSet ss = psr.Value;
                var idArray = ss.GetObjectIds();
                // Stops if the selection set yields no id array.
                if (idArray == null)
                    return;

                // Запрос параметров
                var settings = new Settings();
                SettingsWindow settingsWindow = new SettingsWindow { DataContext = settings };
                // ShowModalWindow returns a nullable bool, and only an explicit true from Accept
                // continues. Cancel gives false and closing the window gives null, and both abort.
                if (Application.ShowModalWindow(settingsWindow) != true)
                    return;

                // Масштабирование выбранных объектов
                var ids = settings.Copy ? SetCopy(idArray) : idArray;
                // With Copy on, these are the ids of the clones, so the originals keep their size.
                foreach (ObjectId id in ids)
                {
                    // Every selected id is cast to Entity and opened for write before its extents
                    // are read.
                    Entity ent = (Entity)trans.GetObject(id, OpenMode.ForWrite);

                    // Получить крайние точки для определения базовой точки
                    var extents = ent.GeometricExtents;
                    Point3d minPoint = extents.MinPoint;
                    Point3d maxPoint = extents.MaxPoint;

                    // Corner and side points take the lower Z of the extents, so an object lying
                    // off the XY plane stays at its elevation when scaled. Example: extents
                    // (0,0)-(10,4), TopMiddle gives (5,4,0).
                    var basePoint = settings.BasePoint switch
                    {
                        BasePoint.Center => new Point3d((minPoint.X + maxPoint.X) / 2, (minPoint.Y + maxPoint.Y) / 2, (minPoint.Z + maxPoint.Z) / 2),
                        BasePoint.BottomLeft => minPoint,
                        BasePoint.TopLeft => new Point3d(minPoint.X, maxPoint.Y, minPoint.Z),
                        BasePoint.TopRight => maxPoint,
                        BasePoint.BottomRight => new Point3d(maxPoint.X, minPoint.Y, minPoint.Z),
                        BasePoint.BottomMiddle => new Point3d((minPoint.X + maxPoint.X) / 2, minPoint.Y, minPoint.Z),
                        BasePoint.TopMiddle => new Point3d((minPoint.X + maxPoint.X) / 2, maxPoint.Y, minPoint.Z),
                        BasePoint.LeftMiddle => new Point3d(minPoint.X, (minPoint.Y + maxPoint.Y) / 2, minPoint.Z),
                        BasePoint.RightMiddle => new Point3d(maxPoint.X, (minPoint.Y + maxPoint.Y) / 2, minPoint.Z),
                        BasePoint.CenterOrBlockInsertion => ent is BlockReference br
                            ? br.Position
                            : new Point3d((minPoint.X + maxPoint.X) / 2, (minPoint.Y + maxPoint.Y) / 2, (minPoint.Z + maxPoint.Z) / 2),
                        _ => throw new ArgumentOutOfRangeException()
                    };
                    // A uniform scale that keeps basePoint fixed. Example: factor 2 about (0,0,0)
                    // moves the vertex (5,4,0) to (10,8,0).
                    Matrix3d scaleMatrix = Matrix3d.Scaling(settings.Scale, basePoint);
                    ent.TransformBy(scaleMatrix);
                }

                // Commit is reached only after every entity has been transformed.
                trans.Commit();
            }
        });
    }

    /// <summary>
    /// Clones each entity into the current space, in a transaction of its own, and returns the new
    /// ids in input order. If an exception occurs, it is shown in ExceptionBox and the ids gathered
    /// up to that point are returned.
    /// </summary>
    private static ObjectId[] SetCopy(IEnumerable<ObjectId> idArray)
    {
        var array = new List<ObjectId>();
        Document doc = Application.DocumentManager.MdiActiveDocument;
        Database db = doc.Database;
        try
        {
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // CurrentSpaceId is the active model or paper space, so the copies land where the
                // user is working.
                BlockTableRecord btr = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
                foreach (ObjectId id in idArray)
                {
                    // Clone makes an in-memory copy that is not in the database until it is
                    // appended.
                    var ent = ((Entity)tr.GetObject(id, OpenMode.ForWrite)).Clone() as Entity;
                    btr.AppendEntity(ent);
                    // The new object is registered with the transaction, so committing tr writes
                    // it.
                    tr.AddNewlyCreatedDBObject(ent!, true);

                    // The ObjectId exists only after AppendEntity, so it is read here and not
                    // before.
                    if (ent != null)
                        array.Add(ent.ObjectId);
                }

                tr.Commit();
            }
        }
        catch (System.Exception exception)
        {
            ExceptionBox.Show(exception);
        }

        return array.ToArray();
    }
}
