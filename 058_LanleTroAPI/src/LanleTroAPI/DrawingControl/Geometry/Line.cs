/*
 * Represents a straight segment between two points: it is drawn, hit-tested, edited through grips,
 * and read or written through named properties. SetPoint runs a small state machine that builds
 * the line from clicks. All property and grip edits, as well as moves, go through the private
 * SetProperty. That method clamps points to the drawing limits and records relations to other
 * geometries under the GripIndexes keys. OnDependencyFired later reads those relations back and
 * moves the matching endpoint or center when a related geometry changes.
 */
namespace ModPlusAPI.DrawingControl.Geometry
{
    using ModPlusAPI.DrawingControl.Enums;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media;

    public class Line : ShapeGeometry, Interfaces.IGeometryApproximation
    {
        /// <summary>
        /// Свойство - первая точка
        /// </summary>
        public static string PropFirstPoint => "First point";

        /// <summary>
        /// Свойство - первая точка - координатта X
        /// </summary>
        public static string PropFirstPointX => "First point X";

        /// <summary>
        /// Свойство - первая точка - координатта Y
        /// </summary>
        public static string PropFirstPointY => "First point Y";

        /// <summary>
        /// Свойство - вторая точка
        /// </summary>
        public static string PropSecondPoint => "Second point";

        /// <summary>
        /// Свойство - вторая точка - координатта X
        /// </summary>
        public static string PropSecondPointX => "Second point X";

        /// <summary>
        /// Свойство - вторая точка - координатта Y
        /// </summary>
        public static string PropSecondPointY => "Second point Y";

        /// <summary>
        /// Свойство - координаты центра
        /// </summary>
        public static string PropCenterPoint => "Center point";

        /// <summary>
        /// Свойство - длина линии
        /// </summary>
        public static string PropLength => "Length";

        /// <summary>
        /// Creation stage used by SetPoint; IsInitialized is true only at Initialized, and SetPoint
        /// then refuses any further input.
        /// </summary>
        private LineInitializeState _initializeState;
        /// <summary>
        /// Both endpoints live only in these two fields. CenterPoint, Length, BoundBox and the
        /// grips are all computed from them on demand, so nothing else needs to be kept in sync.
        /// </summary>
        private Point _firstPoint;
        private Point _secondPoint;

        /// <summary>
        /// Starts an empty line for interactive creation: the points stay at their default values
        /// until SetPoint supplies the first click.
        /// </summary>
        internal Line()
        {
            Name = "LineGeometry";
            _initializeState = LineInitializeState.SetFirstPoint;
        }

        /// <summary>
        /// Creates a finished line that skips the SetPoint state machine. The points are stored as
        /// given, with no clamping to drawing limits and no relations.
        /// </summary>
        public Line(Point firstPoint, Point secondPoint)
        {
            Name = "LineGeometry";
            _firstPoint = firstPoint;
            _secondPoint = secondPoint;
            _initializeState = LineInitializeState.Initialized;
        }

        public override bool IsInitialized
        {
            get => _initializeState == LineInitializeState.Initialized;
        }

        public Point FirstPoint
        {
            get => _firstPoint;
            // Unlike SetPropertyValue, this setter writes the field directly, with no clamping, no
            // change notification and no dependency update; the equality check only skips
            // rewriting an identical value.
            set
            {
                if (!value.Equals(_firstPoint))
                    _firstPoint = value;
            }
        }

        public Point SecondPoint
        {
            get => _secondPoint;
            set
            {
                if (!value.Equals(_secondPoint))
                    _secondPoint = value;
            }
        }

        public Point CenterPoint
        {
            // Midpoint of the segment, e.g. (0,0) and (4,2) give (0,0) + (4,2)/2 = (2,1). The same
            // expression is repeated inline in GetGripPoints, GetPropertyValue, Move and
            // SetProperty.
            get => _firstPoint + ((_secondPoint - _firstPoint) / 2);
        }

