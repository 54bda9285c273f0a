/*
 * Runs the mirror command. It takes a selection, including objects preselected before the command,
 * and opens the settings dialog. If the dialog is accepted, it mirrors each selected entity about
 * a vertical or horizontal line. The line passes through a point chosen on the entity's bounding
 * box. Settings supplies the base point, the orientation and the copy flag, and the window only
 * edits that same Settings instance. All entity work happens inside one transaction that is
 * committed after the loop.
 */
using System;
using HostMgd.ApplicationServices;
using HostMgd.EditorInput;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.Runtime;
using ModPlusAPI;

namespace solnoriaMultiMirror
{
    public class Command
    {
        /// <summary>
        /// UsePickSet lets GetSelection return objects the user selected before starting the
        /// command.
        /// </summary>
        [CommandMethod("ModPlus", "solnoriaMultiMirror", CommandFlags.UsePickSet)]
        public void Start()
        {
            Statistic.SendCommandStarting(new ModPlusConnector());
            var doc = Application.DocumentManager.MdiActiveDocument;
            var ed = doc.Editor;
            SafeExecute.Execute(() =>
            {
                var opt = new PromptSelectionOptions
                {
                    RejectObjectsOnLockedLayers =  true,
                    MessageForAdding = "\n" + Language.GetItem("solnoriaMultiScale", "h3")
                };
                var selection = ed.GetSelection(opt);
                // A cancelled or empty selection ends the command before the dialog is shown.
                if (selection.Status != PromptStatus.OK) return;

                var ss = selection.Value;
                var ids = ss.GetObjectIds();

                if (ids == null) return;
                var settings = new Settings();
                var w = new SettingsWindow { DataContext = settings };
                // ShowModalWindow returns a nullable bool, and a null result counts as cancel
                // through GetValueOrDefault, so only an explicit accept continues.
                if (!Application.ShowModalWindow(w).GetValueOrDefault()) return;

                // Работаем
                using (var t = doc.TransactionManager.StartTransaction())
                {
                    foreach (ObjectId id in ids)
                    {
                        // The entity is opened for write because it may be erased below.
                        var entity = (Entity)t.GetObject(id, OpenMode.ForWrite);

                        // The base point is derived from the axis-aligned extents. For extents
                        // (0,0)-(10,4), Center gives (5,2), RightMiddle gives (10,2) and TopMiddle
                        // gives (5,4).
                        var ext = entity.GeometricExtents;
                        var min = ext.MinPoint;
                        var max = ext.MaxPoint;

                        Point3d planeP;
                        switch (settings.BasePoint)
                        {
                            case BasePoint.Center:
                                planeP = new Point3d((min.X + max.X) / 2, (min.Y + max.Y) / 2, (min.Z + max.Z) / 2);
                                break;
                            case BasePoint.BottomLeft:
                                planeP = min;
                                break;
                            case BasePoint.TopLeft:
                                planeP = new Point3d(min.X, max.Y, 0);
                                break;
                            case BasePoint.TopRight:
                                planeP = max;
                                break;
                            case BasePoint.BottomRight:
                                planeP = new Point3d(max.X, min.Y, 0);
                                break;
                            case BasePoint.BottomMiddle:
                                planeP = new Point3d((min.X + max.X) / 2, min.Y, 0);
                                break;
                            case BasePoint.TopMiddle:
                                planeP = new Point3d((min.X + max.X) / 2, max.Y, 0);
                                break;
                            case BasePoint.LeftMiddle:
                                planeP = new Point3d(min.X, (min.Y + max.Y) / 2, 0);
                                break;
                            case BasePoint.RightMiddle:
                                planeP = new Point3d(max.X, (min.Y + max.Y) / 2, 0);
                                break;
                            // For a block reference, its insertion point is used instead of the
                            // extents. Every other entity type falls back to the extents center.
                            case BasePoint.CenterOrBlockInsertion:
                                if (entity is BlockReference br)
                                {
                                    planeP = br.Position;
                                }
                                else
                                {
                                    planeP = new Point3d((min.X + max.X) / 2, (min.Y + max.Y) / 2, (min.Z + max.Z) / 2);
                                }

                                break;
                            default:
                                // Reached only if the stored setting holds a value outside the
                                // enum's named members.
                                throw new ArgumentOutOfRangeException();
                        }

                        // Vertical mirrors about a line parallel to the Y axis through planeP, and
                        // Horizontal about a line parallel to the X axis. The Orientation setting
                        // and the preview flags in Settings use the same meaning.
                        var planeV = settings.Orientation == MirrorOrientation.Vertical ? Vector3d.YAxis : Vector3d.XAxis;

                        dynamic o = entity.AcadObject;
                        // The mirror line is defined by two points, planeP and a point 10 units
                        // along the axis. For planeP (5,2,0) in Vertical mode, the second point is
                        // (5,12,0). Any nonzero offset would define the same line.
                        o.Mirror(planeP.ToArray(), (planeP + (10 * planeV)).ToArray());
                        if (!settings.Copy)
                        {
                            // With Copy off, the source entity is erased, so only the mirrored
                            // result remains.
                            entity.Erase(true);
                        }
                    }   

                    // The erasures made through this transaction persist only once it is
                    // committed.
                    t.Commit();
                }
            } );
        }
    }
}
