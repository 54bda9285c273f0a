/*
 * Runs an interactive drag that previews splitting a dimension in two at the cursor, for rotated,
 * aligned, two-line angular and three-point angular dimensions. StartJig hooks the editor's point
 * monitor so _currPoint follows the cursor, then hands control to Editor.Drag, which repeatedly
 * calls Sampler to decide whether anything moved and WorldDraw to repaint. WorldDraw finds the
 * first listed dimension whose region holds the cursor, hides it, draws the rest, and reshapes two
 * clones of it so that each ends at the cursor. If either reshaped half fails its validity check,
 * the untouched dimension is drawn instead and ZeroState is set. After Drag returns, the public
 * halves, CurrentDimension and ZeroState hold the state of the last frame.
 */
using System;
using System.Collections.Generic;
using HostMgd.ApplicationServices;
using HostMgd.EditorInput;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Application = HostMgd.ApplicationServices.Application;
using Line = Teigha.DatabaseServices.Line;

namespace solnoriaDimBreak
{
    public class DimensionBreakJig : DrawJig
    {
        /// <summary>
        /// Last point the sampler accepted, seeded by the caller; compared with _currPoint to
        /// detect movement.
        /// </summary>
        private Point3d _prevPoint;
        /// <summary>
        /// Latest cursor position, written only by ed_PointMonitor and read by Sampler and
        /// WorldDraw.
        /// </summary>
        private Point3d _currPoint;

        private List<Dimension> _dims;
        /// <summary>
        /// True when the list is empty; Sampler then cancels and WorldDraw draws nothing.
        /// </summary>
        private bool _emptyDims;
        /// <summary>
        /// The two halves are clones of CurrentDimension, reshaped every frame; CurrentDimension is
        /// the original hidden while its halves are shown.
        /// </summary>
        public Dimension LeftDimension;
        public Dimension RightDimension;
        public Dimension CurrentDimension;
        /// <summary>
        /// True when the last preview fell back to the original because a half was degenerate.
        /// </summary>
        public bool ZeroState = false;

        public PromptResult StartJig(List<Dimension> dims, Point3d prevPoint)
        {
            var docInst = Application.DocumentManager.MdiActiveDocument;
            var ed = docInst.Editor;
            // Subscribed before Drag so the cursor position is tracked for the whole drag.
            ed.PointMonitor += ed_PointMonitor;

            _dims = dims;
            _emptyDims = dims.Count == 0;
            _prevPoint = prevPoint;
            // With an empty list the halves and CurrentDimension stay unset, which is harmless
            // only because Sampler cancels on the first sample.
            if (!_emptyDims)
            {
                CurrentDimension = dims[0];
                // The halves are clones of the dimension under the cursor (made again when another
                // one is hovered), so they keep its type and its dimension line.
                LeftDimension = dims[0].Clone() as Dimension;
                RightDimension = dims[0].Clone() as Dimension;
            }
            
            // Control stays in Drag, which alternates Sampler and WorldDraw until the prompt ends;
            // its result is returned unchanged.
            var res = Application.DocumentManager.MdiActiveDocument.Editor.Drag(this);
            
            // Unsubscribing here stops this jig's handler from updating _currPoint during later
            // editor input.
            ed.PointMonitor -= ed_PointMonitor;

            return res;
        }

        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            // Cancelling the first sample ends the drag at once when there is nothing to split.
            if (_emptyDims)
                return SamplerStatus.Cancel;

            var options = new JigPromptPointOptions("\n" + ModPlusAPI.Language.GetItem("h3") + ": ")
            {
                UserInputControls =
                    UserInputControls.AcceptOtherInputString
                    | UserInputControls.Accept3dCoordinates
                    | UserInputControls.NoNegativeResponseAccepted
                    | UserInputControls.NoZeroResponseAccepted
            };
            // Only the status of the acquired point is used; the position comes from _currPoint.
            var pKeyRes = prompts.AcquirePoint(options);

            // Any status other than OK, such as the user pressing Escape, ends the drag.
            if (pKeyRes.Status != PromptStatus.OK)
                return SamplerStatus.Cancel;
            // NoChange tells the jig not to redraw when the cursor has not moved.
            if (!CursorHasMoved())
                return SamplerStatus.NoChange;

            // Remembering this point makes the next sample compare against it.
            _prevPoint = _currPoint;
            