        public double Length
        {
            // Euclidean distance between the endpoints; it is zero for a line whose two points
            // coincide, as after the first SetPoint click.
            get => GeometryUtils.DistanceTo(_firstPoint, _secondPoint);
        }

        /// <summary>
        /// Builds the axis-aligned box by ordering the two X and the two Y coordinates separately,
        /// e.g. (5,1)-(2,4) gives bottom-left (2,1) and top-right (5,4).
        /// </summary>
        public override void BoundBox(out Point botLeftPnt, out Point topRightPnt)
        {
            double dMinX = _firstPoint.X;
            if (MathUtils.DLT(_secondPoint.X, dMinX)) dMinX = _secondPoint.X;

            double dMaxX = _secondPoint.X;
            if (MathUtils.DGT(_firstPoint.X, dMaxX)) dMaxX = _firstPoint.X;

            double dMinY = _firstPoint.Y;
            if (MathUtils.DLT(_secondPoint.Y, dMinY)) dMinY = _secondPoint.Y;

            double dMaxY = _secondPoint.Y;
            if (MathUtils.DGT(_firstPoint.Y, dMaxY)) dMaxY = _firstPoint.Y;

            botLeftPnt = new Point(dMinX, dMinY);
            topRightPnt = new Point(dMaxX, dMaxY);
        }

        public override bool SetPoint(Point globalPoint, bool bInit, Interfaces.IDrawingInfo drawingInfo = null,
            Interfaces.IGeometry geomUnderPnt = null)
        {
            // Once both points are fixed, clicks no longer change the line; callers get false and
            // must edit it through grips or properties instead.
            if (IsInitialized)
                return false;

            // A snap target is bound only on a committing click (bInit); preview moves with bInit
            // false change coordinates but create no relation.
            Interfaces.IGeometry geomRelated = null;
            if (bInit)
                geomRelated = geomUnderPnt;

            // Начальная инициализация
            if (_initializeState == LineInitializeState.SetFirstPoint)
            {
                // The first click puts both points at the same spot, so the line starts with zero
                // length. Later preview calls then drag only the second point. The second point is
                // set without a related geometry, so only the first point can be bound by this
                // click.
                bool bFirstPointInit = SetPropertyValue(PropFirstPoint, globalPoint, true, drawingInfo, geomRelated);
                bool bSecondPointInit = bFirstPointInit &&
                    SetPropertyValue(PropSecondPoint, globalPoint, true, drawingInfo, null);
                // Without bInit the state stays put, so repeated preview calls keep overwriting
                // the first point until a committing click advances to SetSecondPoint.
                if (bInit)
                {
                    _initializeState = LineInitializeState.SetSecondPoint;
                }

                return bSecondPointInit;
            }

            // Вторая точка
            if (_initializeState == LineInitializeState.SetSecondPoint)
            {
                // In the second stage only the second point follows the cursor, and it may bind to
                // the geometry under it when bInit is set.
                bool bSecondPointInit = SetPropertyValue(PropSecondPoint, globalPoint, true, drawingInfo, geomRelated);
                if (bInit)
                {
                    _initializeState = LineInitializeState.Initialized;
                }

                return bSecondPointInit;
            }

            // Reached only when the state is neither creation stage nor Initialized, which the
            // earlier guard already excludes.
            return false;
        }

        public override void Draw(Interfaces.ICoordinateSystem cs, Interfaces.ISelectionDisplayParameters selectionParameters,
            DrawingContext dc)
        {
            // Drawing needs both a coordinate system to map the global points and a target
            // context; without either, nothing is drawn.
            if (cs == null)
                return;

            if (dc == null)
                return;

            // Переводим точки в виртуальные координаты
            Point pnt1_vs = cs.GetLocalPoint(_firstPoint);
            Point pnt2_vs = cs.GetLocalPoint(_secondPoint);

            // The pen comes from the base class and depends on the selection parameters, so
            // selected or hovered lines can look different.
            Pen borderPen = GetBorderPen(selectionParameters);

            // Отрисовка линии
            dc.DrawLine(borderPen, pnt1_vs, pnt2_vs);

            // Область под курсором мыши
            if (selectionParameters != null && MathUtils.DGT(selectionParameters.MouseHoverDistance, 0.0))
            {
                // A transparent pen that is wider than the visible one by MouseHoverDistance
                // paints nothing, but it widens the drawn shape around the segment. This gives the
                // mouse a larger area to hover over.
                Pen selectBorderPen = new Pen(new SolidColorBrush(Colors.Transparent),
                    BorderThickness + selectionParameters.MouseHoverDistance);
                dc.DrawLine(selectBorderPen, pnt1_vs, pnt2_vs);
            }
        }

