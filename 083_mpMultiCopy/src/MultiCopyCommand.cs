using System;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using ModPlusAPI;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace mpMultiCopy
{
    /// <summary>
    /// Copies the selected objects along a line from a base point to a picked end point: at the ends of equal
    /// parts of the line (Divide) or every given distance (Mark).
    /// </summary>
    public static class MultiCopyCommand
    {
        private const string LangItem = "mpMultiCopy";
        private const string DivideKeyword = "Divide";
        private const string MarkKeyword = "Mark";

        /// <summary>
        /// ModPlus Множественное копирование
        /// </summary>
        [CommandMethod("ModPlus", "mpMultiCopy", CommandFlags.UsePickSet)]
        public static void Start()
        {
            SafeExecute.Execute(() =>
            {
                Statistic.SendCommandStarting(ModPlusConnector.Instance);

                var doc = Application.DocumentManager.MdiActiveDocument;
                var ed = doc.Editor;

                // Objects selected before the command are taken as they are.
                var ids = ed.SelectImplied().Value?.GetObjectIds() ?? Array.Empty<ObjectId>();
                if (ids.Length == 0)
                {
                    var selection = ed.GetSelection(new PromptSelectionOptions
                    {
                        MessageForAdding = "\n" + Language.GetItem(LangItem, "msg1")
                    });
                    if (selection.Status != PromptStatus.OK)
                        return;
                    ids = selection.Value.GetObjectIds();
                }

                // The base point is in UCS; the jigs convert it to WCS for the line start.
                var basePoint = ed.GetPoint("\n" + Language.GetItem(LangItem, "msg2"));
                if (basePoint.Status != PromptStatus.OK)
                    return;

                var modeOptions = new PromptKeywordOptions("\n" + Language.GetItem(LangItem, "msg3"));
                modeOptions.Keywords.Add(DivideKeyword, DivideKeyword, Language.GetItem(LangItem, "msg4"));
                modeOptions.Keywords.Add(MarkKeyword, MarkKeyword, Language.GetItem(LangItem, "msg5"));
                var mode = ed.GetKeywords(modeOptions);
                if (mode.Status != PromptStatus.OK)
                    return;

                double value;
                if (mode.StringResult == DivideKeyword)
                {
                    // Number of equal parts: n parts give n + 1 points, the start point included.
                    var count = ed.GetInteger(new PromptIntegerOptions("\n" + Language.GetItem(LangItem, "msg7"))
                    {
                        AllowZero = false,
                        AllowNegative = false,
                        LowerLimit = 1
                    });
                    if (count.Status != PromptStatus.OK)
                        return;
                    value = count.Value;
                }
                else
                {
                    // Spacing between the copies.
                    var distance = ed.GetDistance(new PromptDistanceOptions("\n" + Language.GetItem(LangItem, "msg8"))
                    {
                        AllowZero = false,
                        AllowNegative = false,
                        BasePoint = basePoint.Value,
                        UseBasePoint = true
                    });
                    if (distance.Status != PromptStatus.OK)
                        return;
                    value = distance.Value;
                }

                // The jigs open the objects to draw their preview, so they run inside the transaction; without a
                // commit nothing is added.
                using (var tr = doc.TransactionManager.StartTransaction())
                {
                    PromptResult result;
                    Point3dCollection points;
                    if (mode.StringResult == DivideKeyword)
                    {
                        var jig = new MultiCopyDivideJig();
                        result = jig.StartJig(basePoint.Value, value, ids);
                        points = jig.PointCollection();
                    }
                    else
                    {
                        var jig = new MultiCopyMarkJig();
                        result = jig.StartJig(basePoint.Value, value, ids);
                        points = jig.PointCollection();
                    }

                    if (result.Status != PromptStatus.OK || points.Count < 2)
                        return;

                    var space = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);

                    // The first point is the line start, where the objects already stand: each other point gets a
                    // copy of every object, moved by its offset from the start.
                    for (var i = 1; i < points.Count; i++)
                    {
                        var displacement = Matrix3d.Displacement(points[i] - points[0]);
                        foreach (var id in ids)
                        {
                            var entity = (Entity)tr.GetObject(id, OpenMode.ForRead);
                            var copy = entity.GetTransformedCopy(displacement);
                            space.AppendEntity(copy);
                            tr.AddNewlyCreatedDBObject(copy, true);
                        }
                    }

                    tr.Commit();
                }
            });
        }
    }
}