            return SamplerStatus.OK;
        }

        private bool CursorHasMoved()
        {
            // Moves of 1e-6 drawing units or less count as no movement.
            return _currPoint.DistanceTo(_prevPoint) > 0.000001;
        }

        protected override bool WorldDraw(Teigha.GraphicsInterface.WorldDraw draw)
        {
            if (_emptyDims)
                return false;

            // The first dimension in list order whose region holds the cursor wins; overlapping
            // dimensions later in the list are drawn unchanged.
            foreach (var dim in _dims)
            {
                if (IsPointInsideDim(_currPoint, dim))
                {
                    // On switching to another dimension, the previous one is made visible again
                    // and fresh halves are cloned, so reshaping starts from the new original.
                    if (CurrentDimension != dim)
                    {
                        CurrentDimension.Visible = true;
                        CurrentDimension = dim;
                        LeftDimension = dim.Clone() as Dimension;
                        RightDimension = dim.Clone() as Dimension;
                    }
                    
                    // Hidden while its halves stand in for it; it is made visible again on a
                    // switch or when the cursor leaves every region.
                    CurrentDimension.Visible = false;

                    // DrawAllButOneDim also sets Visible on every other dimension, undoing any
                    // earlier hide.
                    DrawAllButOneDim(draw, _dims, CurrentDimension);

                    // Only these four types can reach here, because IsPointInsideDim returns false
                    // for any other type.
                    if (dim is LineAngularDimension2 lineAngularDim)
                        return DrawDim(draw, lineAngularDim, GetCenter(lineAngularDim));
                    if (dim is Point3AngularDimension point3AngularDim)
                        return DrawDim(draw, point3AngularDim, GetCenter(point3AngularDim));
                    if (dim is RotatedDimension rotatedDim)
                        return DrawDim(draw, rotatedDim);
                    if (dim is AlignedDimension alignedDim)
                        return DrawDim(draw, alignedDim);
                }
            }

            // With no dimension under the cursor, the last target is restored and everything is
            // drawn as is; CurrentDimension is non-null here because the list is non-empty.
            CurrentDimension.Visible = true;
            DrawAllButOneDim(draw, _dims, null);
            return true;
        }

        private void DrawAllButOneDim(Teigha.GraphicsInterface.WorldDraw draw, List<Dimension> dims, Dimension hiddenDim)
        {
            foreach (var dim in dims)
            {
                if (dim == hiddenDim)
                    continue;
                
                dim.Visible = true;
                draw.Geometry.Draw(dim);
            }
        }