        public override Dictionary<Interfaces.IGeometryGripPoint, Point> GetGripPoints()
        {
            // Grip keys carry this geometry's GeometryGuid and a GripIndexes value. SetGripPoint
            // checks both, so grips from another geometry are rejected.
            Dictionary<Interfaces.IGeometryGripPoint, Point> rslt = new Dictionary<Interfaces.IGeometryGripPoint, Point>
                {
                    { new GeometryGripPoint(GeometryGuid, (int)GripIndexes.FirstPoint), _firstPoint },
                    { new GeometryGripPoint(GeometryGuid, (int)GripIndexes.SecondPoint), _secondPoint },
                    { new GeometryGripPoint(GeometryGuid, (int)GripIndexes.MiddlePoint), _firstPoint + ((_secondPoint - _firstPoint) / 2) }
                };

            return rslt;
        }

        public override bool SetGripPoint(Interfaces.IGeometryGripPoint gripPntInfo, Point gripGlobalPoint,
            Interfaces.IDrawingInfo drawingInfo = null, Interfaces.IGeometry geomUnderPnt = null)
        {
            // Проверка на входе
            if (gripPntInfo == null)
                return false;

            // Проверка GUID
            if (gripPntInfo.GeometryGuid != GeometryGuid)
                return false;

            // Endpoint grips move just one point. The middle grip goes through the center
            // property, which shifts the whole line without changing its length.
            if (gripPntInfo.GripIndex == (int)GripIndexes.FirstPoint)
                return SetPropertyValue(PropFirstPoint, gripGlobalPoint, true, drawingInfo, geomUnderPnt);

            if (gripPntInfo.GripIndex == (int)GripIndexes.SecondPoint)
                return SetPropertyValue(PropSecondPoint, gripGlobalPoint, true, drawingInfo, geomUnderPnt);

            if (gripPntInfo.GripIndex == (int)GripIndexes.MiddlePoint)
                return SetPropertyValue(PropCenterPoint, gripGlobalPoint, true, drawingInfo, geomUnderPnt);

            // An index outside GripIndexes is ignored and reported as not applied.
            return false;
        }

        public override PlacementInAreaState GetPlacementState(Rect rectangle)
        {
            // Only the two endpoints are tested against the rectangle. The segment between them is
            // not intersected with it.
            bool bFirstInside = rectangle.Contains(_firstPoint);
            bool bSecondInside = rectangle.Contains(_secondPoint);

            if (bFirstInside && bSecondInside)
                return PlacementInAreaState.Inside;

            if (!bFirstInside && !bSecondInside)
                return PlacementInAreaState.Outside;

            // Exactly one endpoint is inside the rectangle.
            return PlacementInAreaState.PartialOutside;
        }

        public override Point GetNearestPoint(Point globalPnt)
        {
            // The projection onto the segment between the two points is left to GeometryUtils.
            return GeometryUtils.GetClosestPointOnLine(globalPnt, _firstPoint, _secondPoint);
        }

        public override void DoDragDrop(Point dragDropGlobalPoint, Interfaces.IDrawingInfo drawingInfo)
        {
            // Dragging places the center at the drop point, so the line translates rigidly. The
            // move is still clamped to the drawing limits, and no related geometry is passed, so
            // the middle relation is cleared.
            SetPropertyValue(PropCenterPoint, dragDropGlobalPoint, true, drawingInfo, null);
        }

