using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using ModPlusAPI.DrawingControl.Enums;
using ModPlusAPI.DrawingControl.Interfaces;
using ModPlusAPI.DrawingControl.Relations;

namespace ModPlusAPI.DrawingControl.Geometry
{
    /// <summary>
    /// Circle geometry info
    /// </summary>
    public class Circle : ShapeGeometry, IGeometryApproximation
    {
        private CircleInitializeState _initializeState;
        private Point _centerPnt;
        private double _radius = 1d;
        private Color _fillColor = Colors.Transparent;

        /// <summary>
        /// Initializes new instance of circle geometry info (designer only)
        /// </summary>
        internal Circle()
        {
            Name = "CircleGeometry";
            // The designer constructor starts in placement mode; the center defaults to the origin
            // and the radius to 1.
            _initializeState = CircleInitializeState.SetCenterPoint;
        }

        /// <summary>
        /// Initializes new instance of circle geometry info
        /// </summary>
        /// <param name="centerPnt">Global center point</param>
        /// <param name="radius">Circle radius</param>
        public Circle(Point centerPnt, double radius)
        {
            Name = "CircleGeometry";
            _centerPnt = centerPnt;
            Radius = radius;
            // A circle built with a center and radius skips click placement; a non-positive radius
            // leaves the default of 1.
            _initializeState = CircleInitializeState.Initialized;
        }

        #region Properties

        // [системное имя] описание

        /// <summary>
        /// [CenterPoint] Center point
        /// </summary>
        public static string PropCenterPoint => "Center point";

        /// <summary>
        /// [CenterPointX] Center point X
        /// </summary>
        public static string PropCenterPointX => "Center point X";

        /// <summary>
        /// [CenterPointY] Center point Y
        /// </summary>
        public static string PropCenterPointY => "Center point Y";

        /// <summary>
        /// [Radius] Radius
        /// </summary>
        public static string PropRadius => "Radius";

        /// <summary>
        /// [RadiusPoint] Radius point
        /// </summary>
        public static string PropRadiusPoint => "Radius point";

        /// <summary>
        /// [FillColor] Fill color
        /// </summary>
        public static string PropFillColor => "Fill color";

        /// <summary>
        /// Gets a value indicating whether this instance is initialized.
        /// </summary>
        public override bool IsInitialized => _initializeState == CircleInitializeState.Initialized;

        /// <summary>
        /// Gets and sets the center point in global coordinates.
        /// </summary>
        public Point CenterPoint
        {
            get => _centerPnt;
            set
            {
                // This setter skips the limits, relations and change notifications;
                // SetPropertyValue applies them.
                if (!value.Equals(_centerPnt))
                    _centerPnt = value;
            }
        }

        /// <summary>
        /// Gets and sets circle radius.
        /// </summary>
        public double Radius
        {
            get => _radius;
            // Property setters pass no drawing info, so the radius is only checked to be positive
            // and is not clamped.
            set => SetRadius(value, null);
        }

        /// <summary>
        /// Gets and sets circle diameter.
        /// </summary>
        public double Diameter
        {
            get => 2d * Radius;
            set => SetRadius(value / 2d, null);
        }

        /// <summary>
        /// Gets and sets circle circumference.
        /// </summary>
        public double Circumference
        {
            get => 2d * Math.PI * Radius;
            // Example: a circumference of 2π·5 ≈ 31.42 sets the radius to 5.
            set => SetRadius(value / (2d * Math.PI), null);
        }

        /// <summary>
        /// Gets and sets circle fill color.
        /// </summary>
        public Color FillColor
        {
            get => _fillColor;
            set => _fillColor = value;
        }

        /// <summary>
        /// Gets global left point on circle.
        /// </summary>
        public Point LeftPoint => new Point(_centerPnt.X - _radius, _centerPnt.Y);

        /// <summary>
        /// Gets global right point on circle.
        /// </summary>
        public Point RightPoint => new Point(_centerPnt.X + _radius, _centerPnt.Y);