        private bool DrawDim(Teigha.GraphicsInterface.WorldDraw draw, Point3AngularDimension origDim, Point3d interCenter)
        {
            var origPoints = new Point3dCollection();
            origDim.GetStretchPoints(origPoints);
            
            RightDimension.Visible = true;
            LeftDimension.Visible = true;

            var leftPoints = new Point3dCollection();
            var rightPoints = new Point3dCollection();
            LeftDimension.GetStretchPoints(leftPoints);
            RightDimension.GetStretchPoints(rightPoints);

            // WorldDraw only calls this after the same test succeeded, so the branch normally
            // taken is this one.
            if (IsPointInsideDim(_currPoint, origDim))
            {
                var cursorVector = interCenter.GetVectorTo(_currPoint).GetNormal();
                // Radius to stretch point 3, so the new crossing and middle points stay on the
                // original arc radius.
                var radius = interCenter.DistanceTo(origPoints[3]);
                var dimRadius = interCenter.DistanceTo(_currPoint);

                // Stretch point 1 starts as the left end and 0 as the right; they are swapped when
                // ArcPoint lies outside the counterclockwise sweep from XLine1Point to
                // XLine2Point.
                var leftPoint = origPoints[1];
                var rightPoint = origPoints[0];

                var isRightCounterclockwise = IsArcPointClosestCounterclockwise(origDim.CenterPoint,
                    origDim.XLine1Point, origDim.XLine2Point, origDim.ArcPoint);

                if (!isRightCounterclockwise)
                {
                    var temp = rightPoint;
                    rightPoint = leftPoint;
                    leftPoint = temp;
                }

                var leftVector = interCenter.GetVectorTo(leftPoint).GetNormal();
                var rightVector = interCenter.GetVectorTo(rightPoint).GetNormal();

                // Crossing vectors lie 30% and middle vectors 50% of the way along
                // counterclockwise turns. For example, with the cursor at 90°, left at 150° and
                // right at 30°: left crossing 108°, left middle 120°, right crossing 48°, right
                // middle 60°.
                var leftCrossingPartVector = GetMiddlePartVector(cursorVector, leftVector, 0.3);
                var rightCrossingPartVector = GetMiddlePartVector(rightVector, cursorVector, 0.3);

                var leftMiddlePartVector = GetMiddlePartVector(cursorVector, leftVector, 0.5);
                var rightMiddlePartVector = GetMiddlePartVector(rightVector, cursorVector, 0.5);

                // Unit direction times the cursor distance rebuilds the offset from the center, so
                // p1 is the cursor position itself.
                var p1 = interCenter + cursorVector * dimRadius;

                var c1 = interCenter + leftCrossingPartVector * radius;
                var c2 = interCenter + rightCrossingPartVector * radius;

                var m1 = interCenter + leftMiddlePartVector * radius;
                var m2 = interCenter + rightMiddlePartVector * radius;

                // SetDimPoints moves the clone's stretch points 0 to 4 to these targets in order;
                // index 2 gets origPoints[2], which GetCenter treats as the center, so both halves
                // keep the original center.
                SetDimPoints(new List<Point3d>
                {
                    leftPoint, p1, origPoints[2], c1, m1
                }, LeftDimension);
                SetDimPoints(new List<Point3d>
                {
                    rightPoint, p1, origPoints[2], c2, m2
                }, RightDimension);

                // Both halves must pass; one degenerate half makes the whole preview fall back to
                // the original.
                if (!IsDimRight(LeftDimension) || !IsDimRight(RightDimension))
                {
                    ZeroState = true;
                    origDim.Visible = true;
                    draw.Geometry.Draw(origDim);
                }
                else
                {
                    ZeroState = false;
                    draw.Geometry.Draw(LeftDimension);
                    draw.Geometry.Draw(RightDimension);
                }
            }
            else
            {
                origDim.Visible = true;
                draw.Geometry.Draw(origDim);
            }

            return true;
        }
        