        protected override Interfaces.IGeometry CloneGeometry(
            ref Dictionary<Interfaces.IGeometry, Interfaces.IGeometry> oldToNewGeometryMap)
        {
            // The clone gets the same points and copied base properties but its own GeometryGuid
            // handling from the base. Dictionary.Add throws if this geometry is already a key in
            // the map, so each source geometry may be cloned into one map only once.
            Line geomClone = new Line(FirstPoint, SecondPoint);
            geomClone.CopyProperties(this);

            // Добавляем в список геометрий
            if (oldToNewGeometryMap != null)
                oldToNewGeometryMap.Add(this, geomClone);

            return geomClone;
        }

        public override List<string> GetDisplayProperties()
        {
            // The base list may be null, so a fresh list is used. The line's own entries are
            // appended after the base ones, and the center point is not exposed for display.
            List<string> lstRslt = base.GetDisplayProperties() ?? new List<string>();

            lstRslt.Add(PropLength);
            lstRslt.Add(PropFirstPointX);
            lstRslt.Add(PropFirstPointY);
            lstRslt.Add(PropSecondPointX);
            lstRslt.Add(PropSecondPointY);

            return lstRslt;
        }

        /// <summary>
        /// Lists only the geometric properties, in the same order as GetDisplayProperties appends
        /// them, without any base entries.
        /// </summary>
        public override List<string> GetDisplayGeometryProperties()
        {
            return new List<string>
            {
                PropLength,
                PropFirstPointX,
                PropFirstPointY,
                PropSecondPointX,
                PropSecondPointY
            };
        }

        /// <summary>
        /// Names are compared exactly. Length and the center are computed on each call. Any unknown
        /// name falls through to the base class.
        /// </summary>
        public override object GetPropertyValue(string strPropertySystemName)
        {
            if (PropLength == strPropertySystemName)
                return Length;

            if (PropFirstPoint == strPropertySystemName)
                return _firstPoint;

            if (PropFirstPointX == strPropertySystemName)
                return _firstPoint.X;

            if (PropFirstPointY == strPropertySystemName)
                return _firstPoint.Y;

            if (PropSecondPoint == strPropertySystemName)
                return _secondPoint;

            if (PropSecondPointX == strPropertySystemName)
                return _secondPoint.X;

            if (PropSecondPointY == strPropertySystemName)
                return _secondPoint.Y;

            if (PropCenterPoint == strPropertySystemName)
                return _firstPoint + ((_secondPoint - _firstPoint) / 2);

            // Names not owned by the line, including the read-only flag, are resolved by
            // BaseGeometry.
            return base.GetPropertyValue(strPropertySystemName);
        }

        public override bool SetPropertyValue(string strPropertySystemName, object propertyValue,
            bool bNotifyPropertyChanged, Interfaces.IDrawingInfo drawingInfo, Interfaces.IGeometry relatedGeometry)
        {
            // A read-only line rejects every property change except the read-only flag itself, so
            // the flag can still be cleared.
            if (IsReadOnly && (BaseGeometry.PropReadonly != strPropertySystemName))
                return false;

            // Only the seven point-related names are handled here. Everything else is delegated to
            // the base class, which also keeps its own notification rules.
            if (!(PropFirstPoint == strPropertySystemName || PropFirstPointX == strPropertySystemName || PropFirstPointY == strPropertySystemName ||
                PropSecondPoint == strPropertySystemName || PropSecondPointX == strPropertySystemName || PropSecondPointY == strPropertySystemName ||
                PropCenterPoint == strPropertySystemName))
                return base.SetPropertyValue(strPropertySystemName, propertyValue, bNotifyPropertyChanged, drawingInfo, relatedGeometry);

            // Edits made through properties always update relations (bUpdateDependencies true).
            // Move is the only caller that can pass false.
            bool bRslt = SetProperty(strPropertySystemName, propertyValue, drawingInfo, relatedGeometry, true);
            if (bRslt && bNotifyPropertyChanged)
            {
                // Based on system name PropFirstPoint
                if (strPropertySystemName.StartsWith(PropFirstPoint))
                {
                    // The X and Y names begin with the matching point name, so a change to any
                    // first-point coordinate raises all three first-point notifications, and the
                    // same goes for the second point below.
                    OnPropertyChanged(PropFirstPoint);
                    OnPropertyChanged(PropFirstPointX);
                    OnPropertyChanged(PropFirstPointY);
                }
                else if (strPropertySystemName.StartsWith(PropSecondPoint))
                {
                    OnPropertyChanged(PropSecondPoint);
                    OnPropertyChanged(PropSecondPointX);
                    OnPropertyChanged(PropSecondPointY);
                }
                else if (strPropertySystemName.StartsWith(PropCenterPoint))
                {
                    // A center move shifts both endpoints, so every endpoint and coordinate
                    // property is announced along with the center.
                    OnPropertyChanged(PropFirstPoint);
                    OnPropertyChanged(PropFirstPointX);
                    OnPropertyChanged(PropFirstPointY);
                    OnPropertyChanged(PropSecondPoint);
                    OnPropertyChanged(PropSecondPointX);
                    OnPropertyChanged(PropSecondPointY);
                    OnPropertyChanged(PropCenterPoint);
                }
                else
                {
                    // For all other case
                    OnPropertyChanged(strPropertySystemName);
                }
            }

            // False means the value had the wrong type, failed to convert to a number, or the line
            // is read-only. In that case no notification was raised.
            return bRslt;
        }

