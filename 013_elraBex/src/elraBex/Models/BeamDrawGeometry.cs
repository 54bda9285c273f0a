/*
 * Builds the section drawing for a beam and keeps it in sync with the reinforcement data. The
 * constructor first draws the rectangular contour with its two size labels, which sets the
 * document width and height. It then places the work rebars, their text labels and, in transverse
 * mode, the transverse shapes around the document centre. Reinforcement data events trigger
 * targeted redraws. Each drawn item carries a Note tag, so a redraw removes only its own kind of
 * geometry before adding new items. Dispose must be called to detach the event handlers that the
 * constructor attached.
 */
namespace elraBex.Models
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using Autodesk.Revit.UI;
    using RenbeRia.Utils;
    using ModPlusAPI;
    using ModPlusAPI.DrawingControl;
    using ModPlusAPI.DrawingControl.Controls;
    using ModPlusAPI.DrawingControl.Geometry;
    using ModPlusAPI.Mvvm;
    using ModPlusAPI.Windows;
    using ModPlusStyle;
    using Reinforcement.Common.Models.TransverseShapes;
    using Reinforcement.Common.Models.WorkRebarsPosition;

    /// <summary>
    /// Построение чертежей осевого сечения контура балки и стержней рабочей арматуры, а также поперечной арматуры
    /// </summary>
    public class BeamDrawGeometry : IDisposable
    {
        /// <summary>
        /// Share of the section depth added as a margin on each side. For a depth of 300 and a
        /// length of 200, the margin is 54, so the document is 308 wide and 408 high.
        /// </summary>
        private const double PaddingFactor = 0.18;
        /// <summary>
        /// Note values tag geometry by kind. Redraws remove items by these tags, and the hover
        /// methods recolour text found by them.
        /// </summary>
        private const string TextBetweenRodsNote = "TextBetweenRods";
        private const string RebarNumber = "RebarNumber";
        private const string WorkRebar = "WorkRebar";
        private const string TransverseShape = "TransverseShape";
        private readonly DrawingControl _parentDrawingControl;
        private readonly AdvancedBeam _advancedBeam;
        private readonly ReinforcementAdvancedData.BeamReinforcementData _reinforcementData;
        private readonly Size _controlInitSize;
        private readonly bool _isUseForTransverseReinforcement;
        /// <summary>
        /// Names of reinforcement data properties whose change rebuilds the rebars. nameof gives
        /// the bare member name, such as "WorkRebarsPosition", which is compared with
        /// PropertyChangedEventArgs.PropertyName.
        /// </summary>
        private readonly string[] _propertiesToRaiseWorkRebarsDraw =
        {
            nameof(_reinforcementData.WorkRebarsPosition),
            nameof(_reinforcementData.BottomWorkingRebarCover),
            nameof(_reinforcementData.TopWorkingRebarCover),
            nameof(_reinforcementData.SideWorkingRebarCover),
        };

        /// <summary>
        /// Same names as the work rebar list plus TransverseShapesPosition, so in transverse mode a
        /// cover change redraws both rebars and shapes.
        /// </summary>
        private readonly string[] _propertiesToRaiseTransverseRebarsDraw =
        {
            nameof(_reinforcementData.WorkRebarsPosition),
            nameof(_reinforcementData.BottomWorkingRebarCover),
            nameof(_reinforcementData.TopWorkingRebarCover),
            nameof(_reinforcementData.SideWorkingRebarCover),
            nameof(_reinforcementData.TransverseShapesPosition),
        };

        /// <summary>
        /// Base colour per shape name, used to restore a shape after it loses highlighting. The
        /// first colour stored for a name is kept, and later ones for the same name are ignored.
        /// </summary>
        private readonly Dictionary<string, Color> _cachedTransverseShapesColors = new Dictionary<string, Color>();

        /// <summary>
        /// Initializes a new instance of the <see cref="BeamDrawGeometry"/> class.
        /// </summary>
        /// <param name="parentDrawingControl">Родительский drawing control</param>
        /// <param name="advancedBeam">Балка</param>
        /// <param name="reinforcementData">Данные армирования балки</param>
        /// <param name="controlInitSize">Первоначальный размер контрола</param>
        /// <param name="isUseForTransverseReinforcement">Признак использования окна для редактирования поперечного армирования</param>
        public BeamDrawGeometry(
            DrawingControl parentDrawingControl,
            AdvancedBeam advancedBeam,
            ReinforcementAdvancedData.BeamReinforcementData reinforcementData,
            Size controlInitSize,
            bool isUseForTransverseReinforcement)
        {
            // Arguments are stored before any drawing, because the drawing methods read the parent
            // control's window resources and the mode flag.
            _parentDrawingControl = parentDrawingControl;
            _advancedBeam = advancedBeam;
            _reinforcementData = reinforcementData;
            _controlInitSize = controlInitSize;
            _isUseForTransverseReinforcement = isUseForTransverseReinforcement;
            DrawingDocument = new DrawingDocument();

            // Rebars are redrawn on relevant property changes and on position recalculation. These
            // subscriptions are mirrored in Dispose.
            _reinforcementData.PropertyChanged += ReinforcementDataOnPropertyChanged;
            _reinforcementData.WorkRebarsPosition.Recalculated += WorkRebarsPositionOnRecalculated;

            // Shape events matter only in transverse mode. Dispose checks the same flag to
            // unsubscribe exactly this set.
            if (_isUseForTransverseReinforcement)
            {
                _reinforcementData.TransverseShapesPosition.ShapeAdded += TransverseShapesPositionOnShapeAdded;
                _reinforcementData.TransverseShapesPosition.ShapeRemoved += TransverseShapesPositionOnShapeRemoved;
                _reinforcementData.TransverseShapesPosition.ShapeDrawDataUpdated += TransverseShapesPositionOnShapeDrawDataUpdated;
                _reinforcementData.TransverseShapesPosition.PropertyChanged += TransverseShapesPositionOnPropertyChanged;
            }

            // The contour must come first, because it sets DrawingDocument.Width and Height, and
            // CreateRebarsGeometry derives the centre point from them.
            GetDrawGeometryFromProfile();
            CreateRebarsGeometry();
        }

        /// <summary>
        /// Объект для отображения на контроле
        /// </summary>
        public DrawingDocument DrawingDocument { get; }

        /// <summary>Признак подлежит ли редактированию текст обозначения стержня</summary>
        public bool IsSpaceEditing { get; set; }

        /// <summary>
        /// Команда: Срабатывает, когда курсор мыши наводится на область в контроле
        /// </summary>
        public ICommand OnMouseEnterCommand => new RelayCommand(OnMouseEnterProcess);

        /// <summary>
        /// Команда: Срабатывает когда курсор мыши покидает область в контроле
        /// </summary>
        public ICommand OnMouseLeaveCommand => new RelayCommand(OnMouseLeaveProcess);

        /// <summary>Срабатывает, когда курсор мыши наводится на область в контроле</summary>
        public void OnMouseEnterProcess()
        {
            // Colours every rebar label with the current mode's note, making the labels visible
            // while the pointer is over the control.
            if (DrawingDocument == null)
                return;
            // In transverse mode the labels are rebar numbers; otherwise they are the texts
            // between rods.
            var triggerNote = _isUseForTransverseReinforcement ? RebarNumber : TextBetweenRodsNote;

            var color = IsDarkTheme() ? Colors.GreenYellow : Colors.Green;

            foreach (var geometry in DrawingDocument.GeometryCollection)
            {
                if (geometry is GText gText && gText.Note == triggerNote)
                {
                    gText.TextColor = color;
                }
            }
        }

        /// <summary>Срабатывает когда курсор мыши покидает область в контроле</summary>
        public void OnMouseLeaveProcess()
        {
            if (DrawingDocument == null)
                return;

            // While the labels are being edited they stay coloured, so leaving the control does
            // not hide them.
            if (IsSpaceEditing)
                return;

            var triggerNote = _isUseForTransverseReinforcement ? RebarNumber : TextBetweenRodsNote;

            foreach (var geometry in DrawingDocument.GeometryCollection)
            {
                if (geometry is GText gText && gText.Note == triggerNote)
                {
                    // Transparent text hides a label without removing it from the collection, so
                    // hovering again can show it.
                    gText.TextColor = Colors.Transparent;
                }
            }
        }

        /// <summary>Пересанавливает размер шрифта обозначения стержней</summary>
        /// <param name="size">The size.</param>
        public void RecalculateTextHeight(Size size)
        {
            // Used when the control is resized, so text keeps a size proportional to the control
            // width; rebar labels and contour labels follow different rules in ChangeTextHeight.
            if (DrawingDocument == null)
                return;
            foreach (var geometry in DrawingDocument.GeometryCollection)
            {
                if (geometry is GText gText)
                    ChangeTextHeight(gText, size);
            }
        }

        /// <summary>Создает геометрии стержней</summary>
        public void CreateRebarsGeometry()
        {
            var rebarNotes = new[]
            {
                WorkRebar,
                TextBetweenRodsNote,
                RebarNumber,
                TransverseShape,
            };

            // Walks backwards so RemoveAt does not shift the indices still to be visited. The
            // contour items carry none of these notes and survive the redraw.
            for (var i = DrawingDocument.GeometryCollection.Count - 1; i >= 0; i--)
            {
                if (rebarNotes.Contains(DrawingDocument.GeometryCollection[i].Note))
                    DrawingDocument.GeometryCollection.RemoveAt(i);
            }

            // Rebar offsets are measured from the section centre. For a 308 × 408 document the
            // centre is (154, 204), and an offset of (-60, 150) lands at (94, 354).
            var rectangleCenter = new Point(DrawingDocument.Width / 2, DrawingDocument.Height / 2);
            // Requires the parent control to sit in a window, because the rebar fill colour comes
            // from that window's "BlackBrush" resource.
            var brush = (SolidColorBrush)Window.GetWindow(_parentDrawingControl).Resources["BlackBrush"];
            var rebarColor = brush.Color;

            foreach (var rebar in _reinforcementData.WorkRebarsPosition.RebarsData)
            {
                // The circle radius is half the bar diameter, so a bar is drawn at its true size
                // in document units.
                var rebarGeometry = new Circle(
                    SumPoint(rectangleCenter, rebar.FromColumnCenterOffset),
                    rebar.Diameter / 2)
                {
                    Note = WorkRebar,
                    FillColor = rebarColor,
                    BorderThickness = 0,
                    IsReadOnly = true,
                    CanBeSelected = false,
                };
                DrawingDocument.AddNewGeometry(rebarGeometry);
            }

            // Transverse mode labels bars with their numbers and adds the shapes. The other mode
            // only writes the texts between rods.
            if (_isUseForTransverseReinforcement)
            {
                foreach (var rebarText in _reinforcementData.WorkRebarsPosition.RebarNumberText)
                {
                    CreateTextGeometry(rebarText, rectangleCenter);
                }

                CreateTransverseShapesGeometry();
            }
            else
            {
                foreach (var textGeometry in _reinforcementData.WorkRebarsPosition.TextBetweenRods)
                {
                    CreateTextGeometry(textGeometry, rectangleCenter);
                }
            }
        }

        /// <summary>Создает графику поперечной арматуры</summary>
        public void CreateTransverseShapesGeometry()
        {
            // StartsWith matches both the plain TransverseShape note and the per-shape
            // "TransverseShape_name" notes, so every shape line and arc from earlier redraws is
            // removed.
            for (var i = DrawingDocument.GeometryCollection.Count - 1; i >= 0; i--)
            {
                if (DrawingDocument.GeometryCollection[i].Note.StartsWith(TransverseShape))
                    DrawingDocument.GeometryCollection.RemoveAt(i);
            }

            var rectangleCenter = new Point(DrawingDocument.Width / 2, DrawingDocument.Height / 2);

            // Horizontal and vertical shapes get distinct colours, picked for contrast against the
            // current theme.
            var horizontalShapeColor = IsDarkTheme()
                ? Colors.OrangeRed
                : Colors.DarkRed;
            var verticalShapeColor = IsDarkTheme()
                ? Colors.DodgerBlue
                : Colors.Blue;

            foreach (var shape in _reinforcementData.TransverseShapesPosition.Shapes)
            {
                var shapeColor = shape.Definition.ShapeOrientation == TransverseShapeOrientation.Vertical
                    ? verticalShapeColor
                    : horizontalShapeColor;

                // Curve points are offsets from the section centre, like rebar offsets. A line
                // uses two points, an arc uses three, and curves of any other type are not drawn.
                foreach (var curve in shape.DrawingData.PreviewCurves)
                {
                    if (curve.Type == ShapeDrawingCurveType.Line)
                    {
                        var p0 = SumPoint(rectangleCenter, curve.Points[0]);
                        var p1 = SumPoint(rectangleCenter, curve.Points[1]);
                        // The shape's DisplayCoveredRodsNumbers serves as its name. It goes into
                        // the geometry note and is the key of the colour cache.
                        DrawingDocument.AddNewGeometry(CreateTransverseShapeLine(p0, p1, shapeColor, shape.DisplayCoveredRodsNumbers));
                    }
                    else if (curve.Type == ShapeDrawingCurveType.Arc)
                    {
                        var p0 = SumPoint(rectangleCenter, curve.Points[0]);
                        var p1 = SumPoint(rectangleCenter, curve.Points[1]);
                        var p2 = SumPoint(rectangleCenter, curve.Points[2]);
                        DrawingDocument.AddNewGeometry(CreateTransverseShapeArc(p0, p1, p2, shapeColor, shape.DisplayCoveredRodsNumbers));
                    }
                }
            }

            // Re-applies the selection colour to the freshly created geometry, which also
            // refreshes the parent control.
            HighlightTransverseShape(_reinforcementData.TransverseShapesPosition.SelectedShape);
        }

        public void Dispose()
        {
            // Detaches the same handlers the constructor attached, so the shared reinforcement
            // data no longer refers to this instance.
            if (_reinforcementData != null)
            {
                _reinforcementData.PropertyChanged -= ReinforcementDataOnPropertyChanged;
                _reinforcementData.WorkRebarsPosition.Recalculated -= WorkRebarsPositionOnRecalculated;
                if (_isUseForTransverseReinforcement)
                {
                    _reinforcementData.TransverseShapesPosition.ShapeAdded -= TransverseShapesPositionOnShapeAdded;
                    _reinforcementData.TransverseShapesPosition.ShapeRemoved -= TransverseShapesPositionOnShapeRemoved;
                    _reinforcementData.TransverseShapesPosition.ShapeDrawDataUpdated -= TransverseShapesPositionOnShapeDrawDataUpdated;
                    _reinforcementData.TransverseShapesPosition.PropertyChanged -= TransverseShapesPositionOnPropertyChanged;
                }
            }
        }

        /// <summary>
        /// A recalculation moves bars, so both the bars and the shapes that wrap them are rebuilt.
        /// CreateRebarsGeometry already rebuilds the shapes in transverse mode.
        /// </summary>
        private void WorkRebarsPositionOnRecalculated(object sender, EventArgs e)
        {
            CreateRebarsGeometry();
            if (_isUseForTransverseReinforcement)
            {
                CreateTransverseShapesGeometry();
            }
        }

        private void ReinforcementDataOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A change listed in both arrays, such as a cover change in transverse mode, runs both
            // rebuilds.
            if (_propertiesToRaiseWorkRebarsDraw.Contains(e.PropertyName))
            {
                CreateRebarsGeometry();
            }

            if (_isUseForTransverseReinforcement &&
                _propertiesToRaiseTransverseRebarsDraw.Contains(e.PropertyName))
            {
                CreateTransverseShapesGeometry();
            }
        }

        /// <summary>
        /// Adding, removing or reshaping a transverse shape always rebuilds the whole shape layer
        /// rather than patching single items.
        /// </summary>
        private void TransverseShapesPositionOnShapeAdded(object sender, TransverseShapes.TransverseShape e)
        {
            CreateTransverseShapesGeometry();
        }

        private void TransverseShapesPositionOnShapeRemoved(object sender, TransverseShapes.TransverseShape e)
        {
            CreateTransverseShapesGeometry();
        }

        private void TransverseShapesPositionOnShapeDrawDataUpdated(object sender, TransverseShapes.ShapeDrawingData e)
        {
            CreateTransverseShapesGeometry();
        }

        private void TransverseShapesPositionOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A selection change only recolours the existing geometry; no items are rebuilt.
            if (e.PropertyName == nameof(_reinforcementData.TransverseShapesPosition.SelectedShape))
            {
                HighlightTransverseShape(_reinforcementData.TransverseShapesPosition.SelectedShape);
            }
        }

        /// <summary>
        /// Draws the four contour edges and labels the two edges at x = margin and y = margin +
        /// depth with their rounded sizes. Any failure is shown in an exception box, so
        /// construction still goes on to the rebars.
        /// </summary>
        private void GetDrawGeometryFromProfile()
        {
            try
            {
                var gray = ((SolidColorBrush)Window.GetWindow(_parentDrawingControl).Resources["BlackBrush"]).Color;
                var labelTextColor = IsDarkTheme() ? Colors.Red : Colors.DarkRed;

                // Profile lengths are converted with FtToMm, and these millimetre values set the
                // drawing units that later rebar offsets and diameters share.
                var columnLengthMm = _advancedBeam.Geometry.RectangularProfile.HorizontalLine.Length.FtToMm();
                var columnDepthMm = _advancedBeam.Geometry.RectangularProfile.VerticalLine.Length.FtToMm();

                var intervalOffset = columnDepthMm * PaddingFactor;

                DrawingDocument.Width = columnLengthMm + (intervalOffset * 2);
                DrawingDocument.Height = columnDepthMm + (intervalOffset * 2);

                var p0 = new Point(intervalOffset, intervalOffset);
                var p1 = new Point(intervalOffset, intervalOffset + columnDepthMm);
                DrawingDocument.AddNewGeometry(CreateColumnContourLine(p0, p1, gray));
                // The depth label sits at mid-height on the edge at x = margin and is rotated by
                // -90 degrees. MidpointRounding.ToEven turns 299.5 into 300 and 300.5 into 300.
                DrawingDocument.AddNewGeometry(
                    CreateColumnContourText(
                        new Point(intervalOffset, intervalOffset + (columnDepthMm / 2)),
                        ((int)Math.Round(columnDepthMm, MidpointRounding.ToEven)).ToString(),
                        labelTextColor,
                        -90));

                p0 = new Point(intervalOffset, intervalOffset + columnDepthMm);
                p1 = new Point(intervalOffset + columnLengthMm, intervalOffset + columnDepthMm);
                DrawingDocument.AddNewGeometry(CreateColumnContourLine(p0, p1, gray));
                // The length label is centred on the edge at y = margin + depth and is not
                // rotated.
                DrawingDocument.AddNewGeometry(
                    CreateColumnContourText(
                        new Point(intervalOffset + (columnLengthMm / 2), intervalOffset + columnDepthMm),
                        ((int)Math.Round(columnLengthMm, MidpointRounding.ToEven)).ToString(),
                        labelTextColor));

                // The remaining two edges close the rectangle and get no labels.
                p0 = new Point(intervalOffset + columnLengthMm, intervalOffset + columnDepthMm);
                p1 = new Point(intervalOffset + columnLengthMm, intervalOffset);
                DrawingDocument.AddNewGeometry(CreateColumnContourLine(p0, p1, gray));

                p0 = new Point(intervalOffset, intervalOffset);
                p1 = new Point(intervalOffset + columnLengthMm, intervalOffset);
                DrawingDocument.AddNewGeometry(CreateColumnContourLine(p0, p1, gray));
            }
            catch (Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
            }
        }

        /// <summary>
        /// Text positions are offsets from the centre, like rebar offsets. A new label shows at
        /// once only while IsSpaceEditing is set; otherwise it stays transparent until the pointer
        /// enters.
        /// </summary>
        private void CreateTextGeometry(DrawGeometryText drawGeometryText, Point cPt)
        {
            var triggerNoteColor = IsDarkTheme() ? Colors.GreenYellow : Colors.Green;

            var gText = new GText(SumPoint(cPt, drawGeometryText.Position), drawGeometryText.Text)
            {
                Note = _isUseForTransverseReinforcement ? RebarNumber : TextBetweenRodsNote,
                TextColor = IsSpaceEditing ? triggerNoteColor : Colors.Transparent,
                CanBeSelected = false,
                IsReadOnly = true,
                RotateAngleDegrees = drawGeometryText.Angle,
            };

            // Font size comes from the control's initial size; RecalculateTextHeight adjusts it
            // later.
            ChangeTextHeight(gText, _controlInitSize);
            DrawingDocument.AddNewGeometry(gText);
        }

        private static Line CreateColumnContourLine(Point p0, Point p1, Color color)
        {
            var pLine = new Line(p0, p1)
            {
                BorderColor = color,
                BorderThickness = 1,
                IsReadOnly = true,
                CanBeSelected = false,
            };
            return pLine;
        }

        /// <summary>
        /// These labels get no Note, so ChangeTextHeight gives them the contour text height and
        /// vertical offset rather than the rebar label height.
        /// </summary>
        private GText CreateColumnContourText(Point Point, string text, Color color, int angle = 0)
        {
            var gText = new GText(Point, text)
            {
                RotateAngleDegrees = angle,
                HorizontalTextAlignment = ModPlusAPI.DrawingControl.Enums.HorizontalTextAlignment.Center,
                IsReadOnly = true,
                CanBeSelected = false,
                TextColor = color,
            };

            ChangeTextHeight(gText, _controlInitSize);

            return gText;
        }

        /// <summary>
        /// The note joins the prefix and the shape name with an underscore.
        /// HighlightTransverseShape splits it on that underscore to find the cached base colour.
        /// </summary>
        private Line CreateTransverseShapeLine(Point p0, Point p1, Color color, string shapeName)
        {
            // нужно для быстрого изменения цветов при выделении поперечной арматуры.
            if (!_cachedTransverseShapesColors.ContainsKey(shapeName))
                _cachedTransverseShapesColors.Add(shapeName, color);

            var line = new Line(p0, p1)
            {
                Note = TransverseShape + "_" + shapeName,
                BorderColor = color,
                BorderThickness = 2,
                IsReadOnly = true,
                CanBeSelected = false,
            };
            return line;
        }

        /// <summary>
        /// Same tagging and caching as CreateTransverseShapeLine, for an arc through three points.
        /// </summary>
        private Arc CreateTransverseShapeArc(Point p0, Point p1, Point p2, Color color, string shapeName)
        {
            // нужно для быстрого изменения цветов при выделении поперечной арматуры.
            if (!_cachedTransverseShapesColors.ContainsKey(shapeName))
                _cachedTransverseShapesColors.Add(shapeName, color);

            var arc = new Arc(p0, p1, p2)
            {
                Note = TransverseShape + "_" + shapeName,
                BorderColor = color,
                BorderThickness = 2,
                IsReadOnly = true,
                CanBeSelected = false,
            };
            return arc;
        }

        private static void ChangeTextHeight(GText gText, Size controlSize)
        {
            // Rebar labels use 3.5% of the control width, with a floor of 10: a width of 400 gives
            // 14, and a width of 200 gives 7, which is raised to 10.
            if (gText.Note == TextBetweenRodsNote || gText.Note == RebarNumber)
            {
                var rebarTextHeightMm = controlSize.Width * 0.035;
                if (rebarTextHeightMm < 10)
                    rebarTextHeightMm = 10;
                gText.FontSize = rebarTextHeightMm;
            }
            else
            {
                // All other text uses 4.5% of the width, with a floor of 11, shifted by 3.5% with
                // a floor of 9. A width of 400 gives a height of 18 and an offset of 14.
                var columnSizeTextHeight = controlSize.Width * 0.045;
                var columnSizeTextOffset = controlSize.Width * 0.035;

                if (columnSizeTextHeight < 11)
                    columnSizeTextHeight = 11;
                if (columnSizeTextOffset < 9)
                    columnSizeTextOffset = 9;

                gText.FontSize = columnSizeTextHeight;
                gText.VerticalOffset = columnSizeTextOffset;
            }
        }

        /// <summary>
        /// With no selected shape the name is empty, so no shape matches and every shape returns to
        /// its cached base colour.
        /// </summary>
        private void HighlightTransverseShape(TransverseShapes.TransverseShape transverseShape)
        {
            var shapeNumbersToHighlight = transverseShape?.DisplayCoveredRodsNumbers ?? string.Empty;

            var selectedGeometryColor = IsDarkTheme() ? Colors.Orange : Colors.DarkOrange;

            foreach (var drawingObject in DrawingDocument.GeometryCollection.OfType<ShapeGeometry>())
            {
                if (drawingObject.Note.StartsWith(TransverseShape))
                {
                    // A shape is highlighted when its note contains the selected shape's name.
                    if (!string.IsNullOrEmpty(shapeNumbersToHighlight) &&
                        drawingObject.Note.Contains(shapeNumbersToHighlight))
                    {
                        drawingObject.BorderColor = selectedGeometryColor;
                    }
                    else
                    {
                        // The text after the first underscore is the shape name used as the key
                        // when the colour was cached.
                        var shapeName = drawingObject.Note.Split('_')[1];
                        drawingObject.BorderColor = _cachedTransverseShapesColors[shapeName];
                    }
                }
            }

            // Border colours change in place, so the control is refreshed to show them.
            _parentDrawingControl.Refresh(false, false);
        }

        /// <summary>
        /// Translates a centre-relative offset into document coordinates by adding the two points
        /// component by component.
        /// </summary>
        private static Point SumPoint(Point p1, Point p2)
        {
            return new Point(p1.X + p2.X, p1.Y + p2.Y);
        }

        private bool IsDarkTheme()
        {
            // Reads the theme from the parent window's resources, so the control must be hosted in
            // a window when this runs.
            return ThemeManager.GetTheme(Window.GetWindow(_parentDrawingControl).Resources).IsDark;
        }
    }
}