        private bool DrawDim(Teigha.GraphicsInterface.WorldDraw draw, LineAngularDimension2 origDim, Point3d interCenter)
        {
            var origPoints = new Point3dCollection();
            origDim.GetStretchPoints(origPoints);
            
            RightDimension.Visible = true;
            LeftDimension.Visible = true;
            
            var leftPoints = new Point3dCollection();
            var rightPoints = new Point3dCollection();
            LeftDimension.GetStretchPoints(leftPoints);
            RightDimension.GetStretchPoints(rightPoints);

            // Scale for the extra point p2 on the cursor ray. For a cursor 10 units from the
            // center, p2 sits at 10.1 units, or at 9.9 when the arc radius is 10 or more.
            var innerPointSetOffset = 1.01;

            if (IsPointInsideDim(_currPoint, origDim))
            {
                // Lines through stretch points 0–1 and 2–3, which GetCenter also crosses to find
                // the center.
                var line1 = new Line(origPoints[0], origPoints[1]);
                var line2 = new Line(origPoints[2], origPoints[3]);
                var cursorVector = interCenter.GetVectorTo(_currPoint).GetNormal();
                // Arc radius measured to stretch point 5.
                var radius = interCenter.DistanceTo(origPoints[5]);
                var dimRadius = interCenter.DistanceTo(_currPoint);
                if (radius >= dimRadius)
                    innerPointSetOffset = 0.99;
                // When interCenter is where both lines cross, each extended line passes through
                // the circle's center and meets it twice, giving four points around the center.
                var circle = new Circle(interCenter, Vector3d.ZAxis, radius);
                var intersections1 = new Point3dCollection();
                var intersections2 = new Point3dCollection();
                circle.IntersectWith(line1, Intersect.ExtendBoth, intersections1,
                    IntPtr.Zero, IntPtr.Zero);
                circle.IntersectWith(line2, Intersect.ExtendBoth, intersections2,
                    IntPtr.Zero, IntPtr.Zero);

                var points = new List<Point3d>
                {
                    intersections1[0], intersections1[1],
                    intersections2[0], intersections2[1]
                };

                // Example: cursor at 90°, line1 points at 45° and 225°, line2 points at 135° and
                // 315°. The counterclockwise turns are 315°, 135°, 45° and 225°, so index 2
                // (line2) is left and index 0 (line1) is right.
                var (leftLinePointIndex, rightLinePointIndex) =
                    GetClosestLeftAndRightPoints(points, interCenter, cursorVector);

                var leftPoint = points[leftLinePointIndex];
                var rightPoint = points[rightLinePointIndex];

                var leftVector = interCenter.GetVectorTo(leftPoint).GetNormal();
                var rightVector = interCenter.GetVectorTo(rightPoint).GetNormal();
                var leftCrossingPartVector = GetMiddlePartVector(cursorVector, leftVector, 0.3);
                var rightCrossingPartVector = GetMiddlePartVector(rightVector, cursorVector, 0.3);

                var leftMiddlePartVector = GetMiddlePartVector(cursorVector, leftVector, 0.5);
                var rightMiddlePartVector = GetMiddlePartVector(rightVector, cursorVector, 0.5);

                // The halves take the original lines' endpoints; the circle points only decided
                // which line lies on which side of the cursor.
                leftPoint = line1.StartPoint;
                var leftSecondPoint = line1.EndPoint;
                rightPoint = line2.StartPoint;
                var rightSecondPoint = line2.EndPoint;

                // Indices 0 and 1 belong to line1, so when the right point came from line1 the
                // line pairs change sides; in the example above, line1 goes to the right half.
                if (rightLinePointIndex <= 1)
                {
                    var temp = rightPoint;
                    rightPoint = leftPoint;
                    leftPoint = temp;
                    
                    var temp2 = rightSecondPoint;
                    rightSecondPoint = leftSecondPoint;
                    leftSecondPoint = temp2;
                }

                var p1 = interCenter + cursorVector * dimRadius;
                var p2 = interCenter + cursorVector * (dimRadius * innerPointSetOffset);

                // Stretch point 4 of each half gets the half-way direction and point 5 the 30%
                // direction, both at the arc radius.
                var c1 = interCenter + leftMiddlePartVector * radius;
                var c2 = interCenter + rightMiddlePartVector * radius;

                var m1 = interCenter + leftCrossingPartVector * radius;
                var m2 = interCenter + rightCrossingPartVector * radius;

                SetDimPoints(new List<Point3d>
                {
                    leftPoint, leftSecondPoint, p1, p2, c1, m1
                }, LeftDimension);
                SetDimPoints(new List<Point3d>
                {
                    rightPoint, rightSecondPoint, p1, p2, c2, m2
                }, RightDimension);

                if (!IsDimRight(LeftDimension) || !IsDimRight(RightDimension))
                {
                    ZeroState = true;
                    origDim.Visible = true;
                    draw.Geometry.Draw(origDim);
                }
                else
                {
                    ZeroState = false;
                    draw.Geometry.Draw(LeftDimension);
                    draw.Geometry.Draw(RightDimension);
                }
            }
            else
            {
                origDim.Visible = true;
                draw.Geometry.Draw(origDim);
            }

            return true;
        }
        
        private bool DrawDim(Teigha.GraphicsInterface.WorldDraw draw, RotatedDimension origDim)
        {
            var origPoints = new Point3dCollection();
            origDim.GetStretchPoints(origPoints);
            
            RightDimension.Visible = true;
            LeftDimension.Visible = true;

            if (IsPointInsideDim(_currPoint, origDim))
            {
                // Example: XLine1Point (0,0), XLine2Point (10,0) and cursor (4,3) give the left
                // half stretch points (0,0),(4,3) and the right half (4,3),(10,0).
                SetDimPoints(new List<Point3d> {origDim.XLine1Point, _currPoint}, LeftDimension);
                SetDimPoints(new List<Point3d> {_currPoint, origDim.XLine2Point}, RightDimension);
                
                if (!IsDimRight(LeftDimension) || !IsDimRight(RightDimension))
                {
                    ZeroState = true;
                    origDim.Visible = true;
                    draw.Geometry.Draw(origDim);
                }
                else
                {
                    ZeroState = false;
                    draw.Geometry.Draw(LeftDimension);
                    draw.Geometry.Draw(RightDimension);
                }
            }
            else
            {
                origDim.Visible = true;
                draw.Geometry.Draw(origDim);
            }

            return true;
        }
        