        public override bool Move(Vector moveOffset, Interfaces.IDrawingInfo drawingInfo, bool bRemoveDependencies)
        {
            // Move is turned into setting a new center, e.g. center (2,1) with offset (3,-1)
            // becomes (5,0). It therefore shares the clamping in SetProperty, and the real shift
            // can be smaller than the offset.
            Point pntCenter = _firstPoint + ((_secondPoint - _firstPoint) / 2);
            Point pntNewCenter = pntCenter + moveOffset;

            // SetProperty is called directly, so moving raises no property-change notifications,
            // and bRemoveDependencies decides whether relations are reset.
            return SetProperty(PropCenterPoint, pntNewCenter, drawingInfo, null, bRemoveDependencies);
        }

        public override Interfaces.IGeometryRelation GetRelation(Point pointOnGeom)
        {
            // The relation describing where pointOnGeom lies on this line is built by
            // LineGeomRelation.
            return Relations.LineGeomRelation.GetLineGeometryRelation(this, pointOnGeom);
        }

        public override bool GetPointOnGeometry(Interfaces.IGeometryRelation geomRelation, out Point pointOnGeom)
        {
            // The out value is set to the origin first, so it is defined even when the relation is
            // of another type and false is returned.
            pointOnGeom = new Point(0, 0);

            Relations.LineGeomRelation lineRelation = geomRelation as Relations.LineGeomRelation;
            if (lineRelation == null)
                return false;

            // Converting the stored relation back into a point is left to the line relation
            // itself.
            return lineRelation.GetPointOnGeometry(this, out pointOnGeom);
        }