        /// <summary>
        /// Gets global top point on circle.
        /// </summary>
        public Point TopPoint => new Point(_centerPnt.X, _centerPnt.Y + _radius);

        /// <summary>
        /// Gets global bot point on circle.
        /// </summary>
        public Point BotPoint => new Point(_centerPnt.X, _centerPnt.Y - _radius);

        #endregion

        #region Overrides

        /// <summary>
        /// Gets global bounding box for the geometry.
        /// </summary>
        public override void BoundBox(out Point botLeftPnt, out Point topRightPnt)
        {
            // Top points use center Y plus radius, so Y grows upward in global coordinates.
            botLeftPnt = new Point(LeftPoint.X, BotPoint.Y);
            topRightPnt = new Point(RightPoint.X, TopPoint.Y);
        }

        /// <summary>
        /// Sets the next geometry info point.
        /// </summary>
        /// <param name="globalPoint">Geometry point in global coordinates.</param>
        /// <param name="bInit">If true then initialize geometry else set default point.</param>
        /// <param name="drawingInfo">Information about drawing</param>
        /// <param name="geomUnderPnt">Geometry under point</param>
        public override bool SetPoint(Point globalPoint, bool bInit, IDrawingInfo drawingInfo = null, IGeometry geomUnderPnt = null)
        {
            if (IsInitialized)
                return false;
            // Only the committing click attaches to the geometry under the point; preview moves
            // pass no related geometry.
            IGeometry relatedGeom = null;
            if (bInit)
                relatedGeom = geomUnderPnt;
            // The point is first kept within the drawing limits before it is used as center or
            // radius point.
            globalPoint = GetPointInsideDrawing(globalPoint, drawingInfo);
            // Placement takes two clicks: the first sets the center, the second the radius. With
            // bInit false the state does not advance, so mouse moves can preview the current step.
            if (_initializeState == CircleInitializeState.SetCenterPoint)
            {
                var isChanged = SetPropertyValue(PropCenterPoint, globalPoint, true, drawingInfo, relatedGeom);
                if (bInit)
                    _initializeState = CircleInitializeState.SetRadius;
                return isChanged;
            }

            if (_initializeState == CircleInitializeState.SetRadius)
            {
                // The radius is the distance from the center to the click; a click on the center
                // gives zero and is ignored by SetRadius.
                double dbRadius = (globalPoint - _centerPnt).Length;
                var isChanged = SetPropertyValue(PropRadius, dbRadius, true, drawingInfo, relatedGeom);
                if (bInit)
                    _initializeState = CircleInitializeState.Initialized;
                return isChanged;
            }

            return false;
        }

        /// <summary>
        /// Draws the geometry to the context.
        /// </summary>
        /// <param name="cs">Coordinate system.</param>
        /// <param name="selectionParameters">A parameters for display object selection.</param>
        /// <param name="dc">For internal use.</param>
        public override void Draw(ICoordinateSystem cs, ISelectionDisplayParameters selectionParameters, DrawingContext dc)
        {
            if (cs == null) return;
            if (dc == null) return;

            // The center is mapped to local coordinates and the radius scaled, so the same scale
            // must apply on both axes.
            Point centerPnt = cs.GetLocalPoint(_centerPnt);
            double dbRadius = cs.GetScale() * _radius;

            Pen geomPen = GetBorderPen(selectionParameters);

            // The default fill is transparent, so an unfilled circle is still drawn with a brush.
            Brush brush = new SolidColorBrush(_fillColor);
            dc.DrawEllipse(brush, geomPen, centerPnt, dbRadius, dbRadius);

            // A transparent wider ring is drawn so the mouse counts as over the border within the
            // hover distance either side.
            if (selectionParameters != null && MathUtils.DGT(selectionParameters.MouseHoverDistance, 0))
            {
                Pen thicknessPen = new Pen(new SolidColorBrush(Colors.Transparent), BorderThickness + selectionParameters.MouseHoverDistance);
                dc.DrawEllipse(null, thicknessPen, centerPnt, dbRadius, dbRadius);
            }
        }

