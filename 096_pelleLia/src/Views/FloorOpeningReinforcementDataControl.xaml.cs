/*
 * Drives the reinforcement preview picture of a floor-opening setup control by showing, hiding and
 * recoloring WPF Path shapes that it finds by name. Checkbox, row-count and layout handlers call
 * Show...ByRowCount and Show...TiedStirrups methods. Each of those first makes a whole family of
 * paths visible and then hides the extras that the current control state excludes, so the result
 * depends only on that state and not on what was shown before. SetVisibility and SetColor match
 * names by substring, so a base name also reaches its numbered, Middle and ByRodsSize variants.
 * Hover handlers share one popup and highlight with a brush chosen from the theme whenever the
 * DataContext changes.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using pelleLia.Application;
using pelleLia.Enums;
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;
using ModPlusStyle.Controls;
#pragma warning disable 1591

namespace pelleLia.Views
{
    public partial class FloorOpeningReinforcementDataControl
    {
        /// <summary>
        /// Brush used to highlight the hovered group. It stays null until the first
        /// DataContextChanged, where it is chosen from the current theme, so the hover handlers
        /// rely on that event having already run.
        /// </summary>
        private SolidColorBrush? _highlightBrush;
        
        public FloorOpeningReinforcementDataControl()
        {
            InitializeComponent();

            // Applies the shared style and then the language provider to this control's own
            // resource dictionary, which is only populated once InitializeComponent has run above.
            ModPlusAPI.Windows.Helpers.WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);

            // The input grids stay collapsed until a data context arrives; the DataContextChanged
            // handler below reveals them.
            ChangeSetupGridsVisibility(false);

            // Starts the picture with every reinforcement family hidden, whatever the XAML
            // declares. The checkbox, row-count and layout handlers then reveal only the families
            // that apply.
            HideAllVerticalRebarsOnImage();
            HideAllTopHorizontalRebarsOnImage();
            HideAllBottomHorizontalRebarsOnImage();
            HideAllUShapedVerticalRebarsOnImage();
            HideTopUShapedHorizontalRebarsOnImage();
            HideBottomUShapedHorizontalRebarsOnImage();
            HideTopTiedStirrupsOnImage();
            HideBottomTiedStirrupsOnImage();
            HideVerticalTiedStirrupsOnImage();
            HideAllTopDiagonalRebarsOnImage();
            HideAllBottomDiagonalRebarsOnImage();

            // Runs on every DataContext change, so the theme is read again each time. Setting the
            // DataContext back to null collapses the input grids again.
            DataContextChanged += (_, _) =>
            {
                // GreenYellow on a dark theme and Red on a light one. In both cases the highlight
                // is a fixed color distinct from the BlackBrush resting color.
                _highlightBrush = Application.Command.IsDarkTheme() 
                    ? Brushes.GreenYellow 
                    : Brushes.Red;

                ChangeSetupGridsVisibility(DataContext != null);
            };
        }

        /// <summary>
        /// Finds grids only by the "SetupGrid" name prefix, so a grid renamed without that prefix
        /// is no longer toggled. Collapsed grids take no layout space while no data is bound.
        /// </summary>
        private void ChangeSetupGridsVisibility(bool isVisible)
        {
            // Изменим флаг видимости для всех гридов с исходными данными
            foreach (Grid grid in this.FindChildren<Grid>().Where(g => g.Name.StartsWith("SetupGrid")))
            {
                grid.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Highlights every longitudinal bar on both faces, in plan and in section, while the mouse
        /// is over the longitudinal group.
        /// </summary>
        private void GroupLongitudinal_OnMouseEnter(object sender, MouseEventArgs e)
        {
            // Because matching is by substring, these four base names also hit the numbered rows
            // and the section Middle paths, such as PathTopHorizontal2 or
            // PathSectionTopHorizontalMiddle3. Both stroke and fill are recolored.
            SetColor(
                new[] { "PathTopHorizontal", "PathSectionTopHorizontal", "PathBottomHorizontal", "PathSectionBottomHorizontal" },
                _highlightBrush!);
            // A single popup serves every group. Its placement target is moved before it opens so
            // that it appears next to the group under the mouse.
            PopupImage.PlacementTarget = GroupLongitudinal;
            PopupImage.IsOpen = true;
        }

        private void GroupLongitudinal_OnMouseLeave(object sender, MouseEventArgs e)
        {
            SetColor(
                new[] { "PathTopHorizontal", "PathSectionTopHorizontal", "PathBottomHorizontal", "PathSectionBottomHorizontal" },
                Resources["BlackBrush"] as Brush);
            PopupImage.IsOpen = false;
        }

        private void GroupTransverse_OnMouseEnter(object sender, MouseEventArgs e)
        {
            SetColor(
                new[] { "PathLeftVertical", "PathRightVertical", "PathSectionLeftVertical", "PathSectionRightVertical" },
                _highlightBrush!);
            PopupImage.PlacementTarget = GroupTransverse;
            PopupImage.IsOpen = true;
        }

        private void GroupTransverse_OnMouseLeave(object sender, MouseEventArgs e)
        {
            SetColor(
                new[] { "PathLeftVertical", "PathRightVertical", "PathSectionLeftVertical", "PathSectionRightVertical" },
                Resources["BlackBrush"] as Brush);
            PopupImage.IsOpen = false;
        }

        /// <summary>
        /// Shows the top and bottom bars according to the row count, and the top tied stirrups,
        /// which are still filtered by their own checkbox and layout.
        /// </summary>
        private void ChkNeedLongitudinalRebars_OnChecked(object sender, RoutedEventArgs e)
        {
            ShowTopHorizontalRebarsOnImageByRowCount();
            ShowTopTiedStirrupsOnImage();
            ShowBottomHorizontalRebarsOnImageByRowCount();
        }

        /// <summary>
        /// Hides both faces of longitudinal bars together with the top tied stirrups.
        /// </summary>
        private void ChkNeedLongitudinalRebars_OnUnchecked(object sender, RoutedEventArgs e)
        {
            HideAllTopHorizontalRebarsOnImage();
            HideTopTiedStirrupsOnImage();
            HideAllBottomHorizontalRebarsOnImage();
        }

        /// <summary>
        /// A row-count change refreshes both faces and both stirrup sets, because the stirrup
        /// variant (on two rods or on three rods) follows the same row count.
        /// </summary>
        private void TbLongitudinalRowCount_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            ShowTopHorizontalRebarsOnImageByRowCount();
            ShowTopTiedStirrupsOnImage();
            ShowBottomHorizontalRebarsOnImageByRowCount();
            ShowBottomTiedStirrupsOnImage();
        }

        /// <summary>
        /// Shows the vertical bars filtered by the transverse row count, plus the vertical tied
        /// stirrups.
        /// </summary>
        private void ChkNeedTransverseRebars_OnChecked(object sender, RoutedEventArgs e)
        {
            ShowVerticalRebarsOnImageByRowCount();
            ShowVerticalTiedStirrupsOnImage();
        }

        private void ChkNeedTransverseRebars_OnUnchecked(object sender, RoutedEventArgs e)
        {
            HideAllVerticalRebarsOnImage();
            HideVerticalTiedStirrupsOnImage();
        }

        /// <summary>
        /// The transverse row count drives both the vertical bar rows and the vertical stirrup
        /// variant, so both are refreshed.
        /// </summary>
        private void TbTransverseRowCount_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            ShowVerticalRebarsOnImageByRowCount();
            ShowVerticalTiedStirrupsOnImage();
        }

        private void ShowAllVerticalRebarsOnImage()
        {
            SetVisibility(
                new[] { "PathLeftVertical", "PathRightVertical", "PathSectionLeftVertical", "PathSectionRightVertical" },
                Visibility.Visible);
        }

        private void HideAllVerticalRebarsOnImage()
        {
            SetVisibility(
                new[] { "PathLeftVertical", "PathRightVertical", "PathSectionLeftVertical", "PathSectionRightVertical" },
                Visibility.Hidden);
        }

        /// <summary>
        /// With the transverse checkbox unchecked or indeterminate (GetValueOrDefault gives false),
        /// all vertical paths are hidden. Otherwise everything is shown first and then trimmed by
        /// row count. With 2 rows, the ...3 and Middle3 paths are hidden and rows 1 and 2 remain.
        /// With 1 row, both ...2 and ...3 go. Any other value, including 3 or null, leaves all rows
        /// visible.
        /// </summary>
        private void ShowVerticalRebarsOnImageByRowCount()
        {
            if (!ChkCreateTransverseRebars.IsChecked.GetValueOrDefault())
            {
                HideAllVerticalRebarsOnImage();
                return;
            }

            ShowAllVerticalRebarsOnImage();

            // Value is a double?, so the integer cases compare as 1.0 and 2.0. A null value or a
            // fractional one matches no case.
            switch (TbTransverseRowCount.Value)
            {
                case 1:
                    SetVisibility(
                        new[]
                        {
                            "PathLeftVertical2", "PathRightVertical2",
                            "PathSectionLeftVertical2", "PathSectionRightVertical2",
                            "PathLeftVertical3", "PathRightVertical3",
                            "PathSectionLeftVertical3", "PathSectionRightVertical3",
                            "PathSectionLeftVerticalMiddle2", "PathSectionRightVerticalMiddle2",
                            "PathSectionLeftVerticalMiddle3", "PathSectionRightVerticalMiddle3"
                        },
                        Visibility.Hidden);
                    break;
                case 2:
                    SetVisibility(
                        new[]
                        {
                            "PathLeftVertical3", "PathRightVertical3", "PathSectionLeftVertical3", "PathSectionRightVertical3",
                            "PathSectionLeftVerticalMiddle3", "PathSectionRightVerticalMiddle3"
                        },
                        Visibility.Hidden);
                    break;
            }
        }

        /// <summary>
        /// The base names also match the numbered and Middle top paths, so this reveals every top
        /// row at once.
        /// </summary>
        private void ShowAllTopHorizontalRebarsOnImage()
        {
            SetVisibility(
                new[] { "PathTopHorizontal", "PathSectionTopHorizontal" },
                Visibility.Visible);
        }
        
        private void ShowAllBottomHorizontalRebarsOnImage()
        {
            SetVisibility(
                new[] { "PathBottomHorizontal", "PathSectionBottomHorizontal" },
                Visibility.Visible);
        }

        private void HideAllTopHorizontalRebarsOnImage()
        {
            SetVisibility(
                new[] { "PathTopHorizontal", "PathSectionTopHorizontal" },
                Visibility.Hidden);
        }

        private void HideAllBottomHorizontalRebarsOnImage()
        {
            SetVisibility(
                new[] { "PathBottomHorizontal", "PathSectionBottomHorizontal" },
                Visibility.Hidden);
        }

        /// <summary>
        /// Same show-all-then-trim pattern as the vertical bars, applied to the top face. For
        /// example, row count 2 hides only PathTopHorizontal3, its section path and Middle3.
        /// </summary>
        private void ShowTopHorizontalRebarsOnImageByRowCount()
        {
            if (!ChkCreateLongitudinalRebars.IsChecked.GetValueOrDefault())
            {
                HideAllTopHorizontalRebarsOnImage();
                return;
            }

            ShowAllTopHorizontalRebarsOnImage();

            switch (TbLongitudinalRowCount.Value)
            {
                case 1:
                    SetVisibility(
                        new[]
                        {
                            "PathTopHorizontal2", "PathSectionTopHorizontal2",
                            "PathTopHorizontal3", "PathSectionTopHorizontal3",
                            "PathSectionTopHorizontalMiddle2", "PathSectionTopHorizontalMiddle3"
                        },
                        Visibility.Hidden);
                    break;
                case 2:
                    SetVisibility(
                        new[] { "PathTopHorizontal3", "PathSectionTopHorizontal3", "PathSectionTopHorizontalMiddle3" },
                        Visibility.Hidden);
                    break;
            }
        }

        /// <summary>
        /// Mirrors the top-face logic for the bottom face, using the same longitudinal checkbox and
        /// row count.
        /// </summary>
        private void ShowBottomHorizontalRebarsOnImageByRowCount()
        {
            if (!ChkCreateLongitudinalRebars.IsChecked.GetValueOrDefault())
            {
                HideAllBottomHorizontalRebarsOnImage();
                return;
            }

            ShowAllBottomHorizontalRebarsOnImage();

            switch (TbLongitudinalRowCount.Value)
            {
                case 1:
                    SetVisibility(
                        new[]
                        {
                            "PathBottomHorizontal2", "PathSectionBottomHorizontal2",
                            "PathBottomHorizontal3", "PathSectionBottomHorizontal3",
                            "PathSectionBottomHorizontalMiddle2", "PathSectionBottomHorizontalMiddle3"
                        },
                        Visibility.Hidden);
                    break;
                case 2:
                    SetVisibility(
                        new[]
                        {
                            "PathBottomHorizontal3", "PathSectionBottomHorizontal3", "PathSectionBottomHorizontalMiddle3"
                        },
                        Visibility.Hidden);
                    break;
            }
        }

        /// <summary>
        /// U-shaped paths are recolored by stroke only, so their fill keeps its current value.
        /// </summary>
        private void GroupLongitudinalUShaped_OnMouseEnter(object sender, MouseEventArgs e)
        {
            SetColor(
                new[] { "PathLeftPshaped", "PathRightPshaped", "PathSectionLeftPshaped", "PathSectionRightPshaped" },
                _highlightBrush!,
                false);
            PopupImage.PlacementTarget = GroupLongUShaped;
            PopupImage.IsOpen = true;
        }

        private void GroupLongitudinalUShaped_OnMouseLeave(object sender, MouseEventArgs e)
        {
            SetColor(
                new[] { "PathLeftPshaped", "PathRightPshaped", "PathSectionLeftPshaped", "PathSectionRightPshaped" },
                Resources["BlackBrush"] as Brush,
                false);
            PopupImage.IsOpen = false;
        }

        private void ChkNeedLongitudinalUShapedRebars_OnChecked(object sender, RoutedEventArgs e)
        {
            // U-shaped families have no row count, so checking simply shows the whole family.
            ShowAllUShapedVerticalRebarsOnImage();
        }

        private void ChkNeedLongitudinalUShapedRebars_OnUnchecked(object sender, RoutedEventArgs e)
        {
            HideAllUShapedVerticalRebarsOnImage();
        }

        /// <summary>
        /// Highlights the top and bottom U-shaped paths in plan and section, outline only.
        /// </summary>
        private void GroupTransverseUShaped_OnMouseEnter(object sender, MouseEventArgs e)
        {
            SetColor(
                new[] { "PathTopPshaped", "PathSectionTopPshaped", "PathBottomPshaped", "PathSectionBottomPshaped" },
                _highlightBrush!,
                false);
            PopupImage.PlacementTarget = GroupTransUShaped;
            PopupImage.IsOpen = true;
        }

        private void GroupTransverseUShaped_OnMouseLeave(object sender, MouseEventArgs e)
        {
            SetColor(
                new[]
                {
                    "PathTopPshaped", "PathBottomPshaped", "PathSectionTopPshaped", "PathSectionBottomPshaped",
                    "PathBottomPshaped", "PathBottomPshaped", "PathSectionBottomPshaped", "PathSectionBottomPshaped"
                },
                Resources["BlackBrush"] as Brush,
                false);
            PopupImage.IsOpen = false;
        }

        /// <summary>
        /// The transverse U-shaped family is split into top and bottom halves, and both are toggled
        /// together.
        /// </summary>
        private void ChkNeedTransverseUShapedRebars_OnChecked(object sender, RoutedEventArgs e)
        {
            ShowTopUShapedHorizontalRebarsOnImage();
            ShowBottomUShapedHorizontalRebarsOnImage();
        }

        private void ChkNeedTransverseUShapedRebars_OnUnchecked(object sender, RoutedEventArgs e)
        {
            HideTopUShapedHorizontalRebarsOnImage();
            HideBottomUShapedHorizontalRebarsOnImage();
        }

        /// <summary>
        /// Covers the left and right U-shaped paths and, by substring, any variants of those names.
        /// </summary>
        private void ShowAllUShapedVerticalRebarsOnImage()
        {
            SetVisibility(
                new[] { "PathLeftPshaped", "PathRightPshaped", "PathSectionLeftPshaped", "PathSectionRightPshaped" },
                Visibility.Visible);
        }

        private void HideAllUShapedVerticalRebarsOnImage()
        {
            SetVisibility(
                new[] { "PathLeftPshaped", "PathRightPshaped", "PathSectionLeftPshaped", "PathSectionRightPshaped" },
                Visibility.Hidden);
        }

        private void HideTopUShapedHorizontalRebarsOnImage()
        {
            SetVisibility(
                new[] { "PathTopPshaped", "PathSectionTopPshaped" },
                Visibility.Hidden);
        }

        private void ShowTopUShapedHorizontalRebarsOnImage()
        {
            SetVisibility(
                new[] { "PathTopPshaped", "PathSectionTopPshaped" },
                Visibility.Visible);
        }

        private void HideBottomUShapedHorizontalRebarsOnImage()
        {
            SetVisibility(
                new[] { "PathBottomPshaped", "PathSectionBottomPshaped" },
                Visibility.Hidden);
        }
        
        private void ShowBottomUShapedHorizontalRebarsOnImage()
        {
            SetVisibility(
                new[] { "PathBottomPshaped", "PathSectionBottomPshaped" },
                Visibility.Visible);
        }

        /// <summary>
        /// Highlights the diagonal bars at all four corners, including their numbered rows, with
        /// stroke and fill.
        /// </summary>
        private void GroupDiagonalRebars_OnMouseEnter(object sender, MouseEventArgs e)
        {
            SetColor(
                new[] { "PathTopLeftDiagonalRebar", "PathTopRightDiagonalRebar" },
                _highlightBrush!);
            SetColor(
                new[] { "PathBottomLeftDiagonalRebar", "PathBottomRightDiagonalRebar" },
                _highlightBrush!);
            PopupImage.PlacementTarget = GroupDiagonalRebars;
            PopupImage.IsOpen = true;
        }

        private void GroupDiagonalRebars_OnMouseLeave(object sender, MouseEventArgs e)
        {
            SetColor(
                new[] { "PathTopLeftDiagonalRebar", "PathTopRightDiagonalRebar" },
                Resources["BlackBrush"] as Brush);
            SetColor(
                new[] { "PathBottomLeftDiagonalRebar", "PathBottomRightDiagonalRebar" },
                Resources["BlackBrush"] as Brush);
            PopupImage.IsOpen = false;
        }

        /// <summary>
        /// Both corners are filtered by the diagonal row count rather than shown in full.
        /// </summary>
        private void ChkNeedDiagonalRebars_OnChecked(object sender, RoutedEventArgs e)
        {
            ShowTopDiagonalRebarsOnImageByRowCount();
            ShowBottomDiagonalRebarsOnImageByRowCount();
        }

        private void ChkNeedDiagonalRebars_OnUnchecked(object sender, RoutedEventArgs e)
        {
            HideAllTopDiagonalRebarsOnImage();
            HideAllBottomDiagonalRebarsOnImage();
        }

        private void TbDiagonalRowCount_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            ShowTopDiagonalRebarsOnImageByRowCount();
            ShowBottomDiagonalRebarsOnImageByRowCount();
        }

        /// <summary>
        /// The two base names also match the ...2 and ...3 diagonal rows, so every top diagonal row
        /// becomes visible.
        /// </summary>
        private void ShowAllTopDiagonalRebarsOnImage()
        {
            SetVisibility(
                new[] { "PathTopLeftDiagonalRebar", "PathTopRightDiagonalRebar" },
                Visibility.Visible);
        }

        private void HideAllTopDiagonalRebarsOnImage()
        {
            SetVisibility(
                new[] { "PathTopLeftDiagonalRebar", "PathTopRightDiagonalRebar" },
                Visibility.Hidden);
        }

        /// <summary>
        /// Same pattern as the straight bars. Hidden entirely when the diagonal checkbox is not
        /// checked. With row count 1, rows 2 and 3 of both top corners are hidden. With 2, only row
        /// 3 is hidden. Any other value shows every row.
        /// </summary>
        private void ShowTopDiagonalRebarsOnImageByRowCount()
        {
            if (!ChkCreateDiagonalRebars.IsChecked.GetValueOrDefault())
            {
                HideAllTopDiagonalRebarsOnImage();
                return;
            }

            ShowAllTopDiagonalRebarsOnImage();

            switch (TbDiagonalRowCount.Value)
            {
                case 1:
                    SetVisibility(
                        new[] { "PathTopLeftDiagonalRebar2", "PathTopRightDiagonalRebar2", "PathTopLeftDiagonalRebar3", "PathTopRightDiagonalRebar3" },
                        Visibility.Hidden);
                    break;
                case 2:
                    SetVisibility(
                        new[] { "PathTopLeftDiagonalRebar3", "PathTopRightDiagonalRebar3" },
                        Visibility.Hidden);
                    break;
            }
        }

        private void ShowAllBottomDiagonalRebarsOnImage()
        {
            SetVisibility(
                new[] { "PathBottomLeftDiagonalRebar", "PathBottomRightDiagonalRebar" },
                Visibility.Visible);
        }

        private void HideAllBottomDiagonalRebarsOnImage()
        {
            SetVisibility(
                new[] { "PathBottomLeftDiagonalRebar", "PathBottomRightDiagonalRebar" },
                Visibility.Hidden);
        }

        /// <summary>
        /// Bottom counterpart of the top diagonal logic, using the same checkbox and row count.
        /// </summary>
        private void ShowBottomDiagonalRebarsOnImageByRowCount()
        {
            if (!ChkCreateDiagonalRebars.IsChecked.GetValueOrDefault())
            {
                HideAllBottomDiagonalRebarsOnImage();
                return;
            }

            ShowAllBottomDiagonalRebarsOnImage();

            switch (TbDiagonalRowCount.Value)
            {
                case 1:
                    SetVisibility(
                        new[] { "PathBottomLeftDiagonalRebar2", "PathBottomRightDiagonalRebar2", "PathBottomLeftDiagonalRebar3", "PathBottomRightDiagonalRebar3" },
                        Visibility.Hidden);
                    break;
                case 2:
                    SetVisibility(
                        new[] { "PathBottomLeftDiagonalRebar3", "PathBottomRightDiagonalRebar3" },
                        Visibility.Hidden);
                    break;
            }
        }

        /// <summary>
        /// Plan stirrup paths get stroke and fill, while the section stirrup paths below get stroke
        /// only. The base names also reach the ...ByRodsSize plan variants.
        /// </summary>
        private void GroupLongitudinalTiedStirrups_OnMouseEnter(object sender, MouseEventArgs e)
        {
            SetColor(
                new[]
                {
                    "PathTopTiedStirrupOnThreeRods", "PathTopTiedStirrupOnTwoRods",
                    "PathBottomTiedStirrupOnThreeRods", "PathBottomTiedStirrupOnTwoRods"
                },
                _highlightBrush!);
            
            SetColor(
                new[]
                {
                    "PathSectionTopTiedStirrupOnThreeRods", "PathSectionTopTiedStirrupOnTwoRods",
                    "PathSectionBottomTiedStirrupOnThreeRods", "PathSectionBottomTiedStirrupOnTwoRods"
                },
                _highlightBrush!,
                false);
            
            PopupImage.PlacementTarget = GroupLongitudinalTied;
            PopupImage.IsOpen = true;
        }

        /// <summary>
        /// Restores the plan stirrups fully and the section stirrups by outline only, matching what
        /// the enter handler changed.
        /// </summary>
        private void GroupLongitudinalTiedStirrups_OnMouseLeave(object sender, MouseEventArgs e)
        {
            SetColor(
                new[]
                {
                    "PathTopTiedStirrupOnThreeRods", "PathTopTiedStirrupOnTwoRods", 
                    "PathBottomTiedStirrupOnThreeRods", "PathBottomTiedStirrupOnTwoRods"
                },
                Resources["BlackBrush"] as Brush);
            
            SetColor(
                new[]
                {
                    "PathSectionTopTiedStirrupOnThreeRods", "PathSectionTopTiedStirrupOnTwoRods", 
                    "PathSectionBottomTiedStirrupOnThreeRods", "PathSectionBottomTiedStirrupOnTwoRods"
                },
                Resources["BlackBrush"] as Brush,
                false);
            
            PopupImage.IsOpen = false;
        }

        /// <summary>
        /// Same highlighting scheme as the longitudinal stirrups, applied to the left and right
        /// sides.
        /// </summary>
        private void GroupTransverseTiedStirrups_OnMouseEnter(object sender, MouseEventArgs e)
        {
            SetColor(
                new[]
                {
                    "PathLeftTiedStirrupOnThreeRods", "PathLeftTiedStirrupOnTwoRods",
                    "PathRightTiedStirrupOnThreeRods", "PathRightTiedStirrupOnTwoRods"
                },
                _highlightBrush!);
            
            SetColor(
                new[]
                {
                    "PathSectionLeftTiedStirrupOnThreeRods", "PathSectionLeftTiedStirrupOnTwoRods",
                    "PathSectionRightTiedStirrupOnThreeRods", "PathSectionRightTiedStirrupOnTwoRods"
                },
                _highlightBrush!,
                false);
            PopupImage.PlacementTarget = GroupTransverseTied;
            PopupImage.IsOpen = true;
        }

        private void GroupTransverseTiedStirrups_OnMouseLeave(object sender, MouseEventArgs e)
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
                false);
            
            PopupImage.IsOpen = false;
        }

        /// <summary>
        /// Checking shows both faces of longitudinal stirrups, still trimmed by row count and
        /// layout.
        /// </summary>
        private void ChkLongitudinalTiedStirrups_OnChecked(object sender, RoutedEventArgs e)
        {
            ShowTopTiedStirrupsOnImage();
            ShowBottomTiedStirrupsOnImage();
        }

        private void ChkLongitudinalTiedStirrups_OnUnchecked(object sender, RoutedEventArgs e)
        {
            HideTopTiedStirrupsOnImage();
            HideBottomTiedStirrupsOnImage();
        }

        /// <summary>
        /// A layout change re-runs the show methods. These first make the ByRodsSize variants
        /// visible again through the base names and then hide them only for the ByOpeningSide
        /// layout.
        /// </summary>
        private void CbLongitudinalTiedStirrupsLayout_OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            ShowTopTiedStirrupsOnImage();
            ShowBottomTiedStirrupsOnImage();
        }

        private void CbTransverseTiedStirrupsLayout_OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            ShowVerticalTiedStirrupsOnImage();
        }

        private void ChkTransverseTiedStirrups_OnChecked(object sender, RoutedEventArgs e)
        {
            ShowVerticalTiedStirrupsOnImage();
        }

        private void ChkTransverseTiedStirrups_OnUnchecked(object sender, RoutedEventArgs e)
        {
            HideVerticalTiedStirrupsOnImage();
        }

        /// <summary>
        /// Also hides the ByRodsSize plan variants, because their names contain these base names.
        /// </summary>
        private void HideTopTiedStirrupsOnImage()
        {
            SetVisibility(
                new[]
                {
                    "PathTopTiedStirrupOnThreeRods", 
                    "PathSectionTopTiedStirrupOnThreeRods",
                    "PathTopTiedStirrupOnTwoRods", 
                    "PathSectionTopTiedStirrupOnTwoRods",
                },
                Visibility.Hidden);
        }

        /// <summary>
        /// Returns early only when the checkbox is explicitly unchecked. An indeterminate (null)
        /// state proceeds as if checked. The method never hides anything on its own when unchecked,
        /// since hiding is done by HideTopTiedStirrupsOnImage. It depends only on the stirrup
        /// checkbox, the longitudinal row count and the layout combo.
        /// </summary>
        private void ShowTopTiedStirrupsOnImage()
        {
            if (ChkLongitudinalTiedStirrups.IsChecked == false)
                return;

            // Resets all top stirrup variants, including the ByRodsSize ones matched by substring,
            // to visible before the row count and layout trim them.
            SetVisibility(
                new[]
                {
                    "PathTopTiedStirrupOnThreeRods", 
                    "PathSectionTopTiedStirrupOnThreeRods",
                    "PathTopTiedStirrupOnTwoRods", 
                    "PathSectionTopTiedStirrupOnTwoRods",
                },
                Visibility.Visible);

            // Row count 1 hides every top stirrup. Row count 2 keeps the stirrup on two rods. Any
            // other value, such as 3 or null, keeps the stirrup on three rods and hides the
            // two-rod one.
            switch (TbLongitudinalRowCount.Value)
            {
                case 1:
                    HideTopTiedStirrupsOnImage();
                    break;
                case 2:
                    SetVisibility(
                        new[] { "PathTopTiedStirrupOnThreeRods", "PathSectionTopTiedStirrupOnThreeRods" },
                        Visibility.Hidden);
                    break;
                default:
                    SetVisibility(
                        new[] { "PathTopTiedStirrupOnTwoRods", "PathSectionTopTiedStirrupOnTwoRods" },
                        Visibility.Hidden);
                    break;
            }

            // SelectedIndex is cast straight to the enum, so the combo box items must be in the
            // same order as the OpeningTiedStirrupLayout values.
            if ((OpeningTiedStirrupLayout)CbLongitudinalTiedStirrupsLayout.SelectedIndex == OpeningTiedStirrupLayout.ByOpeningSide)
            {
                // For the ByOpeningSide layout, the ByRodsSize plan variants are hidden, leaving
                // the other stirrup paths shown. Section paths are not affected.
                SetVisibility(
                    new[] { "PathTopTiedStirrupOnTwoRodsByRodsSize", "PathTopTiedStirrupOnThreeRodsByRodsSize" },
                    Visibility.Hidden);
            }
        }

        private void HideBottomTiedStirrupsOnImage()
        {
            SetVisibility(
                new[]
                {
                    "PathBottomTiedStirrupOnThreeRods", 
                    "PathSectionBottomTiedStirrupOnThreeRods",
                    "PathBottomTiedStirrupOnTwoRods", 
                    "PathSectionBottomTiedStirrupOnTwoRods",
                },
                Visibility.Hidden);
        }

        /// <summary>
        /// Mirrors ShowTopTiedStirrupsOnImage for the bottom face, with the same null-checkbox
        /// behavior, row-count cases and layout check.
        /// </summary>
        private void ShowBottomTiedStirrupsOnImage()
        {
            if (ChkLongitudinalTiedStirrups.IsChecked == false)
                return;

            SetVisibility(
                new[]
                {
                    "PathBottomTiedStirrupOnThreeRods", 
                    "PathSectionBottomTiedStirrupOnThreeRods",
                    "PathBottomTiedStirrupOnTwoRods", 
                    "PathSectionBottomTiedStirrupOnTwoRods",
                },
                Visibility.Visible);

            switch (TbLongitudinalRowCount.Value)
            {
                case 1:
                    HideBottomTiedStirrupsOnImage();
                    break;
                case 2:
                    SetVisibility(
                        new[] { "PathBottomTiedStirrupOnThreeRods", "PathSectionBottomTiedStirrupOnThreeRods" },
                        Visibility.Hidden);
                    break;
                default:
                    SetVisibility(
                        new[] { "PathBottomTiedStirrupOnTwoRods", "PathSectionBottomTiedStirrupOnTwoRods" },
                        Visibility.Hidden);
                    break;
            }

            if ((OpeningTiedStirrupLayout)CbLongitudinalTiedStirrupsLayout.SelectedIndex == OpeningTiedStirrupLayout.ByOpeningSide)
            {
                SetVisibility(
                    new[] { "PathBottomTiedStirrupOnTwoRodsByRodsSize", "PathBottomTiedStirrupOnThreeRodsByRodsSize" },
                    Visibility.Hidden);
            }
        }

        /// <summary>
        /// Hides both sides in plan and section, and by substring also their ByRodsSize variants.
        /// </summary>
        private void HideVerticalTiedStirrupsOnImage()
        {
            SetVisibility(
                new[]
                {
                    "PathLeftTiedStirrupOnThreeRods", 
                    "PathSectionLeftTiedStirrupOnThreeRods",
                    "PathLeftTiedStirrupOnTwoRods", 
                    "PathSectionLeftTiedStirrupOnTwoRods",
                    "PathRightTiedStirrupOnThreeRods", 
                    "PathSectionRightTiedStirrupOnThreeRods",
                    "PathRightTiedStirrupOnTwoRods", 
                    "PathSectionRightTiedStirrupOnTwoRods",
                },
                Visibility.Hidden);
        }

        /// <summary>
        /// Left and right stirrups are handled together and are driven by the transverse row count
        /// and transverse layout combo, not the longitudinal ones. For example, transverse row
        /// count 2 hides both three-rod stirrups and keeps the two-rod ones on both sides.
        /// </summary>
        private void ShowVerticalTiedStirrupsOnImage()
        {
            if (ChkTransverseTiedStirrups.IsChecked == false)
                return;
            
            SetVisibility(
                new[]
                {
                    "PathLeftTiedStirrupOnThreeRods", 
                    "PathSectionLeftTiedStirrupOnThreeRods",
                    "PathLeftTiedStirrupOnTwoRods", 
                    "PathSectionLeftTiedStirrupOnTwoRods",
                    "PathRightTiedStirrupOnThreeRods", 
                    "PathSectionRightTiedStirrupOnThreeRods",
                    "PathRightTiedStirrupOnTwoRods", 
                    "PathSectionRightTiedStirrupOnTwoRods",
                },
                Visibility.Visible);

            switch (TbTransverseRowCount.Value)
            {
                case 1:
                    HideVerticalTiedStirrupsOnImage();
                    break;
                case 2:
                    SetVisibility(
                        new[]
                        {
                            "PathLeftTiedStirrupOnThreeRods", "PathSectionLeftTiedStirrupOnThreeRods", 
                            "PathRightTiedStirrupOnThreeRods", "PathSectionRightTiedStirrupOnThreeRods"
                        },
                        Visibility.Hidden);
                    break;
                default:
                    SetVisibility(
                        new[]
                        {
                            "PathLeftTiedStirrupOnTwoRods", "PathSectionLeftTiedStirrupOnTwoRods", 
                            "PathRightTiedStirrupOnTwoRods", "PathSectionRightTiedStirrupOnTwoRods"
                        },
                        Visibility.Hidden);
                    break;
            }

            // Same index-to-enum cast as for the longitudinal layout, so the item order must match
            // here as well.
            if ((OpeningTiedStirrupLayout)CbTransverseTiedStirrupsLayout.SelectedIndex == OpeningTiedStirrupLayout.ByOpeningSide)
            {
                SetVisibility(
                    new[]
                    {
                        "PathLeftTiedStirrupOnTwoRodsByRodsSize", "PathLeftTiedStirrupOnThreeRodsByRodsSize",
                        "PathRightTiedStirrupOnTwoRodsByRodsSize", "PathRightTiedStirrupOnThreeRodsByRodsSize"
                    },
                    Visibility.Hidden);
            }
        }

        /// <summary>
        /// Scans every Path that FindChildren returns on each call and recolors any whose name
        /// contains one of the given parts. An empty array or a part that matches nothing changes
        /// nothing. With setFill false, only the outline changes.
        /// </summary>
        private void SetColor(string[] namePart, Brush brush, bool setFill = true)
        {
            foreach (System.Windows.Shapes.Path path in this.FindChildren<System.Windows.Shapes.Path>()
                .Where(p => namePart.Any(n => p.Name.Contains(n))))
            {
                path.Stroke = brush;
                if (setFill)
                    path.Fill = brush;
            }
        }

        /// <summary>
        /// Uses the same substring matching as SetColor. Callers pass Hidden rather than Collapsed,
        /// so hidden paths keep their layout space and the rest of the picture does not shift.
        /// </summary>
        private void SetVisibility(string[] namePart, Visibility visibility)
        {
            foreach (System.Windows.Shapes.Path path in this.FindChildren<System.Windows.Shapes.Path>()
                .Where(p => namePart.Any(n => p.Name.Contains(n))))
            {
                path.Visibility = visibility;
            }
        }
    }
}
