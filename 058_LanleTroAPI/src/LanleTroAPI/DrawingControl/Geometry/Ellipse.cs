/*
 * Models an ellipse that is built either from a center and two radii or step by step from clicked
 * points, and that can then be drawn, gripped, moved, clamped to the drawing limits and bound to
 * other geometries. SetPoint advances a construction state from center, to X radius, to Y radius,
 * to initialized, and sends each point through SetPropertyValue. SetPropertyValue rejects
 * read-only edits and passes unknown names to the base class. It hands ellipse names to
 * SetProperty, which clamps values through SetCenterPoint, SetRadiusX and SetRadiusY and records a
 * relation per grip index. OnDependencyFired reads those relations back to move the center or a
 * radius point when a related geometry changes.
 */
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
    /// Эллипс
    /// </summary>
    public class Ellipse : ShapeGeometry, IGeometryApproximation
    {
        #region Fields
        /// <summary>
        /// Construction step for SetPoint. It starts at SetCenterPoint for the internal constructor
        /// and at Initialized for the public one, and moves forward only on calls with bInit true.
        /// </summary>
        private EllipseInitializeState _initializeState;
        private Point _centerPnt;
        /// <summary>
        /// Both radii start at 1 so an ellipse made by the internal constructor has a positive size
        /// before any point is set. The radius setters never store a value that is not greater than
        /// zero.
        /// </summary>
        private double _radiusX = 1;
        private double _radiusY = 1;
        /// <summary>
        /// Transparent by default, so Draw fills nothing visible until a colour is set.
        /// </summary>
        private Color _fillColor = Colors.Transparent;
        #endregion

        #region Constructors
        /// <summary>
        /// Used for interactive creation: the center stays at (0,0) and both radii at 1 until
        /// SetPoint supplies them.
        /// </summary>
        internal Ellipse()
        {
            Name = "EllipseGeometry";
            _initializeState = EllipseInitializeState.SetCenterPoint;
        }

        /// <summary>
        /// Создает эллипс по центру и радиусам
        /// </summary>
        /// <param name="centerPnt">Центр эллипса</param>
        /// <param name="radiusX">Радиус по оси X</param>
        /// <param name="radiusY">Радиус по оси Y</param>
        public Ellipse(Point centerPnt, double radiusX, double radiusY)
        {
            Name = "EllipseGeometry";
            _centerPnt = centerPnt;
            // Goes through SetRadiusX with no drawing info, so no limits are applied, but a
            // non-positive radius is ignored and the default 1 remains; new Ellipse(c, -2, 3) ends
            // with RadiusX 1 and RadiusY 3.
            RadiusX = radiusX;
            RadiusY = radiusY;
            _initializeState = EllipseInitializeState.Initialized;
        }
        #endregion

        #region Properties
        /// <summary>
        /// индекс точек захвата
        /// </summary>
        internal enum GripIndexes
        {
            /// <summary>
            /// Определяет положение центра эллипса
            /// </summary>
            CenterPoint = 1,

            /// <summary>
            /// Находится на пересечении эллипса и линии, проведенной через центральную точку,
            /// параллельной оси X.
            /// Точка, расположенная в крайнем левом положении по оси X
            /// </summary>
            LeftPoint = 2,

            /// <summary>
            /// Находится на пересечении эллипса и линии, проведенной через центральную точку,
            /// параллельной оси X.
            /// Точка, расположенная в крайнем правом положении по оси X
            /// </summary>
            RightPoint = 3,

            /// <summary>
            /// Находится на пересечении эллипса и линии, проведенной через центральную точку,
            /// параллельной оси Y.
            /// Точка, расположенная в крайнем верхнем положении по оси Y
            /// </summary>
            TopPoint = 4,

            /// <summary>
            /// Находится на пересечении эллипса и линии, проведенной через центральную точку,
            /// параллельной оси Y.
            /// Точка, расположенная в крайнем нижнем положении по оси Y
            /// </summary>
            BottomPoint = 5,

            /// <summary>
            /// Точка на оси X на расстоянии radious.X от центральной точки. 
            /// Определяет величину радиуса по оси X
            /// </summary>
            RadiusX = 6,

            /// <summary>
            /// Точка на оси Y на расстоянии radious.Y от центральной точки. 
            /// Определяет величину радиуса по оси Y
            /// </summary>
            RadiusY = 7
        }

        /// <summary>
        /// Название свойства: Center point
        /// </summary>
        public static string PropCenterPoint => @"Center point";

        /// <summary>
        /// Название свойства: Center point X
        /// </summary>
        public static string PropCenterPointX => @"Center point X";

        /// <summary>
        /// Название свойства: Center point Y
        /// </summary>
        public static string PropCenterPointY => @"Center point Y";

        /// <summary>
        /// Название свойства: Radius X
        /// </summary>
        public static string PropRadiusX => @"Radius X";

        /// <summary>
        /// Название свойства: Radius X point
        /// </summary>
        public static string PropRadiusXPoint => @"Radius X point";

        /// <summary>
        /// Название свойства: Radius Y
        /// </summary>
        public static string PropRadiusY => @"Radius Y";

        /// <summary>
        /// Название свойства: Radius Y point
        /// </summary>
        public static string PropRadiusYPoint => @"Radius Y point";

        /// <summary>
        /// Название свойства: Fill color
        /// </summary>
        public static string PropFillColor => @"Fill color";

        /// <summary>
        /// Признак, что все входные параметры получены
        /// </summary>
        public override bool IsInitialized => _initializeState == EllipseInitializeState.Initialized;

        /// <summary>
        /// Центр эллипса
        /// </summary>
        public Point CenterPoint
        {
            get => _centerPnt;
            // Assigns directly, bypassing the drawing-limit clamp, relation updates and change
            // notifications that SetPropertyValue(PropCenterPoint, ...) applies.
            set
            {
                if (!value.Equals(_centerPnt))
                    _centerPnt = value;
            }
        }

        /// <summary>
        /// Радиус по оси X
        /// </summary>
        public double RadiusX
        {
            get => _radiusX;
            // No drawing info is passed, so only the positive and changed-value checks apply; a
            // value equal to the current radius within MathUtils tolerance is ignored.
            set => SetRadiusX(value, null);
        }

        /// <summary>
        /// Радиус по оси Y
        /// </summary>
        public double RadiusY
        {
            get => _radiusY;
            set => SetRadiusY(value, null);
        }

        /// <summary>
        /// Цвет заливки
        /// </summary>
        public Color FillColor
        {
            get => _fillColor;
            set => _fillColor = value;
        }

        /// <summary>
        /// Левая точка эллипса
        /// </summary>
        public Point LeftPoint => new Point(_centerPnt.X - _radiusX, _centerPnt.Y);

        /// <summary>
        /// Правая точка эллипса
        /// </summary>
        public Point RightPoint => new Point(_centerPnt.X + _radiusX, _centerPnt.Y);

        /// <summary>
        /// Верхняя точка эллипса
        /// </summary>
        public Point TopPoint => new Point(_centerPnt.X, _centerPnt.Y + _radiusY);

        /// <summary>
        /// Нижняя точка эллипса
        /// </summary>
        public Point BotPoint => new Point(_centerPnt.X, _centerPnt.Y - _radiusY);

        #endregion

        /// <summary>
        /// BoundBox геометрии
        /// </summary>
        /// <param name="botLeftPnt">Левый нижний угол</param>
        /// <param name="topRightPnt">Правый верхний угол</param>
        public override void BoundBox(out Point botLeftPnt, out Point topRightPnt)
        {
            // Y grows upward here: BotPoint is center minus RadiusY and TopPoint is center plus
            // it. For center (10,5) with radii 4 and 2 the box runs from (6,3) to (14,7).
            botLeftPnt = new Point(LeftPoint.X, BotPoint.Y);
            topRightPnt = new Point(RightPoint.X, TopPoint.Y);
        }

        /// <summary>
        /// Установить координаты точек, соответствующих геометрии
        /// </summary>
        /// <param name="globalPoint">Глобальные координаты места установки точки</param>
        /// <param name="bInit">Контроллер вызвал для инициализации данных о геометрии</param>
        /// <param name="drawingInfo">Данные о родительском чертеже</param>
        /// <param name="geomUnderPnt">Геометрия. На которой находится задаваемая точка</param>
        public override bool SetPoint(
            Point globalPoint, bool bInit,
            IDrawingInfo drawingInfo = null, IGeometry geomUnderPnt = null)
        {
            // Once all three steps are done, further points change nothing and the call reports
            // false.
            if (IsInitialized)
                return false;

            globalPoint = GetPointInsideDrawing(globalPoint, drawingInfo);
            // Step one: the clicked point becomes the center.
            if (_initializeState == EllipseInitializeState.SetCenterPoint)
            {
                bool b = SetPropertyValue(
                    PropCenterPoint, globalPoint,
                    true, drawingInfo, geomUnderPnt);

                // A call with bInit false updates the geometry without advancing the step, so the
                // next call sets the same property again.
                if (bInit)
                    _initializeState = EllipseInitializeState.SetRadiusX;

                return b;
            }

            if (_initializeState == EllipseInitializeState.SetRadiusX)
            {
                // The radius comes from the straight-line distance to the center, not from the X
                // difference: with center (0,0) and point (3,4) it is 5.
                bool b = SetPropertyValue(
                    PropRadiusXPoint, globalPoint,
                    true, drawingInfo, geomUnderPnt);
                // The same point also sets the Y radius, so the shape shows as a circle until the
                // Y radius is picked. It runs only if the X radius succeeded, and passes no
                // related geometry, so the Y radius gets no relation from this point.
                b = b && SetPropertyValue(
                         PropRadiusYPoint, globalPoint,
                         true, drawingInfo, null);

                if (bInit)
                    _initializeState = EllipseInitializeState.SetRadiusY;
                
                return b;
            }

            // Final step: only the Y radius changes, and the ellipse counts as initialized
            // afterwards.
            if (_initializeState == EllipseInitializeState.SetRadiusY)
            {
                bool b = SetPropertyValue(
                    PropRadiusYPoint, globalPoint,
                    true, drawingInfo, geomUnderPnt);

                if (bInit)
                    _initializeState = EllipseInitializeState.Initialized;

                return b;
            }

            // Any other state adds nothing.
            return false;
        }

        /// <summary>
        /// Отрисовка геометрии
        /// </summary>
        /// <param name="cs">Текущая система координат</param>
        /// <param name="selectionParameters">Параметры выделенных геометрий. Если null - геометрия не выделена</param>
        /// <param name="dc">Контекст отрисовки</param>
        public override void Draw(ICoordinateSystem cs, ISelectionDisplayParameters selectionParameters, DrawingContext dc)
        {
            // Nothing is drawn without a coordinate system or a drawing context.
            if (cs == null)
                return;

            if (dc == null)
                return;

            var localCenterPnt = cs.GetLocalPoint(_centerPnt);
            // Both radii are multiplied by the one factor from cs.GetScale(); at scale 2 a radius
            // of 3 becomes 6 local units.
            double localRadiusX = cs.GetScale() * _radiusX;
            double localRadiusY = cs.GetScale() * _radiusY;

            var pen = GetBorderPen(selectionParameters);
            Brush fillBrush = new SolidColorBrush(_fillColor);

            dc.DrawEllipse(fillBrush, pen, localCenterPnt, localRadiusX, localRadiusY);

            // Область захвата
            // Рисуется, если выделена геометрия - чтобы было легче захватить линию
            if (selectionParameters != null && MathUtils.DGT(selectionParameters.MouseHoverDistance, 0))
            {
                // An invisible pen, as thick as the border plus the hover distance, widens the
                // clickable band around the outline without changing how it looks. It is drawn
                // only for a selected geometry with a hover distance above zero.
                var hitLinePen = new Pen(new SolidColorBrush(Colors.Transparent), BorderThickness + selectionParameters.MouseHoverDistance);
                dc.DrawEllipse(null, hitLinePen, localCenterPnt, localRadiusX, localRadiusY);
            }
        }

        /// <summary>
        /// Возвращает глобальные координаты всех точек захвата геометрии
        /// </summary>
        public override Dictionary<IGeometryGripPoint, Point> GetGripPoints()
        {
            // Exactly five grips: center and the four axis extremes, each keyed by this geometry's
            // GUID and its GripIndexes value. RadiusX and RadiusY are not grips; they serve only
            // as dependency keys.
            var dic = new Dictionary<IGeometryGripPoint, Point>();

            // CenterPoint
            dic.Add(new GeometryGripPoint(GeometryGuid, (int) GripIndexes.CenterPoint), _centerPnt);

            // LeftPoint
            dic.Add(new GeometryGripPoint(GeometryGuid, (int) GripIndexes.LeftPoint), LeftPoint);

            // RightPoint
            dic.Add(new GeometryGripPoint(GeometryGuid, (int) GripIndexes.RightPoint), RightPoint);

            // TopPoint
            dic.Add(new GeometryGripPoint(GeometryGuid, (int) GripIndexes.TopPoint), TopPoint);

            // BottomPoint
            dic.Add(new GeometryGripPoint(GeometryGuid, (int) GripIndexes.BottomPoint), BotPoint);

            return dic;
        }

        /// <summary>
        /// Установка точки захвата
        /// </summary>
        public override bool SetGripPoint(
            IGeometryGripPoint gripPntInfo,
            Point gripGlobalPoint,
            IDrawingInfo drawingInfo = null, IGeometry geomUnderPnt = null)
        {
            // Grips that are null or belong to another geometry are refused.
            if (gripPntInfo == null)
                return false;

            if (gripPntInfo.GeometryGuid != GeometryGuid)
                return false;

            if (gripPntInfo.GripIndex == (int) GripIndexes.CenterPoint)
            {
                return SetPropertyValue(
                    PropCenterPoint, gripGlobalPoint,
                    true, drawingInfo, geomUnderPnt);
            }

            // The left and right grips both set the X radius as the distance from the center, so
            // either one resizes both sides evenly. Dragging the left grip to (-3,4) with the
            // center at (0,0) gives RadiusX 5.
            if (gripPntInfo.GripIndex == (int) GripIndexes.LeftPoint ||
                gripPntInfo.GripIndex == (int) GripIndexes.RightPoint)
            {
                return SetPropertyValue(
                    PropRadiusXPoint, gripGlobalPoint,
                    true, drawingInfo, geomUnderPnt);
            }

            // The top and bottom grips work the same way for the Y radius.
            if (gripPntInfo.GripIndex == (int) GripIndexes.TopPoint ||
                gripPntInfo.GripIndex == (int) GripIndexes.BottomPoint)
            {
                return SetPropertyValue(
                    PropRadiusYPoint, gripGlobalPoint,
                    true, drawingInfo, geomUnderPnt);
            }

            return false;
        }

        /// <summary>
        /// Положение геометрии относительно зоны выделения
        /// </summary>
        public override PlacementInAreaState GetPlacementState(Rect rectangle)
        {
            // The result depends only on these five points. All five inside means Inside, none
            // inside means Outside, and any mix means PartialOutside.
            bool b1 = rectangle.Contains(_centerPnt);
            bool b2 = rectangle.Contains(LeftPoint);
            bool b3 = rectangle.Contains(RightPoint);
            bool b4 = rectangle.Contains(TopPoint);
            bool b5 = rectangle.Contains(BotPoint);

            if (b1 && b2 && b3 && b4 && b5)
                return PlacementInAreaState.Inside;

            if (!b1 && !b2 && !b3 && !b4 && !b5)
                return PlacementInAreaState.Outside;

            return PlacementInAreaState.PartialOutside;
        }

        /// <summary>
        /// Возвращает ближайшую точку на эллипсе
        /// </summary>
        public override Point GetNearestPoint(Point globalPnt)
        {
            // Newton's method on the parameter t of the point (a·cos t, b·sin t), run for at most
            // 10 steps.
            int iterationsCount = 10;
            var axisA = _radiusX;
            var axisB = _radiusY;
            // The step tolerance is in radians, scaled so a step covers about 0.1 units of arc on
            // the longer axis; with a radius of 50 it is 0.002.
            var absoluteTolerance = 0.1 / Math.Max(axisA, axisB);

            // The query point is shifted so the ellipse is centered at the origin.
            var ellipsPoint = new Point(globalPnt.X - _centerPnt.X, globalPnt.Y - _centerPnt.Y);

            // Starting guess: the query point's angle after scaling the ellipse into a circle. A
            // point at the center starts at t = 0.
            var ti = Math.Atan2(axisA * ellipsPoint.Y, axisB * ellipsPoint.X);

            for (int i = 0; i < iterationsCount; i++)
            {
                double cosTi = Math.Cos(ti);
                double sinTi = Math.Sin(ti);

                // df1 is minus half the derivative of the squared distance to the query point, so
                // its zero marks a nearest or farthest candidate.
                double df1Ti =
                    (axisA * axisA - axisB * axisB) * cosTi * sinTi
                    - ellipsPoint.X * axisA * sinTi + ellipsPoint.Y * axisB * cosTi;

                // df2 is the derivative of df1 with respect to t, which makes df1/df2 the Newton
                // step.
                double df2Ti =
                    (axisA * axisA - axisB * axisB) * (cosTi * cosTi - sinTi * sinTi)
                    - ellipsPoint.X * axisA * cosTi - ellipsPoint.Y * axisB * sinTi;

                var diff = df1Ti / df2Ti;
                ti -= diff;
                if (MathUtils.DLT(Math.Abs(diff), absoluteTolerance))
                {
                    break;
                }
            }

            // The point at the last t is returned even if the tolerance was never reached within
            // the 10 steps.
            return new Point(
                _centerPnt.X + axisA * Math.Cos(ti),
                _centerPnt.Y + axisB * Math.Sin(ti));
        }

        /// <summary>
        /// Тащить геометрию за выбранную точку
        /// </summary>
        public override void DoDragDrop(Point dragDropGlobalPoint, IDrawingInfo drawingInfo)
        {
            // Moves the center to the given point with clamping and notification. Because no
            // related geometry is passed, any relation on the center is replaced by none.
            SetPropertyValue(
                PropCenterPoint, dragDropGlobalPoint, true, drawingInfo, null);
        }

        /// <summary>
        /// Клонирует геометрию
        /// </summary>
        protected override IGeometry CloneGeometry(
            ref Dictionary<IGeometry, IGeometry> oldToNewGeometryMap)
        {
            // The constructor carries center and radii; CopyProperties then adds the base
            // properties and the fill colour.
            var clonedGeometry = new Ellipse(CenterPoint, RadiusX, RadiusY);
            clonedGeometry.CopyProperties(this);

            // The map is optional; when given, it records original-to-clone so callers can remap
            // references between cloned geometries.
            oldToNewGeometryMap?.Add(this, clonedGeometry);

            return clonedGeometry;
        }

        /// <summary>
        /// Копирование свойств
        /// </summary>
        protected override void CopyProperties(BaseGeometry geometry)
        {
            base.CopyProperties(geometry);

            // The fill colour is copied only when the source is also an Ellipse.
            var newGeometry = geometry as Ellipse;

            if (newGeometry == null)
                return;

            FillColor = newGeometry.FillColor;
        }

        /// <summary>
        /// Получить список отображаемых свойств
        /// </summary>
        public override List<string> GetDisplayProperties()
        {
            // The base list is extended, or a new one is used if the base returns null. Only
            // scalar coordinates are listed, not the center or radius points.
            var list = base.GetDisplayProperties() ?? new List<string>();

            list.Add(PropCenterPointX);
            list.Add(PropCenterPointY);
            list.Add(PropRadiusX);
            list.Add(PropRadiusY);
            list.Add(PropFillColor);

            return list;
        }

        /// <summary>
        /// Список свойств геометрии, которые необходимо отображать в качестве элемента управления
        /// </summary>
        public override List<string> GetDisplayGeometryProperties()
        {
            // Unlike GetDisplayProperties, this list omits the fill colour and does not include
            // the base entries.
            return new List<string>
            {
                PropCenterPointX,
                PropCenterPointY,
                PropRadiusX,
                PropRadiusY
            };
        }

        /// <summary>
        /// Получить значение свойства по строковому идентификатору
        /// </summary>
        public override object GetPropertyValue(string strPropertySystemName)
        {
            // The radius point names are not handled here and fall through to the base class.
            if (strPropertySystemName == PropCenterPoint)
                return _centerPnt;

            if (strPropertySystemName == PropCenterPointX)
                return _centerPnt.X;

            if (strPropertySystemName == PropCenterPointY)
                return _centerPnt.Y;

            if (strPropertySystemName == PropRadiusX)
                return _radiusX;

            if (strPropertySystemName == PropRadiusY)
                return _radiusY;

            if (strPropertySystemName == PropFillColor)
                return _fillColor;

            return base.GetPropertyValue(strPropertySystemName);
        }

        /// <summary>
        /// Установка нового значения свойства
        /// </summary>
        public override bool SetPropertyValue(
            string strPropertySystemName,
            object propertyValue,
            bool bNotifyPropertyChanged,
            IDrawingInfo drawingInfo, IGeometry relatedGeometry)
        {
            // A read-only geometry accepts only a change to the read-only flag itself.
            if (IsReadOnly && strPropertySystemName != PropReadonly)
                return false;

            // Names that do not belong to the ellipse go to the base implementation.
            if ((PropCenterPoint == strPropertySystemName ||
                 PropCenterPointX == strPropertySystemName ||
                 PropCenterPointY == strPropertySystemName ||
                 PropRadiusX == strPropertySystemName ||
                 PropRadiusXPoint == strPropertySystemName ||
                 PropRadiusY == strPropertySystemName ||
                 PropRadiusYPoint == strPropertySystemName ||
                 strPropertySystemName == PropFillColor) == false)
            {
                return base.SetPropertyValue(
                    strPropertySystemName, propertyValue,
                    bNotifyPropertyChanged, drawingInfo, relatedGeometry);
            }

            // Попробуем задать новый параметр. Если удачно - оно присвоится в функции
            bool bRes = SetProperty(
                strPropertySystemName, propertyValue,
                drawingInfo, relatedGeometry, true);

            // Setting any name that starts with "Center point" notifies all three center names, so
            // point, X and Y views refresh together; setting "Center point X" raises "Center
            // point", "Center point X" and "Center point Y". Radius point names notify under their
            // own name only.
            if (bRes & bNotifyPropertyChanged)
            {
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

            return bRes;
        }

        /// <summary>
        /// Перемещает геометрию
        /// </summary>
        public override bool Move(Vector moveOffset, IDrawingInfo drawingInfo, bool bRemoveDependencies)
        {
            // Calls SetProperty directly, so no change event is raised. Drawing limits can shift
            // the center by less than the offset. bRemoveDependencies decides whether the center
            // relation is reset to none.
            var newCenter = CenterPoint + moveOffset;
            return SetProperty(
                PropCenterPoint, newCenter, drawingInfo, null, bRemoveDependencies);
        }

        /// <summary>
        /// Возвращает объект, описывающий указанную точку на геометрии. Геометрия не изменяется
        /// </summary>
        public override IGeometryRelation GetRelation(Point pointOnGeom)
        {
            // Describing the point is left to EllipseGeomRelation; this geometry is not modified.
            return EllipseGeomRelation.GetEllipseGeometryRelation(this, pointOnGeom);
        }

        /// <summary>
        /// Возвращает координаты точки, описанной связью
        /// </summary>
        public override bool GetPointOnGeometry(IGeometryRelation geomRelation, out Point pointOnGeom)
        {
            // The out value has to be assigned; any relation that is not an EllipseGeomRelation
            // yields (0,0) and false.
            pointOnGeom = new Point(0, 0);

            var parsedRelation = geomRelation as EllipseGeomRelation;
            if (parsedRelation == null)
                return false;

            return parsedRelation.GetPointOnGeometry(this, out pointOnGeom);
        }

        /// <summary>
        /// Нотификация геометрии, что изменилась другая геометрия, от которой она зависит
        /// </summary>
        public override void OnDependencyFired(IGeometry geom)
        {
            // Without a source geometry there is nothing to match relations against.
            if (geom == null)
                return;

            // Keys are copied to a list first, so the loop does not enumerate the dictionary
            // itself while SetPropertyValue below updates relations.
            var dependenciesIndexes = Dependencies.Keys.ToList();
            foreach (int index in dependenciesIndexes)
            {
                var relations = Dependencies[index];
                if (relations == null)
                    continue;

                foreach (var relation in relations)
                {
                    if (relation.GeometryGuid != geom.GeometryGuid)
                        continue;

                    Point pointOnGeom;
                    if (!geom.GetPointOnGeometry(relation, out pointOnGeom))
                    {
                        continue;
                    }

                    // Only the center and the two radius keys map to a settable point; relations
                    // stored under other indexes are skipped.
                    var pntPropName = string.Empty;
                    if (index == (int) GripIndexes.CenterPoint)
                        pntPropName = PropCenterPoint;
                    else if (index == (int) GripIndexes.RadiusX)
                        pntPropName = PropRadiusXPoint;
                    else if (index == (int) GripIndexes.RadiusY)
                        pntPropName = PropRadiusYPoint;

                    // Если не было зависимости от точки, её не обрабатываем
                    if (string.IsNullOrEmpty(pntPropName))
                    {
                        continue;
                    }

                    // The new point is applied without change events, with geom as the related
                    // geometry so the relation is rebuilt at the new position. The break allows
                    // one update per index.
                    SetPropertyValue(pntPropName, pointOnGeom, false, null, geom);
                    break;
                }
            }
        }

        /// <summary>
        /// Возвращает координаты фокусов эллипса
        /// </summary>
        public void GetFocusPoints(out Point f1, out Point f2)
        {
            // c is the center-to-focus distance, sqrt(|a² − b²|); radii 5 and 3 give c = 4.
            var c = Math.Sqrt(Math.Abs(RadiusX * RadiusX - RadiusY * RadiusY));
            if (MathUtils.DEQ(RadiusX, RadiusY))
            {
                // Если эллипс круг - вырождается в точку
                f1 = CenterPoint;
                f2 = CenterPoint;
            }
            else if (MathUtils.DGT(RadiusX, RadiusY))
            {
                // When the X radius is longer the foci lie on the horizontal axis: with center
                // (0,0) and radii 5 and 3 they are (-4,0) and (4,0).
                f1 = CenterPoint;
                f1.X = f1.X - c;
                f2 = CenterPoint;
                f2.X = f2.X + c;
            }
            else
            {
                // When the Y radius is longer the foci lie on the vertical axis instead.
                f1 = CenterPoint;
                f1.Y = f1.Y - c;
                f2 = CenterPoint;
                f2.Y = f2.Y + c;
            }
        }

        /// <summary>
        /// Возвращает набор точек, описывающих аппроксимацию эллипса. Замкнутый контур
        /// </summary>
        public List<Point> GetApproximationPoints(double rDefTolerance = 0.001)
        {
            // Seeded at angles 0, π and 2π, so the first and last points coincide and the contour
            // closes. The sorted keys keep the points in angle order while ArcEllipseApproximate
            // adds intermediate points within rDefTolerance.
            var dicPntAngle = new SortedDictionary<double, Point>
            {
                {0, GeometryUtils.GetEllipsePointByAngle(CenterPoint, RadiusX, RadiusY, 0)},
                {Math.PI, GeometryUtils.GetEllipsePointByAngle(CenterPoint, RadiusX, RadiusY, Math.PI)},
                {2 * Math.PI, GeometryUtils.GetEllipsePointByAngle(CenterPoint, RadiusX, RadiusY, 2 * Math.PI)}
            };

            bool bApprox = GeometryUtils.ArcEllipseApproximate(ref dicPntAngle,
                CenterPoint, RadiusX, RadiusY,
                rDefTolerance);

            // If the approximation fails, an empty list is returned instead of the partial one.
            return bApprox
                ? dicPntAngle.Values.ToList()
                : new List<Point>();
        }

        /// <summary>
        /// Задает новое значение радиуса по X
        /// </summary>
        private void SetRadiusX(double radius, IDrawingInfo drawingInfo)
        {
            // A radius that is not positive, or equal to the current one within tolerance, is
            // ignored.
            if (MathUtils.DGT(radius, 0)
                && MathUtils.DNE(radius, _radiusX)
            )
            {
                double newRadiusValue = radius;

                // Проверка ограничивающего прямоугольника
                if (drawingInfo != null && drawingInfo.IsLimited)
                {
                    // The radius is shrunk so the ellipse stays between the left and right limits;
                    // a NaN bound means no limit on that side. With center X 10, left limit 4 and
                    // a request of 8, the radius becomes 6.
                    if (!double.IsNaN(drawingInfo.BotLeftDrawingPoint.X)
                        && MathUtils.DLT(_centerPnt.X - newRadiusValue, drawingInfo.BotLeftDrawingPoint.X))
                        newRadiusValue = _centerPnt.X - drawingInfo.BotLeftDrawingPoint.X;

                    if (!double.IsNaN(drawingInfo.TopRightDrawingPoint.X)
                        && MathUtils.DGT(_centerPnt.X + newRadiusValue, drawingInfo.TopRightDrawingPoint.X))
                        newRadiusValue = drawingInfo.TopRightDrawingPoint.X - _centerPnt.X;
                }

                // If the center sits on or beyond a limit, the clamped value is not positive and
                // the old radius is kept.
                if (MathUtils.DGT(newRadiusValue, 0))
                    _radiusX = newRadiusValue;
            }
        }

        /// <summary>
        /// Задает новое значение радиуса по Y
        /// </summary>
        private void SetRadiusY(double radius, IDrawingInfo drawingInfo)
        {
            // Same rules as SetRadiusX, applied along Y against the bottom and top limits.
            if (MathUtils.DGT(radius, 0)
                && MathUtils.DNE(radius, _radiusY)
            )
            {
                double newRadiusValue = radius;

                // Проверка ограничивающего прямоугольника
                if (drawingInfo != null && drawingInfo.IsLimited)
                {
                    // With center Y 5, bottom limit 0 and a request of 7, the radius becomes 5.
                    if (!double.IsNaN(drawingInfo.BotLeftDrawingPoint.Y)
                        && MathUtils.DLT(_centerPnt.Y - newRadiusValue, drawingInfo.BotLeftDrawingPoint.Y))
                        newRadiusValue = _centerPnt.Y - drawingInfo.BotLeftDrawingPoint.Y;

                    if (!double.IsNaN(drawingInfo.TopRightDrawingPoint.Y)
                        && MathUtils.DGT(_centerPnt.Y + newRadiusValue, drawingInfo.TopRightDrawingPoint.Y))
                        newRadiusValue = drawingInfo.TopRightDrawingPoint.Y - _centerPnt.Y;
                }

                if (MathUtils.DGT(newRadiusValue, 0))
                    _radiusY = newRadiusValue;
            }
        }

        /// <summary>
        /// Устанавливает новое значение центральной точки геометрии
        /// </summary>
        private void SetCenterPoint(Point newCenterPnt, IDrawingInfo drawingInfo)
        {
            // Проверка ограничивающего прямоугольника
            if (drawingInfo != null && drawingInfo.IsLimited)
            {
                // The center is shifted, not the radius shrunk, to keep the ellipse within the
                // limits. With left limit 0, RadiusX 3 and requested X 1, X becomes 3.
                if (!double.IsNaN(drawingInfo.BotLeftDrawingPoint.X))
                {
                    if (MathUtils.DLT(newCenterPnt.X - RadiusX, drawingInfo.BotLeftDrawingPoint.X))
                        newCenterPnt.X = drawingInfo.BotLeftDrawingPoint.X + RadiusX;
                }

                if (!double.IsNaN(drawingInfo.BotLeftDrawingPoint.Y))
                {
                    if (MathUtils.DLT(newCenterPnt.Y - RadiusY, drawingInfo.BotLeftDrawingPoint.Y))
                        newCenterPnt.Y = drawingInfo.BotLeftDrawingPoint.Y + RadiusY;
                }

                // The right and top checks run after the left and bottom ones, so they decide the
                // result when the ellipse is wider or taller than the drawing area.
                if (!double.IsNaN(drawingInfo.TopRightDrawingPoint.X))
                {
                    if (MathUtils.DGT(newCenterPnt.X + RadiusX, drawingInfo.TopRightDrawingPoint.X))
                        newCenterPnt.X = drawingInfo.TopRightDrawingPoint.X - RadiusX;
                }

                if (!double.IsNaN(drawingInfo.TopRightDrawingPoint.Y))
                {
                    if (MathUtils.DGT(newCenterPnt.Y + RadiusY, drawingInfo.TopRightDrawingPoint.Y))
                        newCenterPnt.Y = drawingInfo.TopRightDrawingPoint.Y - RadiusY;
                }
            }

            _centerPnt = newCenterPnt;
        }

        /// <summary>
        /// Присвоить новое значение свойству
        /// </summary>
        private bool SetProperty(string strPropertySystemName, object propertyValue,
            IDrawingInfo drawingInfo, IGeometry relatedGeometry, bool bUpdateDependencies)
        {
            // Each branch returns true once it accepts a value. A value of the wrong type, or one
            // that fails conversion, drops through to the final false.
            if (PropCenterPoint == strPropertySystemName)
            {
                if (propertyValue is Point point)
                {
                    Point newCenterPnt = point;
                    SetCenterPoint(newCenterPnt, drawingInfo);

                    if (bUpdateDependencies)
                    {
                        IGeometryRelation rel = null;
                        // The relation is taken at the center after clamping, and a geometry is
                        // never related to itself.
                        if (relatedGeometry != null && relatedGeometry != this)
                            rel = relatedGeometry.GetRelation(CenterPoint);

                        SetRelation((int) GripIndexes.CenterPoint, rel, true);
                    }

                    return true;
                }
            }

            if (PropCenterPointX == strPropertySystemName)
            {
                try
                {
                    Point newCenterPnt = _centerPnt;
                    newCenterPnt.X = Convert.ToDouble(propertyValue);
                    SetCenterPoint(newCenterPnt, drawingInfo);

                    if (bUpdateDependencies)
                    {
                        IGeometryRelation rel = null;
                        if (relatedGeometry != null && relatedGeometry != this)
                            rel = relatedGeometry.GetRelation(CenterPoint);

                        SetRelation((int) GripIndexes.CenterPoint, rel, true);
                    }

                    return true;
                }
                catch
                {
                    // ignored
                }
            }

            if (PropCenterPointY == strPropertySystemName)
            {
                try
                {
                    Point newCenterPnt = _centerPnt;
                    newCenterPnt.Y = Convert.ToDouble(propertyValue);
                    SetCenterPoint(newCenterPnt, drawingInfo);

                    if (bUpdateDependencies)
                    {
                        IGeometryRelation rel = null;
                        if (relatedGeometry != null && relatedGeometry != this)
                            rel = relatedGeometry.GetRelation(CenterPoint);

                        SetRelation((int) GripIndexes.CenterPoint, rel, true);
                    }

                    return true;
                }
                catch
                {
                    // ignored
                }
            }

            if (PropRadiusX == strPropertySystemName)
            {
                try
                {
                    double tmpRadius = Convert.ToDouble(propertyValue);
                    SetRadiusX(tmpRadius, drawingInfo);

                    if (bUpdateDependencies)
                    {
                        // A radius typed as a number clears any relation on that radius.
                        SetRelation((int) GripIndexes.RadiusX, null, true);
                    }

                    return true;
                }
                catch
                {
                    // ignored
                }
            }

            if (PropRadiusXPoint == strPropertySystemName)
            {
                if (propertyValue is Point p)
                {
                    // Корректируем координату по границам в функции нахождения радиуса
                    double tmpRadius = (p - _centerPnt).Length;
                    SetRadiusX(tmpRadius, drawingInfo);

                    if (bUpdateDependencies)
                    {
                        // Если не удалось задать выбранное значение - рисуем по используемому радиусу
                        if (MathUtils.DNE(RadiusX, tmpRadius))
                        {
                            var vec = p - _centerPnt;
                            vec.Normalize();
                            p = _centerPnt + RadiusX * vec;
                        }

                        IGeometryRelation rel = null;
                        if (relatedGeometry != null && relatedGeometry != this)
                            rel = relatedGeometry.GetRelation(p);

                        SetRelation((int) GripIndexes.RadiusX, rel, true);
                    }

                    return true;
                }
            }

            if (PropRadiusY == strPropertySystemName)
            {
                try
                {
                    double tmpRadius = Convert.ToDouble(propertyValue);
                    SetRadiusY(tmpRadius, drawingInfo);

                    if (bUpdateDependencies)
                    {
                        // As with the X radius, a numeric Y radius clears its relation.
                        SetRelation((int) GripIndexes.RadiusY, null, true);
                    }

                    return true;
                }
                catch
                {
                    // ignored
                }
            }

            if (PropRadiusYPoint == strPropertySystemName)
            {
                if (propertyValue is Point p)
                {
                    // Корректируем координату по границам в функции нахождения радиуса
                    double tmpRadius = (p - _centerPnt).Length;
                    SetRadiusY(tmpRadius, drawingInfo);

                    if (bUpdateDependencies)
                    {
                        // Если не удалось задать выбранное значение - рисуем по используемому радиусу
                        if (MathUtils.DNE(RadiusY, tmpRadius))
                        {
                            var vec = p - _centerPnt;
                            vec.Normalize();
                            p = _centerPnt + RadiusY * vec;
                        }

                        IGeometryRelation rel = null;
                        if (relatedGeometry != null && relatedGeometry != this)
                            rel = relatedGeometry.GetRelation(p);

                        SetRelation((int) GripIndexes.RadiusY, rel, true);
                    }

                    return true;
                }
            }

            if (PropFillColor == strPropertySystemName)
            {
                // Accepts a Color directly, or a non-empty string parsed by the WPF
                // ColorConverter, such as "Red" or "#FF0000". An unparsable string leaves the
                // colour unchanged and returns false. Changing the fill colour never touches
                // relations.
                if (propertyValue is Color cr)
                {
                    _fillColor = cr;
                    return true;
                }

                if (propertyValue is string s)
                {
                    if (!string.IsNullOrEmpty(s))
                    {
                        try
                        {
                            _fillColor = (Color) ColorConverter.ConvertFromString(s);
                            return true;
                        }
                        catch
                        {
                            // ignored
                        }
                    }
                }
            }

            return false;
        }
    }
}