        /// <summary>
        /// Gets grip points for selected geometry info.
        /// </summary>
        /// <returns>Dictionary - Key: is a grip point info, Value: is grip point coordinates in global coordinates.</returns>
        public override Dictionary<IGeometryGripPoint, Point> GetGripPoints()
        {
            var dicGripPoints = new Dictionary<IGeometryGripPoint, Point>();  
            dicGripPoints.Add(new GeometryGripPoint(GeometryGuid, (int)GripIndexes.CenterPoint), _centerPnt);
            dicGripPoints.Add(new GeometryGripPoint(GeometryGuid, (int)GripIndexes.LeftPoint), LeftPoint);
            dicGripPoints.Add(new GeometryGripPoint(GeometryGuid, (int)GripIndexes.RightPoint), RightPoint);
            dicGripPoints.Add(new GeometryGripPoint(GeometryGuid, (int)GripIndexes.TopPoint), TopPoint);
            dicGripPoints.Add(new GeometryGripPoint(GeometryGuid, (int)GripIndexes.BottomPoint), BotPoint);
            return dicGripPoints;
        }

        /// <summary>
        /// Sets the geometry grip point value.
        /// </summary>
        /// <param name="gripPntInfo">Grip point info.</param>
        /// <param name="gripGlobalPoint">Movable grip point in global coordinates.</param>
        /// <param name="drawingInfo">Information about drawing.</param>
        /// <param name="geomUnderPnt">Geometry under point</param>
        /// <returns>True if value changed, else false.</returns>
        public override bool SetGripPoint(IGeometryGripPoint gripPntInfo, Point gripGlobalPoint, IDrawingInfo drawingInfo = null, IGeometry geomUnderPnt = null)
        {
            if (gripPntInfo == null)
                return false;
            if (gripPntInfo.GeometryGuid != GeometryGuid)
                return false;
            if (gripPntInfo.GripIndex == (int)GripIndexes.CenterPoint)
            {
                return SetPropertyValue(PropCenterPoint, gripGlobalPoint, true, drawingInfo, geomUnderPnt);
            }

            if (gripPntInfo.GripIndex == (int)GripIndexes.LeftPoint || gripPntInfo.GripIndex == (int)GripIndexes.RightPoint || gripPntInfo.GripIndex == (int)GripIndexes.TopPoint || gripPntInfo.GripIndex == (int)GripIndexes.BottomPoint)
            {
                return SetPropertyValue(PropRadiusPoint, gripGlobalPoint, true, drawingInfo, geomUnderPnt);
            }

            return false;
        }

        /// <summary>
        /// Gets current geometry info state for a rectangle area.
        /// </summary>
        /// <param name="rectangle">Rectangle in global coordinates.</param>
        /// <returns>
        /// The rapper geometry info value.
        /// </returns>
        public override PlacementInAreaState GetPlacementState(Rect rectangle)
        {
            // Only the center and the four extreme points are tested; a rectangle that cuts the
            // circle between them can still report Outside.
            var bCenter = rectangle.Contains(_centerPnt);
            var bLeft = rectangle.Contains(LeftPoint);
            var bRight = rectangle.Contains(RightPoint);
            var bTop = rectangle.Contains(TopPoint);
            var bBot = rectangle.Contains(BotPoint);
            if (bCenter && bLeft && bRight && bTop && bBot)
                return PlacementInAreaState.Inside;
            if (!bCenter && !bLeft && !bRight && !bTop && !bBot)
                return PlacementInAreaState.Outside;
            return PlacementInAreaState.PartialOutside;
        }

        /// <summary>
        /// Gets point that is placed at circumference by mouse position.
        /// </summary>
        /// <remarks>This point is used for calculation geometry geometry relation without calculating mouse circumference intersection.</remarks>
        public override Point GetNearestPoint(Point globalPnt)
        {
            // If the point is exactly the center, the zero vector normalizes to NaN and so does
            // the result.
            Vector vec = globalPnt - _centerPnt;
            vec.Normalize();
            return _centerPnt + (_radius * vec);
        }

