/*
 * Models a text label on a drawing. It keeps an origin point in world coordinates plus the string,
 * font size, colour, rotation, alignments and offsets. A text is either built ready from the
 * public constructor or placed interactively: the internal constructor leaves it waiting for
 * SetPoint to fix the origin. Editors and other geometries reach the values by string system names
 * through GetPropertyValue and SetPropertyValue, and the private SetProperty converts each value
 * and records a relation for the origin. Draw renders the string with WPF around the origin.
 * OnDependencyFired moves the origin onto a related geometry and turns the text along it.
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
    /// Текст
    /// </summary>
    public class GText : BaseGeometry
    {
        #region Runtime

        /// <summary>
        /// Index 1 is the only grip this text has. The same number is the key for the origin's
        /// relation in Dependencies, both when SetProperty calls SetRelation and when
        /// OnDependencyFired maps a key back to a property.
        /// </summary>
        internal enum GripIndexes
        {
            /// <summary> Начало вставки </summary>
            OriginPoint = 1
        }

        #endregion

        #region Names

        /// <summary>
        /// Начальная точка
        /// </summary>
        public static string PropOriginPoint => "Origin point";

        /// <summary>
        /// X точки отсчета
        /// </summary>
        public static string PropOriginPointX => "Origin point X";

        /// <summary>
        /// Y точки отсчета
        /// </summary>
        public static string PropOriginPointY => "Origin point Y";

        /// <summary>
        /// Текст
        /// </summary>
        public static string PropText => "Text";

        /// <summary>
        /// Размер шрифта
        /// </summary>
        public static string PropFontSize => "Font size";

        /// <summary>
        /// Цвет шрифта
        /// </summary>
        public static string PropTextColor => "Color";

        /// <summary>
        /// Угол поворота
        /// </summary>
        public static string PropRotate => "Rotate";

        /// <summary>
        /// The horizontal text alignment
        /// </summary>
        public static string PropHorizontalTextAlignment => "Horizontal text alignment";

        /// <summary>
        /// The vertical text alignment
        /// </summary>
        public static string PropVerticalTextAlignment => "Vertical text alignment";

        /// <summary>
        /// The vertical offset
        /// </summary>
        public static string PropVerticalOffset => "Vertical offset";

        /// <summary>
        /// The horizontal offset
        /// </summary>
        public static string PropHorizontalOffset => "Horizontal offset";

        /// <summary>
        /// Center
        /// </summary>
        public static string TextAlignmentCenter => "Center";

        /// <summary>
        /// Left
        /// </summary>
        public static string TextAlignmentLeft => "Left";

        /// <summary>
        /// Right
        /// </summary>
        public static string TextAlignmentRight => "Right";

        /// <summary>
        /// Top
        /// </summary>
        public static string TextAlignmentTop => "Top";

        /// <summary>
        /// Bottom
        /// </summary>
        public static string TextAlignmentBot => "Bottom";

        #endregion

        #region Свойства

        /// <summary>
        /// Starts as SetOriginPoint for interactive creation. SetPoint with bInit true moves it to
        /// Initialized, and IsInitialized reads only this field.
        /// </summary>
        private TextInitializeState _initializeState;

        /// <summary>
        /// World coordinates. Draw turns this into local coordinates through the coordinate system
        /// before rendering.
        /// </summary>
        private Point _originPoint;

        /// <summary>
        /// Added in local drawing units after alignment in Draw. Positive moves right.
        /// </summary>
        private double _horizontalOffset;
        /// <summary>
        /// Degrees. The setter brings assigned values into 0..360, but the field's default of 0
        /// never passes through it.
        /// </summary>
        private double _rotateAngleDegrees;
        /// <summary>
        /// Positive moves up. Draw negates it before adding to the local Y.
        /// </summary>
        private double _verticalOffset;

        /// <summary>
        /// An empty text is still drawn, as the placeholder "|" in Draw, so it keeps a visible
        /// size.
        /// </summary>
        private string _text = string.Empty;
        private VerticalTextAlignment _verticalTextAlignment = VerticalTextAlignment.Center;
        private HorizontalTextAlignment _horizontalTextAlignment = HorizontalTextAlignment.Center;
        /// <summary>
        /// Default size. The FontSize setter rejects values it does not judge greater than zero, so
        /// this stays the fallback.
        /// </summary>
        private double _fontSize = 24;
        private Color _textColor = Colors.DarkRed;
        #endregion

        /// <summary>
        /// Конструктор для внутренних вызовов
        /// </summary>
        internal GText()
        {
            // Leaves the object uninitialized so that SetPoint can place the origin from cursor
            // input.
            _initializeState = TextInitializeState.SetOriginPoint;
        }

        /// <summary>
        /// Конструктор создает новый объект текста
        /// </summary>
        /// <param name="originPoint">Точка вставки</param>
        /// <param name="text">Текст</param>
        public GText(Point originPoint, string text)
        {
            _originPoint = originPoint;
            // Marked ready at once, so SetPoint on this instance always returns false.
            _initializeState = TextInitializeState.Initialized;
            // Stored as given without the null-to-empty conversion SetProperty applies. Draw copes
            // with null through string.IsNullOrEmpty.
            _text = text;
        }

        /// <summary>
        /// Флаг - показывает, что построение геометрии окончено
        /// </summary>
        public override bool IsInitialized => _initializeState == TextInitializeState.Initialized;

        /// <summary>
        /// Точка вставки
        /// </summary>
        public Point OriginPoint
        {
            get => _originPoint;
            set
            {
                // These plain setters write the field only. They raise no PropertyChanged, pass no
                // point through GetPointInsideDrawing and touch no relation; only SetPropertyValue
                // does those things.
                if (!value.Equals(_originPoint))
                    _originPoint = value;
            }
        }

        /// <summary>
        /// Текст
        /// </summary>
        public string Text
        {
            get => _text;
            set
            {
                // Ordinal, case-sensitive comparison, so "abc" and "ABC" count as different text.
                if (!string.Equals(value, _text))
                    _text = value;
            }
        }

        /// <summary>
        /// Размер шрифта
        /// </summary>
        public double FontSize
        {
            get => _fontSize;
            set
            {
                // The new size is kept only if MathUtils.DNE reports it differs from the current
                // one and MathUtils.DGT reports it above zero. Otherwise, for example 0 or -5, the
                // old size stays and nothing signals the rejection.
                if (MathUtils.DNE(_fontSize, value) && MathUtils.DGT(value, 0d))
                {
                    _fontSize = value;
                }
            }
        }

        /// <summary>
        /// Цвет текста
        /// </summary>
        public Color TextColor
        {
            get => _textColor;
            set
            {
                if (!value.Equals(_textColor))
                    _textColor = value;
            }
        }

        /// <summary> Угол поворота в градусах </summary>
        public double RotateAngleDegrees
        {
            get => _rotateAngleDegrees;
            set
            {
                // An assignment equal to the current angle within MathUtils.DNE's tolerance
                // changes nothing.
                if (MathUtils.DNE(value, _rotateAngleDegrees))
                {
                    _rotateAngleDegrees = value;
                    // The remainder keeps the sign of the value, so the result lies between -360
                    // and 360. For example, 725 becomes 5 and -90 stays -90 here.
                    _rotateAngleDegrees %= 360;

                    // Negative remainders are lifted into the positive range: -90 becomes 270. The
                    // second branch only matters for a value that MathUtils.DGT still judges above
                    // 360 after the remainder.
                    if (MathUtils.DLT(_rotateAngleDegrees, 0d))
                        _rotateAngleDegrees += 360;
                    else if (MathUtils.DGT(_rotateAngleDegrees, 360d))
                        _rotateAngleDegrees -= 360;
                }
            }
        }

        /// <summary>
        /// Вертикальная ориентация текста относительно точки вставки
        /// </summary>
        public VerticalTextAlignment VerticalTextAlignment
        {
            get => _verticalTextAlignment;
            set
            {
                // Boxed enum equality, so the field is rewritten only when the alignment actually
                // differs.
                if (!Equals(value, _verticalTextAlignment))
                    _verticalTextAlignment = value;
            }
        }

        /// <summary>
        /// Горизонтальная ориентация текста относительно точки вставки
        /// </summary>
        public HorizontalTextAlignment HorizontalTextAlignment
        {
            get => _horizontalTextAlignment;
            set
            {
                if (!Equals(value, _horizontalTextAlignment))
                    _horizontalTextAlignment = value;
            }
        }
        /// <summary>
        /// Смещение от начальной точки по вертикали. Положительное - вверх, отрицательное - вниз.
        /// </summary>
        public double VerticalOffset
        {
            get => _verticalOffset;
            set
            {
                // Offsets are replaced only when MathUtils.DNE reports a difference. Tiny changes
                // within its tolerance are dropped.
                if (MathUtils.DNE(value, _verticalOffset))
                    _verticalOffset = value;
            }
        }

        /// <summary>
        /// Смещение от начальной точки по горизонтали. Положительное - вправо, отрицательное - влево.
        /// </summary>
        public double HorizontalOffset
        {
            get => _horizontalOffset;
            set
            {
                if (MathUtils.DNE(value, _horizontalOffset))
                    _horizontalOffset = value;
            }
        }

        /// <summary>
        /// Получение ограничивающих точек
        /// </summary>
        /// <param name="botLeftPnt">Координаты левого нижнего угла в мировой системе координат.</param>
        /// <param name="topRightPnt">Координаты правого верхнего угла в мировой системе координат.</param>
        public override void BoundBox(out Point botLeftPnt, out Point topRightPnt)
        {
            // The box collapses to the origin point. Neither the text extent, alignment, offsets
            // nor rotation enlarge it, so both corners are always the same point.
            botLeftPnt = _originPoint;
            topRightPnt = _originPoint;
        }

        /// <summary>
        /// Создание геометрического объекта
        /// </summary>
        /// <param name="globalPoint">Точка, на которой расположен курсор пользователя.</param>
        /// <param name="bInit">Флаг - инициализация объекта - иначе модификация</param>
        /// <param name="drawingInfo">The drawing info</param>
        /// <param name="geomUnderPnt">Объект из чертежа, на котором расположен курсор пользователя.</param>
        /// <returns>True - положение курсора верное, построение нового объекта возможно; false - положение неверное, возможно некорректное подключение.</returns>
        public override bool SetPoint(Point globalPoint, bool bInit, IDrawingInfo drawingInfo = null, IGeometry geomUnderPnt = null)
        {
            // Only an object created through the internal constructor and not yet finished accepts
            // points.
            if (IsInitialized) return false;

            // The geometry under the cursor is used only on the confirming call. During preview
            // calls (bInit false) no relation target is passed, so the origin is just moved.
            IGeometry refUnderPnt = null;
            if (bInit)
                refUnderPnt = geomUnderPnt;

            if (_initializeState == TextInitializeState.SetOriginPoint)
            {
                // Goes through SetPropertyValue, so the point passes through
                // GetPointInsideDrawing, a relation is recorded and PropertyChanged fires for the
                // origin and its X and Y names.
                bool ret = SetPropertyValue(PropOriginPoint, globalPoint, true, drawingInfo, refUnderPnt);
                // A preview call leaves the state unchanged, so the cursor can keep moving the
                // origin until a bInit call finishes creation.
                if (bInit)
                {
                    _initializeState = TextInitializeState.Initialized;
                }

                return ret;
            }

            // Any other state accepts no point.
            return false;
        }

        /// <summary>
        /// Выводит объект на указанном контексте устройства.
        /// </summary>
        /// <param name="cs">Текущая система координат.</param>
        /// <param name="selectionParameters">The selection parameters.</param>
        /// <param name="dc">Контекст устройства, на котором производится рисование объекта.</param>
        public override void Draw(ICoordinateSystem cs, ISelectionDisplayParameters selectionParameters, DrawingContext dc)
        {
            // Without a coordinate system or a context nothing can be placed or drawn, so the call
            // quietly does nothing.
            if (cs == null)
                return;

            if (dc == null)
                return;

            Point insertPointLocal = cs.GetLocalPoint(_originPoint);
            string text = _text;
            // Substitutes a visible bar for null or empty text so the label is still seen and
            // measurable.
            if (string.IsNullOrEmpty(text))
                text = "|";

            // The brush, the Arial family and a normal typeface are created anew on every draw.
            // Only colour and size come from the object.
            Brush brush = new SolidColorBrush(_textColor);
            FontFamily fontFamily = new FontFamily("Arial");
            Typeface typeface = new Typeface(fontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);

            // FontSize is passed unchanged rather than converted through the coordinate system, so
            // the glyph size in local units does not follow the world-to-local mapping.
            FormattedText formattedText = new FormattedText(
                text,
                System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                typeface,
                FontSize,
                brush);

            // DrawText places the top-left corner of the text, so the corner is shifted from the
            // origin according to the alignments. WPF local Y grows downward. With height 28 and
            // origin Y 100: Center gives 86, Top gives 72 (text sits above the origin), and Bottom
            // leaves 100 (text hangs below).
            Point textInsertPoint = insertPointLocal;
            if (VerticalTextAlignment == VerticalTextAlignment.Center)
                textInsertPoint.Y -= formattedText.Height / 2;
            else if (VerticalTextAlignment == VerticalTextAlignment.Top)
                textInsertPoint.Y -= formattedText.Height;
            // With width 60 and origin X 200: Center gives 170, Right gives 140 so the text ends
            // at the origin, and Left keeps 200.
            if (HorizontalTextAlignment == HorizontalTextAlignment.Center)
                textInsertPoint.X -= formattedText.Width / 2;
            else if (HorizontalTextAlignment == HorizontalTextAlignment.Right)
                textInsertPoint.X -= formattedText.Width;

            textInsertPoint.X += HorizontalOffset;
            // Local Y points down, so negating makes a positive VerticalOffset move the text up on
            // screen. An offset of 10 from Y 86 gives 76.
            textInsertPoint.Y += -1 * VerticalOffset;
            // The rotation centre is the unshifted origin, not the aligned corner. Alignment and
            // offsets therefore turn together with the text around the insertion point. The pushed
            // transform must be popped so later drawing on the same context is not rotated.
            dc.PushTransform(new RotateTransform(_rotateAngleDegrees, insertPointLocal.X, insertPointLocal.Y));
            dc.DrawText(formattedText, textInsertPoint);
            dc.Pop();
        }

        /// <summary>
        /// Получение "ручек" для перемещения
        /// </summary>
        /// <returns>Словарь с локальным индексом "ручки" и местом расположения.</returns>
        public override Dictionary<IGeometryGripPoint, Point> GetGripPoints()
        {
            Dictionary<IGeometryGripPoint, Point> ret = new Dictionary<IGeometryGripPoint, Point>();
            // One grip, identified by this object's GeometryGuid and index 1, placed at the
            // origin.
            ret.Add(new GeometryGripPoint(GeometryGuid, (int)GripIndexes.OriginPoint), _originPoint);
            return ret;
        }

        /// <summary>
        /// Устанавливает новую позицию захватной точки для перемещения
        /// </summary>
        /// <param name="gripPntInfo">Идентификатор "ручки".</param>
        /// <param name="gripGlobalPoint">Новая позиция "ручки" в глобальных координатах.</param>
        /// <param name="drawingInfo">The drawing info</param>
        /// <param name="geomUnderPnt">The geom under pnt</param>
        /// <returns>True if the set was successful, otherwise false</returns>
        public override bool SetGripPoint(IGeometryGripPoint gripPntInfo, Point gripGlobalPoint, IDrawingInfo drawingInfo = null, IGeometry geomUnderPnt = null)
        {
            // A missing grip, one belonging to another geometry, or an unknown index is rejected
            // with false and nothing changes.
            if (gripPntInfo == null)
                return false;

            if (gripPntInfo.GeometryGuid != GeometryGuid)
                return false;

            if (gripPntInfo.GripIndex == (int)GripIndexes.OriginPoint)
                return SetPropertyValue(PropOriginPoint, gripGlobalPoint, true, drawingInfo, geomUnderPnt);

            return false;
        }

        /// <summary>
        /// Получить расположение объекта по отношению к прямоугольнику
        /// </summary>
        /// <param name="rectangle">Прямоугольник.</param>
        /// <returns>Расположение объекта по отношению к прямоугольнику</returns>
        public override PlacementInAreaState GetPlacementState(Rect rectangle)
        {
            // Placement depends on the origin alone. A text is Inside when Rect.Contains accepts
            // its origin, edges included, and Outside otherwise, whatever part of the glyphs
            // crosses the rectangle.
            bool isInside = rectangle.Contains(_originPoint);
            if (isInside)
                return PlacementInAreaState.Inside;
            if (!isInside)
                return PlacementInAreaState.Outside;
            return PlacementInAreaState.PartialOutside;
        }

        /// <summary>
        /// Получить ближайшую доступную точку для привязки
        /// </summary>
        /// <param name="globalPnt">The global pnt</param>
        /// <returns>Координаты точки</returns>
        public override Point GetNearestPoint(Point globalPnt)
        {
            // The origin is the only snap point offered, however far globalPnt is from it.
            return _originPoint;
        }

        /// <summary>
        /// The do drag drop
        /// </summary>
        /// <param name="dragDropGlobalPoint">The drag drop global point</param>
        /// <param name="drawingInfo">The drawing info</param>
        public override void DoDragDrop(Point dragDropGlobalPoint, IDrawingInfo drawingInfo)
        {
            // Moves the origin with notification. No related geometry is passed, so any relation
            // SetProperty records for the origin is null.
            SetPropertyValue(PropOriginPoint, dragDropGlobalPoint, true, drawingInfo, null);
        }

        /// <summary>
        /// Клонирование указанного объекта.
        /// </summary>
        /// <param name="oldToNewGeometryMap">Соответствие исходных объектов и их копий</param>
        protected override IGeometry CloneGeometry(ref Dictionary<IGeometry, IGeometry> oldToNewGeometryMap)
        {
            // The constructor copies origin and text and marks the clone initialized.
            // CopyProperties below carries only the remaining style values.
            GText clone = new GText(OriginPoint, Text);

            // CopyProperties uses the public setters. Values pass through their checks and no
            // PropertyChanged is raised for the clone.
            clone.CopyProperties(this);

            // The map is optional. When given, it records the pair so callers can translate
            // references from original to copy.
            oldToNewGeometryMap?.Add(this, clone);

            return clone;
        }

        /// <summary>
        /// Копирование свойств. При каждом изменении свойства обязательно нужно вызывать событие PropertyChanged.
        /// </summary>
        protected override void CopyProperties(BaseGeometry geometry)
        {
            // Base state is copied first. If the source is not a GText, only that base state is
            // taken.
            base.CopyProperties(geometry);
            if (!(geometry is GText clonedProperty))
                return;

            FontSize = clonedProperty.FontSize;
            TextColor = clonedProperty.TextColor;
            RotateAngleDegrees = clonedProperty.RotateAngleDegrees;

            VerticalTextAlignment = clonedProperty.VerticalTextAlignment;
            HorizontalTextAlignment = clonedProperty.HorizontalTextAlignment;
            
            VerticalOffset = clonedProperty.VerticalOffset;
            HorizontalOffset = clonedProperty.HorizontalOffset;

        }

        /// <summary>
        /// Получение списка свойств, которые необходимо отображать в редакторе свойств
        /// </summary>
        /// <returns>Список свойств (список системных имен)</returns>
        public override List<string> GetDisplayProperties()
        {
            // A null base list is replaced by an empty one so the ten text entries can always be
            // appended. The combined PropOriginPoint name is not listed; only its X and Y parts
            // are.
            List<string> ret = base.GetDisplayProperties() ?? new List<string>();
            ret.Add(PropText);
            ret.Add(PropOriginPointX);
            ret.Add(PropOriginPointY);
            ret.Add(PropFontSize);
            ret.Add(PropTextColor);
            ret.Add(PropRotate);
            ret.Add(PropVerticalTextAlignment);
            ret.Add(PropHorizontalTextAlignment);
            ret.Add(PropVerticalOffset);
            ret.Add(PropHorizontalOffset);

            return ret;
        }

        /// <summary>
        /// Геометрические свойства, которые необходимо отображать поля ввода на ленте
        /// </summary>
        /// <returns>Список свойств (список системных имен)</returns>
        public override List<string> GetDisplayGeometryProperties()
        {
            // Only position and rotation are offered as ribbon input fields. Style values such as
            // font size are not.
            return new List<string>
            {
                PropOriginPointX,
                PropOriginPointY,
                PropRotate
            };
        }

        /// <summary>
        /// Получение значения свойства
        /// </summary>
        /// <param name="strPropertySystemName">Системное имя свойства</param>
        /// <returns>Значение свойства</returns>
        public override object GetPropertyValue(string strPropertySystemName)
        {
            // Names are matched by value in a fixed order. Any name this class does not own is
            // answered by the base class.
            if (PropOriginPoint == strPropertySystemName)
                return _originPoint;
            if (PropOriginPointX == strPropertySystemName)
                return _originPoint.X;
            if (PropOriginPointY == strPropertySystemName)
                return _originPoint.Y;
            if (PropText == strPropertySystemName)
                return _text;
            if (PropFontSize == strPropertySystemName)
                return _fontSize;
            if (PropTextColor == strPropertySystemName)
                return _textColor;
            if (PropRotate == strPropertySystemName)
                return _rotateAngleDegrees;
            if (PropVerticalTextAlignment == strPropertySystemName)
                return _verticalTextAlignment;
            if (PropHorizontalTextAlignment == strPropertySystemName)
                return _horizontalTextAlignment;
            if (PropVerticalOffset == strPropertySystemName)
                return _verticalOffset;
            if (PropHorizontalOffset == strPropertySystemName)
                return _horizontalOffset;

            return base.GetPropertyValue(strPropertySystemName);
        }

        /// <summary>
        /// Задание значения свойства
        /// </summary>
        /// <param name="strPropertySystemName">Системное имя свойства.</param>
        /// <param name="propertyValue">Значение свойства.</param>
        /// <param name="bNotifyPropertyChanged">True - записать новое значение свойства и возбудить событие PropertyChanged.
        /// False - записать новое значение свойства без возбуждения события. </param>
        /// <param name="drawingInfo">The drawing info</param>
        /// <param name="relatedGeometry">Объект, который требуется связать с данным.</param>
        /// <returns>True назначить новое значение свойства прошло успешно.</returns>
        public override bool SetPropertyValue(string strPropertySystemName, object propertyValue, bool bNotifyPropertyChanged, IDrawingInfo drawingInfo, IGeometry relatedGeometry)
        {
            // A read-only object refuses every change except to the base PropReadonly flag itself,
            // so it can still be unlocked.
            if (IsReadOnly && PropReadonly != strPropertySystemName)
                return false;

            // Only the eleven names owned by this class are handled here; all others go to the
            // base class.
            if (PropOriginPoint == strPropertySystemName ||
                PropOriginPointX == strPropertySystemName ||
                PropOriginPointY == strPropertySystemName ||
                PropText == strPropertySystemName ||
                PropFontSize == strPropertySystemName ||
                PropTextColor == strPropertySystemName ||
                PropRotate == strPropertySystemName ||
                PropVerticalTextAlignment == strPropertySystemName ||
                PropHorizontalTextAlignment == strPropertySystemName ||
                PropVerticalOffset == strPropertySystemName ||
                PropHorizontalOffset == strPropertySystemName)
            {
                // Relations are always refreshed here, whatever bNotifyPropertyChanged says.
                bool retValue = SetProperty(strPropertySystemName, propertyValue, drawingInfo, relatedGeometry, true);
                if (retValue && bNotifyPropertyChanged)
                {
                    // "Origin point X" and "Origin point Y" both start with "Origin point", so a
                    // change through any of the three origin names raises all three events. That
                    // keeps separate X and Y editor fields in step with the point.
                    if (strPropertySystemName.StartsWith(PropOriginPoint))
                    {
                        OnPropertyChanged(PropOriginPoint);
                        OnPropertyChanged(PropOriginPointX);
                        OnPropertyChanged(PropOriginPointY);
                    }
                    else
                    {
                        OnPropertyChanged(strPropertySystemName);
                    }
                }

                // Notification happens only on success, so a rejected value raises no event.
                return retValue;
            }
            return base.SetPropertyValue(strPropertySystemName, propertyValue, bNotifyPropertyChanged, drawingInfo, relatedGeometry);
        }

        /// <summary>
        /// Перемещение объекта на указанное расстояние
        /// </summary>
        /// <param name="moveOffset">Вектор смещения - мировые координаты.</param>
        /// <param name="drawingInfo">The drawing info</param>
        /// <param name="bRemoveDependencies">Удалить все зависимости перед перемещением объекта.</param>
        /// <returns>True перемещение произведено</returns>
        public override bool Move(Vector moveOffset, IDrawingInfo drawingInfo, bool bRemoveDependencies)
        {
            // Adds the world offset to the origin. SetProperty is called directly, so no
            // PropertyChanged is raised.
            var newOriginPoint = OriginPoint + moveOffset;
            // No related geometry is passed. When bRemoveDependencies is true, SetRelation is
            // called for the origin with a null relation; when false, the existing relation is
            // left alone.
            return SetProperty(PropOriginPoint, newOriginPoint, drawingInfo, null, bRemoveDependencies);
        }

        /// <summary>
        /// Получение отношения объекта к точке
        /// </summary>
        /// <param name="pointOnGeom">Мировые координаты точки, относительно которой осуществляется отношение.</param>
        /// <returns>Отношение объекта к точке</returns>
        public override IGeometryRelation GetRelation(Point pointOnGeom)
        {
            // The relation is built by TextGeomRelation, which GetPointOnGeometry below accepts
            // back.
            return TextGeomRelation.GetTextGeometryRelation(this, pointOnGeom);
        }

        /// <summary>
        /// Преобразовать относительную координату в мировую
        /// </summary>
        /// <param name="geomRelation">Отношение объекта к точке.</param>
        /// <param name="pointOnGeom">Выходное значение - координата точки в мировых координатах.</param>
        /// <returns>True - успешное определение мировых координат точки</returns>
        public override bool GetPointOnGeometry(IGeometryRelation geomRelation, out Point pointOnGeom)
        {
            // The out value is (0, 0) whenever false is returned.
            pointOnGeom = new Point(0, 0);

            // Only relations of TextGeomRelation type can be resolved against a text. Any other
            // relation type gives false.
            if (!(geomRelation is TextGeomRelation objGeomRel))
                return false;

            return objGeomRel.GetPointOnGeometry(this, out pointOnGeom);
        }

        /// <summary>
        /// Обработка запуска зависимости (зависимость от другого объекта изменилась)
        /// </summary>
        /// <param name="geom">Объект, с которым есть отношение (тот, что вызвал событие)</param>
        public override void OnDependencyFired(IGeometry geom)
        {
            // Without a source geometry there is nothing to follow.
            if (geom == null)
                return;

            // SetPropertyValue below passes the source geometry and so reaches SetRelation, which
            // can change Dependencies. Iterating a copy of the keys avoids enumerating the
            // dictionary while it may change.
            List<int> dependencyIndexes = Dependencies.Keys.ToList();
            foreach (int i in dependencyIndexes)
            {
                List<IGeometryRelation> relations = Dependencies[i];
                if (relations == null)
                    continue;

                foreach (IGeometryRelation relation in relations)
                {
                    // Only relations that point at the geometry which fired are followed.
                    if (relation.GeometryGuid != geom.GeometryGuid)
                        continue;

                    // The relation is turned back into a world point on the source geometry. If
                    // that fails, this relation is skipped and the origin stays put.
                    if (!geom.GetPointOnGeometry(relation, out var pntOnGeom))
                    {
                        continue;
                    }

                    string propertyName = string.Empty;

                    // Only the origin key (1) maps to a property. Any other key is skipped.
                    if (i == (int)GripIndexes.OriginPoint)
                        propertyName = PropOriginPoint;

                    if (string.IsNullOrEmpty(propertyName))
                    {
                        continue;
                    }

                    // No PropertyChanged is raised. Passing geom lets SetProperty record a fresh
                    // relation at the new point.
                    SetPropertyValue(propertyName, pntOnGeom, false, null, geom);

                    // After moving, the text is turned to follow the source geometry's direction
                    // at that point. Other geometry types keep their rotation.
                    switch (geom)
                    {
                        case Line lineGeom:
                        {
                            // Direction from FirstPoint to SecondPoint. Atan2 returns -π..π and is
                            // shifted into 0..2π, then negated into degrees; the setter normalizes
                            // the result. A line from (0,0) to (1,1) gives π/4, then -45, stored
                            // as 315.
                            Vector dOX = lineGeom.SecondPoint - lineGeom.FirstPoint;
                            double ang = Math.Atan2(dOX.Y, dOX.X);
                            if (ang < 0)
                                ang += (2 * Math.PI);
                            RotateAngleDegrees = -1 * ang * 180 / Math.PI;

                            break;
                        }
                        case Circle circle:
                        {
                            // The radius vector's angle minus a quarter turn is the tangent
                            // direction. A point directly above the centre gives π/2 - π/2 = 0, so
                            // rotation 0. A point to the right gives -π/2, lifted to 3π/2, then
                            // -270, stored as 90.
                            Vector v = pntOnGeom - circle.CenterPoint;
                            double ang = Math.Atan2(v.Y, v.X);
                            ang -= Math.PI / 2;
                            if (ang < 0)
                                ang += (2 * Math.PI);
                            RotateAngleDegrees = -1 * ang * 180 / Math.PI;
                            break;
                        }
                        case Arc arc:
                        {
                            // Same tangent rule as for a circle, measured from the arc's centre.
                            Vector dOX = pntOnGeom - arc.CenterPoint;
                            double ang = Math.Atan2(dOX.Y, dOX.X);
                            ang -= Math.PI / 2;
                            if (ang < 0)
                                ang += (2 * Math.PI);
                            RotateAngleDegrees = -1 * ang * 180 / Math.PI;
                            break;
                        }
                        case Ellipse ellipse:
                        {
                            // Focus points are fetched before the branch even though only the
                            // unequal-radius case uses them.
                            ellipse.GetFocusPoints(out var focusPoint1, out var focusPoint2);
                            // When MathUtils.DEQ reports equal radii, the ellipse is treated as a
                            // circle and the tangent comes from the radius vector.
                            if (MathUtils.DEQ(ellipse.RadiusX, ellipse.RadiusY))
                            {
                                Vector dOX = pntOnGeom - ellipse.CenterPoint;
                                double ang = Math.Atan2(dOX.Y, dOX.X);
                                ang -= Math.PI / 2;
                                if (ang < 0)
                                    ang += (2 * Math.PI);
                                RotateAngleDegrees = -1 * ang * 180 / Math.PI;
                            }
                            else
                            {
                                // The sum of the unit vectors from both foci to the point bisects
                                // the angle between the focal radii, which is the normal of the
                                // ellipse there. A quarter turn from its angle gives the tangent,
                                // converted as in the other cases.
                                Vector v1 = pntOnGeom - focusPoint1;
                                v1.Normalize();
                                Vector v2 = pntOnGeom - focusPoint2;
                                v2.Normalize();
                                Vector v3 = v1 + v2;
                                v3.Normalize();
                                double ang = Math.Atan2(v3.Y, v3.X);
                                ang -= Math.PI / 2;
                                if (ang < 0)
                                    ang += (2 * Math.PI);
                                RotateAngleDegrees = -1 * ang * 180 / Math.PI;
                            }

                            break;
                        }
                    }

                    // Only the first relation to this geometry under a key is applied. Leaving the
                    // loop also avoids continuing over a list that the update may have changed.
                    break;
                }
            }
        }

        /// <summary>
        /// Назначить значение свойству объекта
        /// </summary>
        private bool SetProperty(string strPropertySystemName, object propertyValue, IDrawingInfo drawingInfo,
            IGeometry relatedGeometry, bool bUpdateDependencies)
        {
            // The combined origin name accepts only a Point. Any other type falls through to false
            // at the end.
            if (PropOriginPoint == strPropertySystemName)
            {
                if (propertyValue is Point pnt)
                {
                    _originPoint = pnt;
                    // The stored origin is whatever GetPointInsideDrawing returns for the given
                    // point and drawingInfo, not necessarily the point passed in.
                    _originPoint = GetPointInsideDrawing(_originPoint, drawingInfo);
                    if (bUpdateDependencies)
                    {
                        // The relation is taken at the final stored point. A null or
                        // self-referencing related geometry leaves it null, so SetRelation then
                        // receives a null relation for the origin.
                        IGeometryRelation relation = null;
                        if (relatedGeometry != null && !ReferenceEquals(relatedGeometry, this))
                            relation = relatedGeometry.GetRelation(_originPoint);

                        SetRelation((int)GripIndexes.OriginPoint, relation, true);
                    }

                    return true;
                }
            }
            if (PropOriginPointX == strPropertySystemName)
            {
                try
                {
                    var newPnt = _originPoint;
                    newPnt.X = Convert.ToDouble(propertyValue);
                    _originPoint = GetPointInsideDrawing(newPnt, drawingInfo);
                    if (bUpdateDependencies)
                    {
                        IGeometryRelation relation = null;
                        if (relatedGeometry != null && !ReferenceEquals(relatedGeometry, this))
                            relation = relatedGeometry.GetRelation(_originPoint);

                        SetRelation((int)GripIndexes.OriginPoint, relation, true);
                    }

                    return true;
                }
                catch
                {
                    // ignored
                }
            }
            // Mirrors the X case for Y, with the same conversion and relation handling.
            if (PropOriginPointY == strPropertySystemName)
            {
                try
                {
                    var newPnt = _originPoint;
                    newPnt.Y = Convert.ToDouble(propertyValue);
                    _originPoint = GetPointInsideDrawing(newPnt, drawingInfo);
                    if (bUpdateDependencies)
                    {
                        IGeometryRelation relation = null;
                        if (relatedGeometry != null && !ReferenceEquals(relatedGeometry, this))
                            relation = relatedGeometry.GetRelation(_originPoint);

                        SetRelation((int)GripIndexes.OriginPoint, relation, true);
                    }

                    return true;
                }
                catch
                {
                    // ignored
                }
            }

            // Any object is accepted through ToString and null becomes an empty string, so this
            // branch always succeeds.
            if (PropText == strPropertySystemName)
            {
                string val = string.Empty;
                if (propertyValue != null)
                    val = propertyValue.ToString();
                _text = val;

                return true;
            }

            if (PropFontSize == strPropertySystemName)
            {
                try
                {
                    // Goes through the FontSize setter. It returns true even when the setter keeps
                    // the old size, for example for 0, and a notification then still follows in
                    // SetPropertyValue.
                    FontSize = Convert.ToDouble(propertyValue);
                    return true;
                }
                catch
                {
                    // ignored
                }
            }

            if (PropTextColor == strPropertySystemName)
            {
                // A Color is stored directly. A non-empty string is parsed by WPF's
                // ColorConverter, which accepts forms such as "Red" or "#FF0000". An unparsable
                // string, an empty string or another type yields false.
                if (propertyValue is Color val)
                {
                    _textColor = val;
                    return true;
                }

                if (propertyValue is string str)
                {
                    if (!string.IsNullOrEmpty(str))
                    {
                        try
                        {
                            _textColor = (Color)ColorConverter.ConvertFromString(str);
                            return true;
                        }
                        catch
                        {
                            // ignored
                        }
                    }
                }
            }

            if (PropRotate == strPropertySystemName)
            {
                try
                {
                    // Goes through the RotateAngleDegrees setter, so 725 is stored as 5 and -90 as
                    // 270.
                    RotateAngleDegrees = Convert.ToDouble(propertyValue);
                    return true;
                }
                catch
                {
                    // ignored
                }
            }

            if (PropVerticalTextAlignment == strPropertySystemName)
            {
                try
                {
                    // Accepts the enum itself or one of the names "Center", "Top", "Bottom"
                    // compared exactly. "Left", "Right", another casing or an empty string yields
                    // false.
                    if (propertyValue is VerticalTextAlignment val)
                    {
                        _verticalTextAlignment = val;
                        return true;
                    }

                    if (propertyValue is string str)
                    {
                        if (string.IsNullOrEmpty(str))
                            return false;

                        if (TextAlignmentCenter == str)
                        {
                            _verticalTextAlignment = VerticalTextAlignment.Center;
                            return true;
                        }

                        if (TextAlignmentTop == str)
                        {
                            _verticalTextAlignment = VerticalTextAlignment.Top;
                            return true;
                        }

                        if (TextAlignmentBot == str)
                        {
                            _verticalTextAlignment = VerticalTextAlignment.Bottom;
                            return true;
                        }
                    }
                }
                catch
                {
                    // ignored
                }
            }

            if (PropHorizontalTextAlignment == strPropertySystemName)
            {
                try
                {
                    // Accepts the enum itself or one of "Center", "Left", "Right" compared
                    // exactly. "Top", "Bottom" or an empty string yields false.
                    if (propertyValue is HorizontalTextAlignment val)
                    {
                        _horizontalTextAlignment = val;
                        return true;
                    }

                    if (propertyValue is string str)
                    {
                        if (string.IsNullOrEmpty(str))
                            return false;

                        if (TextAlignmentCenter == str)
                        {
                            _horizontalTextAlignment = HorizontalTextAlignment.Center;
                            return true;
                        }

                        if (TextAlignmentLeft == str)
                        {
                            _horizontalTextAlignment = HorizontalTextAlignment.Left;
                            return true;
                        }

                        if (TextAlignmentRight == str)
                        {
                            _horizontalTextAlignment = HorizontalTextAlignment.Right;
                            return true;
                        }
                    }
                }
                catch
                {
                    // ignored
                }
            }

            if (PropVerticalOffset == strPropertySystemName)
            {
                try
                {
                    VerticalOffset = Convert.ToDouble(propertyValue);
                    return true;
                }
                catch
                {
                    // ignored
                }
            }

            if (PropHorizontalOffset == strPropertySystemName)
            {
                try
                {
                    HorizontalOffset = Convert.ToDouble(propertyValue);
                    return true;
                }
                catch
                {
                    // ignored
                }
            }

            // Reached for an unknown name or a value that could not be converted.
            return false;
        }
    }
}
