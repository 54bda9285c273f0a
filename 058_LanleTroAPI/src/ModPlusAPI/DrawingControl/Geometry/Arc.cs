/*
 * Models a circular arc through three points: the first and third are its ends, and the second
 * decides which way the arc runs between them. Center, radius, sweep direction and the large-arc
 * flag are not stored; CalculateRadiusAndCenter and CalcStartEndPnt recompute them from the three
 * points on every query. A new arc is built click by click through SetPoint. Later edits run
 * SetPropertyValue, then SetProperty, then SetFirstPoint, SetSecondPoint or SetThirdPoint, which
 * keep an initialized arc inside a limited drawing area. The four extreme-point calculations feed
 * BoundBox, GetPlacementState and those border checks.
 */
namespace ModPlusAPI.DrawingControl.Geometry
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media;

    /// <summary>
    /// Дуга, построенная по трем точкам
    /// </summary>
    public class Arc : ShapeGeometry, DrawingControl.Interfaces.IGeometryApproximation
    {
        #region prop strings

        /// <summary>
        /// System names that GetPropertyValue, SetPropertyValue and SetProperty match by exact
        /// string equality. Each X and Y name begins with its point's name. SetPropertyValue relies
        /// on this through StartsWith to raise change events for the whole point group.
        /// </summary>
        public static string PropFirstPoint = "First point";

        public static string PropFirstPointX = "First point X";

        public static string PropFirstPointY = "First point Y";

        public static string PropSecondPoint = "Second point";

        public static string PropSecondPointX = "Second point X";

        public static string PropSecondPointY = "Second point Y";

        public static string PropThirdPoint = "Third point";

        public static string PropThirdPointX = "Third point X";

        public static string PropThirdPointY = "Third point Y";

        public static string PropCenterPoint = "Center point";
        #endregion

        #region Fields

        /// <summary>
        /// Position in the click-by-click construction: SetFirstPoint, SetSecondPoint,
        /// SetThirdPoint, then Initialized. SetPoint advances it, and Draw uses it to choose
        /// between a line and an arc. Before Initialized the three point setters only clamp through
        /// GetPointInsideDrawing; after it they run the border logic instead.
        /// </summary>
        private DrawingControl.Enums.ArcInitializeState _initializeState;
        /// <summary>
        /// CalcStartEndPnt returns the first and third points unchanged as start and end. The
        /// second point only has to lie on the arc between them, and its position decides the
        /// sweep. All three are global drawing coordinates, which Draw converts through
        /// cs.GetLocalPoint.
        /// </summary>
        private Point _firstPnt;
        private Point _secondPnt;
        private Point _thirdPnt;

        /// <summary>
        /// Grip numbers shared by GetGripPoints, SetGripPoint, the SetRelation calls in SetProperty
        /// and OnDependencyFired, which maps each Dependencies key back to a point through them.
        /// The same number must mean the same point in all of these places.
        /// </summary>
        internal enum GripIndexes
        {
            FirstPoint = 1,
            SecondPoint = 2,
            ThirdPoint = 3,
            CenterPoint = 4
        }

        /// <summary>
        /// Sides of the drawing limits. GetCheckBordersList returns them in an order chosen by
        /// quadrant and sweep, and SetFirstPoint and SetThirdPoint test the sides in that order.
        /// </summary>
        private enum CheckBorder
        {
            Left = 1,
            Top = 2,
            Right = 3,
            Bot = 4
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="Arc"/> class.
        /// </summary>
        internal Arc()
        {
            Name = "ArcGeometry";

            // The points stay at their default (0,0) until the first SetPoint call. This state
            // makes SetPoint accept clicks, and Draw shows only the line from the first point to
            // the second.
            _initializeState = DrawingControl.Enums.ArcInitializeState.SetFirstPoint;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Arc"/> class.
        /// </summary>
        public Arc(Point firstPnt, Point secondPnt, Point thirdPnt)
        {
            Name = "ArcGeometry";

            _firstPnt = firstPnt;
            _secondPnt = secondPnt;
            _thirdPnt = thirdPnt;

            // A fully given arc skips the click sequence, so SetPoint refuses it at once. The
            // points are stored as given, without the GetPointInsideDrawing clamp or the border
            // handling. CloneGeometry uses this constructor, so every clone starts Initialized.
            _initializeState = DrawingControl.Enums.ArcInitializeState.Initialized;
        }

        /// <summary>
        /// Инициализирован ли геометрический примитив (готов к дальнейшему решению)
        /// </summary>
        public override bool IsInitialized
        {
            get
            {
                return _initializeState == DrawingControl.Enums.ArcInitializeState.Initialized;
            }
        }

        /// <summary>
        /// Первая точка
        /// </summary>
        public Point FirstPoint
        {
            get
            {
                return _firstPnt;
            }
            set
            {
                // Assigns the field directly. Unlike SetPropertyValue with PropFirstPoint, it
                // applies no clamping, leaves relations unchanged and raises no change
                // notification; the same holds for the second and third point setters.
                if (!value.Equals(_firstPnt))
                    _firstPnt = value;
            }
        }

        /// <summary>
        /// Вторая точка
        /// </summary>
        public Point SecondPoint
        {
            get
            {
                return _secondPnt;
            }
            set
            {
                if (!value.Equals(_secondPnt))
                    _secondPnt = value;
            }
        }

        /// <summary>
        /// Третья точка
        /// </summary>
        public Point ThirdPoint
        {
            get
            {
                return _thirdPnt;
            }
            set
            {
                if (!value.Equals(_thirdPnt))
                    _thirdPnt = value;
            }
        }

        /// <summary>
        /// Центр дуги
        /// </summary>
        public Point CenterPoint
        {
            get
            {
                // Центр дуги
                Point centerPnt;

                // радиус дуги
                double radius;

                // Recomputed on each call. When CalculateRadiusAndCenter fails, for example while
                // all three points coincide right after the first click, (0,0) is returned, so a
                // (0,0) result can mean either case.
                if (CalculateRadiusAndCenter(_firstPnt, _secondPnt, _thirdPnt, out centerPnt, out radius))
                    return centerPnt;
                return new Point(0, 0);
            }
        }

        /// <summary>
        /// Радиус дуги
        /// </summary>
        public double Radius
        {
            get
            {
                // радиус дуги
                double radius;

                // Центр дуги
                Point centerPnt;

                // For points (-1,0), (0,1) and (1,0) this gives 1, with center (0,0). First and
                // second points that share an X make the computation fail, and 0 is returned.
                if (CalculateRadiusAndCenter(_firstPnt, _secondPnt, _thirdPnt, out centerPnt, out radius))
                    return radius;
                return 0;
            }
        }

        /// <summary>
        /// LeftPoint дуги
        /// </summary>
        public Point LeftPoint
        {
            get
            {
                // The smallest-X point of the arc itself, not of its full circle, or (0,0) when no
                // circle exists. RightPoint, TopPoint and BotPoint follow the same pattern through
                // their own calculation methods.
                return CalculateLeftPoint(FirstPoint, SecondPoint, ThirdPoint);
            }
        }

        /// <summary>
        /// RightPoint дуги
        /// </summary>
        public Point RightPoint
        {
            get
            {
                return CalculateRightPoint(FirstPoint, SecondPoint, ThirdPoint);
            }
        }

        /// <summary>
        /// TopPoint дуги
        /// </summary>
        public Point TopPoint
        {
            get
            {
                return CalculateTopPoint(FirstPoint, SecondPoint, ThirdPoint);
            }
        }

        /// <summary>
        /// BotPoint дуги
        /// </summary>
        public Point BotPoint
        {
            get
            {
                return CalculateBotPoint(FirstPoint, SecondPoint, ThirdPoint);
            }
        }

        /// <summary>
        /// Определение IBoundedObject - вычисление минимально ограничивающего прямоугольника
        /// </summary>
        public override void BoundBox(out Point botLeftPnt, out Point topRightPnt)
        {
            // X comes from the leftmost and rightmost arc points and Y from the lowest and
            // highest; top means the larger Y in these computations. For the arc (0.8,0.6), (1,0),
            // (0.6,-0.8), with center (0,0), radius 1, Clockwise and not large, the box runs from
            // (0.6,-0.8) to (1,0.6).
            botLeftPnt = new Point(LeftPoint.X, BotPoint.Y);

            topRightPnt = new Point(RightPoint.X, TopPoint.Y);
        }

        /// <summary>
        /// Установка координат для инициализации объекта
        /// </summary>
        /// <param name="bInit">Признак инициализации объекта (после инициализации объект становится неизменяемым)</param>
        public override bool SetPoint(
            Point globalPoint,
            bool bInit,
            DrawingControl.Interfaces.IDrawingInfo drawingInfo = null,
            DrawingControl.Interfaces.IGeometry geomUnderPnt = null)
        {
            // Once Initialized, the click sequence is over and every call is refused. Later edits
            // go through SetPropertyValue, the grip methods, Move or DoDragDrop.
            if (IsInitialized)
                return false;

            // Установка точки в пределах области видимости
            globalPoint = GetPointInsideDrawing(globalPoint, drawingInfo);

            // Установка первой точки
            if (_initializeState == DrawingControl.Enums.ArcInitializeState.SetFirstPoint)
            {
                // First click: all three points take the same position, so Draw's first-to-second
                // line has zero length and the later states start from this point. Only the first
                // point gets geomUnderPnt for its relation; the other two get null, so SetProperty
                // stores no relation for them. The && chain stops at the first failed write, for
                // example when IsReadOnly makes SetPropertyValue return false.
                bool fl = SetPropertyValue(PropFirstPoint, globalPoint, true, drawingInfo, geomUnderPnt);
                fl = fl && SetPropertyValue(PropSecondPoint, globalPoint, true, drawingInfo, null);
                fl = fl && SetPropertyValue(PropThirdPoint, globalPoint, true, drawingInfo, null);

                // Установка точек
                if (bInit)
                    _initializeState = DrawingControl.Enums.ArcInitializeState.SetSecondPoint;

                // With bInit false the points move but the state stays. Repeated calls keep
                // overwriting the same points until one passes bInit true. In this state and the
                // next, the state advances on bInit even if a write failed.
                return fl;
            }

            // Установка второй точки
            if (_initializeState == DrawingControl.Enums.ArcInitializeState.SetSecondPoint)
            {
                // Second click: the third point follows the second, so the two coincide on
                // entering SetThirdPoint. CalculateRadiusAndCenter then fails because they share
                // an X, and Draw keeps drawing the first-to-second line until the third point
                // moves away.
                bool fl = SetPropertyValue(PropSecondPoint, globalPoint, true, drawingInfo, geomUnderPnt);
                fl = fl && SetPropertyValue(PropThirdPoint, globalPoint, true, drawingInfo, geomUnderPnt);

                // Установка точки
                if (bInit)
                    _initializeState = DrawingControl.Enums.ArcInitializeState.SetThirdPoint;
                return fl;
            }

            // Установка третьей точки
            if (_initializeState == DrawingControl.Enums.ArcInitializeState.SetThirdPoint)
            {
                // Third click: the arc becomes Initialized only when this write succeeded and
                // bInit is true; otherwise the state stays and the next call retries the third
                // point.
                bool fl = SetPropertyValue(PropThirdPoint, globalPoint, true, drawingInfo, geomUnderPnt);

                // Установка точки
                if (fl && bInit)
                    _initializeState = DrawingControl.Enums.ArcInitializeState.Initialized;
                return fl;
            }

            return false;
        }

        /// <summary>
        /// Отрисовка
        /// </summary>
        public override void Draw(
            DrawingControl.Interfaces.ICoordinateSystem cs,
            DrawingControl.Interfaces.ISelectionDisplayParameters selectionParameters,
            DrawingContext dc)
        {
            if (cs == null)
                return;

            if (dc == null)
                return;

            // Создание пути
            PathFigure pathFigure = new PathFigure();

            // An arc is attempted only from the third-click state on. In the first two states only
            // the chord from the first point to the second is drawn.
            if (_initializeState == DrawingControl.Enums.ArcInitializeState.SetThirdPoint ||
                _initializeState == DrawingControl.Enums.ArcInitializeState.Initialized)
            {
                // координаты стартовой точки
                Point startPnt;

                // координаты конечной точки
                Point endPnt;

                // координаты центра
                Point centerPnt;

                // радиус дуги
                double radius;

                // направление обхода по дуге
                SweepDirection sd;

                // признак того, что дуга более половины
                bool bIsLargeArc;

                // Обрабатываем дугу только в том случае если ее можно отрисовать
                if (CalcStartEndPnt(out startPnt, out endPnt, out centerPnt, out radius, out sd, out bIsLargeArc) &&
                    MathUtils.DGT(radius, 0))
                {
                    // Установка стартовой точки
                    pathFigure.StartPoint = cs.GetLocalPoint(startPnt);

                    // Добавление дуги
                    double locRadius = cs.GetScale() * radius;
                    // The radius is in global units, so it is multiplied by cs.GetScale() to match
                    // the converted end points. For a given size and pair of end points, WPF's
                    // ArcSegment allows four arcs, and bIsLargeArc and sd select one of them. The
                    // rotation is 0 because both radii are equal. For the quarter arc (1,0),
                    // (0.6,0.8), (0,1) at scale 10, the segment has size 10 by 10, is not large
                    // and runs Counterclockwise.
                    pathFigure.Segments.Add(new ArcSegment(cs.GetLocalPoint(endPnt), new Size(locRadius, locRadius), 0, bIsLargeArc, sd, true));
                }

                // если что-то пошло не так (например dRadius == 0), то просто рисуем отрезок
                else
                {
                    // Used when the points give no circle or when MathUtils.DGT(radius, 0) does
                    // not hold, for example when the first and second points share an X. The chord
                    // from the first point to the second is drawn, and the third point is not
                    // used.
                    pathFigure.StartPoint = cs.GetLocalPoint(_firstPnt);
                    pathFigure.Segments.Add(new LineSegment(cs.GetLocalPoint(_secondPnt), true));
                }
            }
            else
            {
                // При начальном построении - соединяем первую и вторую точки линией
                pathFigure.StartPoint = cs.GetLocalPoint(_firstPnt);

                pathFigure.Segments.Add(new LineSegment(cs.GetLocalPoint(_secondPnt), true));
            }

            // отрисовка границы
            Pen borderPen = GetBorderPen(selectionParameters);

            // Создание геометрии
            PathGeometry pathGeometry = new PathGeometry(new PathFigure[] { pathFigure });

            // отрисовка контура
            dc.DrawGeometry(null, borderPen, pathGeometry);

            // Вывод фиктимвного контура, если указан параметр "ширина контура выделенного объекта" - larger BorderSelectingWidth
            if (selectionParameters != null)
            {
                // The extra stroke uses a Transparent brush. It stays invisible, but unlike a null
                // brush it takes part in WPF hit testing, so the area counted as the arc widens by
                // MouseHoverDistance. For example, BorderThickness 1 and MouseHoverDistance 4 give
                // a pen 5 wide.
                if (MathUtils.DGT(selectionParameters.MouseHoverDistance, 0))
                {
                    Pen pen = new Pen(new SolidColorBrush(Colors.Transparent), BorderThickness + selectionParameters.MouseHoverDistance);
                    dc.DrawGeometry(null, pen, pathGeometry);
                }
            }
        }

        /// <summary>
        /// Получить множество геометрических узлов
        /// </summary>
        public override Dictionary<DrawingControl.Interfaces.IGeometryGripPoint, Point> GetGripPoints()
        {
            Dictionary<DrawingControl.Interfaces.IGeometryGripPoint, Point> pnts =
                new Dictionary<DrawingControl.Interfaces.IGeometryGripPoint, Point>();

            // Центр дуги
            Point centerPnt;

            // радиус дуги
            double radius;

            // Grips are offered only when a center exists. A degenerate arc, as right after the
            // first click, returns an empty dictionary, so none of its points can be dragged. The
            // center grip, index 4, is added first.
            if (CalculateRadiusAndCenter(_firstPnt, _secondPnt, _thirdPnt, out centerPnt, out radius))
            {
                pnts.Add(new GeometryGripPoint(GeometryGuid, (int)GripIndexes.CenterPoint), centerPnt);
                pnts.Add(new GeometryGripPoint(GeometryGuid, (int)GripIndexes.FirstPoint), _firstPnt);
                pnts.Add(new GeometryGripPoint(GeometryGuid, (int)GripIndexes.SecondPoint), _secondPnt);
                pnts.Add(new GeometryGripPoint(GeometryGuid, (int)GripIndexes.ThirdPoint), _thirdPnt);
            }

            return pnts;
        }

        /// <summary>
        /// Установка новой позиции геометрического узла
        /// </summary>
        public override bool SetGripPoint(
            DrawingControl.Interfaces.IGeometryGripPoint gripPntInfo,
            Point gripGlobalPoint,
            DrawingControl.Interfaces.IDrawingInfo drawingInfo = null,
            DrawingControl.Interfaces.IGeometry geomUnderPnt = null)
        {
            // Refuses a null grip, and a grip carrying another geometry's GeometryGuid, before any
            // index is looked at.
            if (gripPntInfo == null)
                return false;

            if (gripPntInfo.GeometryGuid != GeometryGuid)
                return false;

            // The center grip is routed to PropCenterPoint, which shifts all three points by one
            // vector instead of editing a single point. Indexes outside the four known ones reach
            // the final false.
            if (gripPntInfo.GripIndex == (int)GripIndexes.CenterPoint)
                return SetPropertyValue(PropCenterPoint, gripGlobalPoint, true, drawingInfo, geomUnderPnt);

            if (gripPntInfo.GripIndex == (int)GripIndexes.FirstPoint)
                return SetPropertyValue(PropFirstPoint, gripGlobalPoint, true, drawingInfo, geomUnderPnt);

            if (gripPntInfo.GripIndex == (int)GripIndexes.SecondPoint)
                return SetPropertyValue(PropSecondPoint, gripGlobalPoint, true, drawingInfo, geomUnderPnt);

            if (gripPntInfo.GripIndex == (int)GripIndexes.ThirdPoint)
                return SetPropertyValue(PropThirdPoint, gripGlobalPoint, true, drawingInfo, geomUnderPnt);

            return false;
        }

        /// <summary>
        /// Получить состояние расположения в области
        /// </summary>
        public override DrawingControl.Enums.PlacementInAreaState GetPlacementState(Rect rectangle)
        {
            bool leftPntInside = rectangle.Contains(LeftPoint);

            bool rightPntInside = rectangle.Contains(RightPoint);

            bool topPntInside = rectangle.Contains(TopPoint);

            bool botPntInside = rectangle.Contains(BotPoint);

            // Only the four extreme points are tested, and WPF's Rect.Contains counts edges as
            // inside. For the arc (0.8,0.6), (1,0), (0.6,-0.8) and a rectangle from (0,-0.5) to
            // (2,1.5), the right and top points are inside and the left and bottom points are not,
            // so the result is PartialOutside.
            if (leftPntInside && rightPntInside && topPntInside && botPntInside)
                return DrawingControl.Enums.PlacementInAreaState.Inside;

            if (!leftPntInside && !rightPntInside && !topPntInside && !botPntInside)
                return DrawingControl.Enums.PlacementInAreaState.Outside;

            return DrawingControl.Enums.PlacementInAreaState.PartialOutside;
        }

        /// <summary>
        /// Ближайшая к точке точка на окружности
        /// </summary>
        public override Point GetNearestPoint(Point globalPnt)
        {
            // The first point is returned when the three points give no circle.
            Point nearestPnt = _firstPnt;

            if (CalcStartEndPnt(_firstPnt, _secondPnt, _thirdPnt, out var startPoint, out var endPoint, out var centerPoint, out var radius, out var sweepDirection, out var isLargeArc))
            {
                // Получим вектор связывающий центр дуги с глобальной точкой
                Vector v = globalPnt - centerPoint;

                // и получим точку пересечения этого вектора и окружности, на которой приближенно лежит дуга
                v.Normalize();

                // The unit vector from the center toward globalPnt, scaled by the radius, gives
                // the point of the circle closest to globalPnt. The code below then checks whether
                // that point lies on the arc's own span.
                Point curPnt = centerPoint + (radius * v);

                // вычислим угол между стартовой точкой и центром для начальной дуги (угол стартовой точки)
                double fStartAngle = System.Math.Atan2(startPoint.Y - centerPoint.Y, startPoint.X - centerPoint.X);
                // Atan2 returns values in [-π, π]. Adding 2π to negative results moves all three
                // angles into [0, 2π), so they can be compared.
                if (fStartAngle < 0)
                    fStartAngle += (2 * System.Math.PI);

                // вычислим угол между конечной точкой и центром для начальной дуги (угол конечной точки)
                double fEndAngle = System.Math.Atan2(endPoint.Y - centerPoint.Y, endPoint.X - centerPoint.X);
                if (fEndAngle < 0)
                    fEndAngle += (2 * System.Math.PI);

                // вычислим угол между точкой найденной на приближенной окружности и центром для начальной дуги (угол найденной точки)
                double fBrokenLineAngle = System.Math.Atan2(curPnt.Y - centerPoint.Y, curPnt.X - centerPoint.X);
                if (fBrokenLineAngle < 0)
                    fBrokenLineAngle += (2 * System.Math.PI);

                // The end and projected angles are re-measured from the start in the arc's own
                // direction, so the start becomes 0 and the end becomes the sweep.
                // Counterclockwise subtracts the start; Clockwise subtracts from it; negative
                // results wrap by 2π. For the quarter arc (1,0), (0.6,0.8), (0,1), globalPnt (2,2)
                // projects to (0.707,0.707) at angle π/4, which is inside [0, π/2], so the
                // projection is returned.
                if (sweepDirection == System.Windows.Media.SweepDirection.Counterclockwise)
                {
                    fEndAngle -= fStartAngle;
                    if (MathUtils.DLT(fEndAngle, 0))
                        fEndAngle += (2 * System.Math.PI);

                    fBrokenLineAngle -= fStartAngle;
                    if (MathUtils.DLT(fBrokenLineAngle, 0))
                        fBrokenLineAngle += (2 * System.Math.PI);

                    fStartAngle = 0;
                }
                else
                {
                    fEndAngle = fStartAngle - fEndAngle;
                    if (MathUtils.DLT(fEndAngle, 0))
                        fEndAngle += (2 * System.Math.PI);

                    fBrokenLineAngle = fStartAngle - fBrokenLineAngle;
                    if (MathUtils.DLT(fBrokenLineAngle, 0))
                        fBrokenLineAngle += (2 * System.Math.PI);

                    fStartAngle = 0;
                }

                if (MathUtils.DGE(fBrokenLineAngle, fStartAngle) &&
                    MathUtils.DLE(fBrokenLineAngle, fEndAngle))
                {
                    nearestPnt = curPnt;
                }
                else
                {
                    // Outside the span, the end nearer to the projected point wins, and a tie goes
                    // to the start. For the same quarter arc, globalPnt (3,-1) projects to
                    // (0.949,-0.316) at angle about 5.96, outside [0, π/2]. It is about 0.32 from
                    // (1,0) and 1.62 from (0,1), so (1,0) is returned.
                    double distanceToStart = (startPoint - curPnt).Length;
                    double distanceToEnd = (endPoint - curPnt).Length;
                    if (MathUtils.DLE(distanceToStart, distanceToEnd))
                        nearestPnt = startPoint;
                    else
                        nearestPnt = endPoint;
                }
            }

            return nearestPnt;
        }

        /// <summary>
        /// Действия при драг-н-дропе
        /// </summary>
        public override void DoDragDrop(Point dragDropGlobalPoint, DrawingControl.Interfaces.IDrawingInfo drawingInfo)
        {
            // Dropping moves the arc so its center lands on the drop point, through the same path
            // as the center grip. No related geometry is passed, so SetProperty stores no relation
            // for the center and clears those of the three points. All ten change events are
            // raised.
            SetPropertyValue(PropCenterPoint, dragDropGlobalPoint, true, drawingInfo, null);
        }

        /// <summary>
        /// Для реализации через реализацию ICloneable
        /// </summary>
        protected override DrawingControl.Interfaces.IGeometry CloneGeometry(
            ref Dictionary<DrawingControl.Interfaces.IGeometry, DrawingControl.Interfaces.IGeometry> oldToNewGeometryMap)
        {
            // The clone is built from this arc's points through the public constructor, so it is
            // Initialized whatever state this arc is in. CopyProperties then copies properties
            // from this instance.
            Arc newArc = new Arc(FirstPoint, SecondPoint, ThirdPoint);

            newArc.CopyProperties(this);

            // When a map is given, it records the old-to-new pair. Dictionary.Add throws if this
            // arc is already a key.
            if (oldToNewGeometryMap != null)
                oldToNewGeometryMap.Add(this, newArc);

            return newArc;
        }

        public override List<string> GetDisplayProperties()
        {
            // Base properties come first, then the six coordinate names; a null base list is
            // replaced by an empty one. The Point-valued names and PropCenterPoint are not listed,
            // although GetPropertyValue and SetPropertyValue accept them.
            List<string> lstProp = base.GetDisplayProperties() ?? new List<string>();
            lstProp.Add(PropFirstPointX);
            lstProp.Add(PropFirstPointY);

            lstProp.Add(PropSecondPointX);
            lstProp.Add(PropSecondPointY);

            lstProp.Add(PropThirdPointX);
            lstProp.Add(PropThirdPointY);

            return lstProp;
        }

        public override List<string> GetDisplayGeometryProperties()
        {
            // Only the six coordinate names, without the base properties that GetDisplayProperties
            // puts in front of them.
            return new List<string>
            {
                PropFirstPointX,
                PropFirstPointY,
                PropSecondPointX,
                PropSecondPointY,
                PropThirdPointX,
                PropThirdPointY
            };
        }

        public override object GetPropertyValue(string strPropertySystemName)
        {
            // The == operator on strings compares ordinally, so names must match exactly, case
            // included. PropCenterPoint is computed on demand and gives (0,0) for a degenerate
            // arc. Any other name goes to the base class.
            if (PropFirstPoint == strPropertySystemName)
                return _firstPnt;

            if (PropFirstPointX == strPropertySystemName)
                return _firstPnt.X;

            if (PropFirstPointY == strPropertySystemName)
                return _firstPnt.Y;

            if (PropSecondPoint == strPropertySystemName)
                return _secondPnt;

            if (PropSecondPointX == strPropertySystemName)
                return _secondPnt.X;

            if (PropSecondPointY == strPropertySystemName)
                return _secondPnt.Y;

            if (PropThirdPoint == strPropertySystemName)
                return _thirdPnt;

            if (PropThirdPointX == strPropertySystemName)
                return _thirdPnt.X;

            if (PropThirdPointY == strPropertySystemName)
                return _thirdPnt.Y;

            if (PropCenterPoint == strPropertySystemName)
                return CenterPoint;

            return base.GetPropertyValue(strPropertySystemName);
        }

        public override bool SetPropertyValue(
            string strPropertySystemName,
            object propertyValue,
            bool bNotifyPropertyChanged,
            DrawingControl.Interfaces.IDrawingInfo drawingInfo,
            DrawingControl.Interfaces.IGeometry relatedGeometry)
        {
            // Только чтение - нельзя менять свойства
            if (IsReadOnly && BaseGeometry.PropReadonly != strPropertySystemName)
                return false;

            // Управляющие свойства
            if (PropFirstPoint == strPropertySystemName ||
                PropFirstPointX == strPropertySystemName ||
                PropFirstPointY == strPropertySystemName ||
                PropSecondPoint == strPropertySystemName ||
                PropSecondPointX == strPropertySystemName ||
                PropSecondPointY == strPropertySystemName ||
                PropThirdPoint == strPropertySystemName ||
                PropThirdPointX == strPropertySystemName ||
                PropThirdPointY == strPropertySystemName ||
                PropCenterPoint == strPropertySystemName)
            {
                // The read-only guard above lets only PropReadonly through while IsReadOnly holds,
                // and PropReadonly falls to the base class. SetProperty is always asked to update
                // relations here, whatever bNotifyPropertyChanged says. Every edit through this
                // method therefore either links the changed point to relatedGeometry or clears its
                // relation.
                bool fl = SetProperty(strPropertySystemName, propertyValue, drawingInfo, relatedGeometry, true);

                // вызов события OnPropertyChanged выполняется один раз и без параметров, так как
                // иначе есть шанс зациклить событие, т.к. вызов этого события заставит переписать значения свойств и т.д.
                if (fl && bNotifyPropertyChanged)
                {
                    // Events fire only after a successful write. Because the X and Y names start
                    // with their point's name, StartsWith groups them: changing "First point X"
                    // raises events for the point and both of its coordinates.
                    if (strPropertySystemName.StartsWith(PropFirstPoint))
                    {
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
                    else if (strPropertySystemName.StartsWith(PropThirdPoint))
                    {
                        OnPropertyChanged(PropThirdPoint);
                        OnPropertyChanged(PropThirdPointX);
                        OnPropertyChanged(PropThirdPointY);
                    }
                    else if (strPropertySystemName.StartsWith(PropCenterPoint))
                    {
                        // A center change moved all three points, so every point and coordinate
                        // name is announced, plus the center: ten events in all.
                        OnPropertyChanged(PropFirstPoint);
                        OnPropertyChanged(PropFirstPointX);
                        OnPropertyChanged(PropFirstPointY);
                        OnPropertyChanged(PropSecondPoint);
                        OnPropertyChanged(PropSecondPointX);
                        OnPropertyChanged(PropSecondPointY);
                        OnPropertyChanged(PropThirdPoint);
                        OnPropertyChanged(PropThirdPointX);
                        OnPropertyChanged(PropThirdPointY);
                        OnPropertyChanged(PropCenterPoint);
                    }
                    else
                    {
                        OnPropertyChanged(strPropertySystemName);
                    }
                }

                return fl;
            }

            // все остальные свойства устанавливает базовый класс
            return base.SetPropertyValue(strPropertySystemName, propertyValue, bNotifyPropertyChanged, drawingInfo, relatedGeometry);
        }

        /// <summary>
        /// Передвинуть объект
        /// </summary>
        /// <param name="moveOffset">The move offset.</param>
        /// <param name="drawingInfo">The drawing info.</param>
        /// <param name="bRemoveDependencies">The b remove dependencies.</param>
        /// <returns>True - если объект был передвинут</returns>
        public override bool Move(System.Windows.Vector moveOffset, DrawingControl.Interfaces.IDrawingInfo drawingInfo, bool bRemoveDependencies)
        {
            // The requested center is the arc's current center plus the offset. SetProperty is
            // called directly, so the IsReadOnly guard and the change events of SetPropertyValue
            // do not run. When bRemoveDependencies is true, all four grip relations become null,
            // since no related geometry is passed. A degenerate arc returns false because the
            // center branch finds no center. The drawing limits still apply through drawingInfo.
            var newCenter = CenterPoint + moveOffset;
            return SetProperty(PropCenterPoint, newCenter, drawingInfo, null, bRemoveDependencies);
        }

        /// <summary>
        /// Получить отношение точки к геометрическому примитиву
        /// </summary>
        /// <param name="pointOnGeom">Точка на геометрии для определения отношения</param>
        public override DrawingControl.Interfaces.IGeometryRelation GetRelation(Point pointOnGeom)
        {
            return DrawingControl.Relations.ArcGeomRelation.GetArcGeometryRelation(this, pointOnGeom);
        }

        /// <summary>
        /// Получить точку на контуре геометрии по отношению этой точки к этой геометрии
        /// </summary>
        /// <param name="geomRelation">Отношение точки к геометрии</param>
        /// <param name="pointOnGeom">Точка на геометрии</param>
        public override bool GetPointOnGeometry(DrawingControl.Interfaces.IGeometryRelation geomRelation, out Point pointOnGeom)
        {
            pointOnGeom = new Point(0, 0);
            if (geomRelation == null)
                return false;

            // Only an ArcGeomRelation can locate a point on this arc. A null relation or any other
            // relation type gives false, with pointOnGeom left at (0,0).
            Relations.ArcGeomRelation rel = geomRelation as DrawingControl.Relations.ArcGeomRelation;
            if (rel == null)
                return false;

            return rel.GetPointOnGeometry(this, out pointOnGeom);
        }

        /// <summary>
        /// Срабатывание зависимости
        /// </summary>
        public override void OnDependencyFired(DrawingControl.Interfaces.IGeometry geom)
        {
            if (geom == null)
                return;

            // The grip keys are copied to a list, so the outer loop does not walk the live Keys
            // collection while SetPropertyValue, through SetRelation, updates relations.
            List<int> lstGripIndexes = Dependencies.Keys.ToList();

            foreach (int gripIndex in lstGripIndexes)
            {
                List<DrawingControl.Interfaces.IGeometryRelation> lstRel = Dependencies[gripIndex];
                if (lstRel == null)
                    continue;

                foreach (DrawingControl.Interfaces.IGeometryRelation rel in lstRel)
                {
                    // Only relations that point at the geometry that fired are replayed.
                    // geom.GetPointOnGeometry turns each into a current position on that geometry,
                    // and a relation it cannot resolve is skipped.
                    if (rel.GeometryGuid != geom.GeometryGuid)
                        continue;

                    // Вспомогательная точка, используется для получения координат точки
                    Point pnt;
                    if (!geom.GetPointOnGeometry(rel, out pnt))
                        continue;

                    // Свойство, которое будет изменяться
                    string strPropertySystemName = string.Empty;

                    // Центр дуги
                    if (gripIndex == (int)GripIndexes.CenterPoint)
                        strPropertySystemName = PropCenterPoint;

                    // Первая точка дуги
                    else if (gripIndex == (int)GripIndexes.FirstPoint)
                        strPropertySystemName = PropFirstPoint;

                    // Вторая точка дуги
                    else if (gripIndex == (int)GripIndexes.SecondPoint)
                        strPropertySystemName = PropSecondPoint;

                    // Третья точка дуги
                    else if (gripIndex == (int)GripIndexes.ThirdPoint)
                        strPropertySystemName = PropThirdPoint;

                    if (string.IsNullOrEmpty(strPropertySystemName))
                        continue;

                    // bNotifyPropertyChanged is false, so no change events are raised from here.
                    // geom is passed as the related geometry, so SetProperty links the grip to
                    // geom again at its new position. A center relation shifts the whole arc and
                    // clears the three point relations. The break applies only the first matching
                    // relation per grip and stops walking lstRel right after the write.
                    SetPropertyValue(strPropertySystemName, pnt, false, null, geom);
                    break;
                }
            }
        }

        /// <summary>
        /// Определение начальной, конечной точек, центра дуги, радиуса и направления обхода
        /// </summary>
        public bool GetStartEndPnt(
            out Point startPnt,
            out Point endPnt,
            out Point centerPnt,
            out double radius,
            out SweepDirection sd,
            out bool bIsLargeArc)
        {
            // Public access to the same computation for the current points. On false, center is
            // (0,0), radius 0, start and end are the first and third points, sd is Clockwise and
            // bIsLargeArc is false.
            return CalcStartEndPnt(out startPnt, out endPnt, out centerPnt, out radius, out sd, out bIsLargeArc);
        }

        public List<Point> GetApproximationPoints(double rDefTolerance = 0.001)
        {
            if (CalcStartEndPnt(
                _firstPnt,
                _secondPnt,
                _thirdPnt,
                out var startPoint,
                out var endPoint,
                out var centerPoint,
                out var radius,
                out var sweepDirection,
                out var isLargeArc))
            {
                double fStartAngle = System.Math.Atan2(startPoint.Y - centerPoint.Y, startPoint.X - centerPoint.X);
                if (MathUtils.DLT(fStartAngle, 0))
                    fStartAngle += (2 * System.Math.PI);

                double fEndAngle = System.Math.Atan2(endPoint.Y - centerPoint.Y, endPoint.X - centerPoint.X);
                if (MathUtils.DLT(fEndAngle, 0))
                    fEndAngle += (2 * System.Math.PI);

                // The angles are adjusted so that the numeric interval between them is the arc
                // itself. For Clockwise the end must lie below the start, and for Counterclockwise
                // the start below the end; each is moved down by 2π when needed. A Clockwise arc
                // from angle 0 to π/2 becomes 0 to -3π/2, a 3π/2 sweep going down.
                if (sweepDirection == System.Windows.Media.SweepDirection.Clockwise)
                {
                    if (MathUtils.DGT(fEndAngle, fStartAngle))
                        fEndAngle -= (2 * System.Math.PI);
                }
                else if (sweepDirection == System.Windows.Media.SweepDirection.Counterclockwise)
                {
                    if (MathUtils.DGT(fStartAngle, fEndAngle))
                        fStartAngle -= (2 * System.Math.PI);
                }

                // The seeds are the two end points, keyed by angle and computed with the Radius
                // property, which recomputes the same circle as the local radius. SortedDictionary
                // values enumerate in ascending key order. With these two seeds, the start comes
                // first for a Counterclockwise arc and the end comes first for a Clockwise one.
                SortedDictionary<double, Point> oApprPoints = new SortedDictionary<double, Point>
                {
                    { fStartAngle, GeometryUtils.GetEllipsePointByAngle(centerPoint, Radius, Radius, fStartAngle) },
                    { fEndAngle, GeometryUtils.GetEllipsePointByAngle(centerPoint, Radius, Radius, fEndAngle) },
                };

                // rDefTolerance is passed unchanged to GeometryUtils.ArcEllipseApproximate, which
                // fills oApprPoints through ref. Only a true result returns its values; otherwise,
                // or when no circle exists, the list is empty.
                if (GeometryUtils.ArcEllipseApproximate(ref oApprPoints, centerPoint, Radius, Radius, rDefTolerance))
                    return oApprPoints.Values.ToList();
            }

            return new List<Point>();
        }

        /// <summary>
        /// Вычисление радиуса и центра дуги
        /// </summary>
        /// <returns>True - если удалось определить радиус и центр</returns>
        private bool CalculateRadiusAndCenter(Point firstPnt, Point secondPnt, Point thirdPnt, out Point centerPnt, out double radius)
        {
            // The outputs start at radius 0 and center (0,0), so a false return leaves exactly
            // these values.
            radius = 0;
            centerPnt = new Point(0, 0);

            double dXa = firstPnt.X;
            double dYa = firstPnt.Y;

            double dXb = secondPnt.X;
            double dYb = secondPnt.Y;

            double dXc = thirdPnt.X;
            double dYc = thirdPnt.Y;

            // Вычисление
            if ((dXb - dXa) == 0 || (dXc - dXb) == 0)
                return false;

            // The center is where the perpendicular bisectors of chords AB and BC meet, written
            // through their slopes tga and tgc. This explains the exact-zero test above on the X
            // differences, since a vertical chord has no finite slope. Equal slopes, which means
            // collinear points, also return false.
            double tga = (dYb - dYa) / (dXb - dXa);
            double tgc = (dYc - dYb) / (dXc - dXb);

            if ((tgc - tga) == 0)
                return false;

            // For A (-1,0), B (0,1) and C (1,0): tga = 1 and tgc = -1. X = (1·(-1)·0 + (-1)·(-1) -
            // 1·1) / (2·(-2)) = 0.
            centerPnt.X = ((tga * tgc * (dYa - dYc)) + (tgc * (dXa + dXb)) - (tga * (dXb + dXc))) / (2 * (tgc - tga));
            // Y comes from the bisector of AB, whose slope is -1/tga. A horizontal AB (tga 0)
            // switches to the bisector of BC; tgc cannot also be 0 there, because equal slopes
            // already returned false. In the example, Y = -1·(0 - (-0.5)) + 0.5 = 0, giving center
            // (0,0) and radius 1.
            if (tga != 0)
                centerPnt.Y = (-1 / tga * (centerPnt.X - ((dXa + dXb) / 2))) +
                    ((dYa + dYb) / 2);
            else
                centerPnt.Y = (-1 / tgc * (centerPnt.X - ((dXb + dXc) / 2))) +
                    ((dYb + dYc) / 2);

            // Вычисление радиуса
            radius = (firstPnt - centerPnt).Length;
            return true;
        }

        /// <summary>
        /// Вычисление центра дуги по двум точкам и радиусу
        /// </summary>
        /// <param name="firstPnt">Первая точка</param>
        /// <param name="secondPnt">Вторая точка</param>
        /// <param name="radius">Радиус</param>
        /// <param name="centerPnt">Центр дуги</param>
        /// <returns>True - если удалось определить центр</returns>
        private bool CalculateCenter(Point firstPnt, Point secondPnt, double radius, out Point centerPnt)
        {
            centerPnt = default(Point);

            // Returns false, with centerPnt at its default, when MathUtils.DLT holds for the
            // radius against the full distance between the two points.
            if (MathUtils.DLT(radius, (secondPnt - firstPnt).Length))
                return false;

            double a = radius * radius;
            double b = System.Math.Sqrt(((secondPnt.X - firstPnt.X) * (secondPnt.X - firstPnt.X)) +
                ((secondPnt.Y - firstPnt.Y) * (secondPnt.Y - firstPnt.Y)));
            double xCenter = (firstPnt.X + secondPnt.X) / 2;
            double yCenter = (firstPnt.Y + secondPnt.Y) / 2;
            // The center lies on the chord's perpendicular bisector, at h = sqrt(r² - (b/2)²) from
            // the midpoint, on the side of the unit normal ((y1 - y2), (x2 - x1)) / b. That is the
            // left of the direction from the first point to the second. For (0,0), (2,0) and
            // radius 2: b = 2, midpoint (1,0), h = √3, normal (0,1), so the center is (1, 1.732),
            // 2 from both points.
            centerPnt.X = xCenter + (System.Math.Sqrt(a - ((b / 2) * (b / 2))) * ((firstPnt.Y - secondPnt.Y) / b));
            centerPnt.Y = yCenter + (System.Math.Sqrt(a - ((b / 2) * (b / 2))) * ((secondPnt.X - firstPnt.X) / b));
            return true;
        }

        /// <summary>
        /// Определение начальной, конечной точек, радиуса и направления обхода
        /// </summary>
        /// <param name="startPnt">координаты стартовой точки</param>
        /// <param name="endPnt">координаты конечной точки</param>
        /// <param name="centerPnt">координаты центра</param>
        /// <param name="radius">радиус дуги</param>
        /// <param name="sd">направление обхода по дуге</param>
        /// <param name="bIsLargeArc">признак того, что дуга более половины</param>
        private bool CalcStartEndPnt(
            out Point startPnt,
            out Point endPnt,
            out Point centerPnt,
            out double radius,
            out SweepDirection sd,
            out bool bIsLargeArc)
        {
            return CalcStartEndPnt(FirstPoint, SecondPoint, ThirdPoint, out startPnt, out endPnt, out centerPnt, out radius, out sd, out bIsLargeArc);
        }

        /// <summary>
        ///  Определение начальной, конечной точек, радиуса и направления обхода
        /// </summary>
        /// <param name="startPnt">координаты стартовой точки</param>
        /// <param name="endPnt">координаты конечной точки</param>
        /// <param name="centerPnt">координаты центра</param>
        /// <param name="radius">радиус дуги</param>
        /// <param name="sd">направление обхода по дуге</param>
        /// <param name="bIsLargeArc">признак того, что дуга более половины</param>
        private bool CalcStartEndPnt(
            Point firstPnt,
            Point secondPnt,
            Point thirdPnt,
            out Point startPnt,
            out Point endPnt,
            out Point centerPnt,
            out double radius,
            out SweepDirection sd,
            out bool bIsLargeArc)
        {
            // стартовым и конченым точками будут все точки
            startPnt = firstPnt;
            // Start and end are always the first and third points, whatever the result. Only the
            // second point's position decides the direction.
            endPnt = thirdPnt;

            // Defaults reported when no circle exists.
            sd = System.Windows.Media.SweepDirection.Clockwise;
            bIsLargeArc = false;

            // вычисляем центр дуги и радиус
            if (CalculateRadiusAndCenter(firstPnt, secondPnt, thirdPnt, out centerPnt, out radius))
            {
                // вычисление углов для определения направления обхода
                // угол стартовой точки
                double fStartPntAngle = System.Math.Atan2(firstPnt.Y - centerPnt.Y, firstPnt.X - centerPnt.X);
                // Each angle is moved into [0, 2π), so plain comparisons order the three points
                // around the circle from angle 0.
                if (fStartPntAngle < 0)
                    fStartPntAngle += (2 * System.Math.PI);

                // угол второй точки
                double fSecondPntAngle = System.Math.Atan2(secondPnt.Y - centerPnt.Y, secondPnt.X - centerPnt.X);
                if (fSecondPntAngle < 0)
                    fSecondPntAngle += (2 * System.Math.PI);

                // угол конечной точки
                double fEndPntAngle = System.Math.Atan2(thirdPnt.Y - centerPnt.Y, thirdPnt.X - centerPnt.X);
                if (fEndPntAngle < 0)
                    fEndPntAngle += (2 * System.Math.PI);

                // Each branch asks which way round from the start angle meets the second point
                // before the end. Clockwise here means decreasing angle and Counterclockwise
                // increasing angle, in the drawing's own coordinates. bIsLargeArc is set once the
                // swept angle reaches π, so an exact semicircle counts as large.
                if (fStartPntAngle > fSecondPntAngle)
                {
                    if (fStartPntAngle > fEndPntAngle)
                    {
                        if (fSecondPntAngle > fEndPntAngle)
                        {
                            // CLOCKWISE
                            sd = System.Windows.Media.SweepDirection.Clockwise;
                            // start > second > end: descending from the start passes the second
                            // point and then the end, and the sweep is start - end. For (-1,0),
                            // (0,1), (1,0) the angles are π > π/2 > 0, giving Clockwise with a
                            // sweep of π, so the arc is large.
                            bIsLargeArc = (fStartPntAngle - fEndPntAngle) >= Math.PI;
                        }
                        else
                        {
                            // COUNTERCLOCKWISE
                            sd = System.Windows.Media.SweepDirection.Counterclockwise;
                            // second < start and end ≤ second: descending would meet the end
                            // first. The arc therefore ascends from the start, wraps past 2π, and
                            // reaches the second point and then the end. The sweep is 2π - (start
                            // - end).
                            bIsLargeArc = ((2.0 * Math.PI) - (fStartPntAngle - fEndPntAngle)) >= Math.PI;
                        }
                    }
                    else
                    {
                        // CLOCKWISE
                        sd = System.Windows.Media.SweepDirection.Clockwise;

                        // second < start ≤ end: descending from the start reaches the second
                        // point, then wraps below 0 to the end. The sweep is start - end + 2π.
                        var fDiff = fStartPntAngle - fEndPntAngle;
                        fDiff += (2 * System.Math.PI);

                        bIsLargeArc = fDiff >= System.Math.PI;
                    }
                }
                else
                {
                    if (fStartPntAngle > fEndPntAngle)
                    {
                        // COUNTERCLOCKWISE
                        sd = System.Windows.Media.SweepDirection.Counterclockwise;

                        // end < start ≤ second: ascending reaches the second point, wraps past 2π,
                        // then reaches the end. |start - end - 2π| is that sweep.
                        var fDiff = fStartPntAngle - fEndPntAngle;
                        fDiff -= (2 * System.Math.PI);

                        bIsLargeArc = System.Math.Abs(fDiff) >= System.Math.PI;
                    }
                    else
                    {
                        if (fSecondPntAngle > fEndPntAngle)
                        {
                            // CLOCKWISE
                            sd = System.Windows.Media.SweepDirection.Clockwise;

                            // start ≤ end < second: ascending would meet the end first, so the arc
                            // descends and wraps. The sweep is start - end + 2π.
                            var fDiff = fStartPntAngle - fEndPntAngle;
                            fDiff += (2 * System.Math.PI);

                            bIsLargeArc = System.Math.Abs(fDiff) >= System.Math.PI;
                        }
                        else
                        {
                            // COUNTERCLOCKWISE
                            sd = System.Windows.Media.SweepDirection.Counterclockwise;

                            // start ≤ second ≤ end: a plain ascending sweep of end - start. For
                            // (1,0), (0.6,0.8), (0,1) the angles are 0 ≤ 0.927 ≤ π/2, giving
                            // Counterclockwise with a sweep of π/2, so the arc is not large.
                            var fDiff = fStartPntAngle - fEndPntAngle;

                            bIsLargeArc = System.Math.Abs(fDiff) >= System.Math.PI;
                        }
                    }
                }

                return true;
            }

            return false;
        }

        private List<CheckBorder> GetCheckBordersList(Point firstPnt, Point centerPnt, SweepDirection sd)
        {
            // Picks one of eight preset orders from firstPnt's quadrant around the center and from
            // sd. For example, in the upper-right quadrant Clockwise gives Right, Bot, Left, Top,
            // the order in which a decreasing angle from there passes angles 0, 3π/2, π and π/2.
            // The quadrant tests are strict, so a point on the horizontal or vertical through the
            // center matches none. The list then comes back empty, and the callers test no border.
            List<CheckBorder> list = new List<CheckBorder>();

            // Первый квадрат
            if (MathUtils.DGT(firstPnt.X, centerPnt.X)
                && MathUtils.DGT(firstPnt.Y, centerPnt.Y))
            {
                if (sd == System.Windows.Media.SweepDirection.Clockwise)
                {
                    list.Add(CheckBorder.Right);
                    list.Add(CheckBorder.Bot);
                    list.Add(CheckBorder.Left);
                    list.Add(CheckBorder.Top);
                }
                else
                {
                    list.Add(CheckBorder.Top);
                    list.Add(CheckBorder.Left);
                    list.Add(CheckBorder.Bot);
                    list.Add(CheckBorder.Right);
                }
            }

            // Второй квадрат
            else if (MathUtils.DLT(firstPnt.X, centerPnt.X) &&
                     MathUtils.DGT(firstPnt.Y, centerPnt.Y))
            {
                if (sd == System.Windows.Media.SweepDirection.Clockwise)
                {
                    list.Add(CheckBorder.Top);
                    list.Add(CheckBorder.Left);
                    list.Add(CheckBorder.Bot);
                    list.Add(CheckBorder.Right);
                }
                else
                {
                    list.Add(CheckBorder.Right);
                    list.Add(CheckBorder.Bot);
                    list.Add(CheckBorder.Left);
                    list.Add(CheckBorder.Top);
                }
            }

            // Третий квадрат
            else if (MathUtils.DLT(firstPnt.X, centerPnt.X) &&
                     MathUtils.DLT(firstPnt.Y, centerPnt.Y))
            {
                if (sd == System.Windows.Media.SweepDirection.Clockwise)
                {
                    list.Add(CheckBorder.Left);
                    list.Add(CheckBorder.Top);
                    list.Add(CheckBorder.Right);
                    list.Add(CheckBorder.Bot);
                }
                else
                {
                    list.Add(CheckBorder.Bot);
                    list.Add(CheckBorder.Right);
                    list.Add(CheckBorder.Top);
                    list.Add(CheckBorder.Left);
                }
            }

            // Четвертый квадрат
            else if (MathUtils.DGT(firstPnt.X, centerPnt.X) &&
                     MathUtils.DLT(firstPnt.Y, centerPnt.Y))
            {
                if (sd == System.Windows.Media.SweepDirection.Clockwise)
                {
                    list.Add(CheckBorder.Bot);
                    list.Add(CheckBorder.Left);
                    list.Add(CheckBorder.Top);
                    list.Add(CheckBorder.Right);
                }
                else
                {
                    list.Add(CheckBorder.Right);
                    list.Add(CheckBorder.Top);
                    list.Add(CheckBorder.Left);
                    list.Add(CheckBorder.Bot);
                }
            }

            return list;
        }

        private bool SetFirstPoint(Point newFirstPnt, DrawingControl.Interfaces.IDrawingInfo drawingInfo)
        {
            // Before Initialized the point is only clamped by GetPointInsideDrawing. No arc
            // geometry is consulted, since during the clicks the points can coincide.
            if (!IsInitialized)
            {
                _firstPnt = newFirstPnt;
                _firstPnt = GetPointInsideDrawing(_firstPnt, drawingInfo);
                return true;
            }

            // В случае с настроечным режимом необходимо точку двигать, чтоб она была расположена в области видимости
            if (drawingInfo != null && drawingInfo.IsLimited)
            {
                // Координаты центра, если точку расположить в координатах, определенных пользователем

                // координаты стартовой точки
                Point startPnt;

                // координаты конечной точки
                Point endPnt;

                // координаты центра
                Point centerPnt;

                // радиус дуги
                double radius;

                // направление обхода по дуге
                SweepDirection sd;

                // признак того, что дуга более половины
                bool bIsLargeArc;

                // The circle and direction are computed once for the requested point. The
                // corrections below move the point along this circle but do not recompute center
                // or radius. When no circle exists the edit is refused and the stored point stays.
                // Without drawingInfo, or without IsLimited, the point is stored as given.
                if (CalcStartEndPnt(newFirstPnt, _secondPnt, _thirdPnt, out startPnt, out endPnt, out centerPnt, out radius, out sd, out bIsLargeArc))
                {
                    // The direction is reversed because the border order is built from the third
                    // point and walks back toward the first, against the arc's own sweep.
                    if (sd == System.Windows.Media.SweepDirection.Clockwise)
                        sd = System.Windows.Media.SweepDirection.Counterclockwise;
                    else
                        sd = System.Windows.Media.SweepDirection.Clockwise;

                    // Проверяем исключающие себя границы в порядке обхода

                    // т.к. обход буде идти в той же области, где находится третья точка, то 
                    // начинаем определение с нее
                    List<CheckBorder> lstCheckBorders = GetCheckBordersList(_thirdPnt, centerPnt, sd);

                    // Each side is tested against the arc as it stands after the previous
                    // corrections, since its extreme point is recomputed from the current
                    // newFirstPnt. A NaN limit skips its side.
                    foreach (CheckBorder borderType in lstCheckBorders)
                    {
                        // слева
                        if (borderType == CheckBorder.Left)
                        {
                            // Крайние точки
                            Point leftPoint = CalculateLeftPoint(newFirstPnt, _secondPnt, _thirdPnt);

                            if (!double.IsNaN(drawingInfo.BotLeftDrawingPoint.X) &&
                                MathUtils.DLT(leftPoint.X, drawingInfo.BotLeftDrawingPoint.X))
                            {
                                // A left overflow puts the point where the line X = limit meets
                                // the circle, taking the upper root Y = cy + sqrt(r² - (X - cx)²).
                                // With center (0,0), radius 1 and left limit -0.5, the point
                                // becomes (-0.5, 0.866).
                                double fNewX = drawingInfo.BotLeftDrawingPoint.X;
                                double fNewY = System.Math.Sqrt(
                                    System.Math.Pow(radius, 2) - System.Math.Pow(
                                        fNewX - centerPnt.X, 2)) +
                                                                centerPnt.Y;

                                newFirstPnt.X = fNewX;
                                newFirstPnt.Y = fNewY;
                            }
                        }

                        // справа
                        else if (borderType == CheckBorder.Right)
                        {
                            // Крайние точки
                            Point rightPoint = CalculateRightPoint(newFirstPnt, _secondPnt, _thirdPnt);

                            if (!double.IsNaN(drawingInfo.TopRightDrawingPoint.X) &&
                                MathUtils.DGT(rightPoint.X, drawingInfo.TopRightDrawingPoint.X))
                            {
                                // A right overflow uses the same upper root on the line X = right
                                // limit. A limit of 0.6 on the unit circle centered at (0,0) gives
                                // (0.6, 0.8).
                                double fNewX = drawingInfo.TopRightDrawingPoint.X;
                                double fNewY = System.Math.Sqrt(
                                    System.Math.Pow(radius, 2) - System.Math.Pow(
                                        fNewX - centerPnt.X, 2)) +
                                                                centerPnt.Y;

                                newFirstPnt.X = fNewX;
                                newFirstPnt.Y = fNewY;
                            }
                        }

                        // вверх
                        else if (borderType == CheckBorder.Top)
                        {
                            // Крайние точки
                            Point topPoint = CalculateTopPoint(newFirstPnt, _secondPnt, _thirdPnt);

                            if (!double.IsNaN(drawingInfo.TopRightDrawingPoint.Y) &&
                                MathUtils.DGT(topPoint.Y, drawingInfo.TopRightDrawingPoint.Y))
                            {
                                // Top and bottom overflows take the right-hand root X = cx +
                                // sqrt(r² - (Y - cy)²) on the limit line. A top limit of 0.8 on
                                // the unit circle gives (0.6, 0.8), and a bottom limit of -0.8
                                // gives (0.6, -0.8).
                                double fNewY = drawingInfo.TopRightDrawingPoint.Y;
                                double fNewX = System.Math.Sqrt(
                                    System.Math.Pow(radius, 2) - System.Math.Pow(
                                        fNewY - centerPnt.Y, 2)) +
                                                                centerPnt.X;

                                newFirstPnt.X = fNewX;
                                newFirstPnt.Y = fNewY;
                            }
                        }

                        // вниз
                        else if (borderType == CheckBorder.Bot)
                        {
                            // Крайние точки
                            Point botPoint = CalculateBotPoint(newFirstPnt, _secondPnt, _thirdPnt);

                            if (!double.IsNaN(drawingInfo.BotLeftDrawingPoint.Y) &&
                                MathUtils.DLT(botPoint.Y, drawingInfo.BotLeftDrawingPoint.Y))
                            {
                                double fNewY = drawingInfo.BotLeftDrawingPoint.Y;
                                double fNewX = System.Math.Sqrt(
                                    System.Math.Pow(radius, 2) - System.Math.Pow(
                                        fNewY - centerPnt.Y, 2)) +
                                                                centerPnt.X;

                                newFirstPnt.X = fNewX;
                                newFirstPnt.Y = fNewY;
                            }
                        }
                    }
                }
                else
                {
                    return false;
                }
            }

            // Stores the requested point, or the corrected one. SetProperty then builds the first
            // point's relation from this stored value.
            _firstPnt = newFirstPnt;
            return true;
        }

        private bool SetSecondPoint(Point newSecondPnt, DrawingControl.Interfaces.IDrawingInfo drawingInfo)
        {
            if (!IsInitialized)
            {
                _secondPnt = newSecondPnt;
                _secondPnt = GetPointInsideDrawing(_secondPnt, drawingInfo);
                return true;
            }

            // В случае с настроечным режимом необходимо точку двигать, чтоб она была расположена в области видимости
            if (drawingInfo != null && drawingInfo.IsLimited)
            {
                // Крайние точки

                if (!double.IsNaN(drawingInfo.BotLeftDrawingPoint.X))
                {
                    // The second point is never moved to fit. If any extreme of the resulting arc
                    // lies beyond a limit that is not NaN, the edit is refused and the old point
                    // is kept. The four sides are tested in a set order, and the first overflow
                    // ends the check.
                    if (MathUtils.DLT(CalculateLeftPoint(FirstPoint, newSecondPnt, ThirdPoint).X, drawingInfo.BotLeftDrawingPoint.X))
                        return false;
                }

                if (!double.IsNaN(drawingInfo.BotLeftDrawingPoint.Y))
                {
                    if (MathUtils.DLT(CalculateBotPoint(FirstPoint, newSecondPnt, ThirdPoint).Y, drawingInfo.BotLeftDrawingPoint.Y))
                        return false;
                }

                if (!double.IsNaN(drawingInfo.TopRightDrawingPoint.X))
                {
                    if (MathUtils.DGT(CalculateRightPoint(FirstPoint, newSecondPnt, ThirdPoint).X, drawingInfo.TopRightDrawingPoint.X))
                        return false;
                }

                if (!double.IsNaN(drawingInfo.TopRightDrawingPoint.Y))
                {
                    if (MathUtils.DGT(CalculateTopPoint(FirstPoint, newSecondPnt, ThirdPoint).Y, drawingInfo.TopRightDrawingPoint.Y))
                        return false;
                }
            }

            _secondPnt = newSecondPnt;
            return true;
        }

        private bool SetThirdPoint(Point newThirdPnt, DrawingControl.Interfaces.IDrawingInfo drawingInfo)
        {
            if (!IsInitialized)
            {
                _thirdPnt = newThirdPnt;
                _thirdPnt = GetPointInsideDrawing(_thirdPnt, drawingInfo);
                return true;
            }

            // В случае с настроечным режимом необходимо точку двигать, чтоб она была расположена в области видимости
            if (drawingInfo != null && drawingInfo.IsLimited)
            {
                // Координаты центра, если точку расположить в координатах, определенных пользователем

                // координаты стартовой точки
                Point startPnt;

                // координаты конечной точки
                Point endPnt;

                // координаты центра
                Point centerPnt;

                // радиус дуги
                double radius;

                // направление обхода по дуге
                SweepDirection sd;

                // признак того, что дуга более половины
                bool bIsLargeArc;
                // The same correction as for the first point, mirrored. The border order starts at
                // the first point and follows the arc's own sd, so no reversal is needed, and the
                // corrected value replaces the third point. When no circle exists the edit is
                // refused.
                if (CalcStartEndPnt(_firstPnt, _secondPnt, newThirdPnt, out startPnt, out endPnt, out centerPnt, out radius, out sd, out bIsLargeArc))
                {
                    // Проверяем исключающие себя границы в порядке обхода

                    // т.к. обход буде идти в той же области, где находится первая точка, то 
                    // начинаем определение с нее
                    List<CheckBorder> lstCheckBorders = GetCheckBordersList(_firstPnt, centerPnt, sd);

                    foreach (CheckBorder borderType in lstCheckBorders)
                    {
                        // слева
                        if (borderType == CheckBorder.Left)
                        {
                            // Крайние точки
                            Point leftPoint = CalculateLeftPoint(_firstPnt, _secondPnt, newThirdPnt);

                            if (!double.IsNaN(drawingInfo.BotLeftDrawingPoint.X) &&
                                MathUtils.DLT(leftPoint.X, drawingInfo.BotLeftDrawingPoint.X))
                            {
                                double fNewX = drawingInfo.BotLeftDrawingPoint.X;
                                double fNewY = System.Math.Sqrt(
                                    System.Math.Pow(radius, 2) - System.Math.Pow(
                                        fNewX - centerPnt.X, 2)) +
                                                                centerPnt.Y;

                                newThirdPnt.X = fNewX;
                                newThirdPnt.Y = fNewY;
                            }
                        }

                        // справа
                        else if (borderType == CheckBorder.Right)
                        {
                            // Крайние точки
                            Point rightPoint = CalculateRightPoint(_firstPnt, _secondPnt, newThirdPnt);

                            if (!double.IsNaN(drawingInfo.TopRightDrawingPoint.X) &&
                                MathUtils.DGT(rightPoint.X, drawingInfo.TopRightDrawingPoint.X))
                            {
                                double fNewX = drawingInfo.TopRightDrawingPoint.X;
                                double fNewY = System.Math.Sqrt(
                                    System.Math.Pow(radius, 2) - System.Math.Pow(
                                        fNewX - centerPnt.X, 2)) +
                                                                centerPnt.Y;
                                newThirdPnt.X = fNewX;
                                newThirdPnt.Y = fNewY;
                            }
                        }

                        // вверх
                        else if (borderType == CheckBorder.Top)
                        {
                            // Крайние точки
                            Point topPoint = CalculateTopPoint(_firstPnt, _secondPnt, newThirdPnt);

                            if (!double.IsNaN(drawingInfo.TopRightDrawingPoint.Y) &&
                                MathUtils.DGT(topPoint.Y, drawingInfo.TopRightDrawingPoint.Y))
                            {
                                double fNewY = drawingInfo.TopRightDrawingPoint.Y;
                                double fNewX = System.Math.Sqrt(
                                    System.Math.Pow(radius, 2) - System.Math.Pow(
                                        fNewY - centerPnt.Y, 2)) +
                                                                centerPnt.X;
                                newThirdPnt.X = fNewX;
                                newThirdPnt.Y = fNewY;
                            }
                        }

                        // вниз
                        else if (borderType == CheckBorder.Bot)
                        {
                            // Крайние точки
                            Point botPoint = CalculateBotPoint(_firstPnt, _secondPnt, newThirdPnt);

                            if (!double.IsNaN(drawingInfo.BotLeftDrawingPoint.Y) &&
                                MathUtils.DLT(botPoint.Y, drawingInfo.BotLeftDrawingPoint.Y))
                            {
                                double fNewY = drawingInfo.BotLeftDrawingPoint.Y;
                                double fNewX = System.Math.Sqrt(
                                    System.Math.Pow(radius, 2) - System.Math.Pow(
                                        fNewY - centerPnt.Y, 2)) +
                                                                centerPnt.X;
                                newThirdPnt.X = fNewX;
                                newThirdPnt.Y = fNewY;
                            }
                        }
                    }
                }
                else
                {
                    return false;
                }
            }

            _thirdPnt = newThirdPnt;

            return true;
        }

        /// <summary>
        /// Вычисляем LeftPoint
        /// </summary>
        private Point CalculateLeftPoint(Point firstPnt, Point secondPnt, Point thirdPnt)
        {
            // The result is either the circle's leftmost point (cx - r, cy), when the arc passes
            // angle π, or else the end with the smaller X; (0,0) when no circle exists. The cases
            // below decide whether angle π lies on the arc, from the halves the ends sit in and
            // from bIsLargeArc.
            Point leftPoint = new Point(0, 0);
            if (CalcStartEndPnt(firstPnt, secondPnt, thirdPnt, out var startPnt, out var endPnt, out var centerPnt, out var radius, out var sd, out var bIsLargeArc))
            {
                // Both ends on the right half: the shorter arc between them stays right of the
                // center, so only a large arc swings round through angle π. For the arc (0.8,0.6),
                // (1,0), (0.6,-0.8), which is not large, the end (0.6,-0.8) with the smaller X is
                // returned.
                if (MathUtils.DGE(startPnt.X, centerPnt.X)
                    && MathUtils.DGE(endPnt.X, centerPnt.X))
                {
                    if (bIsLargeArc)
                    {
                        leftPoint = centerPnt;
                        leftPoint.X -= radius;
                    }
                    else
                    {
                        if (MathUtils.DLT(startPnt.X, endPnt.X))
                            leftPoint = startPnt;
                        else
                            leftPoint = endPnt;
                    }
                }

                else if (MathUtils.DLE(startPnt.X, centerPnt.X)
                         && MathUtils.DLE(endPnt.X, centerPnt.X))
                {
                    // Both ends on the left half, on opposite sides of the horizontal through the
                    // center. The shorter arc between them crosses angle π, and the large one goes
                    // round the right side, so the choice is reversed.
                    if ((MathUtils.DLE(startPnt.Y, centerPnt.Y) &&
                         MathUtils.DGE(endPnt.Y, centerPnt.Y)) ||
                        (MathUtils.DLE(endPnt.Y, centerPnt.Y) &&
                         MathUtils.DGE(startPnt.Y, centerPnt.Y)))
                    {
                        if (bIsLargeArc)
                        {
                            if (MathUtils.DLT(startPnt.X, endPnt.X))
                                leftPoint = startPnt;
                            else
                                leftPoint = endPnt;
                        }
                        else
                        {
                            leftPoint = centerPnt;
                            leftPoint.X -= radius;
                        }
                    }

                    else
                    {
                        // Both ends on the left half and on the same side of the horizontal: the
                        // shorter arc stays above or below the center and misses angle π.
                        if (bIsLargeArc)
                        {
                            leftPoint = centerPnt;
                            leftPoint.X -= radius;
                        }
                        else
                        {
                            if (MathUtils.DLT(startPnt.X, endPnt.X))
                                leftPoint = startPnt;
                            else
                                leftPoint = endPnt;
                        }
                    }
                }
                else
                {
                    // Ends on different halves but on the same side of the horizontal: the shorter
                    // arc passes over or under the center, through π/2 or 3π/2 and not π, so only
                    // a large arc reaches the leftmost point.
                    if ((MathUtils.DGE(startPnt.Y, centerPnt.Y) &&
                         MathUtils.DGE(endPnt.Y, centerPnt.Y)) ||
                        (MathUtils.DLE(startPnt.Y, centerPnt.Y) &&
                         MathUtils.DLE(endPnt.Y, centerPnt.Y)))
                    {
                        if (bIsLargeArc)
                        {
                            leftPoint = centerPnt;
                            leftPoint.X -= radius;
                        }
                        else
                        {
                            if (MathUtils.DLT(startPnt.X, endPnt.X))
                                leftPoint = startPnt;
                            else
                                leftPoint = endPnt;
                        }
                    }
                    else
                    {
                        // Diagonal ends: one upper and one lower, on different halves. Here the
                        // direction decides. Leaving from above, only an increasing angle
                        // (Counterclockwise) reaches π before the lower half; leaving from below,
                        // only a decreasing angle (Clockwise) does.
                        if (MathUtils.DGE(startPnt.Y, centerPnt.Y))
                        {
                            if (sd == System.Windows.Media.SweepDirection.Counterclockwise)
                            {
                                leftPoint = centerPnt;
                                leftPoint.X -= radius;
                            }
                            else
                            {
                                if (MathUtils.DLT(startPnt.X, endPnt.X))
                                    leftPoint = startPnt;
                                else
                                    leftPoint = endPnt;
                            }
                        }
                        else
                        {
                            if (sd == System.Windows.Media.SweepDirection.Clockwise)
                            {
                                leftPoint = centerPnt;
                                leftPoint.X -= radius;
                            }
                            else
                            {
                                if (MathUtils.DLT(startPnt.X, endPnt.X))
                                    leftPoint = startPnt;
                                else
                                    leftPoint = endPnt;
                            }
                        }
                    }
                }
            }

            return leftPoint;
        }

        /// <summary>
        /// Вычисляем RightPoint
        /// </summary>
        private Point CalculateRightPoint(Point firstPnt, Point secondPnt, Point thirdPnt)
        {
            Point rightPoint = new Point(0, 0);

            // координаты стартовой точки
            Point startPnt;

            // координаты конечной точки
            Point endPnt;

            // координаты центра
            Point centerPnt;

            // радиус дуги
            double radius;

            // направление обхода по дуге
            SweepDirection sd;

            // признак того, что дуга более половины
            bool bIsLargeArc;

            if (CalcStartEndPnt(firstPnt, secondPnt, thirdPnt, out startPnt, out endPnt, out centerPnt, out radius, out sd, out bIsLargeArc))
            {
                // The mirror of the left-point cases for angle 0: the circle point (cx + r, cy)
                // when the arc passes it, otherwise the end with the larger X. In the diagonal
                // case, a start above the center reaches angle 0 only Clockwise and a start below
                // only Counterclockwise. The arc (0.8,0.6), (1,0), (0.6,-0.8) has both ends right
                // of the center and on opposite sides of the horizontal, is not large, and so
                // gives (1,0).
                if (MathUtils.DLE(startPnt.X, centerPnt.X)
                    && MathUtils.DLE(endPnt.X, centerPnt.X))
                {
                    if (bIsLargeArc)
                    {
                        rightPoint = centerPnt;
                        rightPoint.X += radius;
                    }
                    else
                    {
                        if (MathUtils.DGT(startPnt.X, endPnt.X))
                            rightPoint = startPnt;
                        else
                            rightPoint = endPnt;
                    }
                }

                else if (MathUtils.DGE(startPnt.X, centerPnt.X)
                         && MathUtils.DGE(endPnt.X, centerPnt.X))
                {
                    if ((MathUtils.DLE(startPnt.Y, centerPnt.Y) &&
                         MathUtils.DGE(endPnt.Y, centerPnt.Y)) ||
                        (MathUtils.DLE(endPnt.Y, centerPnt.Y) &&
                         MathUtils.DGE(startPnt.Y, centerPnt.Y)))
                    {
                        if (bIsLargeArc)
                        {
                            if (MathUtils.DGT(startPnt.X, endPnt.X))
                                rightPoint = startPnt;
                            else
                                rightPoint = endPnt;
                        }
                        else
                        {
                            rightPoint = centerPnt;
                            rightPoint.X += radius;
                        }
                    }

                    else
                    {
                        if (bIsLargeArc)
                        {
                            rightPoint = centerPnt;
                            rightPoint.X += radius;
                        }
                        else
                        {
                            if (MathUtils.DGT(startPnt.X, endPnt.X))
                                rightPoint = startPnt;
                            else
                                rightPoint = endPnt;
                        }
                    }
                }
                else
                {
                    if ((MathUtils.DGE(startPnt.Y, centerPnt.Y) &&
                         MathUtils.DGE(endPnt.Y, centerPnt.Y)) ||
                        (MathUtils.DLE(startPnt.Y, centerPnt.Y) &&
                         MathUtils.DLE(endPnt.Y, centerPnt.Y)))
                    {
                        if (bIsLargeArc)
                        {
                            rightPoint = centerPnt;
                            rightPoint.X += radius;
                        }
                        else
                        {
                            if (MathUtils.DGT(startPnt.X, endPnt.X))
                                rightPoint = startPnt;
                            else
                                rightPoint = endPnt;
                        }
                    }
                    else
                    {
                        if (MathUtils.DGE(startPnt.Y, centerPnt.Y))
                        {
                            if (sd == System.Windows.Media.SweepDirection.Counterclockwise)
                            {
                                if (MathUtils.DGT(startPnt.X, endPnt.X))
                                    rightPoint = startPnt;
                                else
                                    rightPoint = endPnt;
                            }
                            else
                            {
                                rightPoint = centerPnt;
                                rightPoint.X += radius;
                            }
                        }
                        else
                        {
                            if (sd == System.Windows.Media.SweepDirection.Clockwise)
                            {
                                if (MathUtils.DGT(startPnt.X, endPnt.X))
                                    rightPoint = startPnt;
                                else
                                    rightPoint = endPnt;
                            }
                            else
                            {
                                rightPoint = centerPnt;
                                rightPoint.X += radius;
                            }
                        }
                    }
                }
            }

            return rightPoint;
        }

        /// <summary>
        /// Вычисляем TopPoint
        /// </summary>
        private Point CalculateTopPoint(Point firstPnt, Point secondPnt, Point thirdPnt)
        {
            Point topPoint = new Point(0, 0);

            // координаты стартовой точки
            Point startPnt;

            // координаты конечной точки
            Point endPnt;

            // координаты центра
            Point centerPnt;

            // радиус дуги
            double radius;

            // направление обхода по дуге
            SweepDirection sd;

            // признак того, что дуга более половины
            bool bIsLargeArc;

            if (CalcStartEndPnt(firstPnt, secondPnt, thirdPnt, out startPnt, out endPnt, out centerPnt, out radius, out sd, out bIsLargeArc))
            {
                // The same case analysis turned a quarter turn, for angle π/2: the circle point
                // (cx, cy + r) when the arc passes it, otherwise the end with the larger Y. The
                // halves are split by the vertical through the center. In the diagonal case, a
                // start right of the center reaches the top only Counterclockwise. The arc
                // (0.8,0.6), (1,0), (0.6,-0.8) has ends on both sides of the horizontal and both
                // right of the vertical, is not large, and gives the end (0.8,0.6).
                if (MathUtils.DLE(startPnt.Y, centerPnt.Y)
                    && MathUtils.DLE(endPnt.Y, centerPnt.Y))
                {
                    if (bIsLargeArc)
                    {
                        topPoint = centerPnt;
                        topPoint.Y += radius;
                    }
                    else
                    {
                        if (MathUtils.DGT(startPnt.Y, endPnt.Y))
                            topPoint = startPnt;
                        else
                            topPoint = endPnt;
                    }
                }

                else if (MathUtils.DGE(startPnt.Y, centerPnt.Y)
                         && MathUtils.DGE(endPnt.Y, centerPnt.Y))
                {
                    if ((MathUtils.DLE(startPnt.X, centerPnt.X) &&
                         MathUtils.DGE(endPnt.X, centerPnt.X)) ||
                        (MathUtils.DLE(endPnt.X, centerPnt.X) &&
                         MathUtils.DGE(startPnt.X, centerPnt.X)))
                    {
                        if (bIsLargeArc)
                        {
                            if (MathUtils.DGT(startPnt.Y, endPnt.Y))
                                topPoint = startPnt;
                            else
                                topPoint = endPnt;
                        }
                        else
                        {
                            topPoint = centerPnt;
                            topPoint.Y += radius;
                        }
                    }

                    else
                    {
                        if (bIsLargeArc)
                        {
                            topPoint = centerPnt;
                            topPoint.Y += radius;
                        }
                        else
                        {
                            if (MathUtils.DGT(startPnt.Y, endPnt.Y))
                                topPoint = startPnt;
                            else
                                topPoint = endPnt;
                        }
                    }
                }
                else
                {
                    if ((MathUtils.DGE(startPnt.X, centerPnt.X) &&
                         MathUtils.DGE(endPnt.X, centerPnt.X)) ||
                        (MathUtils.DLE(startPnt.X, centerPnt.X) &&
                         MathUtils.DLE(endPnt.X, centerPnt.X)))
                    {
                        if (bIsLargeArc)
                        {
                            topPoint = centerPnt;
                            topPoint.Y += radius;
                        }
                        else
                        {
                            if (MathUtils.DGT(startPnt.Y, endPnt.Y))
                                topPoint = startPnt;
                            else
                                topPoint = endPnt;
                        }
                    }
                    else
                    {
                        if (MathUtils.DGE(startPnt.X, centerPnt.X))
                        {
                            if (sd == System.Windows.Media.SweepDirection.Counterclockwise)
                            {
                                topPoint = centerPnt;
                                topPoint.Y += radius;
                            }
                            else
                            {
                                if (MathUtils.DGT(startPnt.Y, endPnt.Y))
                                    topPoint = startPnt;
                                else
                                    topPoint = endPnt;
                            }
                        }
                        else
                        {
                            if (sd == System.Windows.Media.SweepDirection.Clockwise)
                            {
                                topPoint = centerPnt;
                                topPoint.Y += radius;
                            }
                            else
                            {
                                if (MathUtils.DGT(startPnt.Y, endPnt.Y))
                                    topPoint = startPnt;
                                else
                                    topPoint = endPnt;
                            }
                        }
                    }
                }
            }

            return topPoint;
        }

        /// <summary>
        /// Вычисляем BotPoint
        /// </summary>
        private Point CalculateBotPoint(Point firstPnt, Point secondPnt, Point thirdPnt)
        {
            Point botPoint = new Point(0, 0);

            // координаты стартовой точки
            Point startPnt;

            // координаты конечной точки
            Point endPnt;

            // координаты центра
            Point centerPnt;

            // радиус дуги
            double radius;

            // направление обхода по дуге
            SweepDirection sd;

            // признак того, что дуга более половины
            bool bIsLargeArc;

            if (CalcStartEndPnt(firstPnt, secondPnt, thirdPnt, out startPnt, out endPnt, out centerPnt, out radius, out sd, out bIsLargeArc))
            {
                // For angle 3π/2: the circle point (cx, cy - r) when the arc passes it, otherwise
                // the end with the smaller Y. In the diagonal case, a start right of the center
                // gets there only Clockwise and a start left of it only Counterclockwise. The arc
                // (0.8,0.6), (1,0), (0.6,-0.8) gives the end (0.6,-0.8).
                if (MathUtils.DGE(startPnt.Y, centerPnt.Y)
                    && MathUtils.DGE(endPnt.Y, centerPnt.Y))
                {
                    if (bIsLargeArc)
                    {
                        botPoint = centerPnt;
                        botPoint.Y -= radius;
                    }
                    else
                    {
                        if (MathUtils.DLT(startPnt.Y, endPnt.Y))
                            botPoint = startPnt;
                        else
                            botPoint = endPnt;
                    }
                }

                else if (MathUtils.DLE(startPnt.Y, centerPnt.Y)
                         && MathUtils.DLE(endPnt.Y, centerPnt.Y))
                {
                    if ((MathUtils.DLE(startPnt.X, centerPnt.X) &&
                         MathUtils.DGE(endPnt.X, centerPnt.X)) ||
                        (MathUtils.DLE(endPnt.X, centerPnt.X) &&
                         MathUtils.DGE(startPnt.X, centerPnt.X)))
                    {
                        if (bIsLargeArc)
                        {
                            if (MathUtils.DLT(startPnt.Y, endPnt.Y))
                                botPoint = startPnt;
                            else
                                botPoint = endPnt;
                        }
                        else
                        {
                            botPoint = centerPnt;
                            botPoint.Y -= radius;
                        }
                    }
                    else
                    {
                        if (bIsLargeArc)
                        {
                            botPoint = centerPnt;
                            botPoint.Y -= radius;
                        }
                        else
                        {
                            if (MathUtils.DLT(startPnt.Y, endPnt.Y))
                                botPoint = startPnt;
                            else
                                botPoint = endPnt;
                        }
                    }
                }
                else
                {
                    if ((MathUtils.DGE(startPnt.X, centerPnt.X) &&
                         MathUtils.DGE(endPnt.X, centerPnt.X)) ||
                        (MathUtils.DLE(startPnt.X, centerPnt.X) &&
                         MathUtils.DLE(endPnt.X, centerPnt.X)))
                    {
                        if (bIsLargeArc)
                        {
                            botPoint = centerPnt;
                            botPoint.Y -= radius;
                        }
                        else
                        {
                            if (MathUtils.DLT(startPnt.Y, endPnt.Y))
                                botPoint = startPnt;
                            else
                                botPoint = endPnt;
                        }
                    }
                    else
                    {
                        if (MathUtils.DGE(startPnt.X, centerPnt.X))
                        {
                            if (sd == System.Windows.Media.SweepDirection.Counterclockwise)
                            {
                                if (MathUtils.DLT(startPnt.Y, endPnt.Y))
                                    botPoint = startPnt;
                                else
                                    botPoint = endPnt;
                            }
                            else
                            {
                                botPoint = centerPnt;
                                botPoint.Y -= radius;
                            }
                        }
                        else
                        {
                            if (sd == System.Windows.Media.SweepDirection.Clockwise)
                            {
                                if (MathUtils.DLT(startPnt.Y, endPnt.Y))
                                    botPoint = startPnt;
                                else
                                    botPoint = endPnt;
                            }
                            else
                            {
                                botPoint = centerPnt;
                                botPoint.Y -= radius;
                            }
                        }
                    }
                }
            }

            return botPoint;
        }

        /// <summary>
        /// Установка значения свойства
        /// </summary>
        /// <param name="strPropertySystemName">Имя свойства</param>
        /// <param name="propertyValue">Значение</param>
        private bool SetProperty(
            string strPropertySystemName,
            object propertyValue,
            DrawingControl.Interfaces.IDrawingInfo drawingInfo,
            DrawingControl.Interfaces.IGeometry relatedGeometry,
            bool bUpdateDependencies)
        {
            if (PropFirstPoint == strPropertySystemName)
            {
                if (propertyValue is Point)
                {
                    Point pnt = (Point)propertyValue;
                    bool fl = SetFirstPoint(pnt, drawingInfo);
                    // The relation is built after the write, from the stored _firstPnt, which can
                    // differ from pnt after clamping or border correction. It is rewritten even
                    // when SetFirstPoint refused the edit. A related geometry that is this arc
                    // itself counts as none, so the arc is never linked to itself.
                    if (bUpdateDependencies)
                    {
                        DrawingControl.Interfaces.IGeometryRelation rel = null;
                        if (relatedGeometry != null && relatedGeometry != this)
                            rel = relatedGeometry.GetRelation(_firstPnt);
                        SetRelation((int)GripIndexes.FirstPoint, rel, true);
                    }

                    return fl;
                }
            }
            else if (PropFirstPointX == strPropertySystemName)
            {
                // A coordinate name changes one axis of a copy of the stored point and then goes
                // through the whole-point path. For example, "First point X" with the int 2 turns
                // (1,0) into (2,0) before SetFirstPoint checks it. A conversion exception lands in
                // the empty catch, which leaves the branch.
                try
                {
                    Point pnt = _firstPnt;
                    pnt.X = System.Convert.ToDouble(propertyValue);
                    bool fl = SetFirstPoint(pnt, drawingInfo);
                    if (bUpdateDependencies)
                    {
                        DrawingControl.Interfaces.IGeometryRelation rel = null;
                        if (relatedGeometry != null && relatedGeometry != this)
                            rel = relatedGeometry.GetRelation(_firstPnt);
                        SetRelation((int)GripIndexes.FirstPoint, rel, true);
                    }

                    return fl;
                }
                catch
                {
                }
            }
            else if (PropFirstPointY == strPropertySystemName)
            {
                try
                {
                    Point pnt = _firstPnt;
                    pnt.Y = System.Convert.ToDouble(propertyValue);
                    bool fl = SetFirstPoint(pnt, drawingInfo);
                    if (bUpdateDependencies)
                    {
                        DrawingControl.Interfaces.IGeometryRelation rel = null;
                        if (relatedGeometry != null && relatedGeometry != this)
                            rel = relatedGeometry.GetRelation(_firstPnt);
                        SetRelation((int)GripIndexes.FirstPoint, rel, true);
                    }

                    return fl;
                }
                catch
                {
                }
            }

            // A separate if chain starts here, but the names are disjoint, so only one chain acts
            // on any call.
            if (PropSecondPoint == strPropertySystemName)
            {
                if (propertyValue is Point)
                {
                    Point pnt = (Point)propertyValue;
                    // The second point is checked, not moved. A refused write keeps the old
                    // _secondPnt, and the relation is rebuilt at that unchanged point.
                    bool fl = SetSecondPoint(pnt, drawingInfo);
                    if (bUpdateDependencies)
                    {
                        DrawingControl.Interfaces.IGeometryRelation rel = null;
                        if (relatedGeometry != null && relatedGeometry != this)
                            rel = relatedGeometry.GetRelation(_secondPnt);
                        SetRelation((int)GripIndexes.SecondPoint, rel, true);
                    }

                    return fl;
                }
            }
            else if (PropSecondPointX == strPropertySystemName)
            {
                try
                {
                    Point pnt = _secondPnt;
                    pnt.X = System.Convert.ToDouble(propertyValue);
                    bool fl = SetSecondPoint(pnt, drawingInfo);
                    if (bUpdateDependencies)
                    {
                        DrawingControl.Interfaces.IGeometryRelation rel = null;
                        if (relatedGeometry != null && relatedGeometry != this)
                            rel = relatedGeometry.GetRelation(_secondPnt);
                        SetRelation((int)GripIndexes.SecondPoint, rel, true);
                    }

                    return fl;
                }
                catch
                {
                }
            }
            else if (PropSecondPointY == strPropertySystemName)
            {
                try
                {
                    Point pnt = _secondPnt;
                    pnt.Y = System.Convert.ToDouble(propertyValue);
                    bool fl = SetSecondPoint(pnt, drawingInfo);
                    if (bUpdateDependencies)
                    {
                        DrawingControl.Interfaces.IGeometryRelation rel = null;
                        if (relatedGeometry != null && relatedGeometry != this)
                            rel = relatedGeometry.GetRelation(_secondPnt);
                        SetRelation((int)GripIndexes.SecondPoint, rel, true);
                    }

                    return fl;
                }
                catch
                {
                }
            }

            if (PropThirdPoint == strPropertySystemName)
            {
                if (propertyValue is Point)
                {
                    Point pnt = (Point)propertyValue;
                    bool fl = SetThirdPoint(pnt, drawingInfo);
                    if (bUpdateDependencies)
                    {
                        DrawingControl.Interfaces.IGeometryRelation rel = null;
                        if (relatedGeometry != null && relatedGeometry != this)
                            rel = relatedGeometry.GetRelation(_thirdPnt);
                        SetRelation((int)GripIndexes.ThirdPoint, rel, true);
                    }

                    return fl;
                }
            }
            else if (PropThirdPointX == strPropertySystemName)
            {
                try
                {
                    Point pnt = _thirdPnt;
                    pnt.X = System.Convert.ToDouble(propertyValue);
                    bool fl = SetThirdPoint(pnt, drawingInfo);
                    if (bUpdateDependencies)
                    {
                        DrawingControl.Interfaces.IGeometryRelation rel = null;
                        if (relatedGeometry != null && relatedGeometry != this)
                            rel = relatedGeometry.GetRelation(_thirdPnt);
                        SetRelation((int)GripIndexes.ThirdPoint, rel, true);
                    }

                    return fl;
                }
                catch
                {
                }
            }
            else if (PropThirdPointY == strPropertySystemName)
            {
                try
                {
                    Point pnt = _thirdPnt;
                    pnt.Y = System.Convert.ToDouble(propertyValue);
                    bool fl = SetThirdPoint(pnt, drawingInfo);
                    if (bUpdateDependencies)
                    {
                        DrawingControl.Interfaces.IGeometryRelation rel = null;
                        if (relatedGeometry != null && relatedGeometry != this)
                            rel = relatedGeometry.GetRelation(_thirdPnt);
                        SetRelation((int)GripIndexes.ThirdPoint, rel, true);
                    }

                    return fl;
                }
                catch
                {
                }
            }
            else if (PropCenterPoint == strPropertySystemName)
            {
                // The whole arc is translated: the offset from the current center to pnt is added
                // to all three points, so radius and shape are kept. A degenerate arc has no
                // center to move from and returns false.
                if (propertyValue is Point)
                {
                    Point pnt = (Point)propertyValue;
                    Point centerPnt;
                    double dRadius;
                    if (CalculateRadiusAndCenter(_firstPnt, _secondPnt, _thirdPnt, out centerPnt, out dRadius))
                    {
                        // Смещение
                        Vector offsetVector = pnt - centerPnt;

                        // Координаты точек дуги, если она будет сдвинута
                        Point shiftFirst = _firstPnt + offsetVector;
                        Point shiftSecond = _secondPnt + offsetVector;
                        Point shiftThird = _thirdPnt + offsetVector;

                        // Задаем координаты сдвигаемой дуги и проверяем ее крайние точки,
                        // при выходе за границы изменяем координаты, чтобы дуга была полностью видна
                        if (drawingInfo != null && drawingInfo.IsLimited)
                        {
                            // Each limit is tested on the arc shifted by the requested offset, not
                            // on the result of earlier corrections. An overflow sets the center so
                            // that the full circle, not just the arc, touches that side. With
                            // radius 2 and left limit 0, the center X becomes 2 even when the
                            // arc's own leftmost point lies further right.
                            if (!double.IsNaN(drawingInfo.BotLeftDrawingPoint.X) &&
                                MathUtils.DLT(CalculateLeftPoint(shiftFirst, shiftSecond, shiftThird).X, drawingInfo.BotLeftDrawingPoint.X))
                            {
                                pnt.X = drawingInfo.BotLeftDrawingPoint.X + dRadius;
                            }

                            if (!double.IsNaN(drawingInfo.BotLeftDrawingPoint.Y) &&
                                MathUtils.DLT(CalculateBotPoint(shiftFirst, shiftSecond, shiftThird).Y, drawingInfo.BotLeftDrawingPoint.Y))
                            {
                                pnt.Y = drawingInfo.BotLeftDrawingPoint.Y + dRadius;
                            }

                            if (!double.IsNaN(drawingInfo.TopRightDrawingPoint.X) &&
                                MathUtils.DGT(CalculateRightPoint(shiftFirst, shiftSecond, shiftThird).X, drawingInfo.TopRightDrawingPoint.X))
                            {
                                pnt.X = drawingInfo.TopRightDrawingPoint.X - dRadius;
                            }

                            if (!double.IsNaN(drawingInfo.TopRightDrawingPoint.Y) &&
                                MathUtils.DGT(CalculateTopPoint(shiftFirst, shiftSecond, shiftThird).Y, drawingInfo.TopRightDrawingPoint.Y))
                            {
                                pnt.Y = drawingInfo.TopRightDrawingPoint.Y - dRadius;
                            }
                        }

                        // The final offset comes from the possibly corrected center. For example,
                        // a center at (5,5) requested at (1,5) but corrected to (2,5) moves every
                        // point by (-3,0).
                        offsetVector = pnt - centerPnt;

                        _firstPnt += offsetVector;
                        _secondPnt += offsetVector;
                        _thirdPnt += offsetVector;

                        if (bUpdateDependencies)
                        {
                            // Связь с центром
                            DrawingControl.Interfaces.IGeometryRelation rel = null;
                            // The center relation is taken at the new center, which CenterPoint
                            // recomputes from the moved points. The three point relations are
                            // cleared because every point moved with the center.
                            if (relatedGeometry != null && relatedGeometry != this)
                                rel = relatedGeometry.GetRelation(CenterPoint);
                            SetRelation((int)GripIndexes.CenterPoint, rel, true);

                            // Связи остальных точек сбрасываются
                            SetRelation((int)GripIndexes.FirstPoint, null, true);
                            SetRelation((int)GripIndexes.SecondPoint, null, true);
                            SetRelation((int)GripIndexes.ThirdPoint, null, true);
                        }

                        // Success is reported even when the limits changed the requested center.
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