        /// <summary>
        /// Executes the move geometry logic when object has moving while a geometry editor is opened.
        /// </summary>
        /// <param name="dragDropGlobalPoint">Drag drop point in global coordinates.</param>
        /// <param name="drawingInfo">Information about drawing.</param>
        public override void DoDragDrop(Point dragDropGlobalPoint, IDrawingInfo drawingInfo)
        {
            // Dragging moves the center and keeps it within the drawing limits.
            SetPropertyValue(PropCenterPoint, dragDropGlobalPoint, true, drawingInfo, null);
        }

        /// <summary>
        /// Clones geometry info.
        /// </summary>
        /// <param name="oldToNewGeometryMap">Map <old geometry info, new geometry info> for complex linear info copying.</param>
        /// <remarks>
        /// If oldToNewGeometryMap is not null then CloneGeometry() adds old and new geometry info into dictionary (for sharing).
        /// </remarks>
        protected override IGeometry CloneGeometry(ref Dictionary<IGeometry, IGeometry> oldToNewGeometryMap)
        {
            // The constructor marks the copy as initialized, so a clone of a half-placed circle is
            // fully placed.
            var newGeom = new Circle(CenterPoint, Radius);
            newGeom.CopyProperties(this);
            // Add throws if this circle is already in the map.
            oldToNewGeometryMap?.Add(this, newGeom);
            return newGeom;
        }

        /// <summary>
        /// Copies properties from another geometry.
        /// </summary>
        /// <param name="geometry">Geometry from which properties are copied.</param>
        protected override void CopyProperties(BaseGeometry geometry)
        {
            base.CopyProperties(geometry);
            if (!(geometry is Circle circle))
                return;
            FillColor = circle.FillColor;
        }

        /// <summary>
        /// Gets all property system names.
        /// </summary>
        /// <returns>List of property names.</returns>
        public override List<string> GetDisplayProperties()
        {
            var lPropNames = base.GetDisplayProperties();
            if (lPropNames == null)
                lPropNames = new List<string>();
            lPropNames.Add(PropCenterPointX);
            lPropNames.Add(PropCenterPointY);
            lPropNames.Add(PropRadius);
            lPropNames.Add(PropFillColor);
            return lPropNames;
        }

        /// <summary>
        /// Gets all geometry property system names.
        /// </summary>
        /// <returns>List of property names.</returns>
        public override List<string> GetDisplayGeometryProperties()
        {
            // Только свойства самого объекта, а не базового
            return new List<string>{PropCenterPointX, PropCenterPointY, PropRadius };
        }

        /// <summary>
        /// Gets property value.
        /// </summary>
        /// <param name="strPropertySystemName">Property system name.</param>
        /// <returns>Property value (for object editor).</returns>
        public override object GetPropertyValue(string strPropertySystemName)
        {
            if (PropCenterPoint == strPropertySystemName)
                return _centerPnt;
            if (PropCenterPointX == strPropertySystemName)
                return _centerPnt.X;
            if (PropCenterPointY == strPropertySystemName)
                return _centerPnt.Y;
            if (PropRadius == strPropertySystemName)
                return _radius;
            if (PropFillColor == strPropertySystemName)
                return _fillColor;
            return base.GetPropertyValue(strPropertySystemName);
        }

