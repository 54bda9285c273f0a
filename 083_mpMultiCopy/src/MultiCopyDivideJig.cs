/*
 * Previews copies of the selected objects placed at evenly divided points along a line the user
 * drags from a picked base point. StartJig stores the division count and object ids, converts the
 * base point from UCS to WCS and hands control to Editor.Drag. Drag then alternates Sampler, which
 * moves the line's end to the cursor, and WorldDraw, which draws the line and a translated clone
 * of every object at each division point. After Drag returns, PointCollection gives the division
 * points of the last frame drawn.
 */
using System;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using JetBrains.Annotations;
using ModPlus.Helpers;
using ModPlusAPI;
using JigError = Autodesk.AutoCAD.EditorInput.PromptStatus;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace mpMultiCopy
{
    public class MultiCopyDivideJig : DrawJig
    {
        /// <summary>
        /// Cleared and refilled on every WorldDraw, so after Drag it holds only the points of the
        /// final preview frame.
        /// </summary>
        private readonly Point3dCollection _pts = new Point3dCollection();
        private Point3d _prevPoint;
        private Point3d _currPoint;
        private Line _line;
        private ObjectId[] _idArray;
        private double _amount;
        private string _langItem = "mpMultiCopy";

        [UsedImplicitly]
        public Point3dCollection PointCollection()
        {
            return _pts;
        }

        public PromptResult StartJig(Point3d fPt, double n, ObjectId[] array)
        {
            _amount = n;
            _idArray = array;
            _prevPoint = new Point3d(0.0, 0.0, 0.0);
            _line = new Line
            {
                StartPoint = AutocadHelpers.UcsToWcs(fPt)
            };
            return Application.DocumentManager.MdiActiveDocument.Editor.Drag(this);
        }

        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            var pr = prompts.AcquirePoint(new JigPromptPointOptions("\n" + Language.GetItem(_langItem, "msg6"))
            {
                BasePoint = _line.StartPoint,
                UseBasePoint = true,
                UserInputControls =
                    UserInputControls.NoZeroResponseAccepted | UserInputControls.NoNegativeResponseAccepted |
                    UserInputControls.InitialBlankTerminatesInput
            });

            _currPoint = pr.Value;

            // The cursor point is stored before this check, but a cancelled or failed prompt
            // leaves the line unchanged and ends the jig.
            if (pr.Status != JigError.OK)
                return SamplerStatus.Cancel;

            if (CursorHasMoved())
            {
                _line.EndPoint = _currPoint;
                _prevPoint = _currPoint;
                return SamplerStatus.OK;
            }

            return SamplerStatus.NoChange;
        }

        protected override bool WorldDraw(WorldDraw draw)
        {
            draw.Geometry.Draw(_line);


            _pts.Clear();

            double dist = _line.Length / _amount;

            try
            {
                // The loop includes i equal to the count, giving count plus one positions with
                // both ends. For example, a 10-unit line with a count of 4 gives dist 2.5 and
                // copies at 0, 2.5, 5, 7.5 and 10.
                for (var i = 0; i <= _amount; i++)
                {
                    foreach (var item in _idArray)
                    {
                        var entity = (Entity) item.GetObject(OpenMode.ForWrite).Clone();

                        var p1 = _line.StartPoint;
                        var p2 = _line.GetPointAtDist(dist * i);

                        // With several selected objects, each i yields the same point, so the
                        // point is recorded only once.
                        if (!_pts.Contains(_line.GetPointAtDist(dist * i)))
                            _pts.Add(_line.GetPointAtDist(dist * i));


                        // Moving each clone by the vector from the line start to the division
                        // point keeps its offset from the base point.
                        var translation = p2 - p1;

                        var tm = Matrix3d.Displacement(translation);
                        entity.TransformBy(tm);

                        draw.Geometry.Draw(entity);
                        entity.Dispose();
                    }
                }
            }
            catch
            {
                
            }

            return true;
        }

        private bool CursorHasMoved()
        {
            // Any move above 1e-16 counts. Otherwise the sampler returns NoChange and no redraw is
            // requested.
            return _currPoint.DistanceTo(_prevPoint) > 0.0000000000000001;
        }
    }
}
