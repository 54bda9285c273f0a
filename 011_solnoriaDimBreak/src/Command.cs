/*
 * Splits dimensions in the drawing. After the user selects dimensions, a jig repeatedly asks for a
 * point, and the dimension under it is erased and replaced by the jig's two halves. The halves
 * join the working list, so they can be split again in later passes. All changes happen in one
 * transaction under a document lock and are committed when the loop ends. A point monitor keeps
 * the latest cursor point for the start of each jig.
 */
namespace solnoriaDimBreak
{
    using System.Collections.Generic;
    using System.Linq;
    using HostMgd.ApplicationServices;
    using HostMgd.EditorInput;
    using ModPlusAPI;
    using ModPlusAPI.Windows;
    using Teigha.DatabaseServices;
    using Teigha.Geometry;
    using Teigha.Runtime;

    /// <summary>
    /// Разрыв размеров: размер под указанной точкой заменяется двумя размерами, разделенными в этой точке
    /// </summary>
    public class Command
    {
        [CommandMethod("ModPlus", "solnoriaDimBreak", CommandFlags.UsePickSet)]
        public void Start()
        {
            Statistic.SendCommandStarting(new ModPlusConnector());
            try
            {
                var doc = Application.DocumentManager.MdiActiveDocument;
                var ed = doc.Editor;
                // Only DIMENSION entities can be selected, and the UsePickSet flag lets a
                // selection made before the command be taken.
                var selection = ed.GetSelection(
                    new PromptSelectionOptions { MessageForAdding = "\n" + Language.GetItem("h1") },
                    new SelectionFilter(new[] { new TypedValue((int)DxfCode.Start, "DIMENSION") }));
                if (selection.Status != PromptStatus.OK)
                    return;

                using (doc.LockDocument())
                {
                    using (var tr = doc.TransactionManager.StartTransaction())
                    {
                        // The current space is opened for write because the new halves are
                        // appended to it.
                        var space = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);
                        var dims = selection.Value.GetObjectIds()
                            .Select(id => (Dimension)tr.GetObject(id, OpenMode.ForWrite))
                            .ToList();

                        // The picked point is remembered so the next pick at the same place makes no change
                        var point = Point3d.Origin;
                        // The point is updated on every cursor move, not only on picks, and is
                        // read when the next jig starts.
                        void OnPointMonitor(object sender, PointMonitorEventArgs e) => point = e.Context.ComputedPoint;
                        ed.PointMonitor += OnPointMonitor;
                        try
                        {
                            while (dims.Count > 0)
                            {
                                var jig = new DimensionBreakJig();
                                if (jig.StartJig(dims, point).Status != PromptStatus.OK)
                                    break;

                                // The jig hides the dimension under the cursor and fits its two halves, its clones, to the point
                                var current = jig.CurrentDimension;
                                // When the current dimension is still visible or the jig reports
                                // ZeroState, nothing is split. The dimension is shown again and
                                // the loop asks for the next point.
                                if (current.Visible || jig.ZeroState)
                                {
                                    current.Visible = true;
                                    continue;
                                }

                                // The index is taken before removal so the halves can be inserted
                                // at the same position, and the list keeps its order.
                                var index = dims.IndexOf(current);
                                dims.RemoveAt(index);
                                current.Erase();
                                // The halves are new objects. They must be appended to the space
                                // and registered with the transaction, or they are not saved.
                                foreach (var half in new[] { jig.LeftDimension, jig.RightDimension })
                                {
                                    half.Visible = true;
                                    space.AppendEntity(half);
                                    tr.AddNewlyCreatedDBObject(half, true);
                                }

                                dims.InsertRange(index, new List<Dimension> { jig.LeftDimension, jig.RightDimension });
                            }
                        }
                        finally
                        {
                            // Running in finally detaches the handler even when the jig throws.
                            // Every dimension left in the list, halves included, is made visible
                            // again, so none stays hidden.
                            ed.PointMonitor -= OnPointMonitor;
                            dims.ForEach(d => d.Visible = true);
                        }

                        // Reached when the jig is cancelled or the list is empty. An exception
                        // skips the commit, and disposing the transaction then discards every
                        // split.
                        tr.Commit();
                    }
                }
            }
            catch (System.Exception exception)
            {
                ExceptionBox.Show(exception);
            }
        }
    }
}
