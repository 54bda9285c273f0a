/*
 * Edits the reinforcement settings of either a beam group or a single advanced beam, and draws two
 * previews into the working and transverse rebar drawing controls. Assigning GroupOrAdvancedBeam
 * in code is the entry point. It shows or hides the setup grids, picks the beam and its
 * reinforcement data, makes that data the DataContext, replaces both BeamDrawGeometry objects
 * after disposing the old ones, and syncs the top-rod picture. The geometries live both in private
 * fields and in dependency properties. Later size, hover, popup and checkbox events act on them,
 * so these events assume an assignment has already happened.
 */
namespace elraBex.Views
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Models;
    using ModPlusAPI;
    using ModPlusAPI.Windows;
    using ModPlusAPI.Windows.Helpers;

    /// <summary>
    /// Custom control for work with reinforcement of group or advanced beam element
    /// </summary>
    public partial class ReinforcementDataControl
    {
        // backing field is required for assigning IsEditing when place popup closing button - not work with assignment WorkingRebarDrawGeometry !!!
        private BeamDrawGeometry _workingRebarDrawGeometry;
        /// <summary>
        /// Kept so the previous transverse geometry can be disposed before a new one is built on
        /// each assignment.
        /// </summary>
        private BeamDrawGeometry _transverseDrawGeometry;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReinforcementDataControl"/> class.
        /// </summary>
        public ReinforcementDataControl()
        {
            // Must run first so the named elements and Resources exist before styling,
            // localization and the grid search below.
            InitializeComponent();

            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            // Two language providers are set: one for the plugin's own strings and one for the
            // shared "LangCommon" set.
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");

            // Setup grids stay hidden until a non-null object is assigned.
            ChangeSetupGridsVisibility(false);
        }

        /// <summary>
        /// Typed as object because it holds either a BeamsGroup or an AdvancedBeam. A binding or
        /// direct SetValue skips the CLR setter and its setup logic.
        /// </summary>
        public static readonly DependencyProperty GroupOrAdvancedBeamProperty = DependencyProperty.Register(
            "GroupOrAdvancedBeam",
            typeof(object),
            typeof(ReinforcementDataControl),
            new PropertyMetadata(default(BeamsGroup)));

        public static readonly DependencyProperty WorkingRebarDrawGeometryProperty = DependencyProperty.Register(
            "WorkingRebarDrawGeometry",
            typeof(BeamDrawGeometry),
            typeof(ReinforcementDataControl),
            new PropertyMetadata(default(BeamDrawGeometry)));

        public static readonly DependencyProperty TransverseDrawGeometryProperty = DependencyProperty.Register(
            "TransverseDrawGeometry",
            typeof(BeamDrawGeometry),
            typeof(ReinforcementDataControl),
            new PropertyMetadata(default(BeamDrawGeometry)));

        public object GroupOrAdvancedBeam
        {
            get => GetValue(GroupOrAdvancedBeamProperty);
            set
            {
                try
                {
                    // A null value only hides the grids. It does not call SetValue, so the
                    // previous object, DataContext and geometries stay in place.
                    if (value is null)
                    {
                        ChangeSetupGridsVisibility(false);
                        return;
                    }

                    ChangeSetupGridsVisibility(true);
                    SetValue(GroupOrAdvancedBeamProperty, value);

                    AdvancedBeam? advancedBeam = null;
                    Models.ReinforcementAdvancedData.BeamReinforcementData? reinforcementData = null;

                    // A group is tried first; any other type falls to the single-beam cast. A
                    // value that is neither leaves both locals null and skips all drawing setup.
                    BeamsGroup? beamsGroup = value as BeamsGroup;
                    if (beamsGroup is not null)
                    {
                        // First throws on an empty AdvancedBeams collection; the catch below shows
                        // that error.
                        advancedBeam = beamsGroup.AdvancedBeams.First(); // take first because for all renvano data looks the same
                        reinforcementData = beamsGroup.ReinforcementData;
                    }
                    else
                    {
                        AdvancedBeam? changedAdvancedBeam = value as AdvancedBeam;
                        if (changedAdvancedBeam is not null)
                        {
                            advancedBeam = changedAdvancedBeam;
                            reinforcementData = changedAdvancedBeam.ReinforcementData;
                        }
                    }

                    // Drawing needs both the beam geometry and its reinforcement data.
                    if (reinforcementData is not null && advancedBeam is not null)
                    {
                        // before work with drawindg - must to get sizes of controls, because in next steps sizes will have NaN values
                        Size workRebarPolylineSize = new(
                            WorkingRebarDrawingControl.ActualWidth,
                            WorkingRebarDrawingControl.ActualHeight);

                        Size transversePolylineSize = new(
                            TransverseRebarDrawingControl.ActualWidth,
                            TransverseRebarDrawingControl.ActualHeight);

                        // XAML bindings on this control then resolve against the reinforcement
                        // data, not against the group or beam.
                        DataContext = reinforcementData;
                        // The old geometry is disposed before the field is overwritten, so each
                        // assignment leaves one live working geometry.
                        _workingRebarDrawGeometry?.Dispose();
                        _workingRebarDrawGeometry = new(
                            WorkingRebarDrawingControl,
                            advancedBeam,
                            reinforcementData,
                            workRebarPolylineSize,
                            false);

                        // The dependency property exposes the geometry to bindings, while the
                        // handlers below use the field directly.
                        WorkingRebarDrawGeometry = _workingRebarDrawGeometry;

                        _workingRebarDrawGeometry.DrawingDocument.IsLimited = true;

                        _transverseDrawGeometry?.Dispose();
                        _transverseDrawGeometry = new(
                            TransverseRebarDrawingControl,
                            advancedBeam,
                            reinforcementData,
                            transversePolylineSize,
                            true);

                        TransverseDrawGeometry = _transverseDrawGeometry;

                        _transverseDrawGeometry.DrawingDocument.IsLimited = true;

                        reinforcementData.FillTransverseShapeDefinitions();

                        // Checked and Unchecked fire only on changes, so the initial visibility of
                        // the two top-rod paths is set here from the loaded value.
                        if (reinforcementData.WorkRebarJointsBendTopBarsIfNoSpace)
                        {
                            PathTopStraightRod.Visibility = Visibility.Collapsed;
                            PathTopBendRod.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            PathTopStraightRod.Visibility = Visibility.Visible;
                            PathTopBendRod.Visibility = Visibility.Collapsed;
                        }

                        reinforcementData.WorkRebarsPosition.Subscribe();
                    }
                }
                catch (Exception exception)
                {
                    // Any failure during setup is shown to the user instead of propagating. The
                    // grids may already be visible by then.
                    ExceptionBox.ShowInExceptionBox(exception);
                }
            }
        }

        public BeamDrawGeometry WorkingRebarDrawGeometry
        {
            get => (BeamDrawGeometry)GetValue(WorkingRebarDrawGeometryProperty);
            set => SetValue(WorkingRebarDrawGeometryProperty, value);
        }

        public BeamDrawGeometry TransverseDrawGeometry
        {
            get => (BeamDrawGeometry)GetValue(TransverseDrawGeometryProperty);
            set => SetValue(TransverseDrawGeometryProperty, value);
        }

        private void WorkingRebarDrawingControl_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The null check covers size changes that arrive before any geometry is assigned.
            WorkingRebarDrawGeometry?.RecalculateTextHeight(e.NewSize);
        }

        /// <summary>
        /// Order matters: hover processing runs before space-editing mode is switched on, then the
        /// popup opens and the drawing is redrawn.
        /// </summary>
        private void BtEditSpaces_OnClick(object sender, RoutedEventArgs e)
        {
            _workingRebarDrawGeometry.OnMouseEnterProcess();
            _workingRebarDrawGeometry.IsSpaceEditing = true;
            PopupEditSpaces.IsOpen = true;

            WorkingRebarDrawingControl?.Refresh(false, false);
        }

        /// <summary>
        /// This mirrors opening in reverse: editing mode is cleared before the mouse-leave
        /// processing, then the popup closes and the drawing is redrawn.
        /// </summary>
        private void CloseEditSpacesPopupButton_OnClick(object sender, RoutedEventArgs e)
        {
            _workingRebarDrawGeometry.IsSpaceEditing = false;
            _workingRebarDrawGeometry.OnMouseLeaveProcess();
            PopupEditSpaces.IsOpen = false;

            WorkingRebarDrawingControl?.Refresh(false, false);
        }

        /// <summary>
        /// Hovering the card only triggers a redraw.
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
        /// Меняет видимость групп параметров
        /// </summary>
        /// <param name="isVisible">Видимость групп параметров на главном окне</param>
        private void ChangeSetupGridsVisibility(bool isVisible)
        {
            // Collects every descendant Grid whose Name begins with "SetupGrid"; unnamed grids
            // have an empty Name and are skipped.
            foreach (var grid in VisualTreeHelpers.FindChildren<Grid>(this)
                         .Where(g => g.Name.StartsWith("SetupGrid")))
                grid.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Keeps exactly one of the two top-rod paths visible, matching the checkbox state.
        /// </summary>
        private void ChkWorkRebarJointsBendTopBarsIfNoSpace_OnChecked(object sender, RoutedEventArgs e)
        {
            PathTopStraightRod.Visibility = Visibility.Collapsed;
            PathTopBendRod.Visibility = Visibility.Visible;
        }

        private void ChkWorkRebarJointsBendTopBarsIfNoSpace_OnUnchecked(object sender, RoutedEventArgs e)
        {
            PathTopStraightRod.Visibility = Visibility.Visible;
            PathTopBendRod.Visibility = Visibility.Collapsed;
        }
    }
}