        private bool DrawDim(Teigha.GraphicsInterface.WorldDraw draw, AlignedDimension origDim)
        {
            var origPoints = new Point3dCollection();
            origDim.GetStretchPoints(origPoints);
            
            RightDimension.Visible = true;
            LeftDimension.Visible = true;

            if (IsPointInsideDim(_currPoint, origDim))
            {
                // Same split as the rotated case: stretch points 0 and 1 of each half go to an
                // XLine point and the cursor.
                SetDimPoints(new List<Point3d> {origDim.XLine1Point, _currPoint}, LeftDimension);
                SetDimPoints(new List<Point3d> {_currPoint, origDim.XLine2Point}, RightDimension);
                
                if (!IsDimRight(LeftDimension) || !IsDimRight(RightDimension))
                {
                    ZeroState = true;
                    origDim.Visible = true;
                    draw.Geometry.Draw(origDim);
                }
                else
                {
                    ZeroState = false;
                    draw.Geometry.Draw(LeftDimension);
                    draw.Geometry.Draw(RightDimension);
                }
            }
            else
            {
                origDim.Visible = true;
                draw.Geometry.Draw(origDim);
            }

            return true;
        }

        private void SetDimPoints(List<Point3d> newPoints, Dimension dim)
        {
            var oldPoints = new Point3dCollection();
            dim.GetStretchPoints(oldPoints);

            // Targets beyond the dimension's stretch point count are ignored, and stretch points
            // beyond the target count are left where they are.
            for (var i = 0; i < newPoints.Count && i < oldPoints.Count; i++)
            {
                // Each offset is taken from positions read once before the loop, and only point i
                // is moved. Because clones persist across frames, this repositions them from
                // wherever the previous frame left them.
                var vector = oldPoints[i].GetVectorTo(newPoints[i]);
                dim.MoveStretchPointsAt(new IntegerCollection {i}, vector);
            }
        }

        private (int, int) GetClosestLeftAndRightPoints(List<Point3d> points, Point3d center, Vector3d dirVector)
        {
            // Sentinels lie outside [0, 2π), so the first point sets both extremes; the initial
            // indices only survive an empty list.
            var maxAngle = -20.0;
            var minAngle = 20.0;
            
            var maxAngleIndex = 0;
            var minAngleIndex = 1;
            
            for (var i = 0; i < points.Count; i++)
            {
                var vector = points[i] - center;

                var angle = FormatAngle(Math.Atan2(vector.Y, vector.X));
                var dimAngle = FormatAngle(Math.Atan2(dirVector.Y, dirVector.X));
                // Counterclockwise turn from the cursor direction to the point, in [0, 2π).
                var angleBetween = FormatAngle(angle - dimAngle);

                if (maxAngle < angleBetween)
                {
                    maxAngleIndex = i;
                    maxAngle = angleBetween;
                }

                if (minAngle > angleBetween)
                {
                    minAngleIndex = i;
                    minAngle = angleBetween;
                }
            }

            // The first index is the nearest point turning counterclockwise from the cursor
            // (left), the second the nearest turning clockwise (right).
            return (minAngleIndex, maxAngleIndex);
        }

        private Vector3d GetMiddlePartVector(Vector3d v1, Vector3d v2, double part = 0.5)
        {
            // A part outside (0, 1), such as 1.2 or 0, falls back to 0.5.
            if (part >= 1 || part <= 0)
                part = 0.5;

            v1 = v1.GetNormal();
            v2 = v2.GetNormal();

            var v1Angle = Math.Atan2(v1.Y, v1.X);
            var angleBetween = FormatAngle(Math.Atan2(v2.Y, v2.X) - v1Angle);

            // angleBetween is the counterclockwise turn from v1 to v2 in [0, 2π), so the result
            // lies on that turn. For example, with v1 at 0 rad, v2 at π/2 and part 0.3, the
            // result is at 0.3·π/2 ≈ 0.47 rad; with v2 at 3π/2 it is at 0.3·3π/2 ≈ 1.41 rad.
            var midAngle = v1Angle + angleBetween * part;

            return new Vector3d(Math.Cos(midAngle), Math.Sin(midAngle), 0);
        }