        /// <summary>
        /// Sets property value.
        /// </summary>
        /// <param name="strPropertySystemName">Property system name.</param>
        /// <param name="propertyValue">Property value (from object editor).</param>
        /// <param name="bNotifyPropertyChanged">Notify object editor that property has changed.</param>
        /// <param name="drawingInfo">Information about drawing.</param>
        /// <param name="relatedGeometry">Related geometry to building options.</param>
        /// <returns>True if value changed, else false.</returns>
        public override bool SetPropertyValue(string strPropertySystemName, object propertyValue, bool bNotifyPropertyChanged,
            IDrawingInfo drawingInfo, IGeometry relatedGeometry)
        {
            // A read-only circle rejects every change except the one to the read-only flag itself,
            // so it can still be unlocked.
            if (IsReadOnly && strPropertySystemName != BaseGeometry.PropReadonly)
                return false;
            if (PropCenterPoint == strPropertySystemName ||
                PropCenterPointX == strPropertySystemName ||
                PropCenterPointY == strPropertySystemName ||
                PropRadius == strPropertySystemName ||
                PropFillColor == strPropertySystemName ||
                PropRadiusPoint == strPropertySystemName)
            {
                // Dependencies are always updated for editor changes; only Move can skip them.
                var isChanged = SetProperty(strPropertySystemName, propertyValue, drawingInfo, relatedGeometry, true);
                if (isChanged && bNotifyPropertyChanged)
                {
                    // X and Y names both start with the center point name, so an edit to any
                    // center component notifies all three center properties.
                    if (strPropertySystemName.StartsWith(PropCenterPoint))
                    {
                        OnPropertyChanged(PropCenterPoint);
                        OnPropertyChanged(PropCenterPointX);
                        OnPropertyChanged(PropCenterPointY);
                    }
                    else
                    {
                        OnPropertyChanged(strPropertySystemName);
                    }
                }

                return isChanged;
            }
            return base.SetPropertyValue(strPropertySystemName, propertyValue, bNotifyPropertyChanged, drawingInfo, relatedGeometry);
        }

        /// <summary>
        /// Moves geometry on move offset.
        /// </summary>
        /// <param name="moveOffset">A movement offset.</param>
        /// <param name="drawingInfo">Information about drawing.</param>
        /// <param name="bRemoveDependencies">Remove related geometry dependencies.</param>
        /// <returns>True if geometry was moved, else false.</returns>
        public override bool Move(Vector moveOffset, IDrawingInfo drawingInfo, bool bRemoveDependencies)
        {
            Point newCenterPnt = CenterPoint + moveOffset;
            // Move passes the flag straight through, so moving together with attached shapes can
            // keep the existing relations.
            return SetProperty(PropCenterPoint, newCenterPnt, drawingInfo, null, bRemoveDependencies);
        }
        
        /// <summary>
        /// Gets relation for point on geometry.
        /// </summary>
        /// <param name="pointOnGeom">Point on geometry.</param>
        /// <returns>Relation for point on geometry.</returns>
        /// <remarks>If point is on geometry, then it should be the same as in method GetPointOnGeometry().</remarks>
        public override IGeometryRelation GetRelation(Point pointOnGeom)
        {
            return CircleGeomRelation.GetCircleGeometryRelation(this, pointOnGeom);
        }

        /// <summary>
        /// Gets point on geometry prom specified relation.
        /// </summary>
        /// <param name="geomRelation">Relation with point.</param>
        /// <param name="pointOnGeom">Point on geometry that correspond to relation.</param>
        /// <returns>True if method success, else false.</returns>
        /// <remarks>If point is on geometry, then it should be the same as in method GetRelation().</remarks>
        public override bool GetPointOnGeometry(IGeometryRelation geomRelation, out Point pointOnGeom)
        {
            pointOnGeom = new Point();
            if (!(geomRelation is CircleGeomRelation circleRelation))
                return false;
            return circleRelation.GetPointOnGeometry(this, out pointOnGeom);
        }

