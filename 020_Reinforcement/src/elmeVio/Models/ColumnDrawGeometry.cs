/*
 * Builds and maintains a DrawingDocument preview of a column cross-section: a contour (four lines
 * or a circle) with size labels, filled circles for the work rebars, text labels, and, in
 * transverse mode, line and arc outlines of the transverse shapes. The constructor subscribes to
 * events of the reinforcement data and then draws the profile and the rebars. Later events rebuild
 * only the affected part: each geometry is tagged with a Note string, and regeneration deletes
 * items by that Note before adding them again. The same Notes let the mouse handlers show or hide
 * labels and let the highlight logic find shapes and restore their cached colors. Dispose removes
 * the event subscriptions that the constructor added, using the same mode condition.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using RenbeRia.Utils;
using ModPlusAPI;
using ModPlusAPI.DrawingControl;
using ModPlusAPI.DrawingControl.Controls;
using ModPlusAPI.DrawingControl.Enums;
using ModPlusAPI.DrawingControl.Geometry;
using ModPlusAPI.DrawingControl.Interfaces;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Windows;
using elmeVio.Enums;
using elmeVio.Models.ReinforcementAdvancedData;
using elmeVio.Models.TransverseShapes;
using Reinforcement.Common.Models.TransverseShapes;
using Reinforcement.Common.Models.WorkRebarsPosition;
using Reinforcement.Common.Utils;

namespace elmeVio.Models
{
    /// <inheritdoc cref="IDisposable"/>
    public class ColumnDrawGeometry : IDisposable
    {
        /// <summary>
        /// Each side's padding is the smaller profile size times this factor. For example, a 400 mm
        /// side gives 72 mm of padding and a 544 mm document side.
        /// </summary>
        private const double PaddingFactor = 0.18;
        /// <summary>
        /// These four Note tags identify generated geometry. Transverse shapes are actually tagged
        /// "TransverseShape_&lt;name&gt;", so the exact-match removal in CreateRebarsGeometry does
        /// not catch them. CreateTransverseShapesGeometry removes them with StartsWith instead.
        /// </summary>
        private const string TextBetweenRodsNote = "TextBetweenRods";
        private const string RebarNumber = "RebarNumber";
        private const string WorkRebar = "WorkRebar";
        private const string TransverseShape = "TransverseShape";

        private readonly DrawingControl _parentDrawingControl;
        private readonly AdvancedColumn _advancedColumn;
        private readonly ColumnReinforcementData _reinforcementData;
        /// <summary>
        /// Every label is first sized from this size. RecalculateTextHeight resizes labels later
        /// when the control changes.
        /// </summary>
        private readonly Size _controlInitSize;
        /// <summary>
        /// Selects the mode. True means rebar numbers plus transverse shapes and the shape events.
        /// False means only the text between rods.
        /// </summary>
        private readonly bool _isUseForTransverseReinforcement;

        /// <summary>
        /// Maps a shape name (its DisplayCoveredRodsNumbers) to its orientation color. The first
        /// color stored for a name is kept. HighlightTransverseShape uses this map to restore
        /// unselected shapes.
        /// </summary>
        private readonly Dictionary<string, Color> _cachedTransverseShapesColors = new Dictionary<string, Color>();
        /// <summary>
        /// Changes to these reinforcement data properties rebuild the rebar circles and labels.
        /// </summary>
        private readonly string[] _propertiesToRaiseWorkRebarsDraw = new[]
        {
            nameof(ColumnReinforcementData.WorkRebarsPosition),
            nameof(ColumnReinforcementData.WorkingRebarCover)
        };

        /// <summary>
        /// The same properties plus TransverseShapesPosition rebuild the shape outlines, but only
        /// in transverse mode.
        /// </summary>
        private readonly string[] _propertiesToRaiseTransverseRebarsDraw = new[]
        {
            nameof(ColumnReinforcementData.WorkRebarsPosition),
            nameof(ColumnReinforcementData.WorkingRebarCover),
            nameof(ColumnReinforcementData.TransverseShapesPosition)
        };

        /// <summary>
        /// Initializes a new instance of the <see cref="ColumnDrawGeometry"/> class.
        /// </summary>
        /// <param name="parentDrawingControl">Родительский <see cref="DrawingControl"/></param>
        /// <param name="advancedColumn">Экземпляр <see cref="AdvancedColumn"/></param>
        /// <param name="reinforcementData">Данные об армировании</param>
        /// <param name="controlInitSize">Размер контрола</param>
        /// <param name="isUseForTransverseReinforcement">Признак использования для поперечного армирования</param>
        public ColumnDrawGeometry(
            DrawingControl parentDrawingControl,
            AdvancedColumn advancedColumn,
            ColumnReinforcementData reinforcementData,
            Size controlInitSize,
            bool isUseForTransverseReinforcement)
        {
            _parentDrawingControl = parentDrawingControl;
            _advancedColumn = advancedColumn;
            _reinforcementData = reinforcementData;
            _controlInitSize = controlInitSize;
            _isUseForTransverseReinforcement = isUseForTransverseReinforcement;
            DrawingDocument = new DrawingDocument();
            _reinforcementData.PropertyChanged += ReinforcementDataOnPropertyChanged;
            // Recalculation of the rebar positions is a separate event from PropertyChanged, so it
            // needs its own subscription.
            _reinforcementData.WorkRebarsPosition.Recalculated += WorkRebarsPositionOnRecalculated;
            // Shape events are only subscribed in transverse mode. Dispose checks the same flag
            // when unsubscribing.
            if (_isUseForTransverseReinforcement)
            {
                _reinforcementData.TransverseShapesPosition.ShapeAdded += TransverseShapesPositionOnShapeAdded;
                _reinforcementData.TransverseShapesPosition.ShapeRemoved += TransverseShapesPositionOnShapeRemoved;
                _reinforcementData.TransverseShapesPosition.ShapeDrawDataUpdated +=
                    TransverseShapesPositionOnShapeDrawDataUpdated;
                _reinforcementData.TransverseShapesPosition.PropertyChanged +=
                    TransverseShapesPositionOnPropertyChanged;
            }

            // The profile must be drawn first because it sets the document Width and Height.
            // CreateRebarsGeometry derives its center point from those values.
            GetDrawGeometryFromProfile();
            CreateRebarsGeometry();
        }

        /// <summary>
        /// Gets the drawing geometries of the control
        /// </summary>
        public DrawingDocument DrawingDocument { get; }

        /// <summary>
        /// Gets or sets a value indicating whether spacing editing mode is active
        /// </summary>
        public bool IsSpaceEditing { get; set; }

        /// <summary>
        /// Gets mouse entering command
        /// </summary>
        public ICommand OnMouseEnterCommand => new RelayCommand(OnMouseEnterProcess, null);

        /// <summary>
        /// Gets mouse leaving command
        /// </summary>
        public ICommand OnMouseLeaveCommand => new RelayCommand(OnMouseLeaveProcess, null);

        /// <summary>
        /// Обработчик наведения курсора мыши
        /// </summary>
        public void OnMouseEnterProcess()
        {
            // The mouse handlers and RecalculateTextHeight return without effect when there is no
            // document.
            if (DrawingDocument == null)
                return;
            // Only one set of labels exists per mode, so hovering reveals rebar numbers in
            // transverse mode and text between rods otherwise.
            var textNote = _isUseForTransverseReinforcement ? RebarNumber : TextBetweenRodsNote;
            var textColor = IsDarkTheme()
                ? Colors.GreenYellow
                : Colors.Green;
            foreach (var geometry in DrawingDocument.GeometryCollection)
            {
                if (geometry is GText gText && gText.Note == textNote)
                {
                    // Uses the same theme color that CreateTextGeometry uses for visible labels.
                    gText.TextColor = textColor;
                }
            }
        }

        /// <summary>
        /// Обработчик выхода курсора мыши из графа
        /// </summary>
        public void OnMouseLeaveProcess()
        {
            if (DrawingDocument == null)
                return;
            // While spacing is being edited, the labels stay visible after the cursor leaves.
            if (IsSpaceEditing)
                return;
            var textNote = _isUseForTransverseReinforcement ? RebarNumber : TextBetweenRodsNote;
            foreach (var geometry in DrawingDocument.GeometryCollection)
            {
                if (geometry is GText gText && gText.Note == textNote)
                {
                    // Transparent hides the label but keeps it in the collection, so a later mouse
                    // enter can show it again.
                    gText.TextColor = Colors.Transparent;
                }
            }
        }

        /// <summary>
        /// Перерасчет высоты текстовых графов при измении размера контрола
        /// </summary>
        /// <param name="size">Базовый размер контрола</param>
        public void RecalculateTextHeight(Size size)
        {
            if (DrawingDocument == null)
                return;
            // Resizes every text, including the contour size labels. ChangeTextHeight picks the
            // sizing rule from each text's Note.
            foreach (var geometry in DrawingDocument.GeometryCollection)
            {
                if (geometry is GText gText)
                    ChangeTextHeight(gText, size);
            }
        }

        /// <summary>
        /// Формирование геометрии продольной арматуры
        /// </summary>
        public void CreateRebarsGeometry()
        {
            var defNotes = new[]
            {
                WorkRebar,
                TextBetweenRodsNote,
                RebarNumber,
                TransverseShape
            };

            // Iterates backwards so that RemoveAt does not shift the indices still to be checked.
            for (var i = DrawingDocument.GeometryCollection.Count - 1; i >= 0; i--)
            {
                if (defNotes.Contains(DrawingDocument.GeometryCollection[i].Note))
                    DrawingDocument.GeometryCollection.RemoveAt(i);
            }

            // Rebar and label positions are stored as offsets from the column center. For example,
            // in a 544×544 document, the offset (-150, 150) lands at (122, 422).
            var cPt = new Point(DrawingDocument.Width / 2, DrawingDocument.Height / 2);

            // Requires the control to be hosted in a window whose resources contain "BlackBrush"
            // as a SolidColorBrush.
            var repColor = ((SolidColorBrush)Window.GetWindow(_parentDrawingControl)!.Resources["BlackBrush"]).Color;
            foreach (var workRebarData in _reinforcementData.WorkRebarsPosition.RebarsData)
            {
                // The stored diameter is halved to get the circle radius.
                var workRebar = new Circle(SumPoint(cPt, workRebarData.FromColumnCenterOffset), workRebarData.Diameter / 2)
                {
                    Note = WorkRebar,
                    FillColor = repColor,
                    BorderThickness = 0,
                    IsReadOnly = true,
                    CanBeSelected = false
                };
                DrawingDocument.AddNewGeometry(workRebar);
            }

            if (_isUseForTransverseReinforcement)
            {
                foreach (var drawGeometryText in _reinforcementData.WorkRebarsPosition.RebarNumberText)
                {
                    CreateTextGeometry(drawGeometryText, cPt);
                }

                // Shapes are rebuilt here as well, which also reapplies the current selection
                // highlight.
                CreateTransverseShapesGeometry();
            }
            else
            {
                foreach (var drawGeometryText in _reinforcementData.WorkRebarsPosition.TextBetweenRods)
                {
                    CreateTextGeometry(drawGeometryText, cPt);
                }
            }
        }

        /// <summary>
        /// Формирование геометрии поперечного армирования
        /// </summary>
        public void CreateTransverseShapesGeometry()
        {
            for (var i = DrawingDocument.GeometryCollection.Count - 1; i >= 0; i--)
            {
                // StartsWith matches every "TransverseShape_<name>" note, so all shapes are
                // removed before redrawing.
                if (DrawingDocument.GeometryCollection[i].Note.StartsWith(TransverseShape))
                    DrawingDocument.GeometryCollection.RemoveAt(i);
            }

            var cPt = new Point(DrawingDocument.Width / 2, DrawingDocument.Height / 2);

            var horizontalColor = IsDarkTheme() ? Colors.OrangeRed : Colors.DarkRed;
            var verticalColor = IsDarkTheme() ? Colors.DodgerBlue : Colors.Blue;

            foreach (var transverseShape in _reinforcementData.TransverseShapesPosition.Shapes)
            {
                // Vertical shapes get the vertical color; any other orientation gets the
                // horizontal color.
                var color = transverseShape.Definition.ShapeOrientation == TransverseShapeOrientation.Vertical
                    ? verticalColor
                    : horizontalColor;
                foreach (var drawingItem in transverseShape.DrawingData.PreviewCurves)
                {
                    // A Line curve uses its first two points and an Arc uses three. Curves of any
                    // other type are skipped.
                    if (drawingItem.Type == ShapeDrawingCurveType.Line)
                    {
                        var p0 = SumPoint(cPt, drawingItem.Points[0]);
                        var p1 = SumPoint(cPt, drawingItem.Points[1]);
                        // DisplayCoveredRodsNumbers becomes the shape name in the Note and the key
                        // in the color cache.
                        DrawingDocument.AddNewGeometry(
                            CreateTransverseShapeLine(p0, p1, color, transverseShape.DisplayCoveredRodsNumbers));
                    }
                    else if (drawingItem.Type == ShapeDrawingCurveType.Arc)
                    {
                        var p0 = SumPoint(cPt, drawingItem.Points[0]);
                        var p1 = SumPoint(cPt, drawingItem.Points[1]);
                        var p2 = SumPoint(cPt, drawingItem.Points[2]);
                        DrawingDocument.AddNewGeometry(CreateTransverseShapeArc(
                            p0,
                            p1,
                            p2,
                            color,
                            transverseShape.DisplayCoveredRodsNumbers));
                    }
                }
            }

            // New outlines start in their base color, so the selected shape is highlighted again
            // after every rebuild.
            HighlightTransverseShape(_reinforcementData.TransverseShapesPosition.SelectedShape);
        }

        /// <inheritdoc />
        public void Dispose()
        {
            if (_reinforcementData != null)
            {
                _reinforcementData.PropertyChanged -= ReinforcementDataOnPropertyChanged;
                // The unsubscriptions mirror those in the constructor. They stop the reinforcement
                // data from calling into this instance after disposal.
                _reinforcementData.WorkRebarsPosition.Recalculated -= WorkRebarsPositionOnRecalculated;
                if (_isUseForTransverseReinforcement)
                {
                    _reinforcementData.TransverseShapesPosition.ShapeAdded -= TransverseShapesPositionOnShapeAdded;
                    _reinforcementData.TransverseShapesPosition.ShapeRemoved -= TransverseShapesPositionOnShapeRemoved;
                    _reinforcementData.TransverseShapesPosition.ShapeDrawDataUpdated -=
                        TransverseShapesPositionOnShapeDrawDataUpdated;
                    _reinforcementData.TransverseShapesPosition.PropertyChanged -=
                        TransverseShapesPositionOnPropertyChanged;
                }
            }
        }

        private void WorkRebarsPositionOnRecalculated(object sender, EventArgs e)
        {
            // In transverse mode, CreateRebarsGeometry already rebuilds the shapes, so the
            // following call rebuilds them a second time.
            CreateRebarsGeometry();
            if (_isUseForTransverseReinforcement)
            {
                CreateTransverseShapesGeometry();
            }
        }

        private void ReinforcementDataOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // WorkRebarsPosition and WorkingRebarCover are in both lists, so in transverse mode
            // they trigger both redraws. TransverseShapesPosition triggers only the shape redraw.
            if (_propertiesToRaiseWorkRebarsDraw.Contains(e.PropertyName))
            {
                CreateRebarsGeometry();
            }

            if (_isUseForTransverseReinforcement && _propertiesToRaiseTransverseRebarsDraw.Contains(e.PropertyName))
            {
                CreateTransverseShapesGeometry();
            }
        }

        /// <summary>
        /// Adding, removing or updating the draw data of any shape rebuilds the whole shape set,
        /// not just that shape.
        /// </summary>
        private void TransverseShapesPositionOnShapeAdded(object sender, TransverseShape e)
        {
            CreateTransverseShapesGeometry();
        }

        private void TransverseShapesPositionOnShapeRemoved(object sender, TransverseShape e)
        {
            CreateTransverseShapesGeometry();
        }

        private void TransverseShapesPositionOnShapeDrawDataUpdated(object sender, ShapeDrawingData e)
        {
            CreateTransverseShapesGeometry();
        }

        private void TransverseShapesPositionOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A selection change only recolors the existing outlines. Nothing is rebuilt.
            if (e.PropertyName == nameof(_reinforcementData.TransverseShapesPosition.SelectedShape))
            {
                HighlightTransverseShape(_reinforcementData.TransverseShapesPosition.SelectedShape);
            }
        }

        private void GetDrawGeometryFromProfile()
        {
            try
            {
                var borderColor = ((SolidColorBrush)Window.GetWindow(_parentDrawingControl)!.Resources["BlackBrush"])
                    .Color;
                var corTextColor = IsDarkTheme() ? Colors.Red : Colors.DarkRed;
                // For a circular profile, the diameter is taken through FtToMm and rounded to an
                // integer with banker's rounding. For a 400 mm diameter, padding is 72, the
                // document is 544×544 and the center is (272, 272).
                if (_advancedColumn.Geometry.ProfileType == ColumnProfileType.Circle)
                {
                    var radius = _advancedColumn.Geometry.CircleProfileRadius;
                    var colSize = (int)Math.Round((radius * 2).FtToMm(), MidpointRounding.ToEven);
                    var padding = colSize * PaddingFactor;
                    var controlSize = colSize + (padding * 2);

                    var cPt = new Point(controlSize / 2, controlSize / 2);

                    DrawingDocument.Width = DrawingDocument.Height = controlSize;

                    // The circle uses the unrounded radius. Only the "D" label uses the rounded
                    // size.
                    DrawingDocument.AddNewGeometry(CreateColumnContourCircle(
                        cPt,
                        radius.FtToMm(),
                        borderColor));
                    // The label sits at y = padding + colSize, at the bottom of the circle. For
                    // 400 mm that is y = 472.
                    DrawingDocument.AddNewGeometry(CreateColumnContourText(
                        new Point(controlSize / 2, padding + colSize),
                        $"D{colSize}",
                        corTextColor));
                }
                else
                {
                    var firstSize = _advancedColumn.Geometry.RectangularProfileFirstLength;
                    var secondSize = _advancedColumn.Geometry.RectangularProfileSecondLength;
                    // If either side is NaN, nothing is drawn and the document size stays
                    // unchanged.
                    if (!double.IsNaN(firstSize) && !double.IsNaN(secondSize))
                    {
                        // The longer side is always laid out horizontally and the shorter one
                        // vertically. For a 400×600 section, padding is 72, Width is 744 and
                        // Height is 544.
                        var horSize = Math.Round(
                            MathUtils.GetBigger(firstSize, secondSize).FtToMm());
                        var vertSize = Math.Round(
                            MathUtils.GetSmaller(firstSize, secondSize).FtToMm());
                        var padding = vertSize * PaddingFactor;
                        DrawingDocument.Width = horSize + (padding * 2);
                        DrawingDocument.Height = vertSize + (padding * 2);

                        #region Left

                        var p0 = new Point(padding, padding);
                        var p1 = new Point(padding, padding + vertSize);
                        DrawingDocument.AddNewGeometry(CreateColumnContourLine(p0, p1, borderColor));
                        // The left edge is labelled with the vertical size, rotated -90 degrees
                        // and placed at the edge's midpoint.
                        DrawingDocument.AddNewGeometry(CreateColumnContourText(
                            new Point(padding, padding + (vertSize / 2)),
                            ((int)Math.Round(vertSize, MidpointRounding.ToEven)).ToString(),
                            corTextColor,
                            -90));

                        #endregion

                        #region Bottom

                        p0 = new Point(padding, padding + vertSize);
                        p1 = new Point(padding + horSize, padding + vertSize);
                        DrawingDocument.AddNewGeometry(CreateColumnContourLine(p0, p1, borderColor));
                        // The bottom edge is labelled with the horizontal size at its midpoint.
                        // The right and top edges get no label.
                        DrawingDocument.AddNewGeometry(CreateColumnContourText(
                            new Point(padding + (horSize / 2), padding + vertSize),
                            ((int)Math.Round(horSize, MidpointRounding.ToEven)).ToString(),
                            corTextColor));

                        #endregion

                        #region Right

                        p0 = new Point(padding + horSize, padding + vertSize);
                        p1 = new Point(padding + horSize, padding);
                        DrawingDocument.AddNewGeometry(CreateColumnContourLine(p0, p1, borderColor));

                        #endregion

                        #region Top

                        p0 = new Point(padding, padding);
                        p1 = new Point(padding + horSize, padding);
                        DrawingDocument.AddNewGeometry(CreateColumnContourLine(p0, p1, borderColor));

                        #endregion
                    }
                }
            }
            catch (Exception exception)
            {
                // A failure is shown in an exception box rather than rethrown, so the constructor
                // still goes on to draw the rebars.
                ExceptionBox.ShowInExceptionBox(exception);
            }
        }

        private void CreateTextGeometry(DrawGeometryText drawGeometryText, Point cPt)
        {
            var color = IsDarkTheme()
                ? Colors.GreenYellow
                : Colors.Green;
            // A label is visible at creation only while spacing is being edited. Otherwise it
            // stays transparent until a mouse enter.
            var gText = new GText(SumPoint(cPt, drawGeometryText.Position), drawGeometryText.Text)
            {
                Note = _isUseForTransverseReinforcement ? RebarNumber : TextBetweenRodsNote,
                TextColor = IsSpaceEditing ? color : Colors.Transparent,
                CanBeSelected = false,
                IsReadOnly = true,
                RotateAngleDegrees = drawGeometryText.Angle
            };
            // ChangeTextHeight reads the Note, which the object initializer has already set. That
            // gives the smaller rebar-label rule.
            ChangeTextHeight(gText, _controlInitSize);

            DrawingDocument.AddNewGeometry(gText);
        }

        private static Line CreateColumnContourLine(Point p0, Point p1, Color color)
        {
            var line = new Line(p0, p1)
            {
                BorderColor = color,
                BorderThickness = 1,
                IsReadOnly = true,
                CanBeSelected = false
            };
            return line;
        }

        private static Circle CreateColumnContourCircle(Point centerPoint, double radius, Color color)
        {
            var circle = new Circle(centerPoint, radius)
            {
                BorderColor = color,
                BorderThickness = 1,
                IsReadOnly = true,
                CanBeSelected = false
            };
            return circle;
        }

        /// <summary>
        /// Contour labels carry no Note, so ChangeTextHeight applies the larger rule with a
        /// vertical offset.
        /// </summary>
        private GText CreateColumnContourText(Point point, string text, Color color, int angle = 0)
        {
            var gText = new GText(point, text)
            {
                RotateAngleDegrees = angle,
                HorizontalTextAlignment = HorizontalTextAlignment.Center,
                IsReadOnly = true,
                CanBeSelected = false,
                TextColor = color
            };
            ChangeTextHeight(gText, _controlInitSize);
            return gText;
        }

        private Line CreateTransverseShapeLine(Point p0, Point p1, Color color, string shapeName)
        {
            // Records the base color for the shape name, used later to undo a highlight.
            if (!_cachedTransverseShapesColors.ContainsKey(shapeName))
                _cachedTransverseShapesColors.Add(shapeName, color);
            var line = new Line(p0, p1)
            {
                Note = $"{TransverseShape}_{shapeName}",
                BorderColor = color,
                BorderThickness = 2,
                IsReadOnly = true,
                CanBeSelected = false
            };
            return line;
        }

        private Arc CreateTransverseShapeArc(Point p0, Point p1, Point p2, Color color, string shapeName)
        {
            if (!_cachedTransverseShapesColors.ContainsKey(shapeName))
                _cachedTransverseShapesColors.Add(shapeName, color);
            var line = new Arc(p0, p1, p2)
            {
                Note = $"{TransverseShape}_{shapeName}",
                BorderColor = color,
                BorderThickness = 2,
                IsReadOnly = true,
                CanBeSelected = false
            };
            return line;
        }

        /// <summary>
        /// Rebar labels get 3.5% of the width with a minimum of 10. Other texts get 4.5% with a
        /// minimum of 11, plus an offset of 3.5% with a minimum of 9. For width 400 that is 14, or
        /// 18 with offset 14. For width 200 the minimums give 10, or 11 with offset 9.
        /// </summary>
        private static void ChangeTextHeight(GText gText, Size controlSize)
        {
            if (gText.Note == TextBetweenRodsNote || gText.Note == RebarNumber)
            {
                var textHeight = controlSize.Width * 0.035;
                if (textHeight < 10)
                    textHeight = 10;
                gText.FontSize = textHeight;
            }
            else
            {
                var textHeight = controlSize.Width * 0.045;
                var textOffset = controlSize.Width * 0.035;
                if (textHeight < 11)
                    textHeight = 11;
                if (textOffset < 9)
                    textOffset = 9;
                gText.FontSize = textHeight;
                gText.VerticalOffset = textOffset;
            }
        }

        private void HighlightTransverseShape(TransverseShape transverseShape)
        {
            // A null selection becomes an empty string, so every shape falls back to its cached
            // color.
            var coveredRodsNumbersId = transverseShape?.DisplayCoveredRodsNumbers ?? string.Empty;
            var selectedShapeColor = IsDarkTheme()
                ? Colors.Orange
                : Colors.DarkOrange;
            foreach (var shape in DrawingDocument.GeometryCollection.OfType<ShapeGeometry>())
            {
                if (shape.Note.StartsWith(TransverseShape))
                {
                    // The selected shape is matched by substring of its Note against the selected
                    // shape's name.
                    if (!string.IsNullOrEmpty(coveredRodsNumbersId) && shape.Note.Contains(coveredRodsNumbersId))
                    {
                        shape.BorderColor = selectedShapeColor;
                    }
                    else
                    {
                        var shapeName = shape.Note.Split('_')[1];
                        // Restores the base color that was stored when the shape's outline was
                        // created.
                        shape.BorderColor = _cachedTransverseShapesColors[shapeName];
                    }
                }
            }

            // Only colors changed, so the control is refreshed explicitly to repaint.
            _parentDrawingControl.Refresh();
        }

        /// <summary>
        /// Translates an offset relative to the column center into document coordinates.
        /// </summary>
        private static Point SumPoint(Point p1, Point p2)
        {
            return new Point(p1.X + p2.X, p1.Y + p2.Y);
        }

        private bool IsDarkTheme()
        {
            // Reads the theme from the hosting window's resources. The theme is queried again on
            // each call rather than cached.
            return ModPlusStyle.ThemeManager.GetTheme(Window.GetWindow(_parentDrawingControl).Resources).IsDark;
        }
    }
}
