namespace solnoriaMultiOffset.Services;

using System;
using System.Collections.Generic;
using Data;
using HostMgd.ApplicationServices;
using ModPlusAPI;
using Teigha.DatabaseServices;
using Exception = Teigha.Runtime.Exception;

/// <summary>
/// Сервис для работы со смещением объектов
/// </summary>
public class OffsetService
{
    /// <summary>
    /// Добавляет в текущее пространство чертежа смещенные копии объектов для каждого расстояния смещения
    /// </summary>
    /// <param name="doc">Документ nanoCAD</param>
    /// <param name="sourceIds">Исходные id объектов</param>
    /// <param name="distances">Смещения</param>
    public void AddOffsetsToDrawing(
        Document doc,
        List<ObjectId> sourceIds,
        OffsetDistances distances)
    {
        // All offsets for all sources commit together, so one Commit adds the whole batch.
        using (var tr = doc.Database.TransactionManager.StartTransaction())
        {
            var btr = (BlockTableRecord)tr.GetObject(
                doc.Database.CurrentSpaceId,
                OpenMode.ForWrite);

            ProcessOffsetEntitiesForObjects(
                tr,
                sourceIds,
                distances,
                (ent, _) =>
                {
                    // Offsets go into the current space, not necessarily model space.
                    btr.AppendEntity(ent);
                    tr.AddNewlyCreatedDBObject(ent, add: true);
                });

            tr.Commit();
        }
    }

    /// <summary>
    /// Обработка всех объектов переданной коллекции ObjectId
    /// </summary>
    /// <param name="transaction">Текущая транзакция</param>
    /// <param name="sourceIds">Объекты для обработки</param>
    /// <param name="distances">Расстояния для смещения</param>
    /// <param name="processEntity">Действие с созданным смещенным объектом</param>
    public static void ProcessOffsetEntitiesForObjects(
        Transaction transaction,
        IReadOnlyList<ObjectId> sourceIds,
        OffsetDistances distances,
        Action<Entity, Curve> processEntity)
    {
        // The catch wraps the whole loop, so one failing source stops offsets for the remaining
        // sources.
        try
        {
            foreach (var id in sourceIds)
            {
                // Checked by class before opening, so non-curve pick-first objects are skipped
                // without a cast.
                if (!id.ObjectClass.IsDerivedFrom(
                        Teigha.Runtime.RXObject.GetClass(typeof(Curve))))
                {
                    continue;
                }

                var c = transaction.GetObject(id, OpenMode.ForRead) as Curve;

                ProcessOffsetEntities(
                    c!,
                    distances,
                    processEntity);
            }
        }
        catch (Exception ex)
        {
            // AmbiguousInput gets a localised message; other errors show the full exception box.
            if (ex.ErrorStatus == Teigha.Runtime.ErrorStatus.AmbiguousInput)
            {
                var l = Language.GetItem("e1");
                ModPlusAPI.Windows.MessageBox.Show(l);
            }
            else
            {
                ModPlusAPI.Windows.ExceptionBox.Show(ex);
            }
        }
        catch (System.Exception exception)
        {
            ModPlusAPI.Windows.ExceptionBox.Show(exception);
        }
    }

    /// <summary>
    /// Обработка смещения одного объекта
    /// </summary>
    /// <param name="source">Исходный объект</param>
    /// <param name="distances">Объект <see cref="OffsetDistances"/>, содержащий расстояния для смещения</param>
    /// <param name="processEntity">Действие с созданным смещенным объектом</param>
    private static void ProcessOffsetEntities(
        Curve source,
        OffsetDistances distances,
        Action<Entity, Curve> processEntity)
    {
        foreach (var offsetValue in distances.Distances)
        {
            // One call per distance; a curve may yield several pieces, and null results are
            // skipped.
            var offsetCollection = source.GetOffsetCurves(offsetValue);
            if (offsetCollection == null)
                continue;

            ProcessOffsets(
                source,
                offsetCollection,
                processEntity);
        }
    }

    /// <summary>
    /// Обработка объектов после смещения
    /// </summary>
    /// <param name="source">Исходный объект</param>
    /// <param name="offsetCollection">Коллекция полученных смещений</param>
    /// <param name="processEntity">Действие с созданным смещенным объектом</param>
    private static void ProcessOffsets(
        Curve source,
        DBObjectCollection offsetCollection,
        Action<Entity, Curve> processEntity)
    {
        foreach (DBObject o in offsetCollection)
        {
            // Non-entity results are never added to a database, so they are disposed here.
            if (o is not Entity e)
            {
                o?.Dispose();
                continue;
            }

            try
            {
                // Layer and colour are copied so each copy matches its source.
                e.LayerId = source.LayerId;
                e.Color = source.Color;
                processEntity(e, source);
            }
            catch
            {
                // A copy whose callback failed is disposed instead of left unowned.
                e?.Dispose();
            }
        }
    }
}