        /// <summary>
        /// Fires when dependency geometry is changed.
        /// </summary>
        /// <param name="geom">Geometry that has changed.</param>
        public override void OnDependencyFired(IGeometry geom)
        {
            if (geom == null)
                return;

            // The keys are copied into a list because SetPropertyValue may change Dependencies
            // while they are being iterated.
            var lDependencyIndexes = Dependencies.Keys.ToList();
            foreach (var dependencyIndex in lDependencyIndexes)
            {
                var lRelations = Dependencies[dependencyIndex];
                if (lRelations == null)
                    continue;
                foreach (var relation in lRelations)
                {
                    if (relation == null)
                        continue;
                    if (relation.GeometryGuid != geom.GeometryGuid)
                        continue;
                    // The changed geometry gives back the point that matches the stored relation;
                    // if it cannot, this dependency is skipped.
                    if (!geom.GetPointOnGeometry(relation, out var pointOnGeom))
                        continue;
                    var propName = string.Empty;
                    if (dependencyIndex == (int)GripIndexes.CenterPoint)
                        propName = PropCenterPoint;
                    else if (dependencyIndex == (int)GripIndexes.RadiusPoint)
                        propName = PropRadiusPoint;
                    if (string.IsNullOrEmpty(propName))
                        continue;
                    // Notifications are off and no drawing info is passed, so the following update
                    // is not clamped to the drawing limits.
                    SetPropertyValue(propName, pointOnGeom, false, null, geom);
                    // Only the first matching relation per dependency index is applied.
                    break;
                }
            }
        }

        #endregion

        /// <summary>
        /// Gets approximation points for circle geometry info.
        /// </summary>
        /// <param name="rDefTolerance">Default approximation tolerance.</param>
        /// <returns>List of approximation points. First and last points must be the same!</returns>
        public List<Point> GetApproximationPoints(double rDefTolerance = 0.001)
        {
            // Angles 0, π and 2π seed the outline so its first and last points are the same; the
            // approximation then adds points between them until the tolerance is met.
            var lApproximatePnts = new SortedDictionary<double, Point>
            {
                {0, GeometryUtils.GetEllipsePointByAngle(CenterPoint, Radius, Radius, 0)},
                {Math.PI, GeometryUtils.GetEllipsePointByAngle(CenterPoint, Radius, Radius, Math.PI)},
                {2 * Math.PI, GeometryUtils.GetEllipsePointByAngle(CenterPoint, Radius, Radius, 2 * Math.PI)}
            };
            if (GeometryUtils.ArcEllipseApproximate(ref lApproximatePnts, CenterPoint, Radius, Radius, rDefTolerance))
                return lApproximatePnts.Values.ToList();
            // An empty list is returned when the approximation fails.
            return new List<Point>();
        }

        /// <summary>
        /// Sets radius from circle center point.
        /// </summary>
        /// <param name="radius">New radius.</param>
        /// <param name="drawingInfo">Information about drawing.</param>
        private void SetRadius(double radius, IDrawingInfo drawingInfo)
        {
            // A radius that is not positive, or that equals the current one within tolerance, is
            // ignored, so a zero or negative value never reaches the field and an equal value
            // reports no change here.
            if (!MathUtils.DGT(radius, 0) || !MathUtils.DNE(radius, _radius))
                return;
            var newRadius = radius;
            if (drawingInfo != null)
            {
                if (drawingInfo.IsLimited)
                {
                    if (!double.IsNaN(drawingInfo.BotLeftDrawingPoint.X) && MathUtils.DLT(_centerPnt.X - newRadius, drawingInfo.BotLeftDrawingPoint.X))
                        newRadius = _centerPnt.X - drawingInfo.BotLeftDrawingPoint.X;
                    if (!double.IsNaN(drawingInfo.BotLeftDrawingPoint.Y) && MathUtils.DLT(_centerPnt.Y - newRadius, drawingInfo.BotLeftDrawingPoint.Y))
                        newRadius = _centerPnt.Y - drawingInfo.BotLeftDrawingPoint.Y;
                    if (!double.IsNaN(drawingInfo.TopRightDrawingPoint.X) && MathUtils.DGT(_centerPnt.X + newRadius, drawingInfo.TopRightDrawingPoint.X))
                        newRadius = drawingInfo.TopRightDrawingPoint.X - _centerPnt.X;
                    if (!double.IsNaN(drawingInfo.TopRightDrawingPoint.Y) && MathUtils.DGT(_centerPnt.Y + newRadius, drawingInfo.TopRightDrawingPoint.Y))
                        newRadius = drawingInfo.TopRightDrawingPoint.Y - _centerPnt.Y;
                }
            }

            // If the center already lies on or beyond a limit, the clamped radius becomes zero or
            // negative and the old radius is kept instead.
            if (MathUtils.DGT(newRadius, 0))
                _radius = newRadius;
        }

