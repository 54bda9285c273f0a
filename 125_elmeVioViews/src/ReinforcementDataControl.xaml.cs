/*
 * Code-behind for the reinforcement setup panel, which edits the reinforcement data of one column
 * or of a column group. Assigning GroupOrAdvancedColumn drives everything: it shows the setup
 * grids, makes the reinforcement data the DataContext, and builds two ColumnDrawGeometry drawings,
 * one for working rebar and one for transverse rebar. The remaining handlers only act on these two
 * drawings or on parts of the panel. They resize the drawing text, toggle space editing through a
 * popup, refresh on hover, and switch anchoring images by plate joints type.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using elmeVio.Enums;
using elmeVio.Models;
using ModPlusAPI.Windows;
using ModPlusAPI.Windows.Helpers;
using ModPlusStyle;

namespace elmeVio.Views {
    /// <summary>
    /// Логика взаимодействия для ReinforcementDataControl.xaml
    /// </summary>
    public partial class ReinforcementDataControl {
        /// <summary>
        /// The drawings for the current column, kept in fields so they can be disposed when the
        /// next column is assigned. The event handlers also use them directly.
        /// </summary>
        private ColumnDrawGeometry? _workingRebarDrawGeometry;
        private ColumnDrawGeometry? _transverseDrawGeometry;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="ReinforcementDataControl"/>
        /// </summary>
        public ReinforcementDataControl() {
            InitializeComponent();

            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangModule");

            // The local blue brush depends on the active theme: DodgerBlue on a dark theme, Blue
            // otherwise.
            bool isDarkTheme = ThemeManager.GetTheme(Resources).IsDark;
            ((SolidColorBrush)Resources["LocalBlueBrush"]).Color = isDarkTheme ? Colors.DodgerBlue : Colors.Blue;

            // The setup grids stay hidden until a column or group is assigned.
            ChangeSetupGridsVisibility(false);
        }

        public static readonly DependencyProperty GroupOrAdvancedColumnProperty = DependencyProperty.Register(
            nameof(GroupOrAdvancedColumn), typeof(object), typeof(ReinforcementDataControl), new PropertyMetadata(default(object)));

        /// <summary>
        /// WPF bindings and styles set a dependency property through SetValue directly, so the
        /// setup logic in this setter runs only when the property is assigned in code.
        /// </summary>
        public object? GroupOrAdvancedColumn {
            get => GetValue(GroupOrAdvancedColumnProperty);
            set {
                try {
                    // Null hides the setup grids and returns before SetValue, so the stored value
                    // and both drawings stay as they were.
                    if (value == null) {
                        ChangeSetupGridsVisibility(false);
                        return;
                    }

                    ChangeSetupGridsVisibility(true);
                    SetValue(GroupOrAdvancedColumnProperty, value);

                    AdvancedColumn? column = null;
                    ReinforcementAdvancedData.ColumnReinforcementData? data = null;
                    // A group is drawn using its first column and edited through the group's
                    // shared reinforcement data. An empty group makes First() throw, and the catch
                    // below reports that error.
                    if (value is ColumnsGroup groupColumn) {
                        column = groupColumn.AdvancedColumns.First();
                        data = groupColumn.ReinforcementData;
                    }
                    else if (value is AdvancedColumn advColumn) {
                        column = advColumn;
                        data = advColumn.ReinforcementData;
                    }

                    // A value that is neither a ColumnsGroup nor an AdvancedColumn still shows the
                    // setup grids, but the data context and drawings are left unchanged.
                    if (data != null && column != null) {
                        // The column geometry decides the profile type, so the data always matches
                        // the column being drawn.
                        data.ColumnProfileType = column.Geometry.ProfileType;

                        // Both drawings take their initial size from the controls' current
                        // rendered size.
                        var workingRebarDrawingViewSize =
                            new Size(WorkingRebarDrawingControl.ActualWidth, WorkingRebarDrawingControl.ActualHeight);
                        var transverseRebarDrawingViewSize = 
                            new Size(TransverseRebarDrawingControl.ActualWidth, TransverseRebarDrawingControl.ActualHeight);

                        DataContext = data;

                        // The old drawing is disposed before it is replaced, so one column's
                        // drawing never stays attached to a control after another column is
                        // assigned.
                        _workingRebarDrawGeometry?.Dispose();
                        _workingRebarDrawGeometry = new ColumnDrawGeometry(
                            WorkingRebarDrawingControl, column, data, workingRebarDrawingViewSize, false);
                        WorkingRebarDrawGeometry = _workingRebarDrawGeometry;
                        // Both drawings get IsLimited turned on right after they are built and
                        // published.
                        _workingRebarDrawGeometry.DrawingDocument.IsLimited = true;

                        _transverseDrawGeometry?.Dispose();
                        _transverseDrawGeometry = new ColumnDrawGeometry(
                            TransverseRebarDrawingControl, column, data, transverseRebarDrawingViewSize, true);
                        TransverseDrawGeometry = _transverseDrawGeometry;
                        _transverseDrawGeometry.DrawingDocument.IsLimited = true;

                        // These run last, after both drawings exist, and they act on the data that
                        // was just made the DataContext.
                        data.FillTransverseShapeDefinitions();
                        data.WorkRebarsPosition.Subscribe();
                    }
                }
                catch (Exception exception) {
                    // Any failure in this setup is shown to the user in an exception box instead
                    // of being rethrown.
                    ExceptionBox.ShowInExceptionBox(exception);
                }
            }
        }

        public static readonly DependencyProperty WorkingRebarDrawGeometryProperty = DependencyProperty.Register(
            nameof(WorkingRebarDrawGeometry), typeof(ColumnDrawGeometry), typeof(ReinforcementDataControl), new PropertyMetadata(default(ColumnDrawGeometry)));

        public ColumnDrawGeometry? WorkingRebarDrawGeometry {
            get => (ColumnDrawGeometry?)GetValue(WorkingRebarDrawGeometryProperty);
            set => SetValue(WorkingRebarDrawGeometryProperty, value);
        }
        public static readonly DependencyProperty TransverseDrawGeometryProperty = DependencyProperty.Register(
            nameof(TransverseDrawGeometry), typeof(ColumnDrawGeometry), typeof(ReinforcementDataControl), new PropertyMetadata(default(ColumnDrawGeometry)));

        public ColumnDrawGeometry? TransverseDrawGeometry {
            get => (ColumnDrawGeometry?)GetValue(TransverseDrawGeometryProperty);
            set => SetValue(TransverseDrawGeometryProperty, value);
        }

        /// <summary>
        /// When the control is resized, the drawing text height is recalculated from the new size.
        /// </summary>
        private void WorkingRebarDrawingControl_OnSizeChanged(object sender, SizeChangedEventArgs e) {
            WorkingRebarDrawGeometry?.RecalculateTextHeight(e.NewSize);
        }

        private void BtEditSpaces_OnClick(object sender, RoutedEventArgs e) {
            // The null-forgiving operator assumes a column was assigned first. Entering space
            // editing simulates mouse-enter on the drawing, then the popup opens and the control
            // refreshes without calculating or redrawing.
            _workingRebarDrawGeometry!.OnMouseEnterProcess();
            _workingRebarDrawGeometry.IsSpaceEditing = true;

            PopupEditSpaces.IsOpen = true;
            WorkingRebarDrawingControl?.Refresh(calculate: false, redraw: false);
        }

        private void CloseEditSpacesPopupButton_OnClick(object sender, RoutedEventArgs e) {
            // Space editing is turned off before the mouse-leave processing, the reverse of the
            // order used when the popup opens.
            _workingRebarDrawGeometry!.IsSpaceEditing = false;
            _workingRebarDrawGeometry.OnMouseLeaveProcess();

            PopupEditSpaces.IsOpen = false;
            WorkingRebarDrawingControl?.Refresh(calculate: false, redraw: false);
        }

        /// <summary>
        /// Hover over the card only triggers a light refresh (no calculate, no redraw) so the
        /// drawing can update its highlight state.
        /// </summary>
        private void WorkingRebarCardImage_OnMouseEnter(object sender, MouseEventArgs e) {
            WorkingRebarDrawingControl?.Refresh(calculate: false, redraw: false);
        }

        private void WorkingRebarCardImage_OnMouseLeave(object sender, MouseEventArgs e) {
            WorkingRebarDrawingControl?.Refresh(calculate: false, redraw: false);
        }

        private void TransverseRebarDrawingControl_OnSizeChanged(object sender, SizeChangedEventArgs e) {
            TransverseDrawGeometry?.RecalculateTextHeight(e.NewSize);
        }

        private void TransverseRebarCardImage_OnMouseEnter(object sender, MouseEventArgs e) {
            TransverseRebarDrawingControl?.Refresh(calculate: false, redraw: false);
        }

        private void TransverseRebarCardImage_OnMouseLeave(object sender, MouseEventArgs e) {
            TransverseRebarDrawingControl?.Refresh(calculate: false, redraw: false);
        }

        private void CbByMiddleWallsJointsType_OnSelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (DataContext is not ReinforcementAdvancedData.ColumnReinforcementData data) return;

            // Undefined and TypeB show the anchoring radius grid with the big-bend image.
            if (data.PlateJointsType is PlateJointsType.Undefined or PlateJointsType.TypeB) {
                GridPlateJointsRadiusAnchoring.Visibility = Visibility.Visible;
                ByMiddleWallsImgAnchoringWithBigBend.Visibility = Visibility.Visible;
                ByMiddleWallsImgAnchoringWithStandardBend.Visibility = Visibility.Collapsed;
            }
            else if (data.PlateJointsType is PlateJointsType.TypeE or PlateJointsType.TypeF) {
                GridPlateJointsRadiusAnchoring.Visibility = Visibility.Visible;
                ByMiddleWallsImgAnchoringWithBigBend.Visibility = Visibility.Collapsed;
                ByMiddleWallsImgAnchoringWithStandardBend.Visibility = Visibility.Visible;
            }
            else {
                // Any other joint type hides the whole anchoring grid and leaves both images'
                // visibility unchanged.
                GridPlateJointsRadiusAnchoring.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Finds every descendant Grid whose Name starts with "SetupGrid" and shows or collapses
        /// them all together.
        /// </summary>
        private void ChangeSetupGridsVisibility(bool isVisible) {
            foreach (var setupGrid in VisualTreeHelpers
                         .FindChildren<Grid>(this)
                         .Where(g => g.Name.StartsWith("SetupGrid"))) {
                setupGrid.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
            }
        }
    }
}
