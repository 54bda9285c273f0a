/*
 * Hosts the reinforcement settings panel for either a columns group or a single column, and keeps
 * its setup grids hidden until such an item is assigned. Assigning GroupOrAdvancedColumn picks a
 * representative column and its reinforcement data, makes that data the DataContext, and rebuilds
 * two drawing geometries over the two drawing controls: one for working rebars and one for
 * transverse rebars. Event handlers then keep those drawings in step with resizing, hovering, the
 * space-editing popup and the chosen plate joint type.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using elmeVio.Enums;
using elmeVio.Models;
using ReinforcementAdvancedData = elmeVio.Models.ReinforcementAdvancedData;
using ModPlusAPI.Windows;
using ModPlusAPI.Windows.Helpers;
using ModPlusStyle;

namespace elmeVio.Views
{
    /// <summary>
    /// Interaction logic for ReinforcementDataControl.xaml
    /// </summary>
    public partial class ReinforcementDataControl
    {
        /// <summary>
        /// These fields sit alongside the dependency properties so that the previous geometry can
        /// be disposed before a replacement is built, and so that the space-editing handlers can
        /// reach the working geometry directly.
        /// </summary>
        private ColumnDrawGeometry _workingRebarDrawGeometry;
        private ColumnDrawGeometry _transverseDrawGeometry;

        public ReinforcementDataControl()
        {
            // InitializeComponent must come first, because the resource dictionary that is styled
            // and localized below, and the named grids hidden at the end, exist only after the
            // markup is loaded.
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangModule");

            // The local accent brush follows the theme: DodgerBlue on a dark theme and Blue
            // otherwise. The brush taken from the resources is recolored in place rather than
            // replaced.
            bool isDark = ThemeManager.GetTheme(Resources).IsDark;
            ((SolidColorBrush) Resources["LocalBlueBrush"]).Color = isDark ? Colors.DodgerBlue : Colors.Blue;

            // The panel starts with every SetupGrid hidden, which is the same state a null
            // GroupOrAdvancedColumn produces.
            ChangeSetupGridsVisibility(false);
        }

        public static readonly DependencyProperty GroupOrAdvancedColumnProperty =
            DependencyProperty.Register(
                "GroupOrAdvancedColumn",
                typeof(object),
                typeof(ReinforcementDataControl),
                new PropertyMetadata(null));

        public static readonly DependencyProperty WorkingRebarDrawGeometryProperty =
            DependencyProperty.Register(
                "WorkingRebarDrawGeometry",
                typeof(ColumnDrawGeometry),
                typeof(ReinforcementDataControl),
                new PropertyMetadata(default(ColumnDrawGeometry)));

        public static readonly DependencyProperty TransverseDrawGeometryProperty =
            DependencyProperty.Register(
                "TransverseDrawGeometry",
                typeof(ColumnDrawGeometry),
                typeof(ReinforcementDataControl),
                new PropertyMetadata(default(ColumnDrawGeometry)));

        public object GroupOrAdvancedColumn
        {
            get => GetValue(GroupOrAdvancedColumnProperty);
            // The logic lives in the CLR setter, so it runs only when code assigns this property;
            // WPF bindings write through SetValue and skip it. A null value only hides the setup
            // grids and returns.
            set
            {
                try
                {
                    if (value == null)
                    {
                        ChangeSetupGridsVisibility(false);
                        return;
                    }

                    ChangeSetupGridsVisibility(true);
                    SetValue(GroupOrAdvancedColumnProperty, value);

                    AdvancedColumn advancedColumn = null;
                    ReinforcementAdvancedData.ColumnReinforcementData reinforcementData = null;
                    // For a group, the first column supplies the geometry while the group's own
                    // reinforcement data is edited. First() throws on an empty group, and the
                    // catch below reports that exception.
                    if (value is ColumnsGroup group)
                    {
                        advancedColumn = group.AdvancedColumns.First();
                        reinforcementData = group.ReinforcementData;
                    }
                    else if (value is AdvancedColumn column)
                    {
                        advancedColumn = column;
                        reinforcementData = column.ReinforcementData;
                    }

                    // Any other value type leaves the grids visible with the value stored, but no
                    // drawings are rebuilt.
                    if (reinforcementData != null && advancedColumn != null)
                    {
                        // The profile type is copied from the column's geometry onto the data
                        // before the data becomes the DataContext, so bindings see the current
                        // shape from the start.
                        reinforcementData.ColumnProfileType = advancedColumn.Geometry.ProfileType;
                        // Sizes are read from the controls' current ActualWidth and ActualHeight,
                        // which are zero before layout. Later size changes reach the geometries
                        // through the SizeChanged handlers.
                        Size workingRebarSize = new Size(WorkingRebarDrawingControl.ActualWidth, WorkingRebarDrawingControl.ActualHeight);
                        Size transverseSize = new Size(TransverseRebarDrawingControl.ActualWidth, TransverseRebarDrawingControl.ActualHeight);

                        DataContext = reinforcementData;

                        // The old geometry is disposed before the new one replaces it in both the
                        // field and the dependency property. The last constructor argument is
                        // false here and true for the transverse drawing.
                        _workingRebarDrawGeometry?.Dispose();
                        _workingRebarDrawGeometry = new ColumnDrawGeometry(WorkingRebarDrawingControl, advancedColumn, reinforcementData, workingRebarSize, false);
                        WorkingRebarDrawGeometry = _workingRebarDrawGeometry;
                        _workingRebarDrawGeometry.DrawingDocument.IsLimited = true;

                        _transverseDrawGeometry?.Dispose();
                        _transverseDrawGeometry = new ColumnDrawGeometry(TransverseRebarDrawingControl, advancedColumn, reinforcementData, transverseSize, true);
                        TransverseDrawGeometry = _transverseDrawGeometry;
                        _transverseDrawGeometry.DrawingDocument.IsLimited = true;

                        // Both calls run only after both geometries have been built and assigned.
                        reinforcementData.FillTransverseShapeDefinitions();

                        // ReSharper disable once PossibleNullReferenceException
                        reinforcementData.WorkRebarsPosition.Subscribe();
                    }
                }
                catch (Exception exception)
                {
                    // Any failure in the setter is shown in an exception box instead of
                    // propagating to the caller.
                    ExceptionBox.ShowInExceptionBox(exception);
                }
            }
        }

        public ColumnDrawGeometry WorkingRebarDrawGeometry
        {
            get => (ColumnDrawGeometry)GetValue(WorkingRebarDrawGeometryProperty);
            set => SetValue(WorkingRebarDrawGeometryProperty, value);
        }

        public ColumnDrawGeometry TransverseDrawGeometry
        {
            get => (ColumnDrawGeometry)GetValue(TransverseDrawGeometryProperty);
            set => SetValue(TransverseDrawGeometryProperty, value);
        }

        /// <summary>
        /// The new size is passed on so the geometry can recalculate its text height. The null
        /// check covers resizes that happen before any column is assigned.
        /// </summary>
        private void WorkingRebarDrawingControl_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            WorkingRebarDrawGeometry?.RecalculateTextHeight(e.NewSize);
        }

        /// <summary>
        /// This handler requires a column to have been assigned first, since only
        /// GroupOrAdvancedColumn sets the field. It enters the hover state, turns space editing on,
        /// opens the popup and then redraws.
        /// </summary>
        private void BtEditSpaces_OnClick(object sender, RoutedEventArgs e)
        {
            _workingRebarDrawGeometry.OnMouseEnterProcess();
            _workingRebarDrawGeometry.IsSpaceEditing = true;
            PopupEditSpaces.IsOpen = true;

            WorkingRebarDrawingControl?.Refresh(false, false);
        }

        /// <summary>
        /// Reverses BtEditSpaces_OnClick in mirror order: editing is switched off before the hover
        /// state is left, then the popup closes and the drawing refreshes. Both close buttons in
        /// the popup are wired to this handler.
        /// </summary>
        private void CloseEditSpacesPopupButton_OnClick(object sender, RoutedEventArgs e)
        {
            _workingRebarDrawGeometry.IsSpaceEditing = false;
            _workingRebarDrawGeometry.OnMouseLeaveProcess();
            PopupEditSpaces.IsOpen = false;

            WorkingRebarDrawingControl?.Refresh(false, false);
        }

        /// <summary>
        /// Entering and leaving the card both do nothing more than redraw the working drawing with
        /// the same arguments.
        /// </summary>
        private void WorkingRebarCardImage_OnMouseEnter(object sender, MouseEventArgs e)
        {
            WorkingRebarDrawingControl?.Refresh(false, false);
        }

        private void WorkingRebarCardImage_OnMouseLeave(object sender, MouseEventArgs e)
        {
            WorkingRebarDrawingControl?.Refresh(false, false);
        }

        private void TransverseRebarDrawingControl_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            TransverseDrawGeometry?.RecalculateTextHeight(e.NewSize);
        }

        private void TransverseRebarCardImage_OnMouseEnter(object sender, MouseEventArgs e)
        {
            TransverseRebarDrawingControl?.Refresh(false, false);
        }

        private void TransverseRebarCardImage_OnMouseLeave(object sender, MouseEventArgs e)
        {
            TransverseRebarDrawingControl?.Refresh(false, false);
        }

        /// <summary>
        /// Nothing happens unless the DataContext is reinforcement data. TypeA or TypeB shows the
        /// big-bend picture, and TypeE or TypeF shows the standard-bend picture. Any other type
        /// collapses the whole radius anchoring grid and leaves the two canvases as they were.
        /// </summary>
        private void CbByMiddleWallsJointsType_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DataContext is ReinforcementAdvancedData.ColumnReinforcementData reinforcementData)
            {
                if (reinforcementData.PlateJointsType == PlateJointsType.TypeA ||
                    reinforcementData.PlateJointsType == PlateJointsType.TypeB)
                {
                    GridPlateJointsRadiusAnchoring.Visibility = Visibility.Visible;
                    ByMiddleWallsImgAnchoringWithBigBend.Visibility = Visibility.Visible;
                    ByMiddleWallsImgAnchoringWithStandardBend.Visibility = Visibility.Collapsed;
                }
                else if (reinforcementData.PlateJointsType == PlateJointsType.TypeE ||
                         reinforcementData.PlateJointsType == PlateJointsType.TypeF)
                {
                    GridPlateJointsRadiusAnchoring.Visibility = Visibility.Visible;
                    ByMiddleWallsImgAnchoringWithBigBend.Visibility = Visibility.Collapsed;
                    ByMiddleWallsImgAnchoringWithStandardBend.Visibility = Visibility.Visible;
                }
                else
                {
                    GridPlateJointsRadiusAnchoring.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Grids found under this control are matched by a Name starting with "SetupGrid" and are
        /// shown or hidden together, so a new section joins this toggling just by using that
        /// prefix.
        /// </summary>
        private void ChangeSetupGridsVisibility(bool isVisible)
        {
            var grids = VisualTreeHelpers.FindChildren<Grid>(this).Where(g => g.Name.StartsWith("SetupGrid"));
            // ReSharper disable once PossibleNullReferenceException
            foreach (Grid grid in grids)
                grid.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