        public override void OnDependencyFired(Interfaces.IGeometry geom)
        {
            // Called when a geometry this line depends on has changed; each field bound to that
            // geometry is pulled to its new position.
            if (geom == null)
                return;

            // Временный список
            List<int> lstFields = Dependencies.Keys.ToList();

            // The keys are copied into a list first. SetPropertyValue below goes through
            // SetRelation, and the snapshot keeps this loop valid if that call alters the
            // Dependencies dictionary.
            foreach (int nField in lstFields)
            {
                List<Interfaces.IGeometryRelation> relations = Dependencies[nField];
                if (relations == null)
                    continue;

                foreach (Interfaces.IGeometryRelation relation in relations)
                {
                    // Relations are matched by GeometryGuid, so only fields bound to the geometry
                    // that fired are updated.
                    if (relation.GeometryGuid != geom.GeometryGuid)
                        continue;

                    // Получаем координаты точки на удаленной геометрии
                    if (!geom.GetPointOnGeometry(relation, out Point pointOnGeom))
                    {
                        // If the related geometry cannot turn the relation into a point, this
                        // field keeps its current position.
                        continue;
                    }

                    // Проверяем координаты
                    string strPropAccRelation = string.Empty;
                    // Dependency keys are the GripIndexes values used by SetRelation in
                    // SetProperty, so each key maps back to the property it was recorded for.
                    if (nField == (int)GripIndexes.FirstPoint)
                        strPropAccRelation = PropFirstPoint;
                    else if (nField == (int)GripIndexes.SecondPoint)
                        strPropAccRelation = PropSecondPoint;
                    else if (nField == (int)GripIndexes.MiddlePoint)
                        strPropAccRelation = PropCenterPoint;

                    if (string.IsNullOrEmpty(strPropAccRelation))
                    {
                        continue;
                    }

                    // Notification is off (false) and no drawing limits are given, but geom is
                    // passed as the related geometry. The relation is therefore re-recorded
                    // against the point that was just set.
                    SetPropertyValue(strPropAccRelation, pointOnGeom, false, null, geom);
                    // Only the first matching relation of a field is applied. Stopping here also
                    // avoids continuing over a relation list that the call above may have
                    // replaced.
                    break;
                }
            }
        }

        /// <summary>
        /// A straight segment is fully described by its two ends, so the tolerance is ignored and
        /// exactly two points are returned.
        /// </summary>
        public List<Point> GetApproximationPoints(double rDefTolerance = 1e-3)
        {
            return new List<Point>
            {
                _firstPoint,
                _secondPoint
            };
        }

        /// <summary>
        /// These values serve both as grip indexes and as Dependencies keys, so renumbering them
        /// would break existing grips and stored relations.
        /// </summary>
        internal enum GripIndexes
        {
            FirstPoint = 1,
            SecondPoint = 2,
            MiddlePoint = 3
        }

