/*
 * Shows offset copies of the selected curves as temporary on-screen graphics that are never added
 * to the drawing. UpdatePreview clears the previous set, builds new offset entities through
 * OffsetService inside a transaction and registers each with the transient manager. It remembers
 * each entity with its collection so that ClearPreview can erase them later.
 */
namespace solnoriaMultiOffset.Managers;

using System.Collections.Generic;
using Data;
using HostMgd.ApplicationServices;
using Services;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.GraphicsInterface;
using Exception = Teigha.Runtime.Exception;

/// <summary>
/// Управление временными объектами
/// </summary>
public class TransientPreviewManager
{
    /// <summary>
    /// Each pair keeps the same IntegerCollection that was passed when the entity was added,
    /// because EraseTransient is called with it.
    /// </summary>
    private readonly List<(Entity entity, IntegerCollection intCol)> _currentTransients = new();

    
    /// <summary>
    /// Предпросмотр геометрии
    /// </summary>
    public void UpdatePreview(
        Document document,
        IReadOnlyList<ObjectId> sourceIds,
        OffsetDistances distances)
    {
        // Clearing first stops previews from piling up when the distance text changes many times.
        ClearPreview();

        var tm = TransientManager.CurrentTransientManager;

        using (var tr = document.Database.TransactionManager.StartTransaction())
        {
            OffsetService.ProcessOffsetEntitiesForObjects(
                tr,
                sourceIds,
                distances,
                (ent, _) =>
                {
                    var intCol = new IntegerCollection();
                    tm.AddTransient(
                        ent,
                        TransientDrawingMode.DirectTopmost,
                        128,
                        intCol);
                    _currentTransients.Add((ent, intCol));
                });

            document.Editor.Regen();
            tr.Commit();
        }
    }
    /// <summary>
    /// Очищает предпросмотр
    /// </summary>
    public void ClearPreview()
    {
        if (_currentTransients.Count == 0)
            return;

        var tm = TransientManager.CurrentTransientManager;

        foreach (var (entity, intCol) in _currentTransients)
        {
            try
            {
                tm.EraseTransient(entity, intCol);
            }
            catch
            {
                // If erasing fails, the entity is only disposed here, and the list is still
                // cleared below.
                entity?.Dispose();
            }
        }

        _currentTransients.Clear();
    }
}