        /// <summary>
        /// Sets center point of circle.
        /// </summary>
        /// <param name="newCenterPnt">New center point.</param>
        /// <param name="drawingInfo">Information about drawing.</param>
        private void SetCenterPoint(Point newCenterPnt, IDrawingInfo drawingInfo)
        {
            // The center is pushed back so that center plus or minus the current radius stays
            // within every non-NaN limit; the radius itself is never shrunk here. If the circle is
            // wider than the limits, the later top/right checks win over the bottom/left ones.
            if (drawingInfo != null)
            {
                if (drawingInfo.IsLimited)
                {
                    if (!double.IsNaN(drawingInfo.BotLeftDrawingPoint.X))
                    {
                        if (MathUtils.DLT(newCenterPnt.X - Radius, drawingInfo.BotLeftDrawingPoint.X))
                            newCenterPnt.X = drawingInfo.BotLeftDrawingPoint.X + Radius;
                    }
                    if (!double.IsNaN(drawingInfo.BotLeftDrawingPoint.Y))
                    {
                        if (MathUtils.DLT(newCenterPnt.Y - Radius, drawingInfo.BotLeftDrawingPoint.Y))
                            newCenterPnt.Y = drawingInfo.BotLeftDrawingPoint.Y + Radius;
                    }
                    if (!double.IsNaN(drawingInfo.TopRightDrawingPoint.X))
                    {
                        if (MathUtils.DGT(newCenterPnt.X + Radius, drawingInfo.TopRightDrawingPoint.X))
                            newCenterPnt.X = drawingInfo.TopRightDrawingPoint.X - Radius;
                    }
                    if (!double.IsNaN(drawingInfo.TopRightDrawingPoint.Y))
                    {
                        if (MathUtils.DGT(newCenterPnt.Y + Radius, drawingInfo.TopRightDrawingPoint.Y))
                            newCenterPnt.Y = drawingInfo.TopRightDrawingPoint.Y - Radius;
                    }
                }
            }

            _centerPnt = newCenterPnt;
        }

