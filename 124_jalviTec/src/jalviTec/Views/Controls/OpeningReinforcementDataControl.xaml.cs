/*
 * Drives a WPF control that edits reinforcement settings for a wall opening or a group of
 * openings, and keeps a schematic drawing in step with those settings. Assigning GroupOrOpening
 * reveals the setup grids and points DataContext at the chosen object's ReinforcementData, so the
 * XAML bindings fill the checkboxes, numeric boxes and combo boxes. Their Checked, Unchecked,
 * ValueChanged and SelectionChanged handlers call show/hide routines that switch named Path shapes
 * between Visible and Hidden. MouseEnter/MouseLeave handlers recolour the matching paths and open
 * or close one shared popup next to the hovered group. Every visual change goes through SetColor
 * and SetVisibility, which pick paths by a substring of their Name, so a short name such as
 * PathLeftVertical also reaches PathLeftVertical2 or PathLeftVertical3.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using ModPlusAPI.Windows.Helpers;
using jalviTec.Application;
using jalviTec.Enums;
using jalviTec.Models;

namespace jalviTec.Views.Controls
{
    /// <summary>
    /// Логика взаимодействия для OpeningReinforcementDataControl.xaml
    /// </summary>
    public partial class OpeningReinforcementDataControl
    {
        /// <summary>
        /// Holds either a GroupOfWallOpenings or an AdvancedOpening; the metadata has no change
        /// callback, so switching DataContext happens only in the CLR setter of GroupOrOpening.
        /// </summary>
        public static readonly DependencyProperty GroupOrOpeningProperty = DependencyProperty.Register(
            "GroupOrOpening", typeof(object), typeof(OpeningReinforcementDataControl), new PropertyMetadata(default(object)));

        /// <summary>
        /// Colour for hovered paths, chosen once in the constructor; a theme change after
        /// construction is not picked up here.
        /// </summary>
        private readonly SolidColorBrush _highlightBrush;

        /// <summary>
        /// Starts with every setup grid collapsed and every rebar and stirrup path hidden, so
        /// nothing is drawn until a data object is assigned and the handlers reveal the parts it
        /// enables.
        /// </summary>
        public OpeningReinforcementDataControl()
        {
            InitializeComponent();

            // Both calls work on this control's own Resources, the same dictionary from which the
            // mouse-leave handlers later read BlackBrush.
            ModPlusAPI.Windows.Helpers.WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);

            // GreenYellow on a dark theme and Red otherwise, so highlighted paths contrast with
            // the background.
            _highlightBrush = Command.IsDarkTheme() ? Brushes.GreenYellow : Brushes.Red;

            // Collapsed rather than Hidden, so the empty setup grids take no layout space until
            // GroupOrOpening is set.
            ChangeSetupGridsVisibility(false);

            // Hidden is the baseline state: the Checked and ValueChanged handlers reveal parts and
            // then trim them, so every path group is hidden here first.
            HideAllVerticalRebarsOnImage();
            HideAllTopHorizontalRebarsOnImage();
            HideAllBottomHorizontalRebarsOnImage();

            HideAllPshapedVerticalRebarsOnImage();
            HideTopPshapedHorizontalRebarsOnImage();
            HideBottomPshapedHorizontalRebarsOnImage();

            HideTopTiedStirrupsOnImage();
            HideBottomTiedStirrupsOnImage();
            HideVerticalTiedStirrupsOnImage();

            HideAllTopDiagonalRebarsOnImage();
            HideAllBottomDiagonalRebarsOnImage();
        }

        /// <summary>
        /// Assigning it from code shows the grids and rebinds DataContext. A WPF binding or style
        /// that targets GroupOrOpeningProperty calls SetValue directly and does not pass through
        /// this setter, so it would store the value without either step.
        /// </summary>
        public object GroupOrOpening
        {
            get => GetValue(GroupOrOpeningProperty);
            set
            {
                // The grids become visible before the type check, so they stay visible even when
                // the value matches neither case below.
                ChangeSetupGridsVisibility(true);

                SetValue(GroupOrOpeningProperty, value);
                // Any other type, including null, leaves the previous DataContext in place, so the
                // controls keep showing the earlier reinforcement data.
                switch (value)
                {
                    case GroupOfWallOpenings groupOfWallOpenings:
                        DataContext = groupOfWallOpenings.ReinforcementData;
                        break;
                    case AdvancedOpening advancedOpening:
                        DataContext = advancedOpening.ReinforcementData;
                        break;
                }
            }
        }

        /// <summary>
        /// Matches on the Name prefix, so every grid whose name starts with SetupGrid is toggled.
        /// Collapsed frees the grid's layout space, unlike the Hidden state used for drawing paths.
        /// </summary>
        private void ChangeSetupGridsVisibility(bool isVisible)
        {
            foreach (var grid in this.FindChildren<Grid>().Where(g => g.Name.StartsWith("SetupGrid")))
            {
                grid.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Highlights every vertical rebar path, including numbered rows and section middles,
        /// because SetColor matches names by substring. Hidden rows get the colour too and show it
        /// once they are revealed.
        /// </summary>
        private void GroupVertical_OnMouseEnter(object sender, MouseEventArgs e)
        {
            SetColor(
                new[] { "PathLeftVertical", "PathRightVertical", "PathSectionLeftVertical", "PathSectionRightVertical" },
                _highlightBrush);
            // PopupImage is shared by all groups; moving PlacementTarget before opening places it
            // next to the group under the mouse.
            PopupImage.PlacementTarget = GroupVertical;
            PopupImage.IsOpen = true;
        }

        /// <summary>
        /// Restores the BlackBrush resource; if that key were absent, the as-cast would yield null
        /// and the paths would lose both stroke and fill.
        /// </summary>
        private void GroupVertical_OnMouseLeave(object sender, MouseEventArgs e)
        {
            SetColor(
                new[] { "PathLeftVertical", "PathRightVertical", "PathSectionLeftVertical", "PathSectionRightVertical" },
                Resources["BlackBrush"] as Brush);
            PopupImage.IsOpen = false;
        }

        /// <summary>
        /// PathTopHorizontal also reaches PathTopHorizontal2 and 3, and PathSectionTopHorizontal
        /// reaches its Middle variants, so the whole top set is recoloured together.
        /// </summary>
        private void GroupHorizontalAtTop_OnMouseEnter(object sender, MouseEventArgs e)
        {
            SetColor(
                new[] { "PathTopHorizontal", "PathSectionTopHorizontal" },
                _highlightBrush);
            PopupImage.PlacementTarget = GroupHorizontalAtTop;
            PopupImage.IsOpen = true;
        }

        private void GroupHorizontalAtTop_OnMouseLeave(object sender, MouseEventArgs e)
        {
            SetColor(
                new[] { "PathTopHorizontal", "PathSectionTopHorizontal" },
                Resources["BlackBrush"] as Brush);
            PopupImage.IsOpen = false;
        }

        private void GroupHorizontalAtBottom_OnMouseEnter(object sender, MouseEventArgs e)
        {
            SetColor(
                new[] { "PathBottomHorizontal", "PathSectionBottomHorizontal" },
                _highlightBrush);
            PopupImage.PlacementTarget = GroupHorizontalAtBottom;
            PopupImage.IsOpen = true;
        }

        private void GroupHorizontalAtBottom_OnMouseLeave(object sender, MouseEventArgs e)
        {
            SetColor(
                new[] { "PathBottomHorizontal", "PathSectionBottomHorizontal" },
                Resources["BlackBrush"] as Brush);
            PopupImage.IsOpen = false;
        }

        /// <summary>
        /// Checking redraws both the vertical bars and the vertical tied stirrups, because the
        /// stirrup shape depends on the same vertical row count.
        /// </summary>
        private void ChkNeedVerticalRebars_OnChecked(object sender, RoutedEventArgs e)
        {
            ShowVerticalRebarsOnImageByRowCount();
            ShowVerticalTiedStirrupsOnImage();
        }

        /// <summary>
        /// Hides both sets outright; the stirrups cannot stay drawn without their bars through this
        /// path.
        /// </summary>
        private void ChkNeedVerticalRebars_OnUnchecked(object sender, RoutedEventArgs e)
        {
            HideAllVerticalRebarsOnImage();
            HideVerticalTiedStirrupsOnImage();
        }

        /// <summary>
        /// Row count changes both the bars and the stirrups; rods-per-row affects only the bars, so
        /// the handler below skips the stirrups.
        /// </summary>
        private void TbVerticalRowCount_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            ShowVerticalRebarsOnImageByRowCount();
            ShowVerticalTiedStirrupsOnImage();
        }

        private void TbVerticalRodsCountInRow_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            ShowVerticalRebarsOnImageByRowCount();
        }

        /// <summary>
        /// Mirrors the vertical handlers: the top bars are redrawn from their counts, and the top
        /// stirrups are redrawn because they follow the top row count.
        /// </summary>
        private void ChkNeedTopHorizontalRebars_OnChecked(object sender, RoutedEventArgs e)
        {
            ShowTopHorizontalRebarsOnImageByRowCount();
            ShowTopTiedStirrupsOnImage();
        }

        private void ChkNeedBottomHorizontalRebars_OnChecked(object sender, RoutedEventArgs e)
        {
            ShowBottomHorizontalRebarsOnImageByRowCount();
        }

        private void ChkNeedTopHorizontalRebars_OnUnchecked(object sender, RoutedEventArgs e)
        {
            HideAllTopHorizontalRebarsOnImage();
            HideTopTiedStirrupsOnImage();
        }

        private void ChkNeedBottomHorizontalRebars_OnUnchecked(object sender, RoutedEventArgs e)
        {
            HideAllBottomHorizontalRebarsOnImage();
        }

        /// <summary>
        /// Row count drives both the top bars and the top tied stirrups, so both routines run
        /// again.
        /// </summary>
        private void TbTopHorizontalRowCount_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            ShowTopHorizontalRebarsOnImageByRowCount();
            ShowTopTiedStirrupsOnImage();
        }

        /// <summary>
        /// Rods per row only decides whether section middle rods appear, so the stirrups are left
        /// alone.
        /// </summary>
        private void TbTopHorizontalRodsCountInRow_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            ShowTopHorizontalRebarsOnImageByRowCount();
        }

        /// <summary>
        /// Same pairing for the bottom side: bars from both counts, stirrups from the row count.
        /// </summary>
        private void TbBottomHorizontalRowCount_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            ShowBottomHorizontalRebarsOnImageByRowCount();
            ShowBottomTiedStirrupsOnImage();
        }

        private void TbBottomHorizontalRodsCountInRow_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            ShowBottomHorizontalRebarsOnImageByRowCount();
        }

        /// <summary>
        /// Short names act as prefixes, so this reveals every row and every section middle of the
        /// vertical bars, for example PathLeftVertical2 and PathSectionLeftVerticalMiddle3.
        /// </summary>
        private void ShowAllVerticalRebarsOnImage()
        {
            SetVisibility(new[] { "PathLeftVertical", "PathRightVertical", "PathSectionLeftVertical", "PathSectionRightVertical" }, Visibility.Visible);
        }

        private void HideAllVerticalRebarsOnImage()
        {
            // Hidden keeps each path's layout space, so the drawing does not shift when parts
            // disappear.
            SetVisibility(new[] { "PathLeftVertical", "PathRightVertical", "PathSectionLeftVertical", "PathSectionRightVertical" }, Visibility.Hidden);
        }

        /// <summary>
        /// Rebuilds the vertical bars from scratch: reveal everything, then hide what the counts
        /// exclude. Revealing first matters because an earlier call may have hidden rows that a
        /// larger count now needs.
        /// </summary>
        private void ShowVerticalRebarsOnImageByRowCount()
        {
            // Only an explicit false hides; an indeterminate (null) checkbox is treated like a
            // checked one and drawn.
            if (ChkNeedVerticalRebars.IsChecked != null && ChkNeedVerticalRebars.IsChecked.Value == false)
            {
                HideAllVerticalRebarsOnImage();
                return;
            }

            ShowAllVerticalRebarsOnImage();
            var rowCount = TbVerticalRowCount.Value;
            var rodsCountInRow = TbVerticalRodsCountInRow.Value;
            // With two rods per row the section has no middle rods, so all three middle pairs are
            // hidden; any other value keeps them.
            if (rodsCountInRow == 2)
            {
                SetVisibility(new[]
                {
                    "PathSectionLeftVerticalMiddle1", "PathSectionRightVerticalMiddle1",
                    "PathSectionLeftVerticalMiddle2", "PathSectionRightVerticalMiddle2",
                    "PathSectionLeftVerticalMiddle3", "PathSectionRightVerticalMiddle3"
                }, Visibility.Hidden);
            }

            // Rows above the count are hidden. Worked case: rowCount 2 and rodsCountInRow 3 leaves
            // rows 1 and 2 and middles 1 and 2 visible and hides row 3 and middle 3. A value that
            // is neither 1 nor 2, such as 3, hides nothing here, so all three rows stay drawn.
            if (rowCount == 1)
            {
                // Row 1 only: rows 2 and 3 and their section middles go; middle 1 stays unless the
                // two-rods rule above already hid it.
                SetVisibility(new[]
                {
                    "PathLeftVertical2", "PathRightVertical2", "PathSectionLeftVertical2", "PathSectionRightVertical2",
                    "PathLeftVertical3", "PathRightVertical3", "PathSectionLeftVertical3", "PathSectionRightVertical3",
                    "PathSectionLeftVerticalMiddle2", "PathSectionRightVerticalMiddle2",
                    "PathSectionLeftVerticalMiddle3", "PathSectionRightVerticalMiddle3"
                }, Visibility.Hidden);
            }
            else if (rowCount == 2)
            {
                // Two rows: only the third row and its middle pair are hidden; the first two stay
                // as revealed above.
                SetVisibility(new[]
                {
                    "PathLeftVertical3", "PathRightVertical3", "PathSectionLeftVertical3", "PathSectionRightVertical3",
                    "PathSectionLeftVerticalMiddle3", "PathSectionRightVerticalMiddle3"
                }, Visibility.Hidden);
            }
        }

        /// <summary>
        /// Reveals the top bars of every row and section middle, relying on the same prefix
        /// matching as the vertical set.
        /// </summary>
        private void ShowAllTopHorizontalRebarsOnImage()
        {
            SetVisibility(new[] { "PathTopHorizontal", "PathSectionTopHorizontal" }, Visibility.Visible);
        }

        private void ShowAllBottomHorizontalRebarsOnImage()
        {
            SetVisibility(new[] { "PathBottomHorizontal", "PathSectionBottomHorizontal" }, Visibility.Visible);
        }

        private void HideAllTopHorizontalRebarsOnImage()
        {
            SetVisibility(new[] { "PathTopHorizontal", "PathSectionTopHorizontal" }, Visibility.Hidden);
        }

        private void HideAllBottomHorizontalRebarsOnImage()
        {
            SetVisibility(new[] { "PathBottomHorizontal", "PathSectionBottomHorizontal" }, Visibility.Hidden);
        }

        /// <summary>
        /// Same reveal-then-hide scheme as the vertical bars, but for the top horizontal bars, with
        /// a single section middle per row instead of a left/right pair.
        /// </summary>
        private void ShowTopHorizontalRebarsOnImageByRowCount()
        {
            if (ChkNeedTopHorizontalRebars.IsChecked != null && ChkNeedTopHorizontalRebars.IsChecked.Value == false)
            {
                HideAllTopHorizontalRebarsOnImage();
                return;
            }

            ShowAllTopHorizontalRebarsOnImage();
            var rowCount = TbTopHorizontalRowCount.Value;
            var rodsCountInRow = TbTopHorizontalRodsCountInRow.Value;
            // Two rods per row removes every section middle; other values leave them to the
            // row-count rule.
            if (rodsCountInRow == 2)
            {
                SetVisibility(new[]
                {
                    "PathSectionTopHorizontalMiddle1",
                    "PathSectionTopHorizontalMiddle2",
                    "PathSectionTopHorizontalMiddle3"
                }, Visibility.Hidden);
            }

            // Worked case: rowCount 1 with 3 rods per row leaves PathTopHorizontal,
            // PathSectionTopHorizontal and PathSectionTopHorizontalMiddle1, and hides rows 2 and 3
            // with their middles.
            if (rowCount == 1)
            {
                SetVisibility(new[]
                {
                    "PathTopHorizontal2", "PathSectionTopHorizontal2",
                    "PathTopHorizontal3", "PathSectionTopHorizontal3",
                    "PathSectionTopHorizontalMiddle2",
                    "PathSectionTopHorizontalMiddle3"
                }, Visibility.Hidden);
            }
            else if (rowCount == 2)
            {
                SetVisibility(new[]
                {
                    "PathTopHorizontal3", "PathSectionTopHorizontal3", "PathSectionTopHorizontalMiddle3"
                }, Visibility.Hidden);
            }
        }

        /// <summary>
        /// Bottom counterpart of the top routine. Worked case: rowCount 1 with 2 rods hides rows
        /// 2–3 and all three middles, leaving only the first-row elevation and section paths.
        /// </summary>
        private void ShowBottomHorizontalRebarsOnImageByRowCount()
        {
            if (ChkNeedBottomHorizontalRebars.IsChecked != null && ChkNeedBottomHorizontalRebars.IsChecked.Value == false)
            {
                HideAllBottomHorizontalRebarsOnImage();
                return;
            }

            ShowAllBottomHorizontalRebarsOnImage();
            var rowCount = TbBottomHorizontalRowCount.Value;
            var rodsCountInRow = TbBottomHorizontalRodsCountInRow.Value;
            if (rodsCountInRow == 2)
            {
                SetVisibility(new[]
                {
                    "PathSectionBottomHorizontalMiddle1", "PathSectionBottomHorizontalMiddle2",
                    "PathSectionBottomHorizontalMiddle3"
                }, Visibility.Hidden);
            }

            if (rowCount == 1)
            {
                SetVisibility(new[]
                {
                    "PathBottomHorizontal2", "PathSectionBottomHorizontal2",
                    "PathBottomHorizontal3", "PathSectionBottomHorizontal3",
                    "PathSectionBottomHorizontalMiddle2", "PathSectionBottomHorizontalMiddle3"
                }, Visibility.Hidden);
            }
            else if (rowCount == 2)
            {
                SetVisibility(new[]
                {
                    "PathBottomHorizontal3", "PathSectionBottomHorizontal3", "PathSectionBottomHorizontalMiddle3"
                }, Visibility.Hidden);
            }
        }

        /// <summary>
        /// P-shaped paths change Stroke only; their Fill is left as it was.
        /// </summary>
        private void GroupVerticalPshaped_OnMouseEnter(object sender, MouseEventArgs e)
        {
            SetColor(
                new[] { "PathLeftPshaped", "PathRightPshaped", "PathSectionLeftPshaped", "PathSectionRightPshaped" },
                _highlightBrush,
                setFill: false);
            PopupImage.PlacementTarget = GroupVerticalPshaped;
            PopupImage.IsOpen = true;
        }

        private void GroupVerticalPshaped_OnMouseLeave(object sender, MouseEventArgs e)
        {
            SetColor(
                new[] { "PathLeftPshaped", "PathRightPshaped", "PathSectionLeftPshaped", "PathSectionRightPshaped" },
                Resources["BlackBrush"] as Brush,
                setFill: false);
            PopupImage.IsOpen = false;
        }

        /// <summary>
        /// P-shaped bars have no count controls, so checking simply reveals every path matching the
        /// four names.
        /// </summary>
        private void ChkNeedPshapedVerticalRebars_OnChecked(object sender, RoutedEventArgs e)
        {
            ShowAllPshapedVerticalRebarsOnImage();
        }

        private void ChkNeedPshapedVerticalRebars_OnUnchecked(object sender, RoutedEventArgs e)
        {
            HideAllPshapedVerticalRebarsOnImage();
        }

        /// <summary>
        /// Highlights only the top U-shaped pair, stroke only, and moves the shared popup to this
        /// group.
        /// </summary>
        private void GroupHorizontalTopUShaped_OnMouseEnter(object sender, MouseEventArgs e)
        {
            SetColor(
                new[]
                {
                    "PathTopPshaped", "PathSectionTopPshaped"
                },
                _highlightBrush,
                setFill: false);
            PopupImage.PlacementTarget = GroupHorizontalTopUShaped;
            PopupImage.IsOpen = true;
        }

        private void GroupHorizontalTopUShaped_OnMouseLeave(object sender, MouseEventArgs e)
        {
            SetColor(
                new[]
                {
                    "PathTopPshaped", "PathBottomPshaped", "PathSectionTopPshaped", "PathSectionBottomPshaped"
                },
                Resources["BlackBrush"] as Brush,
                setFill: false);
            PopupImage.IsOpen = false;
        }

        private void GroupHorizontalBottomUShaped_OnMouseEnter(object sender, MouseEventArgs e)
        {
            SetColor(
                new[] { "PathBottomPshaped", "PathBottomPshaped", "PathSectionBottomPshaped", "PathSectionBottomPshaped" },
                _highlightBrush,
                setFill: false);
            PopupImage.PlacementTarget = GroupHorizontalBottomUShaped;
            PopupImage.IsOpen = true;
        }

        private void GroupHorizontalBottomUShaped_OnMouseLeave(object sender, MouseEventArgs e)
        {
            SetColor(
                new[] { "PathBottomPshaped", "PathBottomPshaped", "PathSectionBottomPshaped", "PathSectionBottomPshaped" },
                Resources["BlackBrush"] as Brush,
                setFill: false);
            PopupImage.IsOpen = false;
        }

        /// <summary>
        /// The top and bottom U-shaped sets toggle independently; each checkbox touches only its
        /// own pair of names.
        /// </summary>
        private void ChkNeedTopUShapedHorizontalRebars_OnChecked(object sender, RoutedEventArgs e)
        {
            ShowTopPshapedHorizontalRebarsOnImage();
        }

        private void ChkNeedTopUShapedHorizontalRebars_OnUnchecked(object sender, RoutedEventArgs e)
        {
            HideTopPshapedHorizontalRebarsOnImage();
        }

        private void ChkNeedBottomUShapedHorizontalRebars_OnChecked(object sender, RoutedEventArgs e)
        {
            ShowBottomPshapedHorizontalRebarsOnImage();
        }

        private void ChkNeedBottomUShapedHorizontalRebars_OnUnchecked(object sender, RoutedEventArgs e)
        {
            HideBottomPshapedHorizontalRebarsOnImage();
        }

        /// <summary>
        /// Unlike the straight bars, P-shaped parts are shown or hidden as whole sets, with no
        /// trimming by count.
        /// </summary>
        private void ShowAllPshapedVerticalRebarsOnImage()
        {
            SetVisibility(new[] { "PathLeftPshaped", "PathRightPshaped", "PathSectionLeftPshaped", "PathSectionRightPshaped" }, Visibility.Visible);
        }

        private void HideAllPshapedVerticalRebarsOnImage()
        {
            SetVisibility(new[] { "PathLeftPshaped", "PathRightPshaped", "PathSectionLeftPshaped", "PathSectionRightPshaped" }, Visibility.Hidden);
        }

        private void HideTopPshapedHorizontalRebarsOnImage()
        {
            SetVisibility(new[] { "PathTopPshaped", "PathSectionTopPshaped" }, Visibility.Hidden);
        }

        private void ShowTopPshapedHorizontalRebarsOnImage()
        {
            SetVisibility(new[] { "PathTopPshaped", "PathSectionTopPshaped" }, Visibility.Visible);
        }

        private void HideBottomPshapedHorizontalRebarsOnImage()
        {
            SetVisibility(new[] { "PathBottomPshaped", "PathSectionBottomPshaped" }, Visibility.Hidden);
        }

        private void ShowBottomPshapedHorizontalRebarsOnImage()
        {
            SetVisibility(new[] { "PathBottomPshaped", "PathSectionBottomPshaped" }, Visibility.Visible);
        }

        /// <summary>
        /// Diagonal bars are filled as well as stroked, because setFill keeps its default of true
        /// here.
        /// </summary>
        private void GroupTopDiagonalRebars_OnMouseEnter(object sender, MouseEventArgs e)
        {
            SetColor(new[] { "PathTopLeftDiagonalRebar", "PathTopRightDiagonalRebar" }, _highlightBrush);
            PopupImage.PlacementTarget = GroupTopDiagonalRebars;
            PopupImage.IsOpen = true;
        }

        private void GroupTopDiagonalRebars_OnMouseLeave(object sender, MouseEventArgs e)
        {
            SetColor(new[] { "PathTopLeftDiagonalRebar", "PathTopRightDiagonalRebar" }, Resources["BlackBrush"] as Brush);
            PopupImage.IsOpen = false;
        }

        private void GroupBottomDiagonalRebars_OnMouseEnter(object sender, MouseEventArgs e)
        {
            SetColor(new[] { "PathBottomLeftDiagonalRebar", "PathBottomRightDiagonalRebar" }, _highlightBrush);
            PopupImage.PlacementTarget = GroupBottomDiagonalRebars;
            PopupImage.IsOpen = true;
        }

        private void GroupBottomDiagonalRebars_OnMouseLeave(object sender, MouseEventArgs e)
        {
            SetColor(new[] { "PathBottomLeftDiagonalRebar", "PathBottomRightDiagonalRebar" }, Resources["BlackBrush"] as Brush);
            PopupImage.IsOpen = false;
        }

        /// <summary>
        /// Checking redraws the top diagonals from the row count; no stirrup set depends on them.
        /// </summary>
        private void ChkNeedTopDiagonalRebars_OnChecked(object sender, RoutedEventArgs e)
        {
            ShowTopDiagonalRebarsOnImageByRowCount();
        }

        private void ChkNeedTopDiagonalRebars_OnUnchecked(object sender, RoutedEventArgs e)
        {
            HideAllTopDiagonalRebarsOnImage();
        }

        /// <summary>
        /// Every row-count change rebuilds the top diagonals, so lowering and then raising the
        /// count brings back the rows hidden in between.
        /// </summary>
        private void TbTopDiagonalRowCount_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            ShowTopDiagonalRebarsOnImageByRowCount();
        }

        private void ChkNeedBottomDiagonalRebars_OnChecked(object sender, RoutedEventArgs e)
        {
            ShowBottomDiagonalRebarsOnImageByRowCount();
        }

        private void ChkNeedBottomDiagonalRebars_OnUnchecked(object sender, RoutedEventArgs e)
        {
            HideAllBottomDiagonalRebarsOnImage();
        }

        private void TbBottomDiagonalRowCount_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            ShowBottomDiagonalRebarsOnImageByRowCount();
        }

        private void ShowAllTopDiagonalRebarsOnImage()
        {
            SetVisibility(new[] { "PathTopLeftDiagonalRebar", "PathTopRightDiagonalRebar" }, Visibility.Visible);
        }

        private void HideAllTopDiagonalRebarsOnImage()
        {
            SetVisibility(new[] { "PathTopLeftDiagonalRebar", "PathTopRightDiagonalRebar" }, Visibility.Hidden);
        }

        /// <summary>
        /// Reveal-then-hide, as for the straight bars, but with only a row count: 1 hides rows 2
        /// and 3 on both sides, 2 hides row 3, and any other value shows all three.
        /// </summary>
        private void ShowTopDiagonalRebarsOnImageByRowCount()
        {
            if (ChkNeedTopDiagonalRebars.IsChecked != null && ChkNeedTopDiagonalRebars.IsChecked.Value == false)
            {
                HideAllTopDiagonalRebarsOnImage();
                return;
            }

            ShowAllTopDiagonalRebarsOnImage();
            // Holds the control itself, not its number; Value is read again for each comparison.
            var rowCount = TbTopDiagonalRowCount;
            if (rowCount.Value == 1)
            {
                SetVisibility(new[] { "PathTopLeftDiagonalRebar2", "PathTopRightDiagonalRebar2", "PathTopLeftDiagonalRebar3", "PathTopRightDiagonalRebar3" }, Visibility.Hidden);
            }
            else if (rowCount.Value == 2)
            {
                SetVisibility(new[] { "PathTopLeftDiagonalRebar3", "PathTopRightDiagonalRebar3" }, Visibility.Hidden);
            }
        }

        private void ShowAllBottomDiagonalRebarsOnImage()
        {
            SetVisibility(new[] { "PathBottomLeftDiagonalRebar", "PathBottomRightDiagonalRebar" }, Visibility.Visible);
        }

        private void HideAllBottomDiagonalRebarsOnImage()
        {
            SetVisibility(new[] { "PathBottomLeftDiagonalRebar", "PathBottomRightDiagonalRebar" }, Visibility.Hidden);
        }

        /// <summary>
        /// Bottom mirror of the top diagonal routine, using the bottom checkbox and row count.
        /// </summary>
        private void ShowBottomDiagonalRebarsOnImageByRowCount()
        {
            if (ChkNeedBottomDiagonalRebars.IsChecked != null && ChkNeedBottomDiagonalRebars.IsChecked.Value == false)
            {
                HideAllBottomDiagonalRebarsOnImage();
                return;
            }

            ShowAllBottomDiagonalRebarsOnImage();
            var rowCount = TbBottomDiagonalRowCount;
            if (rowCount.Value == 1)
            {
                SetVisibility(new[]
                {
                    "PathBottomLeftDiagonalRebar2", "PathBottomRightDiagonalRebar2",
                    "PathBottomLeftDiagonalRebar3", "PathBottomRightDiagonalRebar3"
                }, Visibility.Hidden);
            }
            else if (rowCount.Value == 2)
            {
                SetVisibility(new[] { "PathBottomLeftDiagonalRebar3", "PathBottomRightDiagonalRebar3" }, Visibility.Hidden);
            }
        }

        /// <summary>
        /// Elevation stirrups are stroked and filled, section stirrups only stroked. Both the
        /// two-rod and three-rod variants are coloured, whichever one is visible at the moment.
        /// </summary>
        private void GroupTopTiedStirrups_OnMouseEnter(object sender, MouseEventArgs e)
        {
            SetColor(new[] { "PathTopTiedStirrupOnThreeRods", "PathTopTiedStirrupOnTwoRods" }, _highlightBrush);
            SetColor(
                new[] { "PathSectionTopTiedStirrupOnThreeRods", "PathSectionTopTiedStirrupOnTwoRods" },
                _highlightBrush,
                setFill: false);
            PopupImage.PlacementTarget = GroupTopTiedStirrups;
            PopupImage.IsOpen = true;
        }

        /// <summary>
        /// Restores the same two groups with the same fill rule used when highlighting, so
        /// elevation fills go back to BlackBrush while section fills are left alone.
        /// </summary>
        private void GroupTopTiedStirrups_OnMouseLeave(object sender, MouseEventArgs e)
        {
            SetColor(new[] { "PathTopTiedStirrupOnThreeRods", "PathTopTiedStirrupOnTwoRods" }, Resources["BlackBrush"] as Brush);
            SetColor(
                new[] { "PathSectionTopTiedStirrupOnThreeRods", "PathSectionTopTiedStirrupOnTwoRods" },
                Resources["BlackBrush"] as Brush,
                setFill: false);
            PopupImage.IsOpen = false;
        }

        private void GroupBottomTiedStirrups_OnMouseEnter(object sender, MouseEventArgs e)
        {
            SetColor(new[] { "PathBottomTiedStirrupOnThreeRods", "PathBottomTiedStirrupOnTwoRods" }, _highlightBrush);
            SetColor(
                new[] { "PathSectionBottomTiedStirrupOnThreeRods", "PathSectionBottomTiedStirrupOnTwoRods" },
                _highlightBrush,
                setFill: false);
            PopupImage.PlacementTarget = GroupBottomTiedStirrups;
            PopupImage.IsOpen = true;
        }

        private void GroupBottomTiedStirrups_OnMouseLeave(object sender, MouseEventArgs e)
        {
            SetColor(
                new[] { "PathBottomTiedStirrupOnThreeRods", "PathBottomTiedStirrupOnTwoRods" },
                Resources["BlackBrush"] as Brush);
            SetColor(
                new[] { "PathSectionBottomTiedStirrupOnThreeRods", "PathSectionBottomTiedStirrupOnTwoRods" },
                Resources["BlackBrush"] as Brush,
                setFill: false);
            PopupImage.IsOpen = false;
        }

        /// <summary>
        /// Covers left and right sides in one call each, since the vertical stirrups are drawn on
        /// both sides of the opening.
        /// </summary>
        private void GroupVerticalTiedStirrups_OnMouseEnter(object sender, MouseEventArgs e)
        {
            SetColor(
                new[]
                {
                    "PathLeftTiedStirrupOnThreeRods", "PathLeftTiedStirrupOnTwoRods",
                    "PathRightTiedStirrupOnThreeRods", "PathRightTiedStirrupOnTwoRods"
                },
                _highlightBrush);
            SetColor(
                new[]
                {
                    "PathSectionLeftTiedStirrupOnThreeRods", "PathSectionLeftTiedStirrupOnTwoRods",
                    "PathSectionRightTiedStirrupOnThreeRods", "PathSectionRightTiedStirrupOnTwoRods"
                },
                _highlightBrush,
                setFill: false);
            PopupImage.PlacementTarget = GroupVerticalTiedStirrups;
            PopupImage.IsOpen = true;
        }

        private void GroupVerticalTiedStirrups_OnMouseLeave(object sender, MouseEventArgs e)
        {
            SetColor(
                new[]
                {
                    "PathLeftTiedStirrupOnThreeRods", "PathLeftTiedStirrupOnTwoRods",
                    "PathRightTiedStirrupOnThreeRods", "PathRightTiedStirrupOnTwoRods"
                },
                Resources["BlackBrush"] as Brush);
            SetColor(
                new[]
                {
                    "PathSectionLeftTiedStirrupOnThreeRods", "PathSectionLeftTiedStirrupOnTwoRods",
                    "PathSectionRightTiedStirrupOnThreeRods", "PathSectionRightTiedStirrupOnTwoRods"
                },
                Resources["BlackBrush"] as Brush,
                setFill: false);
            PopupImage.IsOpen = false;
        }

        /// <summary>
        /// Checking runs the full stirrup routine, which also re-applies the row-count trimming and
        /// the layout choice.
        /// </summary>
        private void ChkTopTiedStirrups_OnChecked(object sender, RoutedEventArgs e)
        {
            ShowTopTiedStirrupsOnImage();
        }

        private void ChkTopTiedStirrups_OnUnchecked(object sender, RoutedEventArgs e)
        {
            HideTopTiedStirrupsOnImage();
        }

        /// <summary>
        /// Changing the layout recomputes visibility from the full set, so switching away from
        /// ByOpeningSide brings back the ByRodsSize paths that the previous choice hid.
        /// </summary>
        private void CbTopTiedStirrupsLayout_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ShowTopTiedStirrupsOnImage();
        }

        private void ChkBottomTiedStirrups_OnChecked(object sender, RoutedEventArgs e)
        {
            ShowBottomTiedStirrupsOnImage();
        }

        private void ChkBottomTiedStirrups_OnUnchecked(object sender, RoutedEventArgs e)
        {
            HideBottomTiedStirrupsOnImage();
        }

        private void CbBottomTiedStirrupsLayout_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ShowBottomTiedStirrupsOnImage();
        }

        private void CbVerticalTiedStirrupsLayout_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ShowVerticalTiedStirrupsOnImage();
        }

        private void ChkVerticalTiedStirrups_OnChecked(object sender, RoutedEventArgs e)
        {
            ShowVerticalTiedStirrupsOnImage();
        }

        private void ChkVerticalTiedStirrups_OnUnchecked(object sender, RoutedEventArgs e)
        {
            HideVerticalTiedStirrupsOnImage();
        }

        /// <summary>
        /// Substring matching means this also hides the ByRodsSize variants, for example
        /// PathTopTiedStirrupOnTwoRodsByRodsSize.
        /// </summary>
        private void HideTopTiedStirrupsOnImage()
        {
            SetVisibility(new[]
            {
                "PathTopTiedStirrupOnThreeRods", "PathSectionTopTiedStirrupOnThreeRods",
                "PathTopTiedStirrupOnTwoRods", "PathSectionTopTiedStirrupOnTwoRods"
            }, Visibility.Hidden);
        }

        /// <summary>
        /// Reveals everything and then trims: row count 1 hides all top stirrups, 2 keeps the
        /// two-rod shape, and any other count keeps the three-rod shape. Worked case: row count 3
        /// with ByOpeningSide leaves PathTopTiedStirrupOnThreeRods and its section visible and
        /// hides PathTopTiedStirrupOnThreeRodsByRodsSize.
        /// </summary>
        private void ShowTopTiedStirrupsOnImage()
        {
            // Only an explicit false exits, and it exits without hiding anything; hiding is left
            // to the Unchecked handler.
            if (ChkTopTiedStirrups.IsChecked == false)
                return;

            SetVisibility(new[]
            {
                "PathTopTiedStirrupOnThreeRods", "PathSectionTopTiedStirrupOnThreeRods",
                "PathTopTiedStirrupOnTwoRods", "PathSectionTopTiedStirrupOnTwoRods"
            }, Visibility.Visible);
            var horizontalRodsCount = TbTopHorizontalRowCount.Value;
            if (horizontalRodsCount == 1)
            {
                HideTopTiedStirrupsOnImage();
            }
            else
            {
                if (horizontalRodsCount == 2)
                {
                    SetVisibility(new[]
                    {
                        "PathTopTiedStirrupOnThreeRods", "PathSectionTopTiedStirrupOnThreeRods",
                    }, Visibility.Hidden);
                }
                else
                {
                    SetVisibility(new[]
                    {
                        "PathTopTiedStirrupOnTwoRods", "PathSectionTopTiedStirrupOnTwoRods"
                    }, Visibility.Hidden);
                }

                // The cast relies on the combo items being listed in the same order as the enum's
                // numeric values; any index other than ByOpeningSide's value keeps the ByRodsSize
                // paths.
                var tiedStirrupLayout = (OpeningTiedStirrupLayout)CbTopTiedStirrupsLayout.SelectedIndex;
                if (tiedStirrupLayout == OpeningTiedStirrupLayout.ByOpeningSide)
                {
                    SetVisibility(new[]
                    {
                        "PathTopTiedStirrupOnTwoRodsByRodsSize", "PathTopTiedStirrupOnThreeRodsByRodsSize"
                    }, Visibility.Hidden);
                }
            }
        }

        private void HideBottomTiedStirrupsOnImage()
        {
            SetVisibility(new[]
            {
                "PathBottomTiedStirrupOnThreeRods", "PathSectionBottomTiedStirrupOnThreeRods",
                "PathBottomTiedStirrupOnTwoRods", "PathSectionBottomTiedStirrupOnTwoRods"
            }, Visibility.Hidden);
        }

        /// <summary>
        /// Bottom counterpart: the same three-way trim on the bottom row count, followed by the
        /// same layout check against the bottom combo box.
        /// </summary>
        private void ShowBottomTiedStirrupsOnImage()
        {
            if (ChkBottomTiedStirrups.IsChecked == false)
                return;

            SetVisibility(new[]
            {
                "PathBottomTiedStirrupOnThreeRods", "PathSectionBottomTiedStirrupOnThreeRods",
                "PathBottomTiedStirrupOnTwoRods", "PathSectionBottomTiedStirrupOnTwoRods"
            }, Visibility.Visible);
            var horizontalRodsCount = TbBottomHorizontalRowCount.Value;
            if (horizontalRodsCount == 1)
            {
                HideBottomTiedStirrupsOnImage();
            }
            else
            {
                if (horizontalRodsCount == 2)
                {
                    SetVisibility(new[]
                    {
                        "PathBottomTiedStirrupOnThreeRods", "PathSectionBottomTiedStirrupOnThreeRods",
                    }, Visibility.Hidden);
                }
                else
                {
                    SetVisibility(new[]
                    {
                        "PathBottomTiedStirrupOnTwoRods", "PathSectionBottomTiedStirrupOnTwoRods"
                    }, Visibility.Hidden);
                }

                var tiedStirrupLayout = (OpeningTiedStirrupLayout)CbBottomTiedStirrupsLayout.SelectedIndex;
                if (tiedStirrupLayout == OpeningTiedStirrupLayout.ByOpeningSide)
                {
                    SetVisibility(new[]
                    {
                        "PathBottomTiedStirrupOnTwoRodsByRodsSize", "PathBottomTiedStirrupOnThreeRodsByRodsSize"
                    }, Visibility.Hidden);
                }
            }
        }

        private void HideVerticalTiedStirrupsOnImage()
        {
            SetVisibility(new[]
            {
                "PathLeftTiedStirrupOnThreeRods", "PathSectionLeftTiedStirrupOnThreeRods", "PathLeftTiedStirrupOnTwoRods", "PathSectionLeftTiedStirrupOnTwoRods",
                "PathRightTiedStirrupOnThreeRods", "PathSectionRightTiedStirrupOnThreeRods", "PathRightTiedStirrupOnTwoRods", "PathSectionRightTiedStirrupOnTwoRods"
            }, Visibility.Hidden);
        }

        /// <summary>
        /// Same scheme applied to both sides at once and keyed to the vertical row count; a count
        /// of 2 keeps the two-rod shape on left and right.
        /// </summary>
        private void ShowVerticalTiedStirrupsOnImage()
        {
            if (ChkVerticalTiedStirrups.IsChecked == false)
                return;

            SetVisibility(new[]
            {
                "PathLeftTiedStirrupOnThreeRods", "PathSectionLeftTiedStirrupOnThreeRods", "PathLeftTiedStirrupOnTwoRods", "PathSectionLeftTiedStirrupOnTwoRods",
                "PathRightTiedStirrupOnThreeRods", "PathSectionRightTiedStirrupOnThreeRods", "PathRightTiedStirrupOnTwoRods", "PathSectionRightTiedStirrupOnTwoRods"
            }, Visibility.Visible);

            // Despite its name, this holds the vertical row count, the same value the vertical
            // bars use to decide how many rows to draw.
            var verticalRodsCount = TbVerticalRowCount.Value;
            if (verticalRodsCount == 1)
            {
                HideVerticalTiedStirrupsOnImage();
            }
            else
            {
                if (verticalRodsCount == 2)
                {
                    SetVisibility(new[]
                    {
                        "PathLeftTiedStirrupOnThreeRods", "PathSectionLeftTiedStirrupOnThreeRods",
                        "PathRightTiedStirrupOnThreeRods", "PathSectionRightTiedStirrupOnThreeRods"
                    }, Visibility.Hidden);
                }
                else
                {
                    SetVisibility(new[]
                    {
                        "PathLeftTiedStirrupOnTwoRods", "PathSectionLeftTiedStirrupOnTwoRods",
                        "PathRightTiedStirrupOnTwoRods", "PathSectionRightTiedStirrupOnTwoRods"
                    }, Visibility.Hidden);
                }

                // A ByOpeningSide layout hides all four side-specific ByRodsSize variants, left
                // and right, two-rod and three-rod.
                var tiedStirrupLayout = (OpeningTiedStirrupLayout)CbVerticalTiedStirrupsLayout.SelectedIndex;
                if (tiedStirrupLayout == OpeningTiedStirrupLayout.ByOpeningSide)
                {
                    SetVisibility(new[]
                    {
                        "PathLeftTiedStirrupOnTwoRodsByRodsSize", "PathLeftTiedStirrupOnThreeRodsByRodsSize",
                        "PathRightTiedStirrupOnTwoRodsByRodsSize", "PathRightTiedStirrupOnThreeRodsByRodsSize"
                    }, Visibility.Hidden);
                }
            }
        }

        /// <summary>
        /// Selects every Path found by FindChildren whose Name contains any of the given parts, so
        /// one entry covers numbered and suffixed variants; an empty array selects nothing. Stroke
        /// always changes, and Fill changes only when setFill is true.
        /// </summary>
        private void SetColor(string[] namePart, Brush brush, bool setFill = true)
        {
            foreach (var path in this.FindChildren<Path>().Where(p => namePart.Any(n => p.Name.Contains(n))))
            {
                path.Stroke = brush;
                if (setFill)
                    path.Fill = brush;
            }
        }

        /// <summary>
        /// Same selection rule as SetColor; each call runs FindChildren again, so handlers with
        /// several calls walk the children several times.
        /// </summary>
        private void SetVisibility(string[] namePart, Visibility visibility)
        {
            foreach (var path in this.FindChildren<Path>().Where(p => namePart.Any(n => p.Name.Contains(n))))
            {
                path.Visibility = visibility;
            }
        }
    }
}