        /// <summary>
        /// Any other dimension type never counts as holding the cursor, so WorldDraw never splits
        /// it.
        /// </summary>
        private bool IsPointInsideDim(Point3d point, Dimension dim)
        {
            return dim switch
            {
                LineAngularDimension2 dimension => IsPointInsideDim(dimension, point),
                Point3AngularDimension dimension => IsPointInsideDim(dimension, point),
                RotatedDimension dimension => IsPointInsideDim(dimension, point),
                AlignedDimension dimension => IsPointInsideDim(dimension, point),
                _ => false
            };
        }

        private bool IsPointInsideDim(LineAngularDimension2 dim, Point3d point)
        {
            var arcPointLeft = IsLeft(dim.XLine1Start, dim.XLine1End, dim.ArcPoint);
            var secondPointLeft = IsLeft(dim.XLine2Start, dim.XLine2End, dim.ArcPoint);
            var pointLeft = IsLeft(dim.XLine1Start, dim.XLine1End, point);
            var secondPointLeft2 = IsLeft(dim.XLine2Start, dim.XLine2End, point);

            // The two extension lines cut the plane into four wedges; the point is inside when it
            // is on the same side of both as ArcPoint. A point exactly on a line counts as the
            // right side because IsLeft is strict.
            return arcPointLeft == pointLeft && secondPointLeft == secondPointLeft2;
        }

        private bool IsPointInsideDim(Point3AngularDimension dim, Point3d point)
        {
            var isArcPointCounterclockwise = IsArcPointClosestCounterclockwise(dim.CenterPoint, dim.XLine1Point, dim.XLine2Point, dim.ArcPoint);
            var isPointCounterClockwise = IsArcPointClosestCounterclockwise(dim.CenterPoint, dim.XLine1Point, dim.XLine2Point, point);

            // Inside means on the same sweep as ArcPoint; distance from the center is ignored, so
            // the whole angular sector counts.
            return isArcPointCounterclockwise == isPointCounterClockwise;
        }
        
        private bool IsPointInsideDim(RotatedDimension dim, Point3d point)
        {
            var origPoints = new Point3dCollection();
            dim.GetStretchPoints(origPoints);

            // Lines through stretch points 0→2 and 1→3.
            var line1 = new Line(origPoints[0], origPoints[2]);
            var line2 = new Line(origPoints[1], origPoints[3]);

            // The reference is the midpoint of stretch points 0 and 3, which lies between the two
            // lines.
            var middlePoint = line1.StartPoint + line1.StartPoint.GetVectorTo(line2.EndPoint) / 2;
            var l1 = IsLeft(line1.StartPoint, line1.EndPoint, middlePoint);
            var l2 = IsLeft(line2.StartPoint, line2.EndPoint, middlePoint);
            
            var p1 = IsLeft(line1.StartPoint, line1.EndPoint, point);
            var p2 = IsLeft(line2.StartPoint, line2.EndPoint, point);

            // Inside when the point is on the same side of both lines as that midpoint.
            return l1 == p1 && l2 == p2;
        }

        private bool IsPointInsideDim(AlignedDimension dim, Point3d point)
        {
            var origPoints = new Point3dCollection();
            dim.GetStretchPoints(origPoints);

            // Same test as the rotated version, on the same stretch point indices.
            var line1 = new Line(origPoints[0], origPoints[2]);
            var line2 = new Line(origPoints[1], origPoints[3]);

            var middlePoint = line1.StartPoint + line1.StartPoint.GetVectorTo(line2.EndPoint) / 2;
            var l1 = IsLeft(line1.StartPoint, line1.EndPoint, middlePoint);
            var l2 = IsLeft(line2.StartPoint, line2.EndPoint, middlePoint);

            var p1 = IsLeft(line1.StartPoint, line1.EndPoint, point);
            var p2 = IsLeft(line2.StartPoint, line2.EndPoint, point);

            return l1 == p1 && l2 == p2;
        }

        private Point3d GetCenter(LineAngularDimension2 dim)
        {
            var line1 = new Line(dim.XLine1Start, dim.XLine1End);
            var line2 = new Line(dim.XLine2Start, dim.XLine2End);

            var intersections = new Point3dCollection();
            line1.IntersectWith(line2, Intersect.ExtendBoth, intersections, IntPtr.Zero, IntPtr.Zero);
            // When the extended lines do not cross at exactly one point, such as parallel lines,
            // XLine1Start is used as the center.
            if (intersections.Count == 0 || intersections.Count > 1)
            {
                return dim.XLine1Start;
            }

            return intersections[0];
        }