        /// <summary>
        /// Sets a circle property value.
        /// </summary>
        /// <param name="strPropertySystemName">A property system name.</param>
        /// <param name="propertyValue">A property value.</param>
        /// <param name="drawingInfo">Information about drawing.</param>
        /// <param name="relatedGeometry">Related geometry to building options.</param>
        /// <param name="bUpdateDependencies">Is geometry dependencies is updated (false when moving geometry with attached relation geometry)</param>
        /// <returns>True if property value changed, else false.</returns>
        private bool SetProperty(string strPropertySystemName, object propertyValue, IDrawingInfo drawingInfo, IGeometry relatedGeometry, bool bUpdateDependencies)
        {
            if (PropCenterPoint == strPropertySystemName)
            {
                if (propertyValue is Point pnt)
                {
                    SetCenterPoint(pnt, drawingInfo);
                    if (bUpdateDependencies)
                    {
                        IGeometryRelation geomRelation = null;
                        if (relatedGeometry != null && relatedGeometry != this)
                            geomRelation = relatedGeometry.GetRelation(CenterPoint);
                        SetRelation((int)GripIndexes.CenterPoint, geomRelation, true);
                    }
                    // This branch reports a change even when the value is equal or was clamped, so
                    // callers always fire change notifications for a point value.
                    return true;
                }
            }
            else if (PropCenterPointX == strPropertySystemName)
            {
                try
                {
                    var pnt = _centerPnt;
                    pnt.X = Convert.ToDouble(propertyValue);
                    SetCenterPoint(pnt, drawingInfo);
                    if (bUpdateDependencies)
                    {
                        IGeometryRelation geomRelation = null;
                        if (relatedGeometry != null && relatedGeometry != this)
                            geomRelation = relatedGeometry.GetRelation(CenterPoint);
                        SetRelation((int)GripIndexes.CenterPoint, geomRelation, true);
                        // Editing one center coordinate drops the radius-point relation, since the
                        // old attachment no longer lies on the moved circle.
                        SetRelation((int)GripIndexes.RadiusPoint, null, true);
                    }
                    return true;
                }
                catch
                {
                    // ignore
                }
            }
            else if (PropCenterPointY == strPropertySystemName)
            {
                try
                {
                    var pnt = _centerPnt;
                    pnt.Y = Convert.ToDouble(propertyValue);
                    SetCenterPoint(pnt, drawingInfo);
                    if (bUpdateDependencies)
                    {
                        IGeometryRelation geomRelation = null;
                        if (relatedGeometry != null && relatedGeometry != this)
                            geomRelation = relatedGeometry.GetRelation(CenterPoint);
                        SetRelation((int)GripIndexes.CenterPoint, geomRelation, true);
                        SetRelation((int)GripIndexes.RadiusPoint, null, true);
                    }
                    return true;
                }
                catch
                {
                    // ignore
                }
            }
            else if (PropRadius == strPropertySystemName)
            {
                try
                {
                    var rad = Convert.ToDouble(propertyValue);
                    SetRadius(rad, drawingInfo);
                    if (bUpdateDependencies)
                    {
                        // A typed radius breaks any attachment of the circumference to another
                        // shape.
                        SetRelation((int)GripIndexes.RadiusPoint, null, true);
                    }
                    return true;
                }
                catch
                {
                    // ignore
                }
            }
            else if (PropRadiusPoint == strPropertySystemName)
            {
                if (propertyValue is Point pnt)
                {
                    // The dragged point's distance from the center becomes the new radius; any of
                    // the four side grips resize the circle the same way.
                    var newRadius = (pnt - _centerPnt).Length;
                    SetRadius(newRadius, drawingInfo);
                    if (bUpdateDependencies)
                    {
                        // When clamping or rejection left the radius different from the grip
                        // distance, the point is projected onto the actual circle so the stored
                        // relation points to a spot the circle really passes through.
                        if (MathUtils.DNE(Radius, newRadius))
                        {
                            var vec = pnt - _centerPnt;
                            vec.Normalize();
                            pnt = _centerPnt + (Radius * vec);
                        }
                        IGeometryRelation geomRelation = null;
                        if (relatedGeometry != null && relatedGeometry != this)
                            geomRelation = relatedGeometry.GetRelation(pnt);
                        SetRelation((int)GripIndexes.RadiusPoint, geomRelation, true);
                    }
                    return true;
                }
            }
            else if (PropFillColor == strPropertySystemName)
            {
                if (propertyValue is Color inverseFillColor)
                {
                    _fillColor = inverseFillColor;
                    return true;
                }
                // Strings are parsed with the WPF ColorConverter, for example "Red" or "#FF0000";
                // an empty or unparsable string leaves the color unchanged and returns false.
                if (propertyValue is string fillColor)
                {
                    if (!string.IsNullOrEmpty(fillColor))
                    {
                        try
                        {
                            _fillColor = (Color) ColorConverter.ConvertFromString(fillColor);
                            return true;
                        }
                        catch
                        {
                            // ignore
                        }
                    }
                }
            }

            return false;
        }

        #region Structures

        /// <summary>
        /// Grip points
        /// </summary>
        internal enum GripIndexes
        {
            /// <summary>
            /// Center point
            /// </summary>
            CenterPoint = 1,
            /// <summary>
            /// left point
            /// </summary>
            LeftPoint = 2,
            /// <summary>
            /// right point
            /// </summary>
            RightPoint = 3,
            /// <summary>
            /// top point
            /// </summary>
            TopPoint = 4,
            /// <summary>
            /// bottom point
            /// </summary>
            BottomPoint = 5,
            /// <summary>
            /// point on circle
            /// </summary>
            RadiusPoint = 6
        }

        #endregion
    }
}