        /// <summary>
        /// This is the single place that changes the points. Each branch stores the value, clamps
        /// it to the drawing through GetPointInsideDrawing, and then, if asked, replaces the
        /// relation stored for the affected field.
        /// </summary>
        private bool SetProperty(string strPropertySystemName, object propertyValue,
            Interfaces.IDrawingInfo drawingInfo, Interfaces.IGeometry relatedGeometry, bool bUpdateDependencies)
        {
            // The whole-point setters accept only a Point value. Anything else matches no branch
            // and ends at the final false.
            if (PropFirstPoint == strPropertySystemName)
            {
                if (propertyValue is Point pntPropValue)
                {
                    _firstPoint = pntPropValue;
                    // Clamping happens before the relation is built, so any relation describes the
                    // point where it finally lands and not the requested one.
                    _firstPoint = GetPointInsideDrawing(_firstPoint, drawingInfo);

                    if (bUpdateDependencies)
                    {
                        // Получаем Relation для точки
                        Interfaces.IGeometryRelation geomRltn = null;
                        // The relation is taken only from another geometry. A null or self
                        // reference leaves geomRltn null, which SetRelation stores for this field.
                        if (relatedGeometry != null)
                        {
                            if (!ReferenceEquals(relatedGeometry, this))
                                geomRltn = relatedGeometry.GetRelation(_firstPoint);
                        }

                        // The first point's relation is replaced on every successful edit, so an
                        // edit without a related geometry passes null for it.
                        SetRelation((int)GripIndexes.FirstPoint, geomRltn, true);
                    }

                    return true;
                }
            }
            else if (PropFirstPointX == strPropertySystemName)
            {
                try
                {
                    Point pnt = _firstPoint;
                    // Point is a struct, so only the local copy changes here. The field is written
                    // only after clamping succeeds.
                    pnt.X = System.Convert.ToDouble(propertyValue);
                    _firstPoint = GetPointInsideDrawing(pnt, drawingInfo);

                    if (bUpdateDependencies)
                    {
                        // Получаем Relation для точки
                        Interfaces.IGeometryRelation geomRltn = null;
                        if (relatedGeometry != null)
                        {
                            if (!ReferenceEquals(relatedGeometry, this))
                                geomRltn = relatedGeometry.GetRelation(_firstPoint);
                        }

                        SetRelation((int)GripIndexes.FirstPoint, geomRltn, true);
                    }

                    return true;
                }
                catch { }
            }
            else if (PropFirstPointY == strPropertySystemName)
            {
                try
                {
                    Point pnt = _firstPoint;
                    pnt.Y = System.Convert.ToDouble(propertyValue);
                    _firstPoint = GetPointInsideDrawing(pnt, drawingInfo);

                    if (bUpdateDependencies)
                    {
                        // Получаем Relation для точки
                        Interfaces.IGeometryRelation geomRltn = null;
                        if (relatedGeometry != null)
                        {
                            if (!ReferenceEquals(relatedGeometry, this))
                                geomRltn = relatedGeometry.GetRelation(_firstPoint);
                        }

                        SetRelation((int)GripIndexes.FirstPoint, geomRltn, true);
                    }

                    return true;
                }
                catch { }
            }

            // This chain is a separate if, so it is also checked after a first-point branch that
            // did not return. Since the names differ, it then matches nothing.
            if (PropSecondPoint == strPropertySystemName)
            {
                if (propertyValue is Point pntPropValue)
                {
                    _secondPoint = pntPropValue;
                    _secondPoint = GetPointInsideDrawing(_secondPoint, drawingInfo);

                    if (bUpdateDependencies)
                    {
                        // Получаем Relation для точки
                        Interfaces.IGeometryRelation geomRltn = null;
                        if (relatedGeometry != null)
                        {
                            if (!ReferenceEquals(relatedGeometry, this))
                                geomRltn = relatedGeometry.GetRelation(_secondPoint);
                        }

                        SetRelation((int)GripIndexes.SecondPoint, geomRltn, true);
                    }

                    return true;
                }
            }
            else if (PropSecondPointX == strPropertySystemName)
            {
                try
                {
                    Point pnt = _secondPoint;
                    pnt.X = System.Convert.ToDouble(propertyValue);
                    _secondPoint = GetPointInsideDrawing(pnt, drawingInfo);

                    if (bUpdateDependencies)
                    {
                        // Получаем Relation для точки
                        Interfaces.IGeometryRelation geomRltn = null;
                        if (relatedGeometry != null)
                        {
                            if (!ReferenceEquals(relatedGeometry, this))
                                geomRltn = relatedGeometry.GetRelation(_secondPoint);
                        }

                        SetRelation((int)GripIndexes.SecondPoint, geomRltn, true);
                    }

                    return true;
                }
                catch { }
            }
            else if (PropSecondPointY == strPropertySystemName)
            {
                try
                {
                    Point pnt = _secondPoint;
                    pnt.Y = System.Convert.ToDouble(propertyValue);
                    _secondPoint = GetPointInsideDrawing(pnt, drawingInfo);

                    if (bUpdateDependencies)
                    {
                        // Получаем Relation для точки
                        Interfaces.IGeometryRelation geomRltn = null;
                        if (relatedGeometry != null)
                        {
                            if (!ReferenceEquals(relatedGeometry, this))
                                geomRltn = relatedGeometry.GetRelation(_secondPoint);
                        }

                        SetRelation((int)GripIndexes.SecondPoint, geomRltn, true);
                    }

                    return true;
                }
                catch { }
            }
            else if (PropCenterPoint == strPropertySystemName)
            {
                // A center edit is applied as one shift vector added to both endpoints, so the
                // line keeps its length and direction.
                if (propertyValue is Point pntPropValue)
                {
                    // The shift is measured from the current midpoint, e.g. points (0,0) and (4,2)
                    // with target center (5,5) give vMove (3,4).
                    Point pntCurCenter = _firstPoint + ((_secondPoint - _firstPoint) / 2);
                    Vector vMove = pntPropValue - pntCurCenter;

                    // In a limited drawing the shift is shortened so that neither endpoint leaves
                    // the box. Each bound with a NaN coordinate is treated as open.
                    if (drawingInfo != null && drawingInfo.IsLimited)
                    {
                        // Получаем границы перемещения
                        if (!double.IsNaN(drawingInfo.BotLeftDrawingPoint.X))
                        {
                            // Example: left bound 0, points at X 2 and 5, vMove.X -4. The first
                            // check gives 2-4=-2 < 0, so vMove.X becomes -2. The second then sees
                            // 5-2=3, so the line stops with its left end on the bound.
                            if (MathUtils.DLT(_firstPoint.X + vMove.X, drawingInfo.BotLeftDrawingPoint.X))
                                vMove.X = drawingInfo.BotLeftDrawingPoint.X - _firstPoint.X;

                            if (MathUtils.DLT(_secondPoint.X + vMove.X, drawingInfo.BotLeftDrawingPoint.X))
                                vMove.X = drawingInfo.BotLeftDrawingPoint.X - _secondPoint.X;
                        }

                        if (!double.IsNaN(drawingInfo.BotLeftDrawingPoint.Y))
                        {
                            if (MathUtils.DLT(_firstPoint.Y + vMove.Y, drawingInfo.BotLeftDrawingPoint.Y))
                                vMove.Y = drawingInfo.BotLeftDrawingPoint.Y - _firstPoint.Y;

                            if (MathUtils.DLT(_secondPoint.Y + vMove.Y, drawingInfo.BotLeftDrawingPoint.Y))
                                vMove.Y = drawingInfo.BotLeftDrawingPoint.Y - _secondPoint.Y;
                        }

                        // The upper bounds are checked after the lower ones. For a line wider than
                        // the limits, the right or top edge decides the final shift.
                        if (!double.IsNaN(drawingInfo.TopRightDrawingPoint.X))
                        {
                            if (MathUtils.DGT(_firstPoint.X + vMove.X, drawingInfo.TopRightDrawingPoint.X))
                                vMove.X = drawingInfo.TopRightDrawingPoint.X - _firstPoint.X;

                            if (MathUtils.DGT(_secondPoint.X + vMove.X, drawingInfo.TopRightDrawingPoint.X))
                                vMove.X = drawingInfo.TopRightDrawingPoint.X - _secondPoint.X;
                        }

                        if (!double.IsNaN(drawingInfo.TopRightDrawingPoint.Y))
                        {
                            if (MathUtils.DGT(_firstPoint.Y + vMove.Y, drawingInfo.TopRightDrawingPoint.Y))
                                vMove.Y = drawingInfo.TopRightDrawingPoint.Y - _firstPoint.Y;

                            if (MathUtils.DGT(_secondPoint.Y + vMove.Y, drawingInfo.TopRightDrawingPoint.Y))
                                vMove.Y = drawingInfo.TopRightDrawingPoint.Y - _secondPoint.Y;
                        }
                    }

                    // Меняем положение
                    _firstPoint = _firstPoint + vMove;
                    // Both endpoints get the same clamped shift. GetPointInsideDrawing is not
                    // applied to them one by one, so the length is preserved.
                    _secondPoint = _secondPoint + vMove;

                    if (bUpdateDependencies)
                    {
                        // Получаем Relation для точки
                        Interfaces.IGeometryRelation geomRltn = null;
                        if (relatedGeometry != null)
                        {
                            if (!ReferenceEquals(relatedGeometry, this))
                                geomRltn = relatedGeometry.GetRelation(CenterPoint);
                        }

                        // Moving by the center records a relation only for the middle grip. The
                        // endpoint relations are cleared below, so they no longer pull the
                        // endpoints once the line is attached by its center.
                        SetRelation((int)GripIndexes.MiddlePoint, geomRltn, true);
                        SetRelation((int)GripIndexes.FirstPoint, null, true);
                        SetRelation((int)GripIndexes.SecondPoint, null, true);
                    }

                    return true;
                }
            }

            // Reached for an unknown name, a wrong value type, or a failed numeric conversion; the
            // points are unchanged in every such case.
            return false;
        }
    }
}