        private Point3d GetCenter(Point3AngularDimension dim)
        {
            var origPoints = new Point3dCollection();
            dim.GetStretchPoints(origPoints);

            // Stretch point 2 serves as the center; DrawDim measures its radii from the same
            // point.
            return origPoints[2];
        }

        private bool IsDimRight(Dimension dim)
        {
            // RotatedDimension is matched before AlignedDimension; the aligned case rejects a half
            // whose XLine points coincide, e.g. with the cursor exactly on one of them.
            switch (dim)
            {
                case LineAngularDimension2 d:
                    return IsDimRight(d);
                case Point3AngularDimension d:
                    return IsDimRight(d);
                case RotatedDimension d:
                    return IsDimRight(d);
                case AlignedDimension d:
                    return !d.XLine1Point.Equals(d.XLine2Point);
            }

            // Any other type is treated as invalid, so its preview falls back to the original.
            return false;
        }

        private bool IsDimRight(LineAngularDimension2 dim)
        {
            // A zero-length extension line has no direction and cannot define the angle.
            if (dim.XLine1Start.Equals(dim.XLine1End) || dim.XLine2Start.Equals(dim.XLine2End))
                return false;
            
            var line1 = new Line(dim.XLine1Start, dim.XLine1End);
            var line2 = new Line(dim.XLine2Start, dim.XLine2End);

            var intersections = new Point3dCollection();
            line1.IntersectWith(line2, Intersect.ExtendBoth, intersections, IntPtr.Zero,
                IntPtr.Zero);

            // The extended lines must cross at exactly one point; parallel lines fail.
            if (intersections.Count == 0 || intersections.Count > 1)
            {
                return false;
            }

            return true;
        }
        
        private bool IsDimRight(Point3AngularDimension dim)
        {
            // Any two of the three defining points coinciding leaves no angle to measure.
            if (dim.XLine1Point.Equals(dim.XLine2Point) || dim.XLine1Point.Equals(dim.CenterPoint) ||
                dim.XLine2Point.Equals(dim.CenterPoint))
                return false;

            return true;
        }
        
        private bool IsDimRight(RotatedDimension dim)
        {
            // A rotated half whose two extension points coincide measures nothing.
            if (dim.XLine1Point.Equals(dim.XLine2Point))
                return false;

            return true;
        }
        
        private double FormatAngle(double ang)
        {
            // Example: -π/2 becomes 3π/2. Only one 2π is added, so inputs must be above -2π, which
            // holds for differences of two Atan2 results.
            if (ang < 0) ang = 2 * Math.PI + ang;
            
            return ang;
        }

        private bool IsArcPointClosestCounterclockwise(Point3d center, Point3d startPoint, Point3d endPoint, Point3d arcPoint)
        {
            var startVector = center.GetVectorTo(startPoint);
            var endVector = center.GetVectorTo(endPoint);
            var arcVector = center.GetVectorTo(arcPoint);

            //normalize to X axis
            var curAngle = FormatAngle(Math.Atan2(startVector.Y, startVector.X));
            var endAngle = FormatAngle(Math.Atan2(endVector.Y, endVector.X));
            var arcAngle = FormatAngle(Math.Atan2(arcVector.Y, arcVector.X));
            
            // Angles are now measured counterclockwise from the start direction.
            endAngle = FormatAngle(endAngle - curAngle);
            arcAngle = FormatAngle(arcAngle - curAngle);

            // Example: start at 0°, end at 90°: an arc point at 45° gives true, one at 180° gives
            // false.
            return arcAngle < endAngle;
        }

        private bool IsLeft(Point3d a, Point3d b, Point3d c)
        {
            // Sign of the 2D cross product (b−a)×(c−a). For example, a=(0,0), b=(1,0), c=(0,1)
            // gives 1, so c is left; collinear points give 0, which counts as not left.
            return (((b.X - a.X)*(c.Y - a.Y)) - ((b.Y - a.Y)*(c.X - a.X))) > 0;
        }
        
        private void ed_PointMonitor(object sender, PointMonitorEventArgs e)
        {
            // Every cursor move overwrites _currPoint, and Sampler and WorldDraw read this value
            // rather than the point returned by the jig prompt.
            _currPoint = e.Context.ComputedPoint;
        }
    }
}
