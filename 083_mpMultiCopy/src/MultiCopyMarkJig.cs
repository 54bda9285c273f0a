/*
 * Previews copies of the selected objects repeated at a fixed spacing along a line the user drags
 * from a picked base point. StartJig stores the spacing and object ids, converts the base point
 * from UCS to WCS and starts Editor.Drag. During the drag, Sampler moves the line's end to the
 * cursor, and WorldDraw draws the line plus a translated clone of every object at each whole step
 * of the spacing. PointCollection then returns the positions used in the last frame drawn.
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
    public class MultiCopyMarkJig : DrawJig
    {
        private readonly Point3dCollection _pts = new Point3dCollection();
        private Point3d _prevPoint;
        private Point3d _currentPoint;
        private Line _line;
        private ObjectId[] _idArray;
        /// <summary>
        /// Distance between consecutive copies along the line, measured from its start point.
        /// </summary>
        private double _len;
        private string _langItem = "mpMultiCopy";

        [UsedImplicitly]
        public Point3dCollection PointCollection()
        {
            return _pts;
        }

        public PromptResult StartJig(Point3d fPt, double l, ObjectId[] array)
        {
            _len = l;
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

            _currentPoint = pr.Value;

            if (pr.Status != JigError.OK)
                return SamplerStatus.Cancel;

            if (CursorHasMoved())
            {
                _line.EndPoint = _currentPoint;
                _prevPoint = _currentPoint;
                return SamplerStatus.OK;
            }

            return SamplerStatus.NoChange;
        }

        protected override bool WorldDraw(WorldDraw draw)
        {
            draw.Geometry.Draw(_line);


            _pts.Clear();

            // k is the number of whole spacings that fit in the line. For a 10-unit line with
            // spacing 3, k is 3 and l becomes 9, the distance of the last copy. When k is 0 or 1,
            // l stays equal to the spacing.
            var k = (int)(Math.Truncate(_line.Length / _len));
            var l = _len;
            try
            {
                if (_len * k > _len)
                {
                    l = _len * k;
                }

                // Positions run from the start in steps of the spacing, k + 1 of them. Any
                // remainder past the last step gets no copy, so a 10-unit line gives 0, 3, 6 and
                // 9.
                for (var i = 0; i <= k; i++)
                {
                    // With k at 1 or more, l is whole steps that fit in the length, so this
                    // passes. A line shorter than one spacing has k of 0 and l equal to the
                    // spacing, so nothing is drawn, not even at the start.
                    if (_line.Length >= l)
                    {
                        foreach (var item in _idArray)
                        {
                            if (!_pts.Contains(_line.GetPointAtDist(_len * i)))
                                _pts.Add(_line.GetPointAtDist(_len * i));

                            // Each clone is disposed when its using block ends, right after it is
                            // drawn.
                            using (Entity entity = (Entity) item.GetObject(OpenMode.ForRead).Clone())
                            {
                                var p1 = _line.StartPoint;
                                var p2 = _line.GetPointAtDist(_len * i);

                                var translation = p2 - p1;
                                var tm = Matrix3d.Displacement(translation);
                                entity.TransformBy(tm);

                                draw.Geometry.Draw(entity);
                            }
                        }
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
            // Cursor moves of 0.001 or less count as no change, so small jitter does not trigger a
            // redraw.
            return _currentPoint.DistanceTo(_prevPoint) > 0.001;
        }
    }
}
