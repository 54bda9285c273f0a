/*
 * Models an axis-aligned rectangle for the drawing control, stored only as two opposite corners
 * that GetPoints sorts on every read into top-left, top-right, bottom-right and bottom-left,
 * taking the larger Y as top. A rectangle is built either directly from two points or
 * interactively through SetPoint, which steps through the states SetFirstPoint, SetSecondPoint and
 * Initialized. Grip edits, drag-drop and named property writes go through SetPropertyValue, while
 * Move goes straight to the private SetProperty; both keep the corner opposite the edited grip
 * fixed, rewrite the two stored points and update the relations kept per grip index.
 * OnDependencyFired runs the reverse path: when a related geometry changes, it asks that geometry
 * for the new point and reapplies it through SetPropertyValue without raising notifications.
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
    /// Rectangle
    /// </summary>
    public class Rectangle : ShapeGeometry, IGeometryApproximation
    {
        /// <summary>
        /// Identifier for rectangle control points
        /// </summary>
        /// <remarks>
        /// TopLeftPoint (1) MiddleOfTopSide (5) TopRightPoint (2)
        ///    MiddleOfLeftSide (7)       MiddleOfRightSide (8)
        /// BotLeftPoint (4)  MiddleOfBotSide (6)  BotRightPoint (3) MiddlePoint (9)
        /// </remarks>
        internal enum GripIndexes
        {
            /// <summary>
            /// These integer values are what GeometryGripPoint carries as GripIndex, what
            /// SetGripPoint switches on, and what SetRelation and OnDependencyFired use as
            /// dependency keys, so renumbering a member changes all of these together.
            /// </summary>
            TopLeftPoint = 1,
            TopRightPoint = 2,
            BotRightPoint = 3,
            BotLeftPoint = 4,
            MiddleOfTopSide = 5,
            MiddleOfBotSide = 6,
            MiddleOfLeftSide = 7,
            MiddleOfRightSide = 8,
            MiddlePoint = 9
        }
        #region Fields

        /// <summary>
        /// Состояние отрисовки
        /// </summary>
        protected Enums.RectangleInitializeState _initializeState;
        /// <summary>
        /// Первая точка
        /// </summary>
        protected Point _firstPoint;
        /// <summary>
        /// Вторая точка
        /// </summary>
        protected Point _secondPoint;
        /// <summary>
        /// Флаг, указывающий, что не нужно менять первую точку при изменении положения второй
        /// </summary>
        private bool _dontChangeFirstPoint = false;
        #endregion

        #region Properties
        /// <summary>
        /// Свойство Top Left Point
        /// его значениями являются объекты типа Point
        /// </summary>
        /// <seelso cref="Point" />
        /// <see cref="BaseGeometry.PropReadonly" />
        public static string PropTopLeftPoint => "Top left point";

        /// <summary>
        /// Свойство - координата X Top Left Point
        /// </summary>
        public static string PropTopLeftPointX => "Top left point X";

        /// <summary>
        /// Свойство - координата Y Top Left Point
        /// </summary>
        public static string PropTopLeftPointY => "Top left point Y";

        /// <summary>
        /// Свойство Top Right Point
        /// его значениями являются объекты типа Point
        /// </summary>
        /// <seelso cref="Point" />
        public static string PropTopRightPoint => "Top right point";

        /// <summary>
        /// Свойство Bot Right Point
        /// его значениями являются объекты типа Point
        /// </summary>
        /// <seelso cref="Point" />
        public static string PropBotRightPoint => "Bot right point";

        /// <summary>
        /// Свойство - координата X Bot Right Point
        /// </summary>
        public static string PropBotRightPointX => "Bot right point X";

        /// <summary>
        /// Свойство - координата Y Bot Right Point
        /// </summary>
        public static string PropBotRightPointY => "Bot right point Y";

        /// <summary>
        /// Свойство Bot Left Point
        /// его значениями являются объекты типа Point
        /// </summary>
        /// <seelso cref="Point" />
        public static string PropBotLeftPoint => "Bot left point";

        /// <summary>
        /// Свойство Точка посередине верха
        /// его значениями являются объекты типа Point
        /// </summary>
        /// <seelso cref="Point" />
        public static string PropTopSidePoint => "Top side point";

        /// <summary>
        /// Свойство Точка посередине низа
        /// его значениями являются объекты типа Point
        /// </summary>
        /// <seelso cref="Point" />
        public static string PropBotSidePoint => "Bot side point";
        
        /// <summary>
        /// Свойство - Точка посередине левой границы
        /// </summary>
        public static string PropLeftSidePoint => "Left side point";
        
        /// <summary>
        /// Свойство - Точка посередине правой границы
        /// </summary>
        public static string PropRightSidePoint => "Right side point";

        /// <summary>
        /// Свойство Center Point
        /// его значениями являются объекты типа Point
        /// </summary>
        /// <seelso cref="Point" />
        public static string PropCenterPoint => "Center point";

        /// <summary>
        /// Отрисовано ли
        /// </summary>
        public override bool IsInitialized => _initializeState == RectangleInitializeState.Initialized;

        /// <summary>
        /// Верхняя левая точка
        /// </summary>
        public Point TopLeftPoint
        {
            get
            {
                // The corners are recomputed from the two stored points on every read, so the
                // result always reflects whichever stored point was changed last.
                GetPoints(out var topLeftPoint, out _, out _, out _);
                return topLeftPoint;
            }
            set
            {
                // Setting a corner keeps the diagonally opposite corner fixed: the new value
                // becomes the first stored point and the current bottom-right becomes the second.
                // Unlike SetPropertyValue, this writes the fields directly, with no drawing
                // limits, no change notification and no relation update.
                GetPoints(out var topLeftPoint, out _, out var botRightPoint, out _);

                // Passing the current value leaves both stored points untouched, including their
                // current order.
                if (!value.Equals(topLeftPoint))
                {
                    _firstPoint = value;
                    // Example: corners (2,4)-(5,1); setting (0,6) stores (0,6) and (5,1), so the
                    // top-left becomes (0,6). If the new point crosses past the fixed corner,
                    // GetPoints simply re-sorts the pair on the next read.
                    _secondPoint = botRightPoint;
                }
            }
        }

        /// <summary>
        /// Верхняя правая точка
        /// </summary>
        public Point TopRightPoint
        {
            get
            {
                GetPoints(out _, out var topRightPoint, out _, out _);
                return topRightPoint;
            }
            set
            {
                // Keeps the current bottom-left corner as the fixed opposite corner.
                GetPoints(out _, out var topRightPoint, out _, out var botLeftPoint);

                if (!value.Equals(topRightPoint))
                {
                    _firstPoint = value;
                    // The new top-right and the old bottom-left become the stored pair, and their
                    // order is sorted out again by GetPoints when read.
                    _secondPoint = botLeftPoint;
                }
            }
        }

        /// <summary>
        /// Нижняя правая точка
        /// </summary>
        public Point BotRightPoint
        {
            get
            {
                GetPoints(out _, out _, out var botRightPoint, out _);
                return botRightPoint;
            }
            set
            {
                // Keeps the current top-left corner as the fixed opposite corner.
                GetPoints(out var topLeftPoint, out _, out var botRightPoint, out var botLeftPoint);

                if (!value.Equals(botRightPoint))
                {
                    _firstPoint = value;
                    // The stored order is reversed relative to the TopLeftPoint setter, which does
                    // not matter because every read goes through GetPoints.
                    _secondPoint = topLeftPoint;
                }
            }
        }

        /// <summary>
        /// Нижняя левая точка
        /// </summary>
        public Point BotLeftPoint
        {
            get
            {
                GetPoints(out _, out _, out _, out var botLeftPoint);
                return botLeftPoint;
            }
            set
            {
                // Keeps the current top-right corner as the fixed opposite corner.
                GetPoints(out var topLeftPoint, out var topRightPoint, out _, out var botLeftPoint);

                if (!value.Equals(botLeftPoint))
                {
                    _firstPoint = value;
                    // The new bottom-left and the old top-right form the diagonal that defines the
                    // rectangle from now on.
                    _secondPoint = topRightPoint;
                }
            }
        }

        /// <summary>
        /// Средняя точка
        /// </summary>
        public Point CenterPoint
        {
            get
            {
                GetPoints(out var topLeftPoint, out _, out var botRightPoint, out _);
                // Midpoint of the diagonal, for example top-left (2,4) and bottom-right (5,1) give
                // (2,4)+(3,-3)/2 = (3.5,2.5).
                return topLeftPoint + ((botRightPoint - topLeftPoint) / 2.0);
            }
        }

        /// <summary>
        /// Не менять первую точку при перемещении второй
        /// </summary>
        public bool DontChangeFirstPoint 
        {
            get => _dontChangeFirstPoint;
            set
            {
                // The check only skips a redundant write; no change notification is raised in
                // either case.
                if (!value.Equals(_dontChangeFirstPoint))
                    _dontChangeFirstPoint = value;
            }
        }
        #endregion

        #region ctors

        /// <summary>
        /// The rectangle starts empty in the SetFirstPoint state, so IsInitialized stays false
        /// until SetPoint has received two committed points; both stored points keep their default
        /// (0,0) until then.
        /// </summary>
        internal Rectangle()
        {
            Name = "RectangleGeometry";
            _initializeState = RectangleInitializeState.SetFirstPoint;
        }

        /// <summary>
        /// Инициализация прямоугольника
        /// </summary>
        /// <param name="firstPoint">Первая точка (угловая)</param>
        /// <param name="secondPoint">Вторая точка (противоположная первой)</param>
        public Rectangle(Point firstPoint, Point secondPoint)
        {
            // The two points may be given in any order, because GetPoints sorts them whenever they
            // are read.
            Name = "RectangleGeometry";
            _firstPoint = firstPoint;
            _secondPoint = secondPoint;
            // The rectangle is complete at once, so SetPoint refuses any further interactive input
            // for it.
            _initializeState = RectangleInitializeState.Initialized;
        }
        #endregion

        #region Overrides
        public override void BoundBox(out Point botLeftPnt, out Point topRightPnt)
        {
            // Because the larger Y is treated as top, the bottom-left corner holds the minimum X
            // and Y and the top-right corner the maximum, which is exactly the box this method
            // reports.
            GetPoints(out var topLeftPoint, out var topRightPoint, out _, out var botLeftPoint);
            botLeftPnt = botLeftPoint;
            topRightPnt = topRightPoint;
        }

        public override bool SetPoint(Point globalPoint, bool bInit, IDrawingInfo drawingInfo = null, IGeometry geomUnderPnt = null)
        {
            // A finished rectangle cannot be redrawn through interactive point input, so the call
            // returns false.
            if (IsInitialized) return false;

            if (_initializeState == RectangleInitializeState.SetFirstPoint)
            {
                _firstPoint = globalPoint;
                // Both points start at the cursor, so the preview is a zero-size rectangle. With
                // bInit false, as for a preview move, the state is kept and the next call moves
                // the point again.
                _secondPoint = globalPoint;
                if (bInit)
                {
                    // Only a committed point advances to the second-point state; from here on the
                    // first point stays where it was committed.
                    _initializeState = RectangleInitializeState.SetSecondPoint;
                }

                return true;
            }
            if (_initializeState == RectangleInitializeState.SetSecondPoint)
            {
                // Until committed, each call moves only the second point, so the preview stretches
                // from the fixed first point to the cursor.
                _secondPoint = globalPoint;
                if (bInit)
                {
                    // The second committed point finishes construction, and later calls are
                    // refused by the IsInitialized check.
                    _initializeState = RectangleInitializeState.Initialized;
                }

                return true;
            }
            // Reached only for a state value that is neither of the two construction states nor
            // Initialized.
            return false;
        }

        public override void Draw(ICoordinateSystem cs, ISelectionDisplayParameters selectionParameters, DrawingContext dc)
        {
            // Without a coordinate system or a drawing context there is nothing to draw on, so the
            // method returns silently.
            if (cs == null) return;
            if (dc == null) return;

            // The stored points are global and are converted to the local coordinates of cs. WPF's
            // Rect built from two points takes their minimum and maximum, so the stored order does
            // not matter here.
            var localFirstPoint = cs.GetLocalPoint(_firstPoint);
            var localSecondPoint = cs.GetLocalPoint(_secondPoint);
            var borderPen = GetBorderPen(selectionParameters);

            dc.DrawRectangle(null, borderPen, new Rect(localFirstPoint, localSecondPoint));

            // The extra hit area is drawn only when a positive hover distance is configured.
            if (selectionParameters != null && MathUtils.DGT(selectionParameters.MouseHoverDistance, 0.0))
            {
                //мы должны выводить "прибавку" именно наружу прямоугольника - так визуально кажется правильным
                Pen pen = new Pen(new SolidColorBrush(Colors.Transparent), (BorderThickness + selectionParameters.MouseHoverDistance));
                // A Transparent brush, unlike a null one, keeps this wider stroke invisible while
                // still counting for WPF hit testing. Its width is the border thickness plus the
                // hover distance, for example 1 + 4 = 5.
                dc.DrawRectangle(null, pen, new Rect(localFirstPoint, localSecondPoint));
            }
        }
        public override Dictionary<IGeometryGripPoint, Point> GetGripPoints()
        {
            // The method returns nine grips: four corners, four side midpoints and the centre.
            // Each is keyed by this geometry's GeometryGuid plus a GripIndexes value, so that
            // SetGripPoint can map a grip back. Example: corners (2,4)-(5,1) give the top midpoint
            // (3.5,4), right (5,2.5), bottom (3.5,1), left (2,2.5) and centre (3.5,2.5).
            GetPoints(out var topLeftPoint, out var topRightPoint, out var botRightPoint, out var botLeftPoint);

            var res = new Dictionary<IGeometryGripPoint, Point>
            {
                {new GeometryGripPoint(GeometryGuid, (int) GripIndexes.TopLeftPoint), topLeftPoint},
                {
                    new GeometryGripPoint(GeometryGuid, (int) GripIndexes.MiddleOfTopSide),
                    topLeftPoint + ((topRightPoint - topLeftPoint) / 2.0)
                },
                {new GeometryGripPoint(GeometryGuid, (int)GripIndexes.TopRightPoint), topRightPoint},
                {
                    new GeometryGripPoint(GeometryGuid, (int)GripIndexes.MiddleOfRightSide),
                    topRightPoint + ((botRightPoint - topRightPoint) / 2.0)
                },
                {new GeometryGripPoint(GeometryGuid, (int)GripIndexes.BotRightPoint), botRightPoint},
                {
                    new GeometryGripPoint(GeometryGuid, (int)GripIndexes.MiddleOfBotSide),
                    botLeftPoint + ((botRightPoint - botLeftPoint) / 2.0)
                },
                {new GeometryGripPoint(GeometryGuid, (int)GripIndexes.BotLeftPoint), botLeftPoint},
                {
                    new GeometryGripPoint(GeometryGuid, (int)GripIndexes.MiddleOfLeftSide),
                    topLeftPoint + ((botLeftPoint - topLeftPoint) / 2.0)
                },
                {
                    new GeometryGripPoint(GeometryGuid, (int)GripIndexes.MiddlePoint),
                    topLeftPoint + ((botRightPoint - topLeftPoint) / 2.0)
                }
            };

            return res;
        }
        public override bool SetGripPoint(IGeometryGripPoint gripPntInfo, Point gripGlobalPoint, IDrawingInfo drawingInfo = null, IGeometry geomUnderPnt = null)
        {
            if (gripPntInfo == null) return false;
            // A null grip, or one belonging to another geometry, is rejected, so only this
            // rectangle's own handles can move it.
            if (gripPntInfo.GeometryGuid != GeometryGuid) return false;

            // Each grip index maps to its property name and is applied with notification on.
            // Dragging a grip therefore takes the same path as a property edit, including
            // GetPointInsideDrawing and the relation updates.
            if (gripPntInfo.GripIndex == (int)GripIndexes.TopLeftPoint)
                return SetPropertyValue(PropTopLeftPoint, gripGlobalPoint, true, drawingInfo, geomUnderPnt);
            if (gripPntInfo.GripIndex == (int)GripIndexes.MiddleOfTopSide)
                return SetPropertyValue(PropTopSidePoint, gripGlobalPoint, true, drawingInfo, geomUnderPnt);
            if (gripPntInfo.GripIndex == (int)GripIndexes.TopRightPoint)
                return SetPropertyValue(PropTopRightPoint, gripGlobalPoint, true, drawingInfo, geomUnderPnt);
            if (gripPntInfo.GripIndex == (int)GripIndexes.MiddleOfRightSide)
                return SetPropertyValue(PropRightSidePoint, gripGlobalPoint, true, drawingInfo, geomUnderPnt);
            if (gripPntInfo.GripIndex == (int)GripIndexes.BotRightPoint)
                return SetPropertyValue(PropBotRightPoint, gripGlobalPoint, true, drawingInfo, geomUnderPnt);
            if (gripPntInfo.GripIndex == (int)GripIndexes.MiddleOfBotSide)
                return SetPropertyValue(PropBotSidePoint, gripGlobalPoint, true, drawingInfo, geomUnderPnt);
            if (gripPntInfo.GripIndex == (int)GripIndexes.BotLeftPoint)
                return SetPropertyValue(PropBotLeftPoint, gripGlobalPoint, true, drawingInfo, geomUnderPnt);
            if (gripPntInfo.GripIndex == (int)GripIndexes.MiddleOfLeftSide)
                return SetPropertyValue(PropLeftSidePoint, gripGlobalPoint, true, drawingInfo, geomUnderPnt);
            if (gripPntInfo.GripIndex == (int)GripIndexes.MiddlePoint)
                return SetPropertyValue(PropCenterPoint, gripGlobalPoint, true, drawingInfo, geomUnderPnt);

            // An index outside the nine known grips changes nothing.
            return false;
        }
        public override PlacementInAreaState GetPlacementState(System.Windows.Rect rectangle)
        {
            Point topLeftPoint;
            Point botRightPoint;
            // Only two diagonal corners are tested. For an axis-aligned rectangle and an
            // axis-aligned area, both corners lying inside means the whole shape lies inside.
            GetPoints(out topLeftPoint,out _,out botRightPoint,out _);

            var bTopLeftPointInside = rectangle.Contains(topLeftPoint);
            var bBotRightPointInside = rectangle.Contains(botRightPoint);

            if (bTopLeftPointInside && bBotRightPointInside) return PlacementInAreaState.Inside;
            if (!bTopLeftPointInside && !bBotRightPointInside) return PlacementInAreaState.Outside;
            // Example: area (0,0)-(10,10) with top-left (2,12) and bottom-right (8,5) gives one
            // corner out and one in, so the result is PartialOutside.
            return PlacementInAreaState.PartialOutside;
        }

        public override Point GetNearestPoint(Point globalPnt)
        {
            GetPoints(out var topLeftPoint, out var topRightPoint, out var botRightPoint, out var botLeftPoint);
            // A rectangle whose diagonal has zero length (per MathUtils.DEQ) collapses to a single
            // point, which is returned directly without projecting onto any side.
            if (MathUtils.DEQ((botRightPoint - topLeftPoint).Length, 0)) return topLeftPoint;

            // все стороны и их точки

            List<Point> closestPoints = new List<Point>();
            // верхняя сторона
            var topPnt = GeometryUtils.GetClosestPointOnLine(globalPnt, topLeftPoint, topRightPoint);
            // The first candidate is always kept. For the remaining sides, a candidate already in
            // the list is dropped, since List.Contains compares Points by their exact coordinates.
            closestPoints.Add(topPnt);
            //правая сторона
            var rightPnt = GeometryUtils.GetClosestPointOnLine(globalPnt, topRightPoint, botRightPoint);
            if (!closestPoints.Contains(rightPnt)) closestPoints.Add(rightPnt);
            //нижняя сторона
            var botPnt = GeometryUtils.GetClosestPointOnLine(globalPnt, botRightPoint, botLeftPoint);
            if (!closestPoints.Contains(botPnt)) closestPoints.Add(botPnt);
            //левая сторона
            var leftPnt = GeometryUtils.GetClosestPointOnLine(globalPnt, botLeftPoint, topLeftPoint);
            if (!closestPoints.Contains(leftPnt)) closestPoints.Add(leftPnt);

            // если точка одна - то и заканчиваем
            if (closestPoints.Count == 1) return closestPoints[0];

            // The flag marks the first pass, which seeds the minimum. After that, a point replaces
            // the current best only when it is strictly closer per MathUtils.DLT, so on a tie the
            // earlier side wins, in the order top, right, bottom, left.
            var closestPointChanged = false;
            var minVectorLength = 0.0;
            var closestPoint = topLeftPoint;
            foreach (var point in closestPoints)
            {
                //расстояние от точки на стороне до заданной точки
                var vectorLength = (point - globalPnt).Length;
                if (closestPointChanged)
                {
                    if (MathUtils.DLT(vectorLength, minVectorLength))
                    {
                        closestPoint = point;
                        minVectorLength = vectorLength;
                    }
                }
                else
                {
                    closestPoint = point;
                    minVectorLength = vectorLength;
                    closestPointChanged = true;
                }
            }
            return closestPoint;
        }

        /// <summary>
        /// The drop point becomes the new centre. The related geometry is null, so the centre
        /// branch of SetProperty clears the centre grip's relation along with the others, and the
        /// move is limited by the drawing bounds there.
        /// </summary>
        public override void DoDragDrop(Point dragDropGlobalPoint, IDrawingInfo drawingInfo)
        {
            // считаем, что DragDrop -форма перетаскивает центр прямоугольника
            SetPropertyValue(PropCenterPoint, dragDropGlobalPoint, true, drawingInfo, null);
        }

        protected override IGeometry CloneGeometry(ref Dictionary<IGeometry, IGeometry> oldToNewGeometryMap)
        {
            // The clone is built from the sorted corners, so its stored pair is always top-left
            // then bottom-right, whatever order the original held; DontChangeFirstPoint is not
            // passed through this constructor.
            var ret = new Rectangle(TopLeftPoint, BotRightPoint);
            ret.CopyProperties(this);
            // Dictionary.Add throws if this geometry is already mapped, so a single map can take
            // each source geometry only once.
            oldToNewGeometryMap?.Add(this, ret);
            return ret;
        }

        public override List<string> GetDisplayProperties()
        {
            // A null list from the base class is replaced with an empty one before the four corner
            // coordinates are appended.
            var lstRet = base.GetDisplayProperties() ?? new List<string>();
            lstRet.Add(PropTopLeftPointX);
            lstRet.Add(PropTopLeftPointY);
            lstRet.Add(PropBotRightPointX);
            lstRet.Add(PropBotRightPointY);
            return lstRet;
        }

        /// <summary>
        /// Получить список свойств
        /// </summary>
        /// <returns></returns>
        public override List<string> GetDisplayGeometryProperties()
        {
            // A new list is built on every call, so callers may modify it freely.
            return new List<string> { PropTopLeftPointX, PropTopLeftPointY, PropBotRightPointX, PropBotRightPointY };
        }
        
        /// <summary>Получить значение свойства по его системному имени</summary>
        /// <param name="strPropertySystemName"></param>
        /// <returns></returns>
        public override object GetPropertyValue(string strPropertySystemName)
        {
            // Whatever their names say, these variables receive, in order, the top-left,
            // top-right, bottom-right and bottom-left corners, which is the order GetPoints fills
            // its parameters in.
            GetPoints(out var lCornLeftBottomPoint, out var lCornRightTopPoint, out var lCornLeftTopPoint, out var lCornRightBottomPoint);

            if (PropTopLeftPoint == strPropertySystemName)
                return lCornLeftBottomPoint;
            if (PropTopLeftPointX == strPropertySystemName)
                return lCornLeftBottomPoint.X;
            if (PropTopLeftPointY == strPropertySystemName)
                return lCornLeftBottomPoint.Y;
            // The top-side midpoint lies halfway between the top-left and top-right corners.
            // Example: (2,4) and (5,4) give (3.5,4).
            if (PropTopSidePoint == strPropertySystemName)
                return lCornLeftBottomPoint + ((lCornRightTopPoint - lCornLeftBottomPoint) / 2.0);
            if (PropTopRightPoint == strPropertySystemName)
                return lCornRightTopPoint;
            // The right-side midpoint lies halfway between the top-right and bottom-right corners.
            if (PropRightSidePoint == strPropertySystemName)
                return lCornRightTopPoint + ((lCornLeftTopPoint - lCornRightTopPoint) / 2.0);
            if (PropBotRightPoint == strPropertySystemName)
                return lCornLeftTopPoint;
            if (PropBotRightPointX == strPropertySystemName)
                return lCornLeftTopPoint.X;
            if (PropBotRightPointY == strPropertySystemName)
                return lCornLeftTopPoint.Y;
            // The bottom-side midpoint lies halfway between the bottom-left and bottom-right
            // corners.
            if (PropBotSidePoint == strPropertySystemName)
                return lCornRightBottomPoint + ((lCornLeftTopPoint - lCornRightBottomPoint) / 2.0);
            if (PropBotLeftPoint == strPropertySystemName)
                return lCornRightBottomPoint;
            if (PropLeftSidePoint == strPropertySystemName)
                return lCornRightBottomPoint + ((lCornLeftBottomPoint - lCornRightBottomPoint) / 2.0);
            // The centre lies halfway between the top-left and bottom-right corners, which is the
            // same value CenterPoint computes.
            if (PropCenterPoint == strPropertySystemName)
                return lCornLeftBottomPoint + ((lCornLeftTopPoint - lCornLeftBottomPoint) / 2.0);

            // Any name that is not a rectangle point or coordinate is answered by the base
            // geometry.
            return base.GetPropertyValue(strPropertySystemName);
        }
        /// <summary>Задать значение свойства по его системному имени.</summary>
        /// <param name="strPropertySystemName">Системное имя свойства</param>
        /// <param name="propertyValue">Значенгие свойства</param>
        /// <param name="bNotifyPropertyChanged">Сообщать ли о том, что свойство изменено.
        /// В случае массового не должно быть сообщения о изменении свойства. Т.е. включать само свойство.
        /// Если свойство изменилось при обработке геометрии, то об этом нужно сообщить (перерисовать геометрию).</param>
        /// <param name="drawingInfo">Описание разметки документа.</param>
        /// <param name="relatedGeometry">Геометрия, присоединённая к точке. Т.е. та, которая задающая новое значение свойства.</param>
        /// <returns></returns>
        public override bool SetPropertyValue(string strPropertySystemName, object propertyValue, bool bNotifyPropertyChanged, IDrawingInfo drawingInfo, IGeometry relatedGeometry)
        {
            // A read-only geometry still accepts the read-only property itself, so that the flag
            // can be cleared; every other write is refused.
            if (IsReadOnly && BaseGeometry.PropReadonly != strPropertySystemName) return false;

            if (PropTopLeftPoint == strPropertySystemName
                || PropTopLeftPointX == strPropertySystemName
                || PropTopLeftPointY == strPropertySystemName
                || PropTopRightPoint == strPropertySystemName
                || PropBotRightPoint == strPropertySystemName
                || PropBotRightPointX == strPropertySystemName
                || PropBotRightPointY == strPropertySystemName
                || PropBotLeftPoint == strPropertySystemName
                || PropTopSidePoint == strPropertySystemName
                || PropRightSidePoint == strPropertySystemName
                || PropBotSidePoint == strPropertySystemName
                || PropLeftSidePoint == strPropertySystemName
                || PropCenterPoint == strPropertySystemName
                )
            {
                // The dependency update is always requested here, so grip edits rebind or clear
                // relations. Only Move can call SetProperty with it turned off.
                var bRet = SetProperty(strPropertySystemName, propertyValue, drawingInfo, relatedGeometry, true);

                // The geometry changes whether or not notifications are wanted. The flag only
                // controls which dependent names are announced afterwards, and OnDependencyFired
                // turns it off.
                if (bRet && bNotifyPropertyChanged)
                {
                    // StartsWith also matches the X and Y coordinate names, so a coordinate edit
                    // announces the whole top-left group.
                    if (strPropertySystemName.StartsWith(PropTopLeftPoint))
                    {
                        OnPropertyChanged(PropBotLeftPoint);
                        OnPropertyChanged(PropLeftSidePoint);
                        OnPropertyChanged(PropTopLeftPoint);
                        OnPropertyChanged(PropTopLeftPointX);
                        OnPropertyChanged(PropTopLeftPointY);
                        OnPropertyChanged(PropTopSidePoint);
                        OnPropertyChanged(PropTopRightPoint);
                    }
                    else if (strPropertySystemName.StartsWith(PropTopSidePoint))
                    {
                        // Moving the top edge changes the Y of both top corners, so those corners,
                        // the top-left coordinates and the top midpoint are announced.
                        OnPropertyChanged(PropTopLeftPoint);
                        OnPropertyChanged(PropTopLeftPointX);
                        OnPropertyChanged(PropTopLeftPointY);
                        OnPropertyChanged(PropTopSidePoint);
                        OnPropertyChanged(PropTopRightPoint);
                    }
                    else if (strPropertySystemName.StartsWith(PropTopRightPoint))
                    {
                        // A top-right edit moves the top-left Y and the bottom-right X, so both of
                        // those corners and their coordinates are announced, together with the top
                        // and right midpoints.
                        OnPropertyChanged(PropTopLeftPoint);
                        OnPropertyChanged(PropTopLeftPointX);
                        OnPropertyChanged(PropTopLeftPointY);
                        OnPropertyChanged(PropTopSidePoint);
                        OnPropertyChanged(PropTopRightPoint);
                        OnPropertyChanged(PropRightSidePoint);
                        OnPropertyChanged(PropBotRightPoint);
                        OnPropertyChanged(PropBotRightPointX);
                        OnPropertyChanged(PropBotRightPointY);
                    }
                    else if (strPropertySystemName.StartsWith(PropRightSidePoint))
                    {
                        OnPropertyChanged(PropTopRightPoint);
                        OnPropertyChanged(PropRightSidePoint);
                        OnPropertyChanged(PropBotRightPoint);
                        OnPropertyChanged(PropBotRightPointX);
                        OnPropertyChanged(PropBotRightPointY);
                    }
                    else if (strPropertySystemName.StartsWith(PropBotRightPoint))
                    {
                        // A bottom-right edit, including a bottom-right X or Y edit through
                        // StartsWith, changes the right and bottom edges and their corners.
                        OnPropertyChanged(PropTopRightPoint);
                        OnPropertyChanged(PropRightSidePoint);
                        OnPropertyChanged(PropBotRightPoint);
                        OnPropertyChanged(PropBotRightPointX);
                        OnPropertyChanged(PropBotRightPointY);
                        OnPropertyChanged(PropBotSidePoint);
                        OnPropertyChanged(PropBotLeftPoint);
                    }
                    else if (strPropertySystemName.StartsWith(PropBotSidePoint))
                    {
                        OnPropertyChanged(PropBotRightPoint);
                        OnPropertyChanged(PropBotRightPointX);
                        OnPropertyChanged(PropBotRightPointY);
                        OnPropertyChanged(PropBotSidePoint);
                        OnPropertyChanged(PropBotLeftPoint);
                    }
                    else if (strPropertySystemName.StartsWith(PropBotLeftPoint))
                    {
                        // A bottom-left edit changes the left and bottom edges; the top-left is
                        // included because its X changes.
                        OnPropertyChanged(PropBotSidePoint);
                        OnPropertyChanged(PropBotLeftPoint);
                        OnPropertyChanged(PropLeftSidePoint);
                        OnPropertyChanged(PropTopLeftPoint);
                        OnPropertyChanged(PropTopLeftPointX);
                        OnPropertyChanged(PropTopLeftPointY);
                    }
                    else if (strPropertySystemName.StartsWith(PropCenterPoint))
                    {
                        // A centre move shifts every corner, every side midpoint and the centre
                        // itself, so all thirteen names are announced.
                        OnPropertyChanged(PropTopLeftPoint);
                        OnPropertyChanged(PropTopLeftPointX);
                        OnPropertyChanged(PropTopLeftPointY);
                        OnPropertyChanged(PropTopRightPoint);
                        OnPropertyChanged(PropBotRightPoint);
                        OnPropertyChanged(PropBotRightPointX);
                        OnPropertyChanged(PropBotRightPointY);
                        OnPropertyChanged(PropBotLeftPoint);

                        OnPropertyChanged(PropTopSidePoint);
                        OnPropertyChanged(PropRightSidePoint);
                        OnPropertyChanged(PropBotSidePoint);
                        OnPropertyChanged(PropLeftSidePoint);

                        OnPropertyChanged(PropCenterPoint);
                    }
                    else
                    {
                        // A name that matches none of the prefixes above, which here can only be
                        // the left-side midpoint, announces itself alone.
                        OnPropertyChanged(strPropertySystemName);
                    }
                }

                return bRet;
            }
            // Names outside the rectangle's point set, including the read-only flag, are handled
            // by the base geometry.
            return base.SetPropertyValue(strPropertySystemName, propertyValue, bNotifyPropertyChanged, drawingInfo, relatedGeometry);
        }
        public override bool Move(Vector moveOffset, IDrawingInfo drawingInfo, bool bRemoveDependencies)
        {
            var centerPoint = CenterPoint;
            var newPoint = centerPoint + moveOffset;
            // This bypasses SetPropertyValue, so no notification is raised. The centre branch of
            // SetProperty always returns true for a Point, so Move reports success even when
            // drawing limits shorten the shift.
            return SetProperty(PropCenterPoint, newPoint, drawingInfo, null, bRemoveDependencies);
        }

        /// <summary>
        /// Получить информацию об относительном положении заданной точки и данной геометрии. 
        /// Используется так же для получения последующей информации о геометрии, которую предоставляет интерфейс IGeometryRelation. 
        /// </summary>
        /// <param name="pointOnGeom">Точка рядом с геометрией</param>
        /// <returns>
        /// Информация о заданной точке, которую содержит в себе интерфейс IGeometry. 
        /// Null - если геометрия не поддерживает IGeometryPositionInfo. 
        /// </returns>
        public override IGeometryRelation GetRelation(Point pointOnGeom)
        {
            // Working out how a point relates to this rectangle is delegated entirely to
            // RectangleGeomRelation.
            return RectangleGeomRelation.GetRectangleGeometryRelation(this, pointOnGeom);
        }
        
        /// <summary>
        /// Получить точку на линии по состоянию той точки, которае описана в geomRelation для данной геометрии. 
        /// </summary>
        /// <param name="geomRelation"></param>
        /// <param name="pointOnGeom"></param>
        /// <returns></returns>
        public override bool GetPointOnGeometry(IGeometryRelation geomRelation, out Point pointOnGeom)
        {
            // The out parameter must be assigned on every path, so it gets a placeholder before
            // the type check.
            pointOnGeom = new Point(0, 0);
            var ir = geomRelation as RectangleGeomRelation;
            // A relation of any other type, or null, yields false and leaves the placeholder in
            // place.
            return ir?.GetPointOnGeometry(this, out pointOnGeom) ?? false;
        }

        /// <summary>
        /// Зависимость от указанной геометрии изменилась - произвести пересчёт своих параметров. 
        /// </summary>
        /// <param name="geom"></param>
        public override void OnDependencyFired(IGeometry geom)
        {
            // Without a source geometry there is no relation to match against.
            if (geom == null) return;
            // The keys are copied with ToList so that the dictionary may change during the loop,
            // as happens when SetPropertyValue rebinds relations, without invalidating the
            // enumeration.
            foreach (var parentGeomGuid in Dependencies.Keys.ToList())
            {
                var geoms = Dependencies[parentGeomGuid];
                if (geoms == null) continue;

                foreach (var interfaceInfo in geoms)
                {
                    // Only relations that point at the geometry which just changed are
                    // re-evaluated.
                    if (interfaceInfo.GeometryGuid != geom.GeometryGuid)
                        continue;

                    //если точка на геометрии изменилась - то получить новую точку и присоединить к ней свою.
                    Point res;
                    // If the changed geometry can no longer resolve the related point, this
                    // relation is skipped and the grip stays where it is.
                    if (!geom.GetPointOnGeometry(interfaceInfo, out res))
                    {
                        continue;
                    }
                    var sPropName = string.Empty;
                    // The dependency key is a grip index of this rectangle, and it selects the
                    // property that the resolved point is written to.
                    if (parentGeomGuid == (int)GripIndexes.TopLeftPoint)
                        sPropName = PropTopLeftPoint;
                    else if (parentGeomGuid == (int)GripIndexes.MiddleOfTopSide)
                        sPropName = PropTopSidePoint;
                    else if (parentGeomGuid == (int)GripIndexes.TopRightPoint)
                        sPropName = PropTopRightPoint;
                    else if (parentGeomGuid == (int)GripIndexes.MiddleOfRightSide)
                        sPropName = PropRightSidePoint;
                    else if (parentGeomGuid == (int)GripIndexes.BotRightPoint)
                        sPropName = PropBotRightPoint;
                    else if (parentGeomGuid == (int)GripIndexes.MiddleOfBotSide)
                        sPropName = PropBotSidePoint;
                    else if (parentGeomGuid == (int)GripIndexes.BotLeftPoint)
                        sPropName = PropBotLeftPoint;
                    else if (parentGeomGuid == (int)GripIndexes.MiddleOfLeftSide)
                        sPropName = PropLeftSidePoint;
                    else if (parentGeomGuid == (int)GripIndexes.MiddlePoint)
                        sPropName = PropCenterPoint;

                    // A key that is not one of the nine grip indexes has no property to update.
                    if (string.IsNullOrEmpty(sPropName))
                    {
                        continue;
                    }
                    // No notification is raised and no drawing limits are passed. Passing geom as
                    // the related geometry makes SetProperty bind the grip to it again at its new
                    // position.
                    SetPropertyValue(sPropName, res, false, null, geom);

                    // Each grip is re-placed at most once per call, and its relation list is not
                    // enumerated again after the update.
                    break;

                }
            }
        }
        #endregion

        /// <summary>
        /// Задать первую и вторую точку. Не масштабировать при изменении размеров.
        /// </summary>
        /// <param name="firstPnt"></param>
        /// <param name="secondPnt"></param>
        public void FreezePoint(Point firstPnt, Point secondPnt)
        {
            // Both points are set together without any check, so the pair may be given in any
            // order.
            _firstPoint = firstPnt;
            _secondPoint = secondPnt;
            // From now on SetProperty keeps the first point and writes only the second point on
            // corner and side edits. The corner setters and centre moves ignore this flag.
            _dontChangeFirstPoint = true;

        }

        /// <summary>
        /// Задание нового значения свойства геометрии с учётом параметрических зависимостей.
        /// </summary>
        /// <param name="strPropertySystemName">Системное имя свойства</param>
        /// <param name="propertyValue">Значенгие свойства</param>
        /// <param name="drawingInfo">Описание разметки документа.</param>
        /// <param name="relatedGeometry">Геометрия, присоединённая к точке. Т.е. та, которая задающая новое значение свойства.</param>
        /// <param name="bUpdateDependencies">Обновлять ли зависимости.</param>
        /// <returns>Если значение было изменено - возвращает true. Иначе нет.</returns>
        private bool SetProperty(string strPropertySystemName, object propertyValue, IDrawingInfo drawingInfo, IGeometry relatedGeometry, bool bUpdateDependencies)
        {
            // As in GetPropertyValue, the names do not match the contents: these receive the
            // top-left, top-right, bottom-right and bottom-left corners, in that order.
            GetPoints(out var cornLeftBottomPoint, out var cornRightTopPoint, out var cornLeftTopPoint, out var cornRightBottomPoint);

            // The top-left group covers the corner itself, its X and Y names through StartsWith,
            // and the top and left side midpoints. Each of these moves only the top-left corner
            // while the bottom-right corner stays fixed.
            if (strPropertySystemName.StartsWith(PropTopLeftPoint)
                || PropTopSidePoint == strPropertySystemName
                || PropLeftSidePoint == strPropertySystemName)
            {
                var bChanged = false;
                // Editing starts from the current top-left corner, so a side or coordinate edit
                // replaces only one of its coordinates.
                var newPoint = cornLeftBottomPoint;

                if (propertyValue is Point point)
                {
                    var newPnt = point;
                    if (PropTopLeftPoint == strPropertySystemName)
                    {
                        newPoint = newPnt;
                        bChanged = true;
                    }
                    else if (PropTopSidePoint == strPropertySystemName)
                    {
                        // Dragging the top side takes only the new Y and keeps the left X; for
                        // example, top-left (2,4) with a drag to (9,7) gives (2,7).
                        newPoint.Y = newPnt.Y;
                        bChanged = true;
                    }
                    else if (PropLeftSidePoint == strPropertySystemName)
                    {
                        // Dragging the left side takes only the new X and keeps the top Y.
                        newPoint.X = newPnt.X;
                        bChanged = true;
                    }
                }
                else if (PropTopLeftPointX == strPropertySystemName
                         || PropTopLeftPointY == strPropertySystemName)
                {
                    // A Point passed for an X or Y name matches no case above and leaves bChanged
                    // false. Here a value that cannot be converted to double throws before
                    // bChanged is set, so the edit is silently rejected.
                    try
                    {
                        if (PropTopLeftPointX == strPropertySystemName)
                            newPoint.X = Convert.ToDouble(propertyValue);
                        if (PropTopLeftPointY == strPropertySystemName)
                            newPoint.Y = Convert.ToDouble(propertyValue);
                        bChanged = true;
                    }
                    catch
                    {

                    }
                }

                if (bChanged)
                {
                    // The new corner passes through GetPointInsideDrawing with the drawing info
                    // before it is stored.
                    newPoint = GetPointInsideDrawing(newPoint, drawingInfo);
                    // The current bottom-right becomes the fixed first point, unless FreezePoint
                    // asked to keep the first point as it is. Example: corners (2,4)-(5,1) with
                    // the top-left X set to 0 store (5,1) and (0,4).
                    if (!_dontChangeFirstPoint) _firstPoint = cornLeftTopPoint;
                    _secondPoint = newPoint;
                    if (bUpdateDependencies)
                    {
                        if (strPropertySystemName.StartsWith(PropTopLeftPoint))
                        {
                            //TopLeft зависит от BotRight
                            SetRelation((int)GripIndexes.BotLeftPoint, null);
                            // Relations are cleared for the grips whose position this edit moves,
                            // while grips tied only to the fixed corner keep theirs. The edited
                            // grip is then bound to the related geometry.
                            SetRelation((int)GripIndexes.MiddleOfLeftSide, null);
                            SetRelation((int)GripIndexes.MiddleOfTopSide, null);
                            SetRelation((int)GripIndexes.TopRightPoint, null);
                            SetRelation((int)GripIndexes.MiddlePoint, null);

                            IGeometryRelation geomRel = null;
                            if (relatedGeometry != null && relatedGeometry != this)
                                geomRel = relatedGeometry.GetRelation(TopLeftPoint);

                            SetRelation((int)GripIndexes.TopLeftPoint, geomRel);
                        }
                        else if (PropTopSidePoint == strPropertySystemName)
                        {
                            // MiddleOfTopSide зависит от BotRight
                            SetRelation((int)GripIndexes.TopLeftPoint, null);
                            SetRelation((int)GripIndexes.TopRightPoint, null);
                            SetRelation((int)GripIndexes.MiddlePoint, null);

                            IGeometryRelation geomRel = null;
                            if (relatedGeometry != null && relatedGeometry != this)
                                geomRel = relatedGeometry.GetRelation(TopLeftPoint + ((TopRightPoint - TopLeftPoint) / 2.0));

                            SetRelation((int)GripIndexes.MiddleOfTopSide, geomRel);
                        }
                        else if (PropLeftSidePoint == strPropertySystemName)
                        {
                            // MiddleOfLeftSide зависит от BotRight
                            SetRelation((int)GripIndexes.TopLeftPoint, null);
                            SetRelation((int)GripIndexes.BotLeftPoint, null);
                            SetRelation((int)GripIndexes.MiddlePoint, null);

                            IGeometryRelation geomRel = null;
                            if (relatedGeometry != null && relatedGeometry != this)
                                geomRel = relatedGeometry.GetRelation(
                                    TopLeftPoint + ((BotLeftPoint - TopLeftPoint) / 2.0));

                            SetRelation((int)GripIndexes.MiddleOfLeftSide, geomRel);
                        }
                    }

                    return true;
                }
            }

            // The bottom-right group mirrors the top-left group, with the top-left corner held
            // fixed.
            if (strPropertySystemName.StartsWith(PropBotRightPoint)
                         || PropRightSidePoint == strPropertySystemName
                         || PropBotSidePoint == strPropertySystemName)
            {
                var bChanged = false;
                // Editing starts from the current bottom-right corner.
                var newPoint = cornLeftTopPoint;

                if (propertyValue is Point point)
                {
                    var newPnt = point;

                    if (PropBotRightPoint == strPropertySystemName)
                    {
                        newPoint = newPnt;
                        bChanged = true;
                    }
                    else if (PropBotSidePoint == strPropertySystemName)
                    {
                        // Dragging the bottom side takes only the new Y and keeps the right X.
                        newPoint.Y = newPnt.Y;
                        bChanged = true;
                    }
                    else if (PropRightSidePoint == strPropertySystemName)
                    {
                        newPoint.X = newPnt.X;
                        bChanged = true;
                    }
                }
                else if (PropBotRightPointX == strPropertySystemName
                         || PropBotRightPointY == strPropertySystemName)
                {
                    try
                    {
                        if (PropBotRightPointX == strPropertySystemName)
                            newPoint.X = Convert.ToDouble(propertyValue);
                        if (PropBotRightPointY == strPropertySystemName)
                            newPoint.Y = Convert.ToDouble(propertyValue);
                        bChanged = true;
                    }
                    catch
                    {
                    }
                }

                if (bChanged)
                {
                    newPoint = GetPointInsideDrawing(newPoint, drawingInfo);
                    // The current top-left becomes the fixed first point unless FreezePoint is in
                    // effect.
                    if (!_dontChangeFirstPoint) _firstPoint = cornLeftBottomPoint;
                    _secondPoint = newPoint;
                    if (bUpdateDependencies)
                    {
                        if (strPropertySystemName.StartsWith(PropBotRightPoint))
                        {
                            //BotRight зависит от TopLeft
                            SetRelation((int)GripIndexes.BotLeftPoint, null);
                            SetRelation((int)GripIndexes.MiddleOfBotSide, null);
                            SetRelation((int)GripIndexes.MiddleOfRightSide, null);
                            SetRelation((int)GripIndexes.TopRightPoint, null);
                            SetRelation((int)GripIndexes.MiddlePoint, null);

                            IGeometryRelation geomRel = null;
                            if (relatedGeometry != null && relatedGeometry != this)
                                geomRel = relatedGeometry.GetRelation(BotRightPoint);

                            SetRelation((int)GripIndexes.BotRightPoint, geomRel);
                        }
                        else if (PropRightSidePoint == strPropertySystemName)
                        {
                            // MiddleOfRightSide зависит от TopLeft
                            SetRelation((int)GripIndexes.BotRightPoint, null);
                            SetRelation((int)GripIndexes.TopRightPoint, null);
                            SetRelation((int)GripIndexes.MiddlePoint, null);

                            IGeometryRelation geomRel = null;
                            if (relatedGeometry != null && relatedGeometry != this)
                                geomRel = relatedGeometry.GetRelation(BotRightPoint + ((TopRightPoint - BotRightPoint) / 2.0));

                            SetRelation((int)GripIndexes.MiddleOfRightSide, geomRel);
                        }
                        else if (PropBotSidePoint == strPropertySystemName)
                        {
                            // MiddleOfBotSide зависит от TopLeft
                            SetRelation((int)GripIndexes.BotRightPoint, null);
                            SetRelation((int)GripIndexes.BotLeftPoint, null);
                            SetRelation((int)GripIndexes.MiddlePoint, null);

                            IGeometryRelation geomRel = null;
                            if (relatedGeometry != null && relatedGeometry != this)
                                geomRel = relatedGeometry.GetRelation(
                                    BotRightPoint + ((BotLeftPoint - BotRightPoint) / 2.0));

                            SetRelation((int)GripIndexes.MiddleOfBotSide, geomRel);
                        }
                    }

                    return true;
                }
            }

            // The top-right corner has no side or coordinate variants here, so only a Point value
            // is accepted.
            if (PropTopRightPoint == strPropertySystemName)
            {
                if (propertyValue is Point point)
                {
                    var newPnt = point;
                    var newPoint = GetPointInsideDrawing(newPnt, drawingInfo);
                    // The bottom-left corner is held fixed, and the new top-right point goes
                    // through GetPointInsideDrawing first.
                    if (!_dontChangeFirstPoint) _firstPoint = cornRightBottomPoint;
                    _secondPoint = newPoint;
                    if (bUpdateDependencies)
                    {
                        //TopRight зависит от BotLeft
                        SetRelation((int)GripIndexes.TopLeftPoint, null);
                        SetRelation((int)GripIndexes.MiddleOfTopSide, null);
                        SetRelation((int)GripIndexes.MiddleOfRightSide, null);
                        SetRelation((int)GripIndexes.BotRightPoint, null);
                        SetRelation((int)GripIndexes.MiddlePoint, null);

                        IGeometryRelation geomRel = null;
                        if (relatedGeometry != null && relatedGeometry != this)
                            geomRel = relatedGeometry.GetRelation(TopRightPoint);

                        SetRelation((int)GripIndexes.TopRightPoint, geomRel);
                    }

                    return true;
                }
            }

            // The bottom-left corner is handled like the top-right one, with the top-right corner
            // held fixed.
            if (PropBotLeftPoint == strPropertySystemName)
            {
                if (propertyValue is Point point)
                {
                    var newPnt = point;
                    var newPoint = GetPointInsideDrawing(newPnt,drawingInfo);
                    if (!_dontChangeFirstPoint) _firstPoint = cornRightTopPoint;
                    _secondPoint = newPoint;
                    if (bUpdateDependencies)
                    {
                        //BotLeft зависит от TopRight
                        SetRelation((int)GripIndexes.TopLeftPoint, null);
                        SetRelation((int)GripIndexes.MiddleOfLeftSide, null);
                        SetRelation((int)GripIndexes.MiddleOfBotSide, null);
                        SetRelation((int)GripIndexes.BotRightPoint, null);
                        SetRelation((int)GripIndexes.MiddlePoint, null);

                        IGeometryRelation geomRel = null;
                        if (relatedGeometry != null && relatedGeometry != this)
                            geomRel = relatedGeometry.GetRelation(BotLeftPoint);

                        SetRelation((int)GripIndexes.BotLeftPoint, geomRel);
                    }

                    return true;
                }
            }

            if (PropCenterPoint == strPropertySystemName)
            {
                if (propertyValue is Point point)
                {
                    var newPnt = point;
                    // The centre is moved by shifting both stored points by the same vector, which
                    // keeps the rectangle's size unchanged.
                    var oldCornCenter = CenterPoint;

                    var vecDisplacement = newPnt - oldCornCenter;

                    // When the drawing is limited, each component of the shift is shortened so
                    // that the rectangle stays inside it; a NaN bound leaves that side unlimited.
                    if (drawingInfo != null && drawingInfo.IsLimited)
                    {
                        if (!double.IsNaN(drawingInfo.BotLeftDrawingPoint.X))
                        {
                            // сдвиг по Х
                            if (MathUtils.DLT(BotLeftPoint.X + vecDisplacement.X, drawingInfo.BotLeftDrawingPoint.X))
                                vecDisplacement.X = drawingInfo.BotLeftDrawingPoint.X - BotLeftPoint.X;
                        }

                        if (!double.IsNaN(drawingInfo.BotLeftDrawingPoint.Y))
                        {
                            // сдвиг по У
                            if (MathUtils.DLT(BotLeftPoint.Y + vecDisplacement.Y, drawingInfo.BotLeftDrawingPoint.Y))
                                vecDisplacement.Y = drawingInfo.BotLeftDrawingPoint.Y - BotLeftPoint.Y;
                        }

                        // The right and top limits are applied after the left and bottom ones, so
                        // they win when the rectangle is larger than the area. Example: limits
                        // (0,0)-(10,10), corners (2,2)-(6,5) and a shift of (6,-3) give a Y shift
                        // of -2 from the bottom limit and an X shift of 4 from the right limit.
                        if (!double.IsNaN(drawingInfo.TopRightDrawingPoint.X))
                        {
                            // сдвиг по Х
                            if (MathUtils.DGT(TopRightPoint.X + vecDisplacement.X, drawingInfo.TopRightDrawingPoint.X))
                                vecDisplacement.X = drawingInfo.TopRightDrawingPoint.X - TopRightPoint.X;
                        }

                        if (!double.IsNaN(drawingInfo.TopRightDrawingPoint.Y))
                        {
                            // сдвиг по У
                            if (MathUtils.DGT(TopRightPoint.Y + vecDisplacement.Y, drawingInfo.TopRightDrawingPoint.Y))
                                vecDisplacement.Y = drawingInfo.TopRightDrawingPoint.Y - TopRightPoint.Y;
                        }
                    }

                    // Both points move regardless of DontChangeFirstPoint, since a centre move
                    // must keep the size.
                    _firstPoint = _firstPoint + vecDisplacement;
                    _secondPoint = _secondPoint + vecDisplacement;

                    if (bUpdateDependencies)
                    {
                        // Every corner and side relation is cleared, because all of them move;
                        // only the centre can stay bound.
                        SetRelation((int)GripIndexes.MiddleOfLeftSide, null);
                        SetRelation((int)GripIndexes.MiddleOfBotSide, null);
                        SetRelation((int)GripIndexes.MiddleOfRightSide, null);
                        SetRelation((int)GripIndexes.MiddleOfTopSide, null);
                        SetRelation((int)GripIndexes.TopRightPoint, null);
                        SetRelation((int)GripIndexes.BotRightPoint, null);
                        SetRelation((int)GripIndexes.TopLeftPoint, null);
                        SetRelation((int)GripIndexes.BotLeftPoint, null);

                        IGeometryRelation geomRel = null;
                        if (relatedGeometry != null && relatedGeometry != this)
                            geomRel = relatedGeometry.GetRelation(CenterPoint);

                        SetRelation((int)GripIndexes.MiddlePoint, geomRel);
                    }
                    return true;
                }
            }
            // The method returns false for unknown names, for rejected coordinate values, and for
            // a Point passed under an X or Y name.
            return false;
        }

        /// <summary>
        /// Получить точки угловых точек прямоугольника в правильном порядке.
        /// </summary>
        /// <param name="topLeftPoint">Левая верхняя точка</param>
        /// <param name="topRightPoint">Правая верхняя точка</param>
        /// <param name="botRightPoint">Правая нижняя точка</param>
        /// <param name="botLeftPoint">Левая нижняя точка</param>
        protected void GetPoints(out Point topLeftPoint, out Point topRightPoint, out Point botRightPoint, out Point botLeftPoint)
        {
            // Every corner starts as a copy of the first point, only so that each out parameter is
            // assigned. Both coordinates of every corner are overwritten below.
            topLeftPoint = _firstPoint;
            topRightPoint = _firstPoint;
            botRightPoint = _firstPoint;
            botLeftPoint = _firstPoint;

            // The smaller X becomes the left edge; when the two values are equal, either choice
            // gives the same corners. Example: first (5,1) and second (2,4) give left X 2 and
            // right X 5.
            if (MathUtils.DLT(_firstPoint.X, _secondPoint.X))
            {
                topLeftPoint.X = _firstPoint.X;
                botLeftPoint.X = _firstPoint.X;
                topRightPoint.X = _secondPoint.X;
                botRightPoint.X = _secondPoint.X;
            }
            else
            {
                topLeftPoint.X = _secondPoint.X;
                botLeftPoint.X = _secondPoint.X;
                topRightPoint.X = _firstPoint.X;
                botRightPoint.X = _firstPoint.X;
            }

            // The larger Y becomes the top edge, so Y grows upward here. Continuing the example, Y
            // 4 is the top, which gives top-left (2,4) and bottom-right (5,1).
            if (MathUtils.DGT(_firstPoint.Y, _secondPoint.Y))
            {
                topLeftPoint.Y = _firstPoint.Y;
                topRightPoint.Y = _firstPoint.Y;
                botLeftPoint.Y = _secondPoint.Y;
                botRightPoint.Y = _secondPoint.Y;
            }
            else
            {
                topLeftPoint.Y = _secondPoint.Y;
                topRightPoint.Y = _secondPoint.Y;
                botLeftPoint.Y = _firstPoint.Y;
                botRightPoint.Y = _firstPoint.Y;
            }
        }

        public List<Point> GetApproximationPoints(double rDefTolerance = 0.001)
        {
            GetPoints(out var topLeftPoint, out var topRightPoint, out var botRightPoint, out var botLeftPoint);
            // The rectangle is returned as five points running top-left, top-right, bottom-right,
            // bottom-left and back to top-left, so the outline is closed.
            return new List<Point>
            {
                topLeftPoint,
                topRightPoint,
                botRightPoint,
                botLeftPoint,
                topLeftPoint //Object must be closed
            };
        }
    }
}
