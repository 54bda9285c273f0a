/*
 * A WPF element that shows a DrawingDocument and lets the user pan, zoom, select, create, drag in
 * and edit its geometry. Local pixels (origin top-left, Y down) map to global drawing coordinates
 * (Y up) through Scale and a pan offset. Each mouse handler converts the cursor to global
 * coordinates and may snap it to a grid corner, a grip or the nearest geometry. It then sends the
 * point to one of four modes by current state: selection move, geometry creation, grip editing or
 * plain selection. Rendering keeps one visual wrapper per document geometry, grip visuals for the
 * selection, a drag preview and a snap marker. Commands share reset steps in BeforeCommandStart
 * and OnCommandEnd, and RunningCommand is mirrored into the document's IsInCommand flag.
 */
namespace ModPlusAPI.DrawingControl.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using ModPlusAPI.DrawingControl.Geometry;
    using Interfaces;
    using Microsoft.Win32;
    using Mvvm;
    using Rectangle = ModPlusAPI.DrawingControl.Geometry.Rectangle;

    /// <summary>
    /// Derives from FrameworkElement and has no template. It draws the background, page frame and
    /// grid itself in OnRender, and hosts its other visuals as children that it manages by hand.
    /// </summary>
    public class DrawingControl : FrameworkElement, ICoordinateSystem, ISelectionDisplayParameters
    {
        /// <summary>
        /// Dependency property identifiers. All of them are registered in the static constructor at
        /// the bottom of the class, which also sets each default value and callback.
        /// </summary>
        public static readonly DependencyProperty ScaleProperty;
        public static readonly DependencyProperty BackgroundProperty;
        public static readonly DependencyProperty IsReadOnlyProperty;
        public static readonly DependencyProperty GridOnProperty;
        public static readonly DependencyProperty GridCellSizeProperty;
        public static readonly DependencyProperty GridColorProperty;
        /// <summary>
        /// Key used by the protected MousePoint setter; MousePointProperty is the read-only
        /// identifier taken from it.
        /// </summary>
        public static readonly DependencyPropertyKey MousePointPropertyKey;
        public static readonly DependencyProperty MousePointProperty;
        public static readonly DependencyProperty DocumentProperty;
        public static readonly DependencyProperty SelectedGeometryBorderColorProperty;
        public static readonly DependencyProperty SelectedGeometryFillColorProperty;
        public static readonly DependencyProperty SelectedGeometryBorderThicknessProperty;
        public static readonly DependencyProperty MouseHoverGeometryBorderColorProperty;
        public static readonly DependencyProperty MouseHoverGeometryBorderThicknessProperty;
        public static readonly DependencyProperty MouseHoverDistanceProperty;
        public static readonly DependencyProperty GripSizeProperty;
        public static readonly DependencyProperty GripBorderColorProperty;
        public static readonly DependencyProperty GripFillColorProperty;
        public static readonly DependencyProperty GripBorderThicknessProperty;
        public static readonly DependencyProperty GridSnapOnProperty;
        public static readonly DependencyProperty GripsSnapOnProperty;
        public static readonly DependencyProperty NearestGeometrySnapOnProperty;
        public static readonly DependencyProperty SnapRadiusProperty;
        public static readonly DependencyProperty SnapDisplayColorProperty;
        public static readonly DependencyProperty SnapDisplayThicknessProperty;
        public static readonly DependencyProperty SnapDisplaySizeProperty;
        public static readonly DependencyProperty RunningCommandProperty;
        /// <summary>
        /// Local pixel position where the middle button went down; OnMouseMove measures panning
        /// from this point.
        /// </summary>
        private Point _middleBtnPressedPoint;
        /// <summary>
        /// One GeometryVisualWrapper per displayed document geometry, kept in ZIndex order. Because
        /// this VisualCollection is bound to the control, adding or removing a wrapper attaches or
        /// detaches it as a visual child without explicit AddVisualChild calls.
        /// </summary>
        private readonly VisualCollection _geometryWrappersCollection;
        /// <summary>
        /// Grip being dragged. It is non-null from the click that grabs a grip until the click that
        /// places it, and is reset whenever grip visuals are rebuilt.
        /// </summary>
        private GripVisualWrapper _selectedGripPoint;
        private readonly DraggedGeometryVisualWrapper _draggedGeometryWrapper;
        /// <summary>
        /// Geometry carried in by drag and drop. OnDragOver sets it, drop or leave clears it, and
        /// OnRender passes it to _draggedGeometryWrapper as a preview.
        /// </summary>
        private IGeometry _draggedGeometry;
        /// <summary>
        /// Geometry highlighted under the cursor. Its IsMouseHover flag is cleared at the start of
        /// every mouse move, before a new hover is looked up.
        /// </summary>
        private IGeometry _mouseHoverGeometry;
        /// <summary>
        /// Last snap result in global coordinates. OnRender shows it only while _snapIsSet is true
        /// and a point is being placed.
        /// </summary>
        private Point _snapPoint;
        private bool _snapIsSet;
        private readonly SnapPointVisual _snapPointVisual;
        /// <summary>
        /// Move-selection state. _inSelectionMove is true while the command runs; once
        /// _isPrevMovePointSet is true, _prevMovePoint holds the last global point the selection
        /// was moved to.
        /// </summary>
        private bool _inSelectionMove;
        private bool _isPrevMovePointSet;
        private Point _prevMovePoint;
        /// <summary>
        /// Committed pan offset in scaled pixel units. Every conversion uses it: global = (local
        /// with Y negated + offset) / Scale.
        /// </summary>
        private Vector _offsetVector = new Vector(0, 0);
        /// <summary>
        /// Offset of a middle-button pan still in progress. GetOffset adds it to _offsetVector, and
        /// releasing the button folds it in.
        /// </summary>
        private Vector _tempOffsetVector = new Vector(0, 0);
        /// <summary>
        /// Grip visuals for the selected, initialized geometry. This is a plain list, so
        /// UpdateGripPoints must add and remove each wrapper as a logical and visual child itself.
        /// </summary>
        private readonly List<GripVisualWrapper> _selectedGeometryGripWrappers = new List<GripVisualWrapper>();

        /// <inheritdoc />
        public DrawingControl() 
        {
            // Focusable lets the control receive OnKeyDown, which Escape handling needs;
            // MoveSelection and AddNewGeometry move focus here.
            Focusable = true;
            _geometryWrappersCollection = new VisualCollection(this);
            // The snap marker and the drag preview are single visuals, each registered as both a
            // logical and a visual child. VisualChildrenCount always reserves one slot for each of
            // them.
            _snapPointVisual = new SnapPointVisual(this);
            AddLogicalChild(_snapPointVisual);
            AddVisualChild(_snapPointVisual);
            AllowDrop = true;
            _draggedGeometryWrapper = new DraggedGeometryVisualWrapper(this);
            AddLogicalChild(_draggedGeometryWrapper);
            AddVisualChild(_draggedGeometryWrapper);

            // Each command pairs its handler with a localized display name and a CanExecute check.
            // The creation, image and zoom commands share CanExecuteCommand.
            CreateLineCommand = new RelayCommand(CreateLine, ModPlusAPI.Language.GetGeometryLocalizedProperty("Create line"), CanExecuteCommand);
            CreateCircleCommand = new RelayCommand(CreateCircle, ModPlusAPI.Language.GetGeometryLocalizedProperty("Create circle"), CanExecuteCommand);
            CreateArcCommand = new RelayCommand(CreateArc, ModPlusAPI.Language.GetGeometryLocalizedProperty("Create arc"), CanExecuteCommand);
            CreateEllipseCommand = new RelayCommand(CreateEllipse, ModPlusAPI.Language.GetGeometryLocalizedProperty("Create ellipse"), CanExecuteCommand);
            CreateTextCommand = new RelayCommand(CreateText, ModPlusAPI.Language.GetGeometryLocalizedProperty("Create text"), CanExecuteCommand);
            CreateRectangleCommand = new RelayCommand(CreateRectangle, ModPlusAPI.Language.GetGeometryLocalizedProperty("Create rectangle"), CanExecuteCommand);
            PlaceImageCommand = new RelayCommand(PlaceImage, ModPlusAPI.Language.GetGeometryLocalizedProperty("Place image"), CanExecuteCommand);
            DeleteSelectedGeometryCommand = new RelayCommand(DeleteSelectedGeometry, ModPlusAPI.Language.GetGeometryLocalizedProperty("Delete selected geometry"), CanExecute_DeleteSelectedGeometry);
            MoveSelectionCommand = new RelayCommand(MoveSelection, ModPlusAPI.Language.GetGeometryLocalizedProperty("Move selection"), CanExecute_Move);
            ZoomAllCommand = new RelayCommand(ZoomAll, ModPlusAPI.Language.GetGeometryLocalizedProperty("Zoom all"), CanExecuteCommand);
            ApproximateSelectedGeometryCommand = new RelayCommand(ApproximateSelectedGeometry, ModPlusAPI.Language.GetGeometryLocalizedProperty("Approximate selection"), CanExecuteApproximateSelectedGeometryCommand);

            // Loaded sets the initial offset so the global origin sits at the bottom-left corner;
            // SizeChanged keeps a limited drawing fitted.
            Loaded += DrawingControl_Loaded;
            SizeChanged += DrawingControl_SizeChanged;
        }

        #region Public Properties

        /// <summary>
        /// Pixels per global unit. Conversions multiply or divide by it, the wheel doubles or
        /// halves it, and ZoomAll and PlaceLimitedDrawingInTheCenter set it to a fit factor.
        /// </summary>
        public double Scale
        {
            get => (double)GetValue(ScaleProperty);
            set => SetValue(ScaleProperty, value);
        }

        private static void OnScaleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Ties the grid to the zoom level. NaN becomes 1; any other value is returned unchanged.
        /// At or below 0.1 (by MathUtils.DLE) the grid is switched off, with a note to restore it
        /// if it was on. Above 0.1 the grid comes back if that note is set. Example: grid on, wheel
        /// halves 0.2 to 0.1, so GridOn becomes false and SwitchGridOnWhenAllowableScale true;
        /// doubling back to 0.2 turns GridOn on and clears the note.
        /// </summary>
        private static object CoerceScale(DependencyObject d, object value)
        {
            double newScale = (double)value;
            if (double.IsNaN(newScale))
                return 1;
            DrawingControl drawingControl = (DrawingControl)d;
            if (MathUtils.DLE(newScale, 0.1))
            {
                if (drawingControl.GridOn)
                    drawingControl.SwitchGridOnWhenAllowableScale = true;
                drawingControl.GridOn = false;
            }
            else
            {
                if (drawingControl.SwitchGridOnWhenAllowableScale)
                {
                    // Written through SetValue rather than the GridOn setter. During coercion,
                    // Scale still reports the old value, so the setter's scale check could refuse
                    // the change.
                    drawingControl.SetValue(GridOnProperty, true);
                    drawingControl.SwitchGridOnWhenAllowableScale = false;
                }
            }

            return newScale;
        }

        /// <summary>Фон для чертежа.</summary>
        public Brush Background
        {
            get => (Brush)GetValue(BackgroundProperty);
            set => SetValue(BackgroundProperty, value);
        }

        /// <summary>Режим "только для чтения" - пользователь только просматривает чертеж. (Нельзя изменить геометрию чертежа: перемещать, удалять, ...).</summary>
        public bool IsReadOnly
        {
            get => (bool)GetValue(IsReadOnlyProperty);
            set => SetValue(IsReadOnlyProperty, value);
        }

        /// <summary>
        /// Routes the change to the instance overload, which cancels creation and grip editing when
        /// read-only is switched on.
        /// </summary>
        private static void OnIsReadOnlyPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            DrawingControl drawingControl = sender as DrawingControl;
            drawingControl?.OnIsReadOnlyPropertyChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        /// <summary>Показать/скрыть разметку.</summary>
        public bool GridOn
        {
            get => (bool)GetValue(GridOnProperty);
            // A request to show the grid while Scale is below 0.1 is stored as false. This setter
            // does not set SwitchGridOnWhenAllowableScale, so that request is not restored later.
            set => SetValue(GridOnProperty, !(Scale < 0.1) && value);
        }

        /// <summary>Показать разметку, когда масштаб чертежа станет допустимым</summary>
        public bool SwitchGridOnWhenAllowableScale { get; set; }

        /// <summary>Размер ячейки разметки.</summary>
        public double GridCellSize
        {
            get => (double)GetValue(GridCellSizeProperty);
            set => SetValue(GridCellSizeProperty, value);
        }

        private static void OnGridCellSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Keeps the cell size away from zero, because DrawGrid and GetSnapPoint divide by it. Any
        /// magnitude below 0.001 becomes 0.1; other values, including negative ones, pass
        /// unchanged.
        /// </summary>
        private static object CoerceGridCellSize(DependencyObject d, object value)
        {
            var newGridCellSize = (double)value;
            if (Math.Abs(newGridCellSize) < 0.001)
                newGridCellSize = 0.1;
            return newGridCellSize;
        }

        /// <summary>Цвет разметки.</summary>
        public Color GridColor
        {
            get => (Color)GetValue(GridColorProperty);
            set => SetValue(GridColorProperty, value);
        }

        /// <summary>Точка, в которой позиционирован курсор мыши (в глобальных координатах).</summary>
        public Point MousePoint
        {
            // Set in global coordinates on every mouse move and drag-over or drop. It is written
            // before snapping replaces the point, so it reports the raw cursor position.
            get => (Point)GetValue(MousePointProperty);
            protected set => SetValue(MousePointPropertyKey, value);
        }

        /// <summary>Документ с чертежом.</summary>
        public DrawingDocument Document
        {
            get => (DrawingDocument)GetValue(DocumentProperty);
            set => SetValue(DocumentProperty, value);
        }

        /// <summary>
        /// Passes both values to the instance method as DrawingDocument; a value of another type
        /// arrives there as null.
        /// </summary>
        private static void OnDocumentPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            DrawingControl drawingControl = sender as DrawingControl;
            drawingControl?.OnDocumentChanged(e.OldValue as DrawingDocument, e.NewValue as DrawingDocument);
        }

        /// <summary>Цвет грани выделенной геометрии.</summary>
        public Color SelectedGeometryBorderColor 
        {
            get => (Color)GetValue(SelectedGeometryBorderColorProperty);
            set => SetValue(SelectedGeometryBorderColorProperty, value);
        }

        /// <summary>Цвет заливки выделенной геометрии.</summary>
        public Color SelectedGeometryFillColor 
        {
            get => (Color)GetValue(SelectedGeometryFillColorProperty);
            set => SetValue(SelectedGeometryFillColorProperty, value);
        }

        /// <summary>Толщина грани выделенной геометрии.</summary>
        public double SelectedGeometryBorderThickness 
        {
            get => (double)GetValue(SelectedGeometryBorderThicknessProperty);
            set => SetValue(SelectedGeometryBorderThicknessProperty, value);
        }

        private static void OnSelectedGeometryBorderThicknessChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// NaN becomes 1, and anything MathUtils.DLE puts at or below 0.01, zero and negatives
        /// included, becomes 0.01. The hover and grip border thickness coercions below use the same
        /// rule.
        /// </summary>
        private static object CoerceSelectedGeometryBorderThickness(DependencyObject d, object value)
        {
            double newThickness = (double)value;
            if (double.IsNaN(newThickness))
                return 1;
            double minValue = 0.01;
            if (MathUtils.DLE(newThickness, minValue))
                return minValue;
            return newThickness;
        }

        /// <summary>Цвет грани геометрии при наведении на нее курсором мыши.</summary>
        public Color MouseHoverGeometryBorderColor 
        {
            get => (Color)GetValue(MouseHoverGeometryBorderColorProperty);
            set => SetValue(MouseHoverGeometryBorderColorProperty, value);
        }

        /// <summary>Толщина грани геометрии при наведении на нее курсором мыши.</summary>
        public double MouseHoverGeometryBorderThickness 
        {
            get => (double)GetValue(MouseHoverGeometryBorderThicknessProperty);
            set => SetValue(MouseHoverGeometryBorderThicknessProperty, value);
        }

        private static void OnMouseHoverGeometryBorderThicknessChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private static object CoerceMouseHoverGeometryBorderThickness(DependencyObject d, object value)
        {
            double newThickness = (double)value;
            if (double.IsNaN(newThickness))
                return 1;
            double minValue = 0.01;
            if (MathUtils.DLE(newThickness, minValue))
                return minValue;
            return newThickness;
        }

        /// <summary>Расстояние в пикселах для выделения геометрии при наведении на нее курсором мыши.</summary>
        public double MouseHoverDistance 
        {
            get => (double)GetValue(MouseHoverDistanceProperty);
            set => SetValue(MouseHoverDistanceProperty, value);
        }

        private static void OnMouseHoverDistanceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// NaN becomes 1 and non-positive values become 0; unlike the thickness coercions, zero is
        /// kept.
        /// </summary>
        private static object CoerceMouseHoverDistance(DependencyObject d, object value)
        {
            double newDistance = (double)value;
            if (double.IsNaN(newDistance))
                return 1;
            if (MathUtils.DLE(newDistance, 0))
                newDistance = 0;
            return newDistance;
        }

        /// <summary>Размер ручки выделенной геометрии.</summary>
        public double GripSize 
        {
            get => (double)GetValue(GripSizeProperty);
            set => SetValue(GripSizeProperty, value);
        }

        private static void OnGripSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// NaN becomes 1 and sizes at or below 1 become 1, so the coerced grip size is at least 1.
        /// </summary>
        private static object CoerceGripSize(DependencyObject d, object value)
        {
            double newSize = (double)value;
            if (double.IsNaN(newSize))
                return 1;
            double minValue = 1;
            if (MathUtils.DLE(newSize, minValue))
                return minValue;
            return newSize;
        }

        /// <summary>Цвет грани ручки выделенной геометрии.</summary>
        public Color GripBorderColor 
        {
            get => (Color)GetValue(GripBorderColorProperty);
            set => SetValue(GripBorderColorProperty, value);
        }

        /// <summary>Цвет заливки ручки выделенной геометрии.</summary>
        public Color GripFillColor 
        {
            get => (Color)GetValue(GripFillColorProperty);
            set => SetValue(GripFillColorProperty, value);
        }

        /// <summary>Толщина грани ручки выделенной геометрии.</summary>
        public double GripBorderThickness 
        {
            get => (double)GetValue(GripBorderThicknessProperty);
            set => SetValue(GripBorderThicknessProperty, value);
        }

        private static void OnGripBorderThicknessChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private static object CoerceGripBorderThickness(DependencyObject d, object value)
        {
            double newThickness = (double)value;
            if (double.IsNaN(newThickness))
                return 1;
            double minValue = 0.01;
            if (MathUtils.DLE(newThickness, minValue))
                return minValue;
            return newThickness;
        }

        /// <summary>Разрешить привязку к разметке.</summary>
        public bool GridSnapOn 
        {
            get => (bool)GetValue(GridSnapOnProperty);
            set => SetValue(GridSnapOnProperty, value);
        }

        /// <summary>Разрешить привязку к ручкам геометрии.</summary>
        public bool GripsSnapOn 
        {
            get => (bool) GetValue(GripsSnapOnProperty);
            set => SetValue(GripsSnapOnProperty, value);
        }

        /// <summary>Разрешить привязку к ближайшей геометрии.</summary>
        public bool NearestGeometrySnapOn 
        {
            get => (bool)GetValue(NearestGeometrySnapOnProperty);
            set => SetValue(NearestGeometrySnapOnProperty, value);
        }

        /// <summary>Радиус привязки (пиксели).</summary>
        public uint SnapRadius 
        {
            get => (uint)GetValue(SnapRadiusProperty);
            set => SetValue(SnapRadiusProperty, value);
        }

        private static void OnSnapRadiusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// The value is unsigned, so zero is the only case to handle; it becomes 1 so GetSnapPoint
        /// searches a non-empty radius.
        /// </summary>
        private static object CoerceSnapRadius(DependencyObject d, object value)
        {
            uint newRadius = (uint)value;
            if (newRadius == 0)
                newRadius = 1;
            return newRadius;
        }

        /// <summary>Цвет отображаемой привязки.</summary>
        public Color SnapDisplayColor 
        {
            get => (Color)GetValue(SnapDisplayColorProperty);
            set => SetValue(SnapDisplayColorProperty, value);
        }

        /// <summary>Толщина отображаемой привязки.</summary>
        public double SnapDisplayThickness 
        {
            get => (double)GetValue(SnapDisplayThicknessProperty);
            set => SetValue(SnapDisplayThicknessProperty, value);
        }

        private static void OnSnapDisplayThicknessChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// The snap marker thickness here and its size below share one rule: NaN becomes 1, and
        /// values at or below 0.1 become 0.1.
        /// </summary>
        private static object CoerceSnapDisplayThickness(DependencyObject d, object value)
        {
            double newThickness = (double)value;
            if (double.IsNaN(newThickness))
                return 1;
            double minValue = 0.1;
            if (MathUtils.DLE(newThickness, minValue))
                return minValue;
            return newThickness;
        }

        /// <summary>Размер отображаемой привязки.</summary>
        public double SnapDisplaySize 
        {
            get => (double)GetValue(SnapDisplaySizeProperty);
            set => SetValue(SnapDisplaySizeProperty, value);
        }

        private static void OnSnapDisplaySizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private static object CoerceSnapDisplaySize(DependencyObject d, object value)
        {
            double newSize = (double)value;
            if (double.IsNaN(newSize))
                return 1;
            double minValue = 0.1;
            if (MathUtils.DLE(newSize, minValue))
                return minValue;
            return newSize;
        }

        /// <summary>Команда, которая выполняется в текущий момент. (При создании геометрии). NULL - если ни одна команда не выполняется в текущий момент.</summary>
        public ICommand RunningCommand
        {
            get => (ICommand)this.GetValue(RunningCommandProperty);
            protected set => this.SetValue(RunningCommandProperty, value);
        }

        /// <summary>
        /// Mirrors command state into the document. IsInCommand is true while any command object is
        /// set and false once it is reset to null; nothing is written when no document is attached.
        /// </summary>
        private static void OnRunningCommandChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            DrawingControl drawingControl = sender as DrawingControl;
            if (drawingControl != null)
            {
                DrawingDocument drawingDocument = drawingControl.Document;
                if (drawingDocument == null)
                    return;
                drawingDocument.IsInCommand = e.NewValue != null;
            }
        }

        #endregion

        #region Commands

        /// <summary>Команда для создания линии.</summary>
        public ICommand CreateLineCommand { get; }

        /// <summary>Команда для создания окружности.</summary>
        public ICommand CreateCircleCommand { get; }

        /// <summary>Команда для создания дуги.</summary>
        public ICommand CreateArcCommand { get; }

        /// <summary>Команда для создания эллипса.</summary>
        public ICommand CreateEllipseCommand { get; }

        /// <summary>Команда для создания текста.</summary>
        public ICommand CreateTextCommand { get; }

        /// <summary>Команда для размещения изображения.</summary>
        public ICommand PlaceImageCommand { get; }

        /// <summary>Команда для создания прямоугольника.</summary>
        public ICommand CreateRectangleCommand { get; }

        /// <summary>Команда для удаления выбранной геометрии.</summary>
        public ICommand DeleteSelectedGeometryCommand { get; }

        /// <summary>Команда для аппроксимации выделенной геометрии.</summary>
        public ICommand ApproximateSelectedGeometryCommand { get; }

        /// <summary>Команда для перемещения выделенной геометрии.</summary>
        public ICommand MoveSelectionCommand { get; }

        #endregion

        /// <summary>Истина, если должно выполняться позиционирование в области привязки.</summary>
        private bool IsSnapEnabled => GridSnapOn || GripsSnapOn || NearestGeometrySnapOn;

        /// <summary>Команда для позиционирования чертежа так, чтобы он полностью поместился на доступном игровом поле.</summary>
        public ICommand ZoomAllCommand { get; }

        /// <summary>
        /// Optional image source for PlaceImage. When set, its SelectImage result replaces the file
        /// dialog, and a null result places nothing.
        /// </summary>
        public IPlaceImageCommandCallback PlaceImageCommandCallback { get; set; }

        /// <summary>
        /// Counts children in the order GetVisualChild serves them: geometry wrappers, grip
        /// wrappers, then one slot each for the drag preview and the snap marker. Example: 3
        /// geometries and 2 grips give 3 + 2 + 1 + 1 = 7.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get
            {
                int count = 0;
                count += _geometryWrappersCollection.Count;
                count += _selectedGeometryGripWrappers.Count;
                count += 1; //_draggedGeometryWrapper 
                count += 1; //_snapPointVisual 
                return count;
            }
        }

        /// <summary>
        /// Maps a flat index onto the four groups in turn, subtracting each group's size. With 3
        /// wrappers and 2 grips, index 4 is grip 1, index 5 the drag preview and index 6 the snap
        /// marker; larger indices return null. Later children render above earlier ones, so grips
        /// and the snap marker lie over the geometry.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            int count = 0;
            if (count <= index && index - count < _geometryWrappersCollection.Count)
                return _geometryWrappersCollection[index - count];
            count += _geometryWrappersCollection.Count;
            if (count <= index && index - count < _selectedGeometryGripWrappers.Count)
                return _selectedGeometryGripWrappers[index - count];
            count += _selectedGeometryGripWrappers.Count;
            if (count == index)
                return _draggedGeometryWrapper;
            count += 1;
            if (count == index)
                return _snapPointVisual;
            return null;
        }

        /// <summary>
        /// Finishes a drag and drop. The IGeometry in the data object is given the cursor point
        /// (snapped if a snap is in range), added to the document unselected, and the preview and
        /// IsInCommand state from OnDragOver are cleared. Data without an IGeometry is ignored.
        /// </summary>
        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);

            //
            // Отпустили объект, перетаскиваемый с помощью "Drag&Drop".
            // Добавляем новую геометрию (форму) в документ.
            //

            DrawingDocument drawingDoc = Document;
            if (drawingDoc == null)
                return;
            IGeometry geom = e.Data.GetData(typeof(IGeometry)) as IGeometry;
            if (geom == null)
                return;

            Point localPnt = e.GetPosition(this);
            Point globalPnt = GetGlobalPoint(localPnt);

            MousePoint = globalPnt;

            _snapIsSet = false;
            if (IsSnapEnabled && GetSnapPoint(globalPnt, out Point snapPnt, out IGeometry snapGeom))
            {
                _snapPoint = snapPnt;
                globalPnt = snapPnt;
            }

            // DoDragDrop receives the same global, possibly snapped point and the document that
            // OnDragOver last passed.
            geom.DoDragDrop(globalPnt, drawingDoc);

            AddNewGeometry(geom, false);
            _draggedGeometry = null;
            drawingDoc.IsInCommand = false;

            InvalidateVisual();
        }

        /// <summary>
        /// Runs repeatedly while a geometry is dragged over the control. Each call hands the
        /// carried geometry the snapped cursor point, keeps it as _draggedGeometry so OnRender
        /// draws it, sets IsInCommand, and records the snap so the marker shows.
        /// </summary>
        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);

            //
            // Перетаскивается объект с помощью "Drag&Drop".
            //

            DrawingDocument drawingDoc = Document;
            if (drawingDoc == null)
                return;
            IGeometry geom = e.Data.GetData(typeof(IGeometry)) as IGeometry;
            if (geom == null)
                return;

            Point localPnt = e.GetPosition(this);
            Point globalPnt = GetGlobalPoint(localPnt);

            MousePoint = globalPnt;

            _snapIsSet = false;
            if (IsSnapEnabled && GetSnapPoint(globalPnt, out Point snapPnt, out IGeometry snapGeom))
            {
                _snapIsSet = true;
                _snapPoint = snapPnt;
                globalPnt = snapPnt;
            }

            geom.DoDragDrop(globalPnt, drawingDoc);

            _draggedGeometry = geom;
            drawingDoc.IsInCommand = true;

            InvalidateVisual();
        }

        /// <summary>
        /// Drops the preview and the command flag when the drag leaves; the carried geometry is not
        /// added.
        /// </summary>
        protected override void OnDragLeave(DragEventArgs e)
        {
            base.OnDragLeave(e);

            //
            // Объект, перетаскиваемый с помощью "Drag&Drop" покинул пределы игрового поля.
            //

            DrawingDocument drawingDoc = Document;
            if (drawingDoc == null)
                return;

            _draggedGeometry = null;
            drawingDoc.IsInCommand = false;

            InvalidateVisual();
        }

        /// <summary>
        /// Before a dragged geometry arrives, removes half-created geometry and clears the
        /// selection, so no creation or grip edit is pending during the drop.
        /// </summary>
        protected override void OnDragEnter(DragEventArgs e)
        {
            base.OnDragEnter(e);

            //
            // Объект, перетаскиваемый с помощью "Drag&Drop" попал на область игрового поля.
            //

            DrawingDocument drawingDoc = Document;
            if (drawingDoc == null)
                return;
            drawingDoc.DeleteNonInitializedGeometry();
            drawingDoc.Selection.Clear();

            InvalidateVisual();
        }

        /// <summary>
        /// Returns Scale as a method, next to the public GetLocalPoint overloads.
        /// </summary>
        public double GetScale()
        {
            return Scale;
        }

        /// <summary>
        /// After converting and possibly snapping the cursor, takes one of three paths. During
        /// move-selection it shifts the selection by the distance since the last point. With the
        /// middle button held it updates the temporary pan. Otherwise it feeds the point to
        /// geometry being created or to the grabbed grip, and, when none of that is in progress,
        /// hit-tests for a hover highlight.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            DrawingDocument drawingDoc = Document;
            if (drawingDoc == null)
                return;

            Point onDisplayPoint = this._GetGlobalPoint(e);
            this.MousePoint = onDisplayPoint;

            bool needRedraw = false;
            // The old hover is always cleared first, so a geometry stays highlighted only while a
            // later hit test finds it again.
            if (this._mouseHoverGeometry != null)
            {
                this._mouseHoverGeometry.IsMouseHover = false;
                this._mouseHoverGeometry = null;
                needRedraw = true;
            }

            this._snapIsSet = false;
            if (this.IsSnapEnabled && this.GetSnapPoint(onDisplayPoint, out Point snapPnt, out IGeometry snapGeom))
            {
                this._snapIsSet = true;
                this._snapPoint = snapPnt;
                onDisplayPoint = snapPnt;
                needRedraw = true;
            }

            // Incremental move. Shifting by the point minus _prevMovePoint and then storing the
            // point keeps the total shift equal to cursor minus base point. Before the base click
            // sets _isPrevMovePointSet, nothing moves.
            if (this._inSelectionMove)
            {
                if (this._isPrevMovePointSet)
                {
                    Vector offsetVector = onDisplayPoint - this._prevMovePoint;
                    drawingDoc.MoveSelection(offsetVector);
                    this._prevMovePoint = onDisplayPoint;
                }

                this.InvalidateVisual();
            }
            else
            {
                // Panning. The temporary offset is the press point minus the cursor, with Y
                // flipped. Example: press at (100, 100), cursor at (130, 90) gives (-30, 10), then
                // (-30, -10), so GetLocalPoint places every point 30 pixels right and 10 up,
                // following the cursor. A limited drawing is not panned.
                if (e.MiddleButton == MouseButtonState.Pressed)
                {
                    if (drawingDoc.IsLimited)
                        return;
                    Point mousePnt = GetLocalPoint(e);
                    this._tempOffsetVector = this._middleBtnPressedPoint - mousePnt;
                    this._tempOffsetVector.Y *= -1;
                    needRedraw = true;
                }
                else
                {
                    // Read-only skips previews and hover, but the pan branch above still runs.
                    if (this.IsReadOnly)
                        return;

                    IGeometry nonInitGeom = null;
                    if (drawingDoc.NonIntializedSelectionGeom.Count > 0)
                        nonInitGeom = drawingDoc.NonIntializedSelectionGeom[0];
                    if (nonInitGeom != null)
                    {
                        if (nonInitGeom.IsInitialized == false)
                        {
                            // The second argument is false here and true in OnMouseLeftButtonDown,
                            // where a click sets the point; no geometry near the snap is passed
                            // from a move.
                            nonInitGeom.SetPoint(onDisplayPoint, false, drawingDoc, null);
                            needRedraw = true;
                        }
                    }

                    if (this._selectedGripPoint != null)
                    {
                        // The grabbed grip follows the cursor with no nearby geometry; the click
                        // that places it supplies one.
                        this._selectedGripPoint.SetGripPoint(onDisplayPoint, null);
                        needRedraw = true;
                    }

                    // Hover is looked up only when nothing is being created, edited or dragged. It
                    // uses the raw local cursor position, not the snapped point.
                    if (drawingDoc.NonIntializedSelectionGeom.Count == 0 & this._selectedGripPoint == null & this._draggedGeometry == null)
                    {
                        Point mousePnt = e.GetPosition(this);
                        this.MousePointHitTest(mousePnt);
                        DrawingVisual hitVisual = this.GetHitTestVisual();
                        if (hitVisual != null)
                        {
                            GeometryVisualWrapper geometryWrapper = hitVisual as GeometryVisualWrapper;
                            if (geometryWrapper != null && geometryWrapper.Geometry != null && geometryWrapper.Geometry.CanBeSelected)
                            {
                                this._mouseHoverGeometry = geometryWrapper.Geometry;
                                this._mouseHoverGeometry.IsMouseHover = true;
                                needRedraw = true;
                            }
                        }
                    }
                }

                if (needRedraw)
                    this.InvalidateVisual();
            }
        }

        /// <summary>
        /// Releasing the middle button commits the pan. The temporary offset is added to
        /// _offsetVector and then zeroed, so GetOffset returns the same total and the view does not
        /// jump.
        /// </summary>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.ChangedButton == MouseButton.Middle && e.ButtonState == MouseButtonState.Released)
            {
                this._offsetVector += this._tempOffsetVector;
                this._tempOffsetVector.X = 0;
                this._tempOffsetVector.Y = 0;
            }
        }

        /// <summary>
        /// Records the local press point that OnMouseMove pans from. Nothing is recorded without a
        /// document or for a limited drawing.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.ChangedButton == MouseButton.Middle && e.ButtonState == MouseButtonState.Pressed)
            {
                DrawingDocument drawingDoc = Document;
                if (drawingDoc == null)
                    return;
                if (drawingDoc.IsLimited)
                    return;
                this._middleBtnPressedPoint = GetLocalPoint(e);
            }
        }

        /// <summary>
        /// Handles a left click after snapping. During move-selection it sets the base point or
        /// finishes the move. Otherwise, in this order of priority, it adds a point to geometry
        /// being created, places a grabbed grip, grabs a grip under the cursor, or changes the
        /// selection.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            DrawingDocument drawingDoc = Document;
            if (drawingDoc == null)
                return;

            Point onDisplayPoint = this._GetGlobalPoint(e);

            this._snapIsSet = false;
            IGeometry snapGeom = null;
            if (this.IsSnapEnabled && this.GetSnapPoint(onDisplayPoint, out Point snapPnt, out snapGeom))
            {
                this._snapIsSet = true;
                this._snapPoint = snapPnt;
                onDisplayPoint = snapPnt;
            }

            // Move-selection takes two clicks. The first stores the base point; the second applies
            // the offset left since the last mouse move and ends the command.
            if (this._inSelectionMove)
            {
                if (this._isPrevMovePointSet)
                {
                    Vector offsetVector = onDisplayPoint - this._prevMovePoint;
                    drawingDoc.MoveSelection(offsetVector);
                    this.OnCommandEnd();
                }
                else
                {
                    this._prevMovePoint = onDisplayPoint;
                    this._isPrevMovePointSet = true;
                }

                this.InvalidateVisual();
            }
            else
            {
                // The geometry passed to SetPoint and SetGripPoint is the snap source when a snap
                // was found (null for a grid corner); otherwise it is the selectable geometry
                // under the cursor, if any.
                IGeometry geomNearSnapPnt = snapGeom;

                if (!this._snapIsSet)
                {
                    Point localPnt = GetLocalPoint(e);
                    this.MousePointHitTest(localPnt);
                    DrawingVisual hitVisual = this.GetHitTestVisual();
                    GeometryVisualWrapper geomWrapper = hitVisual as GeometryVisualWrapper;
                    if (geomWrapper != null)
                        geomNearSnapPnt = geomWrapper.Geometry;
                }

                //
                // Формируем новую геометрию
                //

                IGeometry nonInitGeom = null;
                if (drawingDoc.NonIntializedSelectionGeom.Count > 0)
                    nonInitGeom = drawingDoc.NonIntializedSelectionGeom[0];

                // Each click adds a point. Once the geometry reports itself initialized, it leaves
                // the selection and the creation command ends, which also resets RunningCommand.
                if (nonInitGeom != null && !nonInitGeom.IsInitialized)
                {
                    nonInitGeom.SetPoint(onDisplayPoint, true, drawingDoc, geomNearSnapPnt);
                    if (nonInitGeom.IsInitialized)
                    {
                        drawingDoc.Selection.Remove(nonInitGeom);
                        this.OnCommandEnd();
                    }

                    this.InvalidateVisual();
                }

                //
                // Устанавливаем ручку
                //

                else if (this._selectedGripPoint != null)
                {
                    // Placing a grip ends grip editing. The pin set when a rectangle's grip was
                    // grabbed is lifted, and IsInCommand is lowered directly, because grip editing
                    // does not set RunningCommand.
                    this._selectedGripPoint.SetGripPoint(onDisplayPoint, geomNearSnapPnt);
                    // Восстанавливаем привязку ручки, если это был прямоугольник, для которого эти ручки были закреплены
                    if (this._selectedGripPoint.Geometry is Rectangle rectangle1)
                    {
                        rectangle1.DontChangeFirstPoint = false;
                    }

                    this._selectedGripPoint = null;
                    drawingDoc.IsInCommand = false;

                    this.InvalidateVisual();
                }

                else
                {
                    //
                    // Основная логика. Выделяем геометрию и используем ручки выделенной геометрии
                    //

                    Point localPnt = e.GetPosition(this);
                    this.MousePointHitTest(localPnt);
                    DrawingVisual hitVisual = this.GetHitTestVisual();

                    // Ручка?
                    GripVisualWrapper gripWrapper1 = hitVisual as GripVisualWrapper;
                    // Read-only blocks grabbing a grip; because this returns, the click also
                    // leaves the selection unchanged.
                    if (gripWrapper1 != null)
                    {
                        if (IsReadOnly)
                        {
                            return;
                        }

                        this._selectedGripPoint = gripWrapper1;
                        // For a rectangle, the grip index decides which corner pair FreezePoint
                        // receives. Indices 1, 5 and 7 give bottom-right then top-left, and 3, 6
                        // and 8 the reverse. Index 2 gives bottom-left then top-right, and 4 the
                        // reverse; any other index freezes nothing.
                        if (this._selectedGripPoint.Geometry is Rectangle rectangle2)
                        {
                            if (this._selectedGripPoint.GripInfo.GripIndex == 1 || this._selectedGripPoint.GripInfo.GripIndex == 5 || this._selectedGripPoint.GripInfo.GripIndex == 7)
                            {
                                rectangle2.FreezePoint(rectangle2.BotRightPoint, rectangle2.TopLeftPoint);
                            }
                            else if (this._selectedGripPoint.GripInfo.GripIndex == 3 || this._selectedGripPoint.GripInfo.GripIndex == 6 || this._selectedGripPoint.GripInfo.GripIndex == 8)
                            {
                                rectangle2.FreezePoint(rectangle2.TopLeftPoint, rectangle2.BotRightPoint);
                            }
                            else if (this._selectedGripPoint.GripInfo.GripIndex == 2)
                            {
                                rectangle2.FreezePoint(rectangle2.BotLeftPoint, rectangle2.TopRightPoint);
                            }
                            else if (this._selectedGripPoint.GripInfo.GripIndex == 4)
                            {
                                rectangle2.FreezePoint(rectangle2.TopRightPoint, rectangle2.BotLeftPoint);
                            }
                        }

                        // Grip editing is flagged on the document directly; the next left click
                        // releases the grip.
                        drawingDoc.IsInCommand = true;

                        this.InvalidateVisual();
                    }

                    else
                    {
                        // выделяем геометрию
                        IGeometry geom = null;
                        GeometryVisualWrapper geomWrapper = hitVisual as GeometryVisualWrapper;
                        if (geomWrapper != null)
                            geom = geomWrapper.Geometry;
                        // Clicking a geometry that cannot be selected leaves the selection as it
                        // was.
                        if (geom != null && !geom.CanBeSelected)
                            return;

                        ObservableCollection<IGeometry> docSelection = drawingDoc.Selection;

                        if (geom != null)
                        {
                            // Only the left Ctrl key toggles membership. Without it the clicked
                            // geometry becomes the only selection, and a click on empty space
                            // clears it. Grip visuals are rebuilt only when the document raises a
                            // Selection change or Refresh asks for it.
                            if (Keyboard.IsKeyDown(Key.LeftCtrl))
                            {
                                if (docSelection.Contains(geom))
                                    docSelection.Remove(geom);
                                else
                                    docSelection.Add(geom);
                            }
                            else
                            {
                                docSelection.Clear();
                                docSelection.Add(geom);
                            }
                        }
                        else
                        {
                            docSelection.Clear();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Right click cancels creation by removing uninitialized geometry; RunningCommand is left
        /// as it is.
        /// </summary>
        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseRightButtonDown(e);
            DrawingDocument drawingDoc = Document;
            if (drawingDoc == null)
                return;
            drawingDoc.DeleteNonInitializedGeometry();

            this.InvalidateVisual();
        }

        /// <summary>
        /// Zooms by a factor of 2 around the cursor. The global point under the cursor is taken
        /// before the change, and the offset is rebuilt so that point maps back to the same pixel.
        /// Example: global (10, 5) at local (200, 150), scale 1 doubled to 2: offset = (20 - 200,
        /// -(-10 - 150)) = (-180, 160), and GetGlobalPoint((200, 150)) = ((200, -150) + (-180,
        /// 160)) / 2 = (10, 5).
        /// </summary>
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);

            DrawingDocument drawingDoc = Document;
            if (drawingDoc == null)
                return;
            if (drawingDoc.IsLimited)
                return;

            Point globalPnt1 = this._GetGlobalPoint(e);
            Point localPnt = GetLocalPoint(e);

            if (e.Delta > 0)
            {
                Scale *= 2.0;
            }
            else
            {
                Scale /= 2.0;
            }

            // Scale is read back after the assignment, so the coerced value is used. Clearing the
            // temporary offset below discards any pan in progress.
            Point globalPnt2 = globalPnt1;
            globalPnt2.X *= Scale;
            globalPnt2.Y *= Scale;
            globalPnt2.Y *= -1;

            this._offsetVector = globalPnt2 - localPnt;
            this._offsetVector.Y *= -1;
            this._tempOffsetVector.X = 0;
            this._tempOffsetVector.Y = 0;

            this.InvalidateVisual();
        }

        /// <summary>
        /// Escape ends any running command, removes uninitialized geometry and marks the key
        /// handled; other keys go to the base class.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.OnCommandEnd();
                e.Handled = true;
                this.InvalidateVisual();
            }
            else
                base.OnKeyDown(e);
        }

        /// <summary>
        /// Draws the page frame and grid directly, then updates the child visuals: geometry
        /// wrappers are synchronized with the document and redrawn, grips are redrawn without being
        /// rebuilt, then the drag preview and snap marker. Each InvalidateVisual call in this class
        /// therefore also picks up added or removed document geometry.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            Size actSize = this.RenderSize;

            //
            // Хитрость, чтобы увеличить область срабатывания событий от мыши, которые обрабатываются в DrawingControl
            // Не заполняем фон  (за исключением фона чертежа - свойство Background)
            //

            dc.DrawRectangle(this.Background, null, new Rect(0.0, 0.0, actSize.Width, actSize.Height));

            DrawingDocument drawingDoc = Document;
            if (drawingDoc == null)
                return;

            // A limited drawing gets a frame along its 0..Width by 0..Height bounds, drawn in the
            // grid color.
            if (drawingDoc.IsLimited)
            {
                Point pnt1 = new Point(0, 0);
                Point pnt2 = new Point(drawingDoc.Width, 0);
                Point pnt3 = new Point(0, drawingDoc.Height);
                Point pnt4 = new Point(drawingDoc.Width, drawingDoc.Height);
                Pen limitPen = new Pen(new SolidColorBrush(this.GridColor), 1);
                dc.DrawLine(limitPen, this.GetLocalPoint(pnt1), this.GetLocalPoint(pnt3));
                dc.DrawLine(limitPen, this.GetLocalPoint(pnt3), this.GetLocalPoint(pnt4));
                dc.DrawLine(limitPen, this.GetLocalPoint(pnt4), this.GetLocalPoint(pnt2));
                dc.DrawLine(limitPen, this.GetLocalPoint(pnt2), this.GetLocalPoint(pnt1));
            }

            if (this.GridOn)
                this.DrawGrid(dc);

            this.UpdateGeometryVisualWrappers(true);
            this.UpdateGripPoints(false, true);
            if (this._draggedGeometryWrapper != null)
                this._draggedGeometryWrapper.Draw(this._draggedGeometry);

            // The snap marker shows only while a point is being placed: during creation, grip
            // editing or drag and drop. A snap found while merely hovering is computed but not
            // shown.
            bool bDrawSnap = this._snapIsSet && (drawingDoc.NonIntializedSelectionGeom.Count > 0 || this._selectedGripPoint != null || this._draggedGeometry != null);
            if (this._snapPointVisual != null)
                this._snapPointVisual.Draw(this._snapPoint, bDrawSnap);
        }

        /// <summary>
        /// Public redraw entry point. sortGeometryWrappers re-sorts existing wrappers by ZIndex,
        /// which OnRender does only after adding wrappers. updateGripPoints rebuilds grip visuals
        /// and drops any grabbed grip.
        /// </summary>
        public void Refresh(bool updateGripPoints = false, bool sortGeometryWrappers = false)
        {
            if (sortGeometryWrappers)
                SortGeometryVisualWrappers();
            if (updateGripPoints)
                UpdateGripPoints(true, false);
            InvalidateVisual();
        }

        /// <summary>Позиционировать чертеж так, чтобы он полностью поместился на доступном игровом поле.</summary>
        public void ZoomAll()
        {
            // Fits all geometry into the control. The running command is cancelled first, even
            // when the method then returns for a missing, limited or empty document. The extents
            // come from grip points only.
            BeforeCommandStart();

            DrawingDocument drawingDoc = Document;
            if (drawingDoc == null || drawingDoc.IsLimited)
                return;
            if (drawingDoc.GeometryCollection.Count == 0)
                return;

            double gridWidth = this.ActualWidth;
            double gridHeight = this.ActualHeight;

            List<double> pntXList = new List<double>();
            List<double> pntYList = new List<double>();

            foreach (IGeometry geometry in drawingDoc.GeometryCollection)
            {
                foreach (KeyValuePair<IGeometryGripPoint, Point> gripPoint in geometry.GetGripPoints())
                {
                    pntXList.Add(gripPoint.Value.X);
                    pntYList.Add(gripPoint.Value.Y);
                }
            }

            double maxX = pntXList.Max();
            double minX = pntXList.Min();
            double maxY = pntYList.Max();
            double minY = pntYList.Min();

            double deltaX = Math.Abs(maxX - minX);
            double deltaY = Math.Abs(maxY - minY);

            // A zero-size control, or grips that span no width or no height, leaves the view
            // unchanged.
            if (MathUtils.DLE(gridWidth, 0) || MathUtils.DLE(gridHeight, 0) || MathUtils.DLE(deltaX, 0) || MathUtils.DLE(deltaY, 0))
                return;

            double factorW = gridWidth / deltaX;     // Во сколько раз нужно увеличить/уменьшить "ширину" чертежа, чтобы его "ширина" совпала с шириной игрового поля
            double factorH = gridHeight / deltaY;    // Во сколько раз нужно увеличить/уменьшить "высоту" чертежа, чтобы его "высота" совпала с высотой игрового поля

            // The smaller factor is taken so both width and height fit.
            double factor = factorH;
            if (MathUtils.DLT(factorW, factorH))
                factor = factorW;

            // The offset centers the extents inside the leftover margin. Example: control 400x200,
            // grips spanning 0..100 both ways: factors 4 and 2, so 2; offset = (0 - (400 - 200) /
            // 2, 200 + 0) = (-100, 200), so global (0, 100) maps to local (100, 0) and (100, 0) to
            // (300, 200).
            Vector offsetVector = new Vector { X = minX * factor - (gridWidth - deltaX * factor) / 2, Y = maxY * factor + (gridHeight - deltaY * factor) / 2 };

            this._tempOffsetVector.X = 0;
            this._tempOffsetVector.Y = 0;
            this._offsetVector = offsetVector;
            // Scale is assigned last; its AffectsRender metadata triggers the redraw with the new
            // offset already in place.
            this.Scale = factor;
        }

        /// <summary>
        /// Puts the global origin at the bottom-left pixel. The offset becomes (0, ActualHeight),
        /// so at scale 1 local (0, ActualHeight) converts to global (0, 0) and Y grows upward. A
        /// limited drawing is then fitted and centered instead.
        /// </summary>
        private void DrawingControl_Loaded(object sender, RoutedEventArgs e)
        {
            double offsetX = 0;
            double offsetY = this.ActualHeight;
            this._offsetVector.X = -offsetX;
            this._offsetVector.Y = -offsetY;

            this._offsetVector.Y *= -1;
            this.InvalidateVisual();

            if (Document != null &&
                Document.IsLimited)
                PlaceLimitedDrawingInTheCenter();
        }

        private void DrawingControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            DrawingDocument drawingDoc = Document;
            if (drawingDoc == null)
                return;

            if (drawingDoc.IsLimited)
                PlaceLimitedDrawingInTheCenter();
        }

        /// <summary>
        /// Draws lines at every multiple of GridCellSize in the visible area, or inside the page
        /// for a limited drawing. Example: cell 20 and visible X from -35 to 70 give startX =
        /// ceil(-1.75) = -1 and endX = floor(3.5) = 3, so vertical lines at -20, 0, 20, 40 and 60.
        /// </summary>
        private void DrawGrid(DrawingContext dc)
        {
            if (dc == null)
                return;
            DrawingDocument drawingDoc = Document;
            if (drawingDoc == null)
                return;

            double gridWidth = this.ActualWidth;
            double gridHeight = this.ActualHeight;

            if (MathUtils.DEQ(gridWidth, 0) || MathUtils.DEQ(gridHeight, 0))
                return;

            // The bottom-left and top-right pixels give the lowest and highest global coordinates,
            // because the Y axis is flipped.
            Point pnt1 = this.GetGlobalPoint(new Point(0.0, this.ActualHeight));
            Point pnt2 = this.GetGlobalPoint(new Point(gridWidth, 0.0));

            if (drawingDoc.IsLimited)
            {
                gridWidth = drawingDoc.Width;
                gridHeight = drawingDoc.Height;

                pnt1 = new Point(0, 0);
                pnt2 = new Point(gridWidth, gridHeight);
            }

            Pen gridPen = new Pen(new SolidColorBrush(this.GridColor), 1);

            int startX = (int)Math.Ceiling(pnt1.X / GridCellSize);
            int endX = (int)Math.Floor(pnt2.X / GridCellSize);
            for (int x = startX; x <= endX; ++x)
            {
                Point pntV1 = new Point(x * this.GridCellSize, pnt1.Y);
                Point pntV2 = pntV1;
                pntV2.Y = pnt2.Y;
                dc.DrawLine(gridPen, this.GetLocalPoint(pntV1), this.GetLocalPoint(pntV2));
            }

            int startY = (int)Math.Ceiling(pnt1.Y / GridCellSize);
            int endY = (int)Math.Floor(pnt2.Y / GridCellSize);
            for (int y = startY; y <= endY; ++y)
            {
                Point pntH1 = new Point(pnt1.X, y * this.GridCellSize);
                Point pntH2 = pntH1;
                pntH2.X = pnt2.X;
                dc.DrawLine(gridPen, this.GetLocalPoint(pntH1), this.GetLocalPoint(pntH2));
            }
        }

        /// <summary>
        /// Moves the PropertyChanged and OnZoomAllRequest subscriptions from the old document to
        /// the new one, so only the current document drives redraws and zooming.
        /// </summary>
        private void OnDocumentChanged(DrawingDocument oldValue, DrawingDocument newValue)
        {
            if (oldValue != null)
            {
                oldValue.PropertyChanged -= Document_PropertyChanged;
                oldValue.OnZoomAllRequest -= Document_OnZoomAllRequest;
            }

            if (newValue != null)
            {
                newValue.PropertyChanged += Document_PropertyChanged;
                newValue.OnZoomAllRequest += Document_OnZoomAllRequest;
            }
        }

        private void Document_OnZoomAllRequest(object sender, EventArgs e)
        {
            this.ZoomAll();
        }

        /// <summary>
        /// Reacts to named document properties. IsLimited turning on drops a grabbed grip and fits
        /// the page; Width or Height refits it (ignored while unlimited); Selection rebuilds grip
        /// visuals. Every notification ends in a redraw.
        /// </summary>
        private void Document_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            DrawingDocument drawingDoc = sender as DrawingDocument;
            if (drawingDoc == null)
                return;

            if (e.PropertyName == "IsLimited")
            {
                if (drawingDoc.IsLimited)
                {
                    this._selectedGripPoint = null;
                    this.PlaceLimitedDrawingInTheCenter();
                }
            }
            else if (e.PropertyName == "Width")
                this.PlaceLimitedDrawingInTheCenter();
            else if (e.PropertyName == "Height")
                this.PlaceLimitedDrawingInTheCenter();
            else if (e.PropertyName == "Selection")
                this.UpdateGripPoints(true, false);

            this.InvalidateVisual();
        }

        /// <summary>
        /// Only the switch to read-only acts: half-created geometry is deleted and a grabbed grip
        /// released. Switching back does nothing.
        /// </summary>
        private void OnIsReadOnlyPropertyChanged(bool oldValue, bool newValue)
        {
            if (newValue)
            {
                DrawingDocument drawingDoc = Document;
                if (drawingDoc == null)
                    return;

                drawingDoc.DeleteNonInitializedGeometry();
                this._selectedGripPoint = null;
            }
        }

        /// <summary>
        /// Fits a limited drawing's page, 0..Width by 0..Height, into the control and centers it.
        /// Nothing happens while any of the four sizes is not positive.
        /// </summary>
        private void PlaceLimitedDrawingInTheCenter()
        {
            DrawingDocument drawingDoc = Document;
            if (drawingDoc == null)
                return;
            if (!drawingDoc.IsLimited)
                return;
            double gridWidth = this.ActualWidth;
            double gridHeight = this.ActualHeight;
            double docWidth = drawingDoc.Width;
            double docHeight = drawingDoc.Height;

            if (!MathUtils.DLE(gridWidth, 0) && !MathUtils.DLE(gridHeight, 0) && !MathUtils.DLE(docWidth, 0) && !MathUtils.DLE(docHeight, 0))
            {
                double factorW = gridWidth / docWidth;    // Во сколько раз нужно увеличить/уменьшить "ширину" чертежа, чтобы его "ширина" совпала с шириной игрового поля
                double factorH = gridHeight / docHeight;    // Во сколько раз нужно увеличить/уменьшить "высоту" чертежа, чтобы его "высота" совпала с высотой игрового поля

                double factor = factorH;
                if (MathUtils.DLT(factorW, factorH))
                    factor = factorW;

                // Example: control 400x300, page 100x100: factors 4 and 3, so 3; offset = (-(400 -
                // 300) / 2, 300 - 0) = (-50, 300), so global (0, 0) maps to local (50, 300) and
                // (100, 100) to (350, 0).
                Vector offsetVector = new Vector { X = -(gridWidth - docWidth * factor) / 2, Y = gridHeight - (gridHeight - docHeight * factor) / 2 };

                this._tempOffsetVector.X = 0;
                this._tempOffsetVector.Y = 0;
                this._offsetVector = offsetVector;

                this.Scale = factor;
            }
        }

        /// <summary>
        /// Hands the geometry to the document, selected or not, then focuses the control so Escape
        /// reaches OnKeyDown.
        /// </summary>
        private void AddNewGeometry(IGeometry newGeom, bool bSelectNewGeom)
        {
            DrawingDocument drawingDoc = Document;
            if (drawingDoc == null)
                return;

            drawingDoc.AddNewGeometry(newGeom, bSelectNewGeom);

            this.Focus();
        }

        /// <summary>
        /// Reconciles wrappers with the document by reference. Every existing wrapper starts on a
        /// removal list; each document geometry that finds its wrapper takes it off, and geometries
        /// without one are collected for creation. Stale wrappers are removed, new ones added and,
        /// with bDraw, all are redrawn. Without a document every wrapper is removed.
        /// </summary>
        private void UpdateGeometryVisualWrappers(bool bDraw)
        {
            var geomCollection = (ObservableCollection<IGeometry>)null;
            DrawingDocument drawingDoc = Document;
            if (drawingDoc != null)
                geomCollection = drawingDoc.GeometryCollection;

            //
            // Предварительная подготовка
            // Создаем список геометрии (оберток), которые необходимо удалить (т.к. геометрия была удалена или скрыта для отображения)
            //

            List<GeometryVisualWrapper> geomWrappersToRemove = new List<GeometryVisualWrapper>();
            foreach (System.Windows.Media.Visual child in this._geometryWrappersCollection)
            {
                if (child == null)
                    continue;
                GeometryVisualWrapper geomVisual = child as GeometryVisualWrapper;
                if (geomVisual != null)
                    geomWrappersToRemove.Add(geomVisual);
            }

            //
            // Для всех фигур, которые должны отображаться в графиечском контроле, ищем обертки среди имеющихся.
            // Если обертки нет (нужно создать) - добавляем в отдельный список
            //

            List<IGeometry> fieldGeomToAdd = new List<IGeometry>();
            if (geomCollection != null)
            {
                foreach (IGeometry geom in geomCollection)
                {
                    if (geom == null)
                        continue;

                    //
                    // Перебираем обертки, отображаемые в графическом контроле
                    //

                    GeometryVisualWrapper geomWrapper = null;
                    foreach (System.Windows.Media.Visual child in this._geometryWrappersCollection)
                    {
                        if (child == null)
                            continue;
                        var geomVisual = child as GeometryVisualWrapper;
                        if (geomVisual == null)
                        {
                            continue;
                        }

                        if (geomVisual.Geometry == geom)
                        {
                            geomWrapper = geomVisual;
                            break;
                        }
                    }

                    if (geomWrapper != null)
                        geomWrappersToRemove.Remove(geomWrapper);
                    else
                        fieldGeomToAdd.Add(geom);
                }
            }

            //
            // Удаляем необходимые обертки
            //

            foreach (GeometryVisualWrapper geomWrapper in geomWrappersToRemove)
            {
                if (geomWrapper == null)
                {
                    continue;
                }

                this._geometryWrappersCollection.Remove(geomWrapper);
            }

            //
            // Создаем и добавляем в соответствующую коллекцию отдельные обертки для каждой геометрии
            //

            bool sortIsNeeded = false;
            foreach (IGeometry geom in fieldGeomToAdd)
            {
                if (geom == null)
                    continue;

                //
                // Если нужно добавить хотя бы один элемент - то надо отсортировать соответствующую коллекцию
                //
                if (!sortIsNeeded)
                    sortIsNeeded = true;

                GeometryVisualWrapper wrapper = new GeometryVisualWrapper(this, geom);

                this._geometryWrappersCollection.Add(wrapper);
            }

            // Sorting happens only after additions, so a ZIndex change on an existing geometry
            // needs Refresh with sortGeometryWrappers set.
            if (sortIsNeeded)
                this.SortGeometryVisualWrappers();

            if (bDraw)
            {
                foreach (System.Windows.Media.Visual child in this._geometryWrappersCollection)
                {
                    GeometryVisualWrapper geomWrapper = child as GeometryVisualWrapper;
                    if (geomWrapper != null)
                    {
                        geomWrapper.Draw();
                    }
                }
            }
        }

        /// <summary>
        /// With bRefreshCollection, detaches every grip visual, forgets the grabbed grip and
        /// creates one GripVisualWrapper per grip point of each selected, initialized geometry.
        /// With bDraw, redraws the current grip visuals. OnRender only draws, so the set of grips
        /// changes only through Refresh or a Selection notification.
        /// </summary>
        private void UpdateGripPoints(bool bRefreshCollection , bool bDraw)
        {
            DrawingDocument drawingDoc = Document;
            if (drawingDoc == null)
                return;

            if (bRefreshCollection)
            {
                foreach (GripVisualWrapper gripWrapper in this._selectedGeometryGripWrappers)
                {
                    if (gripWrapper == null)
                        continue;
                    RemoveLogicalChild(gripWrapper);
                    RemoveVisualChild(gripWrapper);
                }
                this._selectedGeometryGripWrappers.Clear();
                this._selectedGripPoint = null;

                ObservableCollection<IGeometry> selGeomCollection = drawingDoc.Selection;
                foreach (IGeometry geom in selGeomCollection)
                {
                    if (geom == null)
                        continue;
                    if (!geom.IsInitialized)
                        continue;
                    foreach (KeyValuePair<IGeometryGripPoint, Point> gripPoint in geom.GetGripPoints())
                    {
                        GripVisualWrapper wrapper = new GripVisualWrapper(this, drawingDoc, geom, gripPoint.Key);
                        AddLogicalChild(wrapper);
                        AddVisualChild(wrapper);
                        this._selectedGeometryGripWrappers.Add(wrapper);
                    }
                }
            }

            if (bDraw)
            {
                foreach (GripVisualWrapper gripWrapper in this._selectedGeometryGripWrappers)
                    gripWrapper?.Draw();
            }
        }

        /// <summary>
        /// Gathers candidate points, each tagged with its source geometry (null for a grid corner),
        /// and returns the one nearest the cursor within SnapRadius. Distance is measured in global
        /// units without applying Scale. Returns false, with snapGeom null, when there is no
        /// document or no candidate in range.
        /// </summary>
        private bool GetSnapPoint(Point globalMousePnt, out Point snapPnt, out IGeometry snapGeom)
        {
            bool bSnapPntIsSet = false;
            double minDist = 0;
            snapPnt = new Point();
            snapGeom = null;

            DrawingDocument drawingDoc = Document;
            if (drawingDoc == null)
                return false;

            //
            // Формируем коллекцию точек для сравнения на близость к мышке
            //

            Dictionary<Point, IGeometry> snapColl = new Dictionary<Point, IGeometry>();

            // Grid candidates are the four corners of the cell holding the cursor, kept only
            // inside the drawing. Example: cell 20 and cursor (33, -7) give X 20 and 40 and Y -20
            // and 0. On a grid line Floor and Ceiling agree and corners repeat, which is why
            // duplicates are skipped.
            if (this.GridOn && this.GridSnapOn)
            {
                // Добавляем точки разметки
                double cellBotX = (int)Math.Floor(globalMousePnt.X / GridCellSize) * GridCellSize;
                double cellTopX = (int)Math.Ceiling(globalMousePnt.X / GridCellSize) * GridCellSize;

                double cellBotY = (int)Math.Floor(globalMousePnt.Y / GridCellSize) * GridCellSize;
                double cellTopY = (int)Math.Ceiling(globalMousePnt.Y / GridCellSize) * GridCellSize;

                Point gridPnt1 = new Point(cellBotX, cellBotY);
                if (drawingDoc.IsPointInsideDrawing(gridPnt1) && !snapColl.ContainsKey(gridPnt1))
                    snapColl.Add(gridPnt1, null);

                Point gridPnt2 = new Point(cellTopX, cellBotY);
                if (drawingDoc.IsPointInsideDrawing(gridPnt2) && !snapColl.ContainsKey(gridPnt2))
                    snapColl.Add(gridPnt2, null);

                Point gridPnt3 = new Point(cellBotX, cellTopY);
                if (drawingDoc.IsPointInsideDrawing(gridPnt3) && !snapColl.ContainsKey(gridPnt3))
                    snapColl.Add(gridPnt3, null);

                Point gridPnt4 = new Point(cellTopX, cellTopY);
                if (drawingDoc.IsPointInsideDrawing(gridPnt4) && !snapColl.ContainsKey(gridPnt4))
                    snapColl.Add(gridPnt4, null);
            }


            if (this.GripsSnapOn || this.NearestGeometrySnapOn)
            {
                // Selected geometry and geometry that depends on it are left out, so geometry
                // being moved or edited does not snap to itself.
                List<IGeometry> dependedGeometry = drawingDoc.GetDependendGeometry(drawingDoc.Selection);

                foreach (IGeometry geom in drawingDoc.GeometryCollection)
                {
                    if (geom == null)
                        continue;
                    if (!geom.IsInitialized)
                        continue;
                    if (geom.IsSelected)
                        continue;
                    if (dependedGeometry.Contains(geom))
                        continue;

                    if (this.GripsSnapOn)
                    {
                        // Добавляем ручки геометрии
                        Dictionary<IGeometryGripPoint, Point> gripColl = geom.GetGripPoints();
                        if (gripColl == null)
                        {
                            continue;
                        }

                        foreach (IGeometryGripPoint grip in gripColl.Keys)
                        {
                            if (grip == null)
                                continue;
                            Point pnt = gripColl[grip];
                            if (!drawingDoc.IsPointInsideDrawing(pnt))
                                continue;
                            // A point already claimed by a geometry keeps its first owner; a grid
                            // corner at the same point is taken over by the geometry.
                            if (!snapColl.ContainsKey(pnt) || snapColl[pnt] == null)
                                snapColl[pnt] = geom;
                        }
                    }

                    if (this.NearestGeometrySnapOn)
                    {
                        Point nearestPnt = geom.GetNearestPoint(globalMousePnt);

                        if (drawingDoc.IsPointInsideDrawing(nearestPnt) &&
                            (!snapColl.ContainsKey(nearestPnt) ||
                            snapColl[nearestPnt] == null))
                        {
                            snapColl[nearestPnt] = geom;
                        }
                    }
                }
            }

            //
            // Перебираем все точки, попадающие в заданный радиус для привязки, и ищем ближайшую
            //

            foreach (Point snapColPnt in snapColl.Keys)
            {
                double dist = (snapColPnt - globalMousePnt).Length;

                // Only points within SnapRadius count, and a later point replaces the best one
                // only when strictly closer, so a tie keeps the one enumerated first.
                if (MathUtils.DGT(dist, this.SnapRadius))
                    continue;

                if (!bSnapPntIsSet)
                {
                    snapPnt = snapColPnt;
                    bSnapPntIsSet = true;
                    minDist = dist;
                    snapGeom = snapColl[snapColPnt];
                }
                else
                {
                    if (MathUtils.DLT(dist, minDist))
                    {
                        snapPnt = snapColPnt;
                        bSnapPntIsSet = true;
                        minDist = dist;
                        snapGeom = snapColl[snapColPnt];
                    }
                }
            }

            return bSnapPntIsSet;
        }

        /// <summary>
        /// Clears the running command and move-selection state, then deletes uninitialized
        /// geometry, before a new command starts. OnCommandEnd does the same work with the document
        /// step first.
        /// </summary>
        private void BeforeCommandStart()
        {
            this.RunningCommand = null;
            this._inSelectionMove = false;
            this._isPrevMovePointSet = false;

            DrawingDocument drawingDoc = Document;
            if (drawingDoc == null)
                return;
            drawingDoc.DeleteNonInitializedGeometry();
        }

        private void OnCommandEnd()
        {
            DrawingDocument drawingDoc = Document;
            if (drawingDoc != null)
            {
                drawingDoc.DeleteNonInitializedGeometry();
            }

            this.RunningCommand = null;
            this._inSelectionMove = false;
            this._isPrevMovePointSet = false;
        }

        /// <summary>
        /// Collects every visual under the local point into _hitTestResultsList for
        /// GetHitTestVisual. The callback continues after each hit so the whole stack is gathered.
        /// </summary>
        private void MousePointHitTest(Point mouseLocalPnt)
        {
            _hitTestResultsList.Clear();

            VisualTreeHelper.HitTest(this, null, HitTestCallback, new PointHitTestParameters(mouseLocalPnt));
        }

        private HitTestResultBehavior HitTestCallback(HitTestResult result)
        {
            this._hitTestResultsList.Add(result.VisualHit);
            return HitTestResultBehavior.Continue;
        }

        /// <summary>
        /// Scans hits in the order they were reported and returns the first grip or the first
        /// selectable geometry wrapper. Other visuals and non-selectable geometry are skipped; null
        /// means nothing usable is under the point.
        /// </summary>
        private DrawingVisual GetHitTestVisual()
        {
            foreach (DependencyObject visual in this._hitTestResultsList)
            {
                GripVisualWrapper gripVisualWrapper = visual as GripVisualWrapper;
                if (gripVisualWrapper != null)
                    return gripVisualWrapper;
                GeometryVisualWrapper geometryVisualWrapper = visual as GeometryVisualWrapper;
                if (geometryVisualWrapper == null)
                {
                    continue;
                }

                if (geometryVisualWrapper.Geometry == null || !geometryVisualWrapper.Geometry.CanBeSelected)
                {
                    continue;
                }

                return geometryVisualWrapper;
            }

            return null;
        }

        /// <summary>
        /// Total pan offset: the committed offset plus any middle-button pan in progress. Both
        /// conversions use it.
        /// </summary>
        private Vector GetOffset()
        {
            return this._offsetVector + this._tempOffsetVector;
        }

        private Point _GetGlobalPoint(MouseEventArgs e)
        {
            return this.GetGlobalPoint(e.GetPosition(this));
        }

        /// <summary>
        /// Local pixel to global: flip Y, add the offset, divide by Scale. Example: scale 2, offset
        /// (10, 300): local (50, 100) gives ((50, -100) + (10, 300)) / 2 = (30, 100).
        /// </summary>
        private Point GetGlobalPoint(Point localPnt)
        {
            Point globalPnt = localPnt;
            globalPnt.Y *= -1;
            globalPnt += this.GetOffset();
            globalPnt.X /= (this.Scale);
            globalPnt.Y /= (this.Scale);
            return globalPnt;
        }

        /// <summary>
        /// The unscaled cursor position; panning and hit testing work in these pixels.
        /// </summary>
        private Point GetLocalPoint(MouseEventArgs e)
        {
            return e.GetPosition(this);
        }

        public Point GetLocalPoint(Point globalPnt)
        {
            return GetLocalPoint(globalPnt, true);
        }

        /// <summary>
        /// Inverse of GetGlobalPoint: multiply by Scale, subtract the offset, flip Y. With the
        /// values above, global (30, 100) gives (60, 200) - (10, 300) = (50, -100), so local (50,
        /// 100). With bWithScale false the point is treated as already scaled.
        /// </summary>
        public Point GetLocalPoint(Point globalPnt, bool bWithScale)
        {
            Point localPnt = globalPnt;
            if (bWithScale)
            {
                localPnt.X *= (this.Scale);
                localPnt.Y *= (this.Scale);
            }
            localPnt -= GetOffset();
            localPnt.Y *= -1;
            return localPnt;
        }

        /// <summary>
        /// Shared CanExecute for the creation, image and zoom commands: needs a document and an
        /// editable control.
        /// </summary>
        private bool CanExecuteCommand(object parameter)
        {
            if (this.IsReadOnly)
                return false;

            DrawingDocument drawingDoc = Document;
            if (drawingDoc == null)
                return false;

            return true;
        }

        private void CreateLine()
        {
            // Each creation command cancels any previous command, marks itself running and adds a
            // new empty geometry, selected. The mouse handlers then feed points to the first entry
            // of NonIntializedSelectionGeom until it is initialized.
            BeforeCommandStart();
            this.RunningCommand = this.CreateLineCommand;
            Line line = new Line();
            this.AddNewGeometry(line, true);
        }

        private void CreateCircle()
        {
            BeforeCommandStart();
            this.RunningCommand = this.CreateCircleCommand;

            Circle circle = new Circle();
            this.AddNewGeometry(circle, true);
        }

        private void CreateArc()
        {
            BeforeCommandStart();
            this.RunningCommand = this.CreateArcCommand;

            Arc arc = new Arc();
            this.AddNewGeometry(arc, true);
        }

        private void CreateEllipse()
        {
            BeforeCommandStart();
            this.RunningCommand = this.CreateEllipseCommand;

            Ellipse ellipse = new Ellipse();
            this.AddNewGeometry(ellipse, true);
        }

        private void CreateText()
        {
            BeforeCommandStart();
            this.RunningCommand = this.CreateTextCommand;

            GText gText = new GText();
            this.AddNewGeometry(gText, true);
        }

        private void CreateRectangle()
        {
            BeforeCommandStart();
            this.RunningCommand = this.CreateRectangleCommand;

            Rectangle rectangle = new Rectangle();
            this.AddNewGeometry(rectangle, true);
        }

        private void PlaceImage()
        {
            // The running command is set only once an image is obtained. A cancelled dialog, a
            // null callback result, or any exception while picking or loading the file leaves
            // nothing running and places nothing.
            BeforeCommandStart();

            BitmapImage bitmapImage = null;
            if (this.PlaceImageCommandCallback != null)
            {
                bitmapImage = this.PlaceImageCommandCallback.SelectImage();
            }
            else
            {
                try
                {
                    var fileDialog = new OpenFileDialog { Filter = "Image Files (*.png;*.jpg;)|*.png;*.jpg;", Multiselect = false };
                    if (fileDialog.ShowDialog().GetValueOrDefault())
                    {
                        bitmapImage = new BitmapImage(new Uri(fileDialog.FileName));
                    }
                }
                catch
                {
                    // ignore
                }
            }

            if (bitmapImage != null)
            {
                this.RunningCommand = this.PlaceImageCommand;
                ImageGeometry imageGeometry = new ImageGeometry(bitmapImage, true);
                this.AddNewGeometry(imageGeometry, true);
            }
        }

        /// <summary>
        /// Enabled only for an editable control whose document has a non-empty selection;
        /// CanExecute_Move uses the same rule.
        /// </summary>
        private bool CanExecute_DeleteSelectedGeometry(object parameter)
        {
            if (this.IsReadOnly)
                return false;

            DrawingDocument drawingDoc = Document;
            if (drawingDoc == null)
                return false;
            else if (drawingDoc.Selection.Count > 0)
                return true;
            return false;
        }

        /// <summary>
        /// Sets RunningCommand before deleting and resets it right after through OnCommandEnd, so
        /// the document's IsInCommand is raised for the length of the deletion.
        /// </summary>
        private void DeleteSelectedGeometry()
        {
            DrawingDocument drawingDoc = Document;
            this.RunningCommand = this.DeleteSelectedGeometryCommand;

            drawingDoc?.DeleteSelectedGeometry();

            this.OnCommandEnd();
        }

        private bool CanExecute_Move(object parameter)
        {
            if (this.IsReadOnly)
                return false;

            DrawingDocument drawingDoc = Document;
            if (drawingDoc == null)
                return false;
            else if (drawingDoc.Selection.Count > 0)
                return true;
            return false;
        }

        /// <summary>
        /// Starts the two-click move. The next left click sets the base point, mouse moves drag the
        /// selection, and the second click or Escape ends it.
        /// </summary>
        private void MoveSelection()
        {
            this.BeforeCommandStart();
            this.RunningCommand = this.MoveSelectionCommand;
            this._inSelectionMove = true;
            this._isPrevMovePointSet = false;

            this.Focus();
        }

        /// <summary>
        /// Enabled when the control is editable and at least one selected geometry implements
        /// IGeometryApproximation.
        /// </summary>
        private bool CanExecuteApproximateSelectedGeometryCommand(object parameter)
        {
            if (this.IsReadOnly)
                return false;

            DrawingDocument drawingDoc = this.Document;
            if (drawingDoc?.Selection == null)
                return false;

            foreach (IGeometry geom in drawingDoc.Selection)
            {
                if (geom is IGeometryApproximation)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// For each selected geometry that can be approximated, joins consecutive approximation
        /// points with new, unselected Line objects placed one ZIndex below the source. n points
        /// give n - 1 lines, fewer than two give none, and the source geometry is left in the
        /// document.
        /// </summary>
        private void ApproximateSelectedGeometry()
        {
            DrawingDocument drawingDoc = Document;

            if (drawingDoc?.Selection == null)
                return;

            this.RunningCommand = this.ApproximateSelectedGeometryCommand;

            foreach (IGeometry selGeom in drawingDoc.Selection)
            {
                IGeometryApproximation approxGeom = selGeom as IGeometryApproximation;
                if (approxGeom != null)
                {
                    List<Point> approxPnts = approxGeom.GetApproximationPoints(1);
                    if (approxPnts == null)
                    {
                        continue;
                    }

                    for (int i = 0; i < approxPnts.Count - 1; ++i)
                    {
                        Line line = new Line(approxPnts[i], approxPnts[i + 1])
                        {
                            ZIndex = selGeom.ZIndex - 1
                        };
                        this.AddNewGeometry(line, false);
                    }
                }
            }

            this.OnCommandEnd();
        }

        /// <summary>
        /// Reorders wrappers by ascending ZIndex, so higher values render on top. The sorted
        /// sequence is enumerated from a separate list, so clearing the VisualCollection does not
        /// empty it. OrderBy is stable, so equal ZIndex values keep their current order.
        /// </summary>
        private void SortGeometryVisualWrappers()
        {
            List<GeometryVisualWrapper> wrappers = new List<GeometryVisualWrapper>();
            foreach (System.Windows.Media.Visual child in this._geometryWrappersCollection)
            {
                GeometryVisualWrapper geometryWrapper = child as GeometryVisualWrapper;
                if (geometryWrapper != null)
                    wrappers.Add(geometryWrapper);
            }

            var sortedWrappers = wrappers.OrderBy(x => x.Geometry.ZIndex);
            this._geometryWrappersCollection.Clear();
            foreach (GeometryVisualWrapper wrapper in sortedWrappers)
            {
                this._geometryWrappersCollection.Add(wrapper);
            }
        }

        /// <summary>
        /// Reused buffer of hit-test results, cleared at the start of each MousePointHitTest.
        /// </summary>
        private readonly List<DependencyObject> _hitTestResultsList = new List<DependencyObject>();

        /// <summary>
        /// Registers every dependency property with its default and callbacks. AffectsRender is set
        /// where a change must redraw. The snap toggles, SnapRadius, IsReadOnly and
        /// MouseHoverDistance are read when used and do not trigger a render.
        /// </summary>
        static DrawingControl()
        {
            // Default scale 1 maps one global unit to one pixel; CoerceScale runs on every set.
            ScaleProperty =
                DependencyProperty.Register(
                    nameof(Scale),
                    typeof(double),
                    typeof(DrawingControl),
                    new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender,
                        OnScaleChanged, CoerceScale));

            BackgroundProperty =
                DependencyProperty.Register(
                    nameof(Background),
                    typeof(Brush),
                    typeof(DrawingControl),
                    new FrameworkPropertyMetadata(null,
                        FrameworkPropertyMetadataOptions.AffectsRender |
                        FrameworkPropertyMetadataOptions.SubPropertiesDoNotAffectRender));

            IsReadOnlyProperty =
                DependencyProperty.Register(
                    nameof(IsReadOnly),
                    typeof(bool),
                    typeof(DrawingControl),
                    new FrameworkPropertyMetadata(false, OnIsReadOnlyPropertyChanged));

            // GridOn has no coercion, so only its CLR setter applies the scale check; a binding or
            // a direct SetValue skips that check.
            GridOnProperty =
                DependencyProperty.Register(
                    nameof(GridOn),
                    typeof(bool),
                    typeof(DrawingControl),
                    new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

            // Default cell size is 20 global units.
            GridCellSizeProperty =
                DependencyProperty.Register(
                    nameof(GridCellSize),
                    typeof(double),
                    typeof(DrawingControl),
                    new FrameworkPropertyMetadata(20.0, FrameworkPropertyMetadataOptions.AffectsRender,
                        OnGridCellSizeChanged, CoerceGridCellSize));

            GridColorProperty =
                DependencyProperty.Register(
                    nameof(GridColor),
                    typeof(Color),
                    typeof(DrawingControl),
                    new FrameworkPropertyMetadata(Colors.LightGray, FrameworkPropertyMetadataOptions.AffectsRender));

            // Registered read-only: other code can read MousePoint, and only this class and
            // subclasses can set it through the key.
            MousePointPropertyKey =
                DependencyProperty.RegisterReadOnly(
                    nameof(MousePoint),
                    typeof(Point),
                    typeof(DrawingControl),
                    new FrameworkPropertyMetadata(new Point(0, 0), FrameworkPropertyMetadataOptions.None));
            MousePointProperty = MousePointPropertyKey.DependencyProperty;

            DocumentProperty =
                DependencyProperty.Register(
                    nameof(Document),
                    typeof(DrawingDocument),
                    typeof(DrawingControl),
                    new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender,
                        OnDocumentPropertyChanged));

            SelectedGeometryBorderColorProperty =
                DependencyProperty.Register(
                    nameof(SelectedGeometryBorderColor),
                    typeof(Color),
                    typeof(DrawingControl),
                    new FrameworkPropertyMetadata(Colors.Green, FrameworkPropertyMetadataOptions.AffectsRender));

            SelectedGeometryFillColorProperty =
                    DependencyProperty.Register(
                        nameof(SelectedGeometryFillColor),
                        typeof(Color),
                        typeof(DrawingControl),
                        new FrameworkPropertyMetadata(Colors.LightGreen, FrameworkPropertyMetadataOptions.AffectsRender));

            SelectedGeometryBorderThicknessProperty =
                DependencyProperty.Register(
                    nameof(SelectedGeometryBorderThickness),
                    typeof(double),
                    typeof(DrawingControl),
                    new FrameworkPropertyMetadata(4.0, FrameworkPropertyMetadataOptions.AffectsRender, OnSelectedGeometryBorderThicknessChanged, CoerceSelectedGeometryBorderThickness));

            MouseHoverGeometryBorderColorProperty =
                DependencyProperty.Register(
                    nameof(MouseHoverGeometryBorderColor),
                    typeof(Color),
                    typeof(DrawingControl),
                    new FrameworkPropertyMetadata(Colors.BlueViolet, FrameworkPropertyMetadataOptions.AffectsRender));

            MouseHoverGeometryBorderThicknessProperty =
                DependencyProperty.Register(
                    nameof(MouseHoverGeometryBorderThickness),
                    typeof(double),
                    typeof(DrawingControl),
                    new FrameworkPropertyMetadata(
                        8.0,
                        FrameworkPropertyMetadataOptions.AffectsRender,
                        OnMouseHoverGeometryBorderThicknessChanged,
                        CoerceMouseHoverGeometryBorderThickness));

            MouseHoverDistanceProperty =
                DependencyProperty.Register(
                    nameof(MouseHoverDistance),
                    typeof(double),
                    typeof(DrawingControl),
                    new FrameworkPropertyMetadata(
                        5.0,
                        OnMouseHoverDistanceChanged,
                        CoerceMouseHoverDistance));

            GripSizeProperty =
                DependencyProperty.Register(
                    nameof(GripSize),
                    typeof(double),
                    typeof(DrawingControl),
                    new FrameworkPropertyMetadata(8.0, FrameworkPropertyMetadataOptions.AffectsRender, OnGripSizeChanged,
                        CoerceGripSize));

            GripBorderColorProperty =
                DependencyProperty.Register(
                    nameof(GripBorderColor),
                    typeof(Color),
                    typeof(DrawingControl),
                    new FrameworkPropertyMetadata(Colors.Blue, FrameworkPropertyMetadataOptions.AffectsRender));

            GripFillColorProperty =
                DependencyProperty.Register(
                    nameof(GripFillColor),
                    typeof(Color),
                    typeof(DrawingControl),
                    new FrameworkPropertyMetadata(Colors.LightBlue, FrameworkPropertyMetadataOptions.AffectsRender));

            GripBorderThicknessProperty =
                DependencyProperty.Register(
                    nameof(GripBorderThickness),
                    typeof(double),
                    typeof(DrawingControl),
                    new FrameworkPropertyMetadata(
                        4.0,
                        FrameworkPropertyMetadataOptions.AffectsRender,
                        OnGripBorderThicknessChanged,
                        CoerceGripBorderThickness));

            GridSnapOnProperty =
                DependencyProperty.Register(
                    nameof(GridSnapOn),
                    typeof(bool),
                    typeof(DrawingControl),
                    new FrameworkPropertyMetadata(false));

            GripsSnapOnProperty =
                DependencyProperty.Register(
                    nameof(GripsSnapOn),
                    typeof(bool),
                    typeof(DrawingControl),
                    new FrameworkPropertyMetadata(false));

            NearestGeometrySnapOnProperty = DependencyProperty.Register(nameof(NearestGeometrySnapOn), typeof(bool), typeof(DrawingControl), new FrameworkPropertyMetadata(false));

            SnapRadiusProperty =
                DependencyProperty.Register(
                    nameof(SnapRadius),
                    typeof(uint),
                    typeof(DrawingControl),
                    new FrameworkPropertyMetadata((uint)10, OnSnapRadiusChanged, CoerceSnapRadius));

            SnapDisplayColorProperty =
                DependencyProperty.Register(
                    nameof(SnapDisplayColor),
                    typeof(Color),
                    typeof(DrawingControl),
                    new FrameworkPropertyMetadata(Colors.Red, FrameworkPropertyMetadataOptions.AffectsRender));

            SnapDisplayThicknessProperty =
                DependencyProperty.Register(
                    nameof(SnapDisplayThickness),
                    typeof(double),
                    typeof(DrawingControl),
                    new FrameworkPropertyMetadata(
                        3.0,
                        FrameworkPropertyMetadataOptions.AffectsRender,
                        OnSnapDisplayThicknessChanged,
                        CoerceSnapDisplayThickness));

            SnapDisplaySizeProperty =
                DependencyProperty.Register(
                    nameof(SnapDisplaySize),
                    typeof(double),
                    typeof(DrawingControl),
                    new FrameworkPropertyMetadata(
                        10.0,
                        FrameworkPropertyMetadataOptions.AffectsRender,
                        OnSnapDisplaySizeChanged,
                        CoerceSnapDisplaySize));

            // RunningCommand has only a change callback, which passes the command state on to the
            // document.
            RunningCommandProperty =
                DependencyProperty.Register(
                    nameof(RunningCommand),
                    typeof(ICommand),
                    typeof(DrawingControl),
                    new FrameworkPropertyMetadata
                    {
                        DefaultValue = null,
                        BindsTwoWayByDefault = false,
                        PropertyChangedCallback = OnRunningCommandChanged
                    });
        }
    }
}
