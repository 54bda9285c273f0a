/*
 * Drives a reinforcement settings panel for a wall opening or a group of openings. Once
 * GroupOrOpening is assigned, the panel's setup grids appear and its DataContext becomes that
 * object's ReinforcementData. Checkbox, numeric-box and combo-box handlers keep a schematic of
 * plan and section Path shapes in step with the inputs, showing or hiding rebars, diagonal bars
 * and tied stirrups by row count, rods per row and stirrup layout. Hovering a settings group
 * recolours its shapes with a theme-dependent brush and opens PopupImage beside that group, and
 * leaving the group restores BlackBrush and closes the popup. All drawing goes through SetColor
 * and SetVisibility, which pick Paths by a substring of their Name, so each Show method first
 * reveals a whole family of shapes and then hides the ones the current inputs exclude.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using ModPlusAPI.Windows.Helpers;
using jalviTec.Application;
using jalviTec.Enums;
using jalviTec.Models;
using ModPlusStyle.Controls;

namespace jalviTec.Views.Controls
{
    using System.Linq;
    
    /// <summary>
    /// Interaction logic for OpeningReinforcementDataControl.xaml
    /// </summary>
    public partial class OpeningReinforcementDataControl
    {
        /// <summary>
        /// Backing store for GroupOrOpening. It is typed as object so it can hold either a
        /// GroupOfWallOpenings or an AdvancedOpening. Its default is null and it has no change
        /// callback, so the panel reacts only through the CLR setter below.
        /// </summary>
        public static readonly DependencyProperty GroupOrOpeningProperty = DependencyProperty.Register(
            nameof(GroupOrOpening),
            typeof(object),
            typeof(OpeningReinforcementDataControl),
            new PropertyMetadata(default(object)));
        
        /// <summary>
        /// Colour used while a settings group is hovered. It is chosen once in the constructor from
        /// the theme and is readonly, so a later theme change does not affect it.
        /// </summary>
        private readonly SolidColorBrush _highlightBrush;
        
        /// <summary>
        /// Builds the panel in its empty state, with the setup grids collapsed and every rebar,
        /// diagonal and stirrup shape hidden. Shapes only reappear when a handler below runs one of
        /// the Show methods.
        /// </summary>
        public OpeningReinforcementDataControl()
        {
            // Must run first, because the named elements used below (PopupImage, the checkboxes,
            // the Paths) exist only after the XAML is loaded.
            InitializeComponent();
            
            // Style and localisation are applied to this control's own Resources, which is also
            // where the mouse-leave handlers later look up BlackBrush.
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            // The dark theme gets GreenYellow and any other theme gets Red. Every mouse-enter
            // handler uses this brush.
            _highlightBrush = Command.IsDarkTheme() ? Brushes.GreenYellow : Brushes.Red;
            
            // Setup grids stay collapsed until GroupOrOpening is assigned, which calls this method
            // again with true.
            ChangeSetupGridsVisibility(false);
            
            // These hide calls ignore the checkbox state, so the image starts blank whatever
            // values the inputs hold at construction.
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

        public object GroupOrOpening
        {
            // Reads the raw dependency property value, so the getter returns whatever was last
            // stored, including values set through SetValue or a binding.
            get => GetValue(GroupOrOpeningProperty);
            // The setter reveals the grids, stores the value and then points DataContext at the
            // matching ReinforcementData. Because this logic lives in the CLR wrapper, it runs
            // only when code assigns the property directly. WPF bindings and styles set a
            // dependency property through SetValue and do not pass through here.
            set
            {
                ChangeSetupGridsVisibility(true);
                SetValue(GroupOrOpeningProperty, value);

                // Only the two known types change DataContext. Null or any other object leaves the
                // previous DataContext in place, while the grids have still been made visible.
                if (value is GroupOfWallOpenings groupOfWallOpenings)
                    DataContext = groupOfWallOpenings.ReinforcementData;
                else if (value is AdvancedOpening opening)
                    DataContext = opening.ReinforcementData;
            }
        }

        /// <summary>
        /// Shows or collapses every Grid returned by FindChildren whose Name starts with SetupGrid.
        /// Collapsed, unlike Hidden, also gives up the grid's layout space.
        /// </summary>
        private void ChangeSetupGridsVisibility(bool isVisible)
        {
            // Names are matched by prefix, so any grid named SetupGrid plus a suffix is toggled
            // together with the rest.
            foreach (Grid grid in this.FindChildren<Grid>()
                         // ReSharper disable once StringLiteralTypo
                         .Where(g => g.Name.StartsWith("SetupGrid")))
                grid.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        #region Vertical rebars

        /// <summary>
        /// Hover handlers come in pairs. Enter paints the group's shapes with _highlightBrush and
        /// opens PopupImage anchored to the hovered group. Leave paints the same names with
        /// BlackBrush and closes the popup. The two name lists have to agree, or a shape keeps the
        /// highlight after the mouse leaves.
        /// </summary>
        private void GroupVertical_OnMouseEnter(object sender, MouseEventArgs e)
        {
            // SetColor matches by substring, so PathLeftVertical also colours PathLeftVertical2
            // and PathLeftVertical3, and PathSectionLeftVertical also colours the Middle variants.
            // Every row is recoloured, including hidden ones.
            SetColor(new[]
            {
                "PathLeftVertical", "PathRightVertical",
                "PathSectionLeftVertical", "PathSectionRightVertical"
            }, _highlightBrush);

            // PlacementTarget is set before IsOpen so that the popup opens next to this group
            // rather than the previous target.
            PopupImage.PlacementTarget = GroupVertical;
            PopupImage.IsOpen = true;
        }

        private void GroupVertical_OnMouseLeave(object sender, MouseEventArgs e)
        {
            SetColor(new[]
            {
                "PathLeftVertical", "PathRightVertical",
                "PathSectionLeftVertical", "PathSectionRightVertical"
            }, Resources["BlackBrush"] as Brush);

            PopupImage.IsOpen = false;
        }

        /// <summary>
        /// The top horizontal group highlights plan and section shapes, and through substring
        /// matching also their numbered rows and section Middle bars.
        /// </summary>
        private void GroupHorizontalAtTop_OnMouseEnter(object sender, MouseEventArgs e)
        {
            SetColor(new[] { "PathTopHorizontal", "PathSectionTopHorizontal" }, _highlightBrush);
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
            SetColor(new[] { "PathBottomHorizontal", "PathSectionBottomHorizontal" }, _highlightBrush);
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
        /// Ticking vertical rebars redraws both the rebars and the vertical stirrups, because the
        /// stirrup shapes depend on TbVerticalRowCount. Each Show method checks its own checkbox,
        /// so an unticked stirrup checkbox still keeps the stirrups hidden.
        /// </summary>
        private void ChkNeedVerticalRebars_OnChecked(object sender, RoutedEventArgs e)
        {
            ShowVerticalRebarsOnImageByRowCount();
            ShowVerticalTiedStirrupsOnImage();
        }

        /// <summary>
        /// Unticking the rebars also hides the vertical stirrup shapes, whatever state
        /// ChkVerticalTiedStirrups is in.
        /// </summary>
        private void ChkNeedVerticalRebars_OnUnchecked(object sender, RoutedEventArgs e)
        {
            HideAllVerticalRebarsOnImage();
            HideVerticalTiedStirrupsOnImage();
        }

        /// <summary>
        /// A row count change redraws the stirrups as well, since the choice between the two-rod
        /// and three-rod stirrup reads this same box.
        /// </summary>
        private void TbVerticalRowCount_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            ShowVerticalRebarsOnImageByRowCount();
            ShowVerticalTiedStirrupsOnImage();
        }

        /// <summary>
        /// Rods per row only affects the middle section bars, so the stirrups are not redrawn here.
        /// </summary>
        private void TbVerticalRodsCountInRow_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            ShowVerticalRebarsOnImageByRowCount();
        }

        /// <summary>
        /// Top horizontal rebars also redraw the top tied stirrups, whose shape choice reads
        /// TbTopHorizontalRowCount.
        /// </summary>
        private void ChkNeedTopHorizontalRebars_OnChecked(object sender, RoutedEventArgs e)
        {
            ShowTopHorizontalRebarsOnImageByRowCount();
            ShowTopTiedStirrupsOnImage();
        }

        /// <summary>
        /// Only the bottom rebar shapes are redrawn here. Bottom stirrups are refreshed by the
        /// bottom row count handler and by their own checkbox and layout handlers.
        /// </summary>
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
        /// Row count changes redraw the top stirrups too, because their two-rod or three-rod
        /// variant follows this box.
        /// </summary>
        private void TbTopHorizontalRowCount_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            ShowTopHorizontalRebarsOnImageByRowCount();
            ShowTopTiedStirrupsOnImage();
        }

        private void TbTopHorizontalRodsCountInRow_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            ShowTopHorizontalRebarsOnImageByRowCount();
        }

        /// <summary>
        /// ShowBottomTiedStirrupsOnImage picks the two-rod or three-rod shape from this same box,
        /// so it is redrawn together with the rebars.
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
        /// Through substring matching, these four names cover every numbered row and every Middle
        /// variant of the vertical bars.
        /// </summary>
        private void ShowAllVerticalRebarsOnImage()
        {
            SetVisibility(new[]
                {
                    "PathLeftVertical", "PathRightVertical",
                    "PathSectionLeftVertical", "PathSectionRightVertical"
                }, Visibility.Visible);
        }

        /// <summary>
        /// Hides every vertical bar shape, numbered rows and section Middle bars included,
        /// regardless of the inputs.
        /// </summary>
        private void HideAllVerticalRebarsOnImage()
        {
            SetVisibility(new[]
                {
                    "PathLeftVertical", "PathRightVertical",
                    "PathSectionLeftVertical", "PathSectionRightVertical"
                }, Visibility.Hidden);
        }

        /// <summary>
        /// Redraws the vertical bars from the current inputs. When ChkNeedVerticalRebars is ticked
        /// or indeterminate, everything is shown first and the shapes excluded by rods per row and
        /// row count are hidden afterwards, so the hide steps must stay after ShowAll or they would
        /// be undone.
        /// </summary>
        private void ShowVerticalRebarsOnImageByRowCount()
        {
            // IsChecked is a bool?, so comparing it with false treats an indeterminate checkbox as
            // ticked.
            if (ChkNeedVerticalRebars.IsChecked != false)
            {
                ShowAllVerticalRebarsOnImage();

                // Both values are nullable doubles. Null, or any value other than 1 or 2, skips
                // the matching branch and leaves those shapes visible.
                var rowCount = TbVerticalRowCount.Value;
                var rodsCountInRow = TbVerticalRodsCountInRow.Value;

                // With exactly two rods per row, only the corner bars are drawn in section, so all
                // three Middle rows are hidden. Any other count keeps them.
                if (rodsCountInRow == 2)
                {
                    SetVisibility(new[]
                    {
                        "PathSectionLeftVerticalMiddle1", "PathSectionRightVerticalMiddle1",
                        "PathSectionLeftVerticalMiddle2", "PathSectionRightVerticalMiddle2",
                        "PathSectionLeftVerticalMiddle3", "PathSectionRightVerticalMiddle3",
                    }, Visibility.Hidden);
                }
                
                // Example: rowCount 2 with rodsCountInRow 2 first hides Middle1 to Middle3, then
                // hides the row 3 plan, section and Middle3 shapes, leaving two rows of corner
                // bars. A rowCount of 3 hides nothing here, so all three rows stay visible.
                if (rowCount == 1)
                {
                    SetVisibility(
                        new[]
                        {
                            "PathLeftVertical2", "PathRightVertical2",
                            "PathSectionLeftVertical2", "PathSectionRightVertical2",
                            "PathLeftVertical3", "PathRightVertical3",
                            "PathSectionLeftVertical3", "PathSectionRightVertical3",
                            
                            "PathSectionLeftVerticalMiddle2", "PathSectionRightVerticalMiddle2",
                            "PathSectionLeftVerticalMiddle3", "PathSectionRightVerticalMiddle3",
                        },
                        Visibility.Hidden);
                }
                else if (rowCount == 2)
                {
                    // Two rows drop only the third row and its middle bars. Row 2 keeps its
                    // Middle2 shapes unless the two-rod branch above already hid them.
                    SetVisibility(
                        new[]
                        {
                            "PathLeftVertical3", "PathRightVertical3",
                            "PathSectionLeftVertical3", "PathSectionRightVertical3",
                            
                            "PathSectionLeftVerticalMiddle3", "PathSectionRightVerticalMiddle3",
                        },
                        Visibility.Hidden);
                }
            }
            else HideAllVerticalRebarsOnImage();
        }

        /// <summary>
        /// Together the two names cover every numbered top row and, through
        /// PathSectionTopHorizontal, the section Middle bars too.
        /// </summary>
        private void ShowAllTopHorizontalRebarsOnImage()
        {
            SetVisibility(new[]
            {
                "PathTopHorizontal", "PathSectionTopHorizontal"
            }, Visibility.Visible);
        }

        private void ShowAllBottomHorizontalRebarsOnImage()
        {
            SetVisibility(new[]
            {
                "PathBottomHorizontal", "PathSectionBottomHorizontal"
            }, Visibility.Visible);
        }

        private void HideAllTopHorizontalRebarsOnImage()
        {
            SetVisibility(new[]
            {
                "PathTopHorizontal", "PathSectionTopHorizontal"
            }, Visibility.Hidden);
        }

        private void HideAllBottomHorizontalRebarsOnImage()
        {
            SetVisibility(new[]
            {
                "PathBottomHorizontal", "PathSectionBottomHorizontal"
            }, Visibility.Hidden);
        }

        /// <summary>
        /// Uses the same show-then-hide scheme as the vertical bars, driven by the top row count
        /// and the top rods-per-row boxes.
        /// </summary>
        private void ShowTopHorizontalRebarsOnImageByRowCount()
        {
            // An indeterminate checkbox counts as ticked here, and only an explicit false hides
            // the top bars.
            if (ChkNeedTopHorizontalRebars.IsChecked != false)
            {
                ShowAllTopHorizontalRebarsOnImage();

                var rowCount = TbTopHorizontalRowCount.Value;
                var rodsCountInRow = TbTopHorizontalRodsCountInRow.Value;

                // Two rods per row leave only the end bars in section, so the three top Middle
                // shapes are hidden.
                if (rodsCountInRow == 2)
                {
                    SetVisibility(
                        new[]
                        {
                            "PathSectionTopHorizontalMiddle1", "PathSectionTopHorizontalMiddle2", "PathSectionTopHorizontalMiddle3"
                        },
                        Visibility.Hidden);
                }
                
                // Example: rowCount 1 hides rows 2 and 3 together with their section Middle bars,
                // leaving only the first row and, unless two rods were chosen, Middle1.
                if (rowCount == 1)
                {
                    SetVisibility(
                        new[]
                        {
                            "PathTopHorizontal2", "PathSectionTopHorizontal2",
                            "PathTopHorizontal3", "PathSectionTopHorizontal3",
                            "PathSectionTopHorizontalMiddle2", "PathSectionTopHorizontalMiddle3",
                        },
                        Visibility.Hidden);
                }
                else if (rowCount == 2)
                {
                    SetVisibility(
                        new[]
                        {
                            "PathTopHorizontal3", "PathSectionTopHorizontal3",
                            "PathSectionTopHorizontalMiddle3",
                        },
                        Visibility.Hidden);
                }
            }
            else HideAllTopHorizontalRebarsOnImage();
        }

        /// <summary>
        /// Mirror of the top method for the bottom face, reading ChkNeedBottomHorizontalRebars and
        /// the two bottom number boxes.
        /// </summary>
        private void ShowBottomHorizontalRebarsOnImageByRowCount()
        {
            if (ChkNeedBottomHorizontalRebars.IsChecked != false)
            {
                ShowAllBottomHorizontalRebarsOnImage();

                var rowCount = TbBottomHorizontalRowCount.Value;
                var rodsCountInRow = TbBottomHorizontalRodsCountInRow.Value;
                
                // The Middle shapes are hidden before the row-based hides, and both only ever
                // hide, so the order between these two steps does not change the result.
                if (rodsCountInRow == 2)
                {
                    SetVisibility(
                        new[]
                        {
                            "PathSectionBottomHorizontalMiddle1", "PathSectionBottomHorizontalMiddle2", "PathSectionBottomHorizontalMiddle3"
                        },
                        Visibility.Hidden);
                }

                // Example: rowCount 1 hides the bottom rows 2 and 3 and their middle bars. A null
                // or larger value skips both branches and keeps every row shown.
                if (rowCount == 1)
                {
                    SetVisibility(
                        new[]
                        {
                            "PathBottomHorizontal2", "PathSectionBottomHorizontal2",
                            "PathBottomHorizontal3", "PathSectionBottomHorizontal3",
                            "PathSectionBottomHorizontalMiddle2", "PathSectionBottomHorizontalMiddle3",
                        },
                        Visibility.Hidden);
                }
                else if (rowCount == 2)
                {
                    SetVisibility(
                        new[]
                        {
                            "PathBottomHorizontal3", "PathSectionBottomHorizontal3",
                            "PathSectionBottomHorizontalMiddle3"
                        },
                        Visibility.Hidden);
                }
            }
            else HideAllBottomHorizontalRebarsOnImage();
        }

        #endregion

        #region Vertical P-shaped rebars

        /// <summary>
        /// P-shaped shapes are recoloured by stroke only (setFill is false), so their Fill keeps
        /// whatever value it already has while hovered.
        /// </summary>
        private void GroupVerticalPshaped_OnMouseEnter(object sender, MouseEventArgs e)
        {
            SetColor(
                new[] { "PathLeftPshaped", "PathRightPshaped", "PathSectionLeftPshaped", "PathSectionRightPshaped" },
                _highlightBrush, false);

            PopupImage.PlacementTarget = GroupVerticalPshaped;
            PopupImage.IsOpen = true;
        }

        /// <summary>
        /// Restores the outline of the same four P-shaped names and leaves Fill unchanged, matching
        /// the enter handler.
        /// </summary>
        private void GroupVerticalPshaped_OnMouseLeave(object sender, MouseEventArgs e)
        {
            SetColor(
                new[] { "PathLeftPshaped", "PathRightPshaped", "PathSectionLeftPshaped", "PathSectionRightPshaped" },
                Resources["BlackBrush"] as Brush, false);

            PopupImage.IsOpen = false;
        }

        /// <summary>
        /// P-shaped bars have no row count, so ticking simply shows all four plan and section
        /// shapes.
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
        /// Highlights only the top P-shaped plan and section outlines.
        /// </summary>
        private void GroupHorizontalTopUShaped_OnMouseEnter(object sender, MouseEventArgs e)
        {
            SetColor(
                new[] { "PathTopPshaped", "PathSectionTopPshaped" },
                _highlightBrush, false);

            PopupImage.PlacementTarget = GroupHorizontalTopUShaped;
            PopupImage.IsOpen = true;
        }

        /// <summary>
        /// Leaving the top group resets both the top and the bottom P-shaped horizontal shapes to
        /// BlackBrush.
        /// </summary>
        private void GroupHorizontalTopUShaped_OnMouseLeave(object sender, MouseEventArgs e)
        {
            SetColor(
                new[] { "PathTopPshaped", "PathBottomPshaped", "PathSectionTopPshaped", "PathSectionBottomPshaped" },
                Resources["BlackBrush"] as Brush, false);

            PopupImage.IsOpen = false;
        }

        /// <summary>
        /// Colours the bottom P-shaped plan and section outlines, with stroke only.
        /// </summary>
        private void GroupHorizontalBottomUShaped_OnMouseEnter(object sender, MouseEventArgs e)
        {
            SetColor(
                new[] { "PathBottomPshaped", "PathBottomPshaped", "PathSectionBottomPshaped", "PathSectionBottomPshaped" },
                _highlightBrush, false);

            PopupImage.PlacementTarget = GroupHorizontalBottomUShaped;
            PopupImage.IsOpen = true;
        }

        private void GroupHorizontalBottomUShaped_OnMouseLeave(object sender, MouseEventArgs e)
        {
            SetColor(
                new[] { "PathBottomPshaped", "PathBottomPshaped", "PathSectionBottomPshaped", "PathSectionBottomPshaped" },
                Resources["BlackBrush"] as Brush, false);

            PopupImage.IsOpen = false;
        }

        /// <summary>
        /// The U-shaped checkboxes drive the Pshaped path names, and top and bottom are toggled
        /// independently of each other and of any row count.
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
        /// Shows both vertical P-shaped shapes in plan and section; the hide method below lists the
        /// same names.
        /// </summary>
        private void ShowAllPshapedVerticalRebarsOnImage()
        {
            SetVisibility(new[]
            {
                "PathLeftPshaped", "PathRightPshaped", "PathSectionLeftPshaped", "PathSectionRightPshaped"
            }, Visibility.Visible);
        }

        private void HideAllPshapedVerticalRebarsOnImage()
        {
            SetVisibility(new[]
            {
                "PathLeftPshaped", "PathRightPshaped", "PathSectionLeftPshaped", "PathSectionRightPshaped"
            }, Visibility.Hidden);
        }

        /// <summary>
        /// Hides only the top P-shaped pair, so the bottom pair keeps its state.
        /// </summary>
        private void HideTopPshapedHorizontalRebarsOnImage()
        {
            SetVisibility(new[]
            {
                "PathTopPshaped", "PathSectionTopPshaped"
            }, Visibility.Hidden);
        }

        private void ShowTopPshapedHorizontalRebarsOnImage()
        {
            SetVisibility(new[]
            {
                "PathTopPshaped", "PathSectionTopPshaped"
            }, Visibility.Visible);
        }

        private void HideBottomPshapedHorizontalRebarsOnImage()
        {
            SetVisibility(new[]
            {
                "PathBottomPshaped", "PathSectionBottomPshaped"
            }, Visibility.Hidden);
        }

        private void ShowBottomPshapedHorizontalRebarsOnImage()
        {
            SetVisibility(new[]
            {
                "PathBottomPshaped", "PathSectionBottomPshaped"
            }, Visibility.Visible);
        }

        #endregion

        #region Top and Bottom diagonal rebars

        /// <summary>
        /// Diagonal bars are coloured with fill as well as stroke, unlike the P-shaped ones. The
        /// two names also match the numbered rows 2 and 3.
        /// </summary>
        private void GroupTopDiagonalRebars_OnMouseEnter(object sender, MouseEventArgs e)
        {
            SetColor(
                new[] { "PathTopLeftDiagonalRebar", "PathTopRightDiagonalRebar" },
                _highlightBrush);

            PopupImage.PlacementTarget = GroupTopDiagonalRebars;
            PopupImage.IsOpen = true;
        }

        private void GroupTopDiagonalRebars_OnMouseLeave(object sender, MouseEventArgs e)
        {
            SetColor(
                new[] { "PathTopLeftDiagonalRebar", "PathTopRightDiagonalRebar" },
                Resources["BlackBrush"] as Brush);

            PopupImage.IsOpen = false;
        }

        private void GroupBottomDiagonalRebars_OnMouseEnter(object sender, MouseEventArgs e)
        {
            SetColor(
                new[] { "PathBottomLeftDiagonalRebar", "PathBottomRightDiagonalRebar" },
                _highlightBrush);

            PopupImage.PlacementTarget = GroupBottomDiagonalRebars;
            PopupImage.IsOpen = true;
        }

        private void GroupBottomDiagonalRebars_OnMouseLeave(object sender, MouseEventArgs e)
        {
            SetColor(
                new[] { "PathBottomLeftDiagonalRebar", "PathBottomRightDiagonalRebar" },
                Resources["BlackBrush"] as Brush);

            PopupImage.IsOpen = false;
        }

        /// <summary>
        /// Ticking re-runs the row-count logic instead of showing everything, so the current
        /// TbTopDiagonalRowCount is respected at once.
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
        /// A row count change re-runs the full show-then-hide pass, so raising the count brings
        /// back rows that an earlier, smaller count hid.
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

        /// <summary>
        /// Shows the top left and right diagonal bars, including their rows 2 and 3 through
        /// substring matching.
        /// </summary>
        private void ShowAllTopDiagonalRebarsOnImage()
        {
            SetVisibility(new[]
            {
                "PathTopLeftDiagonalRebar", "PathTopRightDiagonalRebar"
            }, Visibility.Visible);
        }

        private void HideAllTopDiagonalRebarsOnImage()
        {
            SetVisibility(new[]
            {
                "PathTopLeftDiagonalRebar", "PathTopRightDiagonalRebar"
            }, Visibility.Hidden);
        }

        /// <summary>
        /// Diagonal bars depend only on a row count. When the checkbox is ticked or indeterminate,
        /// rows 1 to 3 are shown first; rowCount 1 then hides rows 2 and 3 and rowCount 2 hides row
        /// 3, while null or any other value keeps all three.
        /// </summary>
        private void ShowTopDiagonalRebarsOnImageByRowCount()
        {
            if (ChkNeedTopDiagonalRebars.IsChecked != false)
            {
                ShowAllTopDiagonalRebarsOnImage();

                var rowCount = TbTopDiagonalRowCount.Value;
                
                if (rowCount == 1)
                {
                    SetVisibility(
                        new[]
                        {
                            "PathTopLeftDiagonalRebar2", "PathTopRightDiagonalRebar2",
                            "PathTopLeftDiagonalRebar3", "PathTopRightDiagonalRebar3",
                        },
                        Visibility.Hidden);
                }
                else if (rowCount == 2)
                {
                    SetVisibility(
                        new[]
                        {
                            "PathTopLeftDiagonalRebar3", "PathTopRightDiagonalRebar3",
                        },
                        Visibility.Hidden);
                }
            }
            else HideAllTopDiagonalRebarsOnImage();
        }

        private void ShowAllBottomDiagonalRebarsOnImage()
        {
            SetVisibility(new[]
            {
                "PathBottomLeftDiagonalRebar", "PathBottomRightDiagonalRebar"
            }, Visibility.Visible);
        }

        private void HideAllBottomDiagonalRebarsOnImage()
        {
            SetVisibility(new[]
            {
                "PathBottomLeftDiagonalRebar", "PathBottomRightDiagonalRebar"
            }, Visibility.Hidden);
        }

        /// <summary>
        /// Same scheme for the bottom diagonals, reading ChkNeedBottomDiagonalRebars and
        /// TbBottomDiagonalRowCount.
        /// </summary>
        private void ShowBottomDiagonalRebarsOnImageByRowCount()
        {
            if (ChkNeedBottomDiagonalRebars.IsChecked != false)
            {
                ShowAllBottomDiagonalRebarsOnImage();

                var rowCount = TbBottomDiagonalRowCount.Value;

                if (rowCount == 1)
                {
                    SetVisibility(
                        new[]
                        {
                            "PathBottomLeftDiagonalRebar2", "PathBottomRightDiagonalRebar2",
                            "PathBottomLeftDiagonalRebar3", "PathBottomRightDiagonalRebar3",
                        },
                        Visibility.Hidden);
                }
                else if (rowCount == 2)
                {
                    SetVisibility(
                        new[]
                        {
                            "PathBottomLeftDiagonalRebar3", "PathBottomRightDiagonalRebar3",
                        },
                        Visibility.Hidden);
                }
            }
            else HideAllBottomDiagonalRebarsOnImage();
        }

        #endregion

        #region Tied stirrups

        /// <summary>
        /// Plan stirrup shapes are stroked and filled, while the section stirrup shapes get stroke
        /// only. Substring matching also includes the ByRodsSize variants.
        /// </summary>
        private void GroupTopTiedStirrups_OnMouseEnter(object sender, MouseEventArgs e)
        {
            // Highlights both the three-rod and the two-rod plan variants, so whichever one is
            // currently visible is coloured.
            SetColor(new[] { "PathTopTiedStirrupOnThreeRods", "PathTopTiedStirrupOnTwoRods" }, _highlightBrush);
            SetColor(new[] { "PathSectionTopTiedStirrupOnThreeRods", "PathSectionTopTiedStirrupOnTwoRods" }, _highlightBrush, false);

            PopupImage.PlacementTarget = GroupTopTiedStirrups;
            PopupImage.IsOpen = true;
        }

        private void GroupTopTiedStirrups_OnMouseLeave(object sender, MouseEventArgs e)
        {
            SetColor(
                new[] { "PathTopTiedStirrupOnThreeRods", "PathTopTiedStirrupOnTwoRods" },
                Resources["BlackBrush"] as Brush);
            
            SetColor(
                new[] { "PathSectionTopTiedStirrupOnThreeRods", "PathSectionTopTiedStirrupOnTwoRods" },
                Resources["BlackBrush"] as Brush, false);

            PopupImage.IsOpen = false;
        }

        private void GroupBottomTiedStirrups_OnMouseEnter(object sender, MouseEventArgs e)
        {
            SetColor(new[] { "PathBottomTiedStirrupOnThreeRods", "PathBottomTiedStirrupOnTwoRods" }, _highlightBrush);
            SetColor(new[] { "PathSectionBottomTiedStirrupOnThreeRods", "PathSectionBottomTiedStirrupOnTwoRods" }, _highlightBrush, false);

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
                Resources["BlackBrush"] as Brush, false);

            PopupImage.IsOpen = false;
        }

        /// <summary>
        /// Highlights the left and right stirrups together, because both sides share one row count
        /// and one layout.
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

            // The section shapes keep their Fill and only the outline takes the highlight.
            SetColor(
                new[]
                {
                    "PathSectionLeftTiedStirrupOnThreeRods", "PathSectionLeftTiedStirrupOnTwoRods",
                    "PathSectionRightTiedStirrupOnThreeRods", "PathSectionRightTiedStirrupOnTwoRods"
                },
                _highlightBrush, false);
            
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
                Resources["BlackBrush"] as Brush, false);

            PopupImage.IsOpen = false;
        }

        /// <summary>
        /// Stirrup checkboxes and layout combo boxes all go through the matching Show method, which
        /// re-applies row count and layout from scratch.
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
        /// Changing the layout re-shows every stirrup variant and then hides the ByRodsSize ones if
        /// ByOpeningSide is chosen, so switching to another layout brings them back.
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

        /// <summary>
        /// Redraws both the left and right stirrups, since one combo box governs both sides.
        /// </summary>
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
        /// Substring matching means these four names also hide the ByRodsSize variants of the top
        /// stirrups.
        /// </summary>
        private void HideTopTiedStirrupsOnImage()
        {
            SetVisibility(
                new[]
                {
                    "PathTopTiedStirrupOnThreeRods", "PathSectionTopTiedStirrupOnThreeRods",
                    "PathTopTiedStirrupOnTwoRods", "PathSectionTopTiedStirrupOnTwoRods"
                },
                Visibility.Hidden);
        }

        /// <summary>
        /// Draws the top stirrups from three inputs: the checkbox (only false stops it,
        /// indeterminate goes on), TbTopHorizontalRowCount and the layout combo box. All variants
        /// are shown first and then narrowed down, so every later hide relies on that first step.
        /// </summary>
        private void ShowTopTiedStirrupsOnImage()
        {
            // Returning early leaves the shapes in whatever state they already have. The Unchecked
            // handlers are what actually hide them.
            if (ChkTopTiedStirrups.IsChecked == false) return;

            // Makes every path whose Name contains these names visible, the ByRodsSize variants
            // included.
            SetVisibility(
                new[]
                {
                    "PathTopTiedStirrupOnThreeRods", "PathSectionTopTiedStirrupOnThreeRods",
                    "PathTopTiedStirrupOnTwoRods", "PathSectionTopTiedStirrupOnTwoRods"
                },
                Visibility.Visible);

            // The stirrup variant follows the top horizontal rebar row count, not a count of its
            // own.
            var rowCount = TbTopHorizontalRowCount.Value;

            // A single row hides every top stirrup shape again, undoing the show above.
            if (rowCount == 1)
                HideTopTiedStirrupsOnImage();
            else
            {
                // Two rows keep the two-rod stirrup; any other value, including 3 or null, keeps
                // the three-rod one. Example: rowCount 3 hides PathTopTiedStirrupOnTwoRods and its
                // section, and the substring match also hides
                // PathTopTiedStirrupOnTwoRodsByRodsSize.
                if (rowCount == 2)
                    SetVisibility(
                        new[] { "PathTopTiedStirrupOnThreeRods", "PathSectionTopTiedStirrupOnThreeRods" },
                        Visibility.Hidden);
                else
                    SetVisibility(
                        new[] { "PathTopTiedStirrupOnTwoRods", "PathSectionTopTiedStirrupOnTwoRods" },
                        Visibility.Hidden);

                // SelectedIndex is cast straight to OpeningTiedStirrupLayout, so the combo box's
                // item order must match the enum's numeric values. With ByOpeningSide, the
                // ByRodsSize plan shapes are hidden and the other plan variant of the chosen rod
                // count stays visible.
                if ((OpeningTiedStirrupLayout)CbTopTiedStirrupsLayout.SelectedIndex == OpeningTiedStirrupLayout.ByOpeningSide)
                    SetVisibility(
                        new[] { "PathTopTiedStirrupOnTwoRodsByRodsSize", "PathTopTiedStirrupOnThreeRodsByRodsSize" },
                        Visibility.Hidden);
            }
        }

        /// <summary>
        /// Hides every bottom stirrup shape, the ByRodsSize variants included, since the names
        /// match by substring.
        /// </summary>
        private void HideBottomTiedStirrupsOnImage()
        {
            SetVisibility(
                new[]
                {
                    "PathBottomTiedStirrupOnThreeRods", "PathSectionBottomTiedStirrupOnThreeRods",
                    "PathBottomTiedStirrupOnTwoRods", "PathSectionBottomTiedStirrupOnTwoRods"
                },
                Visibility.Hidden);
        }

        /// <summary>
        /// Mirror of ShowTopTiedStirrupsOnImage for the bottom face, reading ChkBottomTiedStirrups,
        /// TbBottomHorizontalRowCount and CbBottomTiedStirrupsLayout.
        /// </summary>
        private void ShowBottomTiedStirrupsOnImage()
        {
            if (ChkBottomTiedStirrups.IsChecked == false) return;

            SetVisibility(
                new[]
                {
                    "PathBottomTiedStirrupOnThreeRods", "PathSectionBottomTiedStirrupOnThreeRods",
                    "PathBottomTiedStirrupOnTwoRods", "PathSectionBottomTiedStirrupOnTwoRods"
                },
                Visibility.Visible);

            var rowCount = TbBottomHorizontalRowCount.Value;

            if (rowCount == 1)
                HideBottomTiedStirrupsOnImage();
            else
            {
                if (rowCount == 2)
                    SetVisibility(
                        new[] { "PathBottomTiedStirrupOnThreeRods", "PathSectionBottomTiedStirrupOnThreeRods" },
                        Visibility.Hidden);
                else
                    SetVisibility(
                        new[] { "PathBottomTiedStirrupOnTwoRods", "PathSectionBottomTiedStirrupOnTwoRods" },
                        Visibility.Hidden);

                if ((OpeningTiedStirrupLayout)CbBottomTiedStirrupsLayout.SelectedIndex == OpeningTiedStirrupLayout.ByOpeningSide)
                    SetVisibility(
                        new[] { "PathBottomTiedStirrupOnTwoRodsByRodsSize", "PathBottomTiedStirrupOnThreeRodsByRodsSize" },
                        Visibility.Hidden);
            }
        }

        /// <summary>
        /// Hides the left and right stirrups in plan and section, with the ByRodsSize variants
        /// caught by substring.
        /// </summary>
        private void HideVerticalTiedStirrupsOnImage()
        {
            SetVisibility(
                new[]
                {
                    "PathLeftTiedStirrupOnThreeRods", "PathSectionLeftTiedStirrupOnThreeRods",
                    "PathLeftTiedStirrupOnTwoRods", "PathSectionLeftTiedStirrupOnTwoRods",
                    "PathRightTiedStirrupOnThreeRods", "PathSectionRightTiedStirrupOnThreeRods",
                    "PathRightTiedStirrupOnTwoRods", "PathSectionRightTiedStirrupOnTwoRods",
                },
                Visibility.Hidden);
        }

        /// <summary>
        /// The left and right stirrups share one checkbox, TbVerticalRowCount and one layout combo
        /// box, so both sides always change together.
        /// </summary>
        private void ShowVerticalTiedStirrupsOnImage()
        {
            if (ChkVerticalTiedStirrups.IsChecked == false) return;

            SetVisibility(
                new[]
                {
                    "PathLeftTiedStirrupOnThreeRods", "PathSectionLeftTiedStirrupOnThreeRods",
                    "PathLeftTiedStirrupOnTwoRods", "PathSectionLeftTiedStirrupOnTwoRods",
                    "PathRightTiedStirrupOnThreeRods", "PathSectionRightTiedStirrupOnThreeRods",
                    "PathRightTiedStirrupOnTwoRods", "PathSectionRightTiedStirrupOnTwoRods",
                },
                Visibility.Visible);

            // The same row count also drives the vertical bars, so the stirrups are redrawn from
            // the vertical row count handler.
            var rowCount = TbVerticalRowCount.Value;

            if (rowCount == 1)
                HideVerticalTiedStirrupsOnImage();
            else
            {
                // Two rows keep the two-rod stirrups on both sides; every other value keeps the
                // three-rod ones.
                if (rowCount == 2)
                    SetVisibility(
                        new[]
                        {
                            "PathLeftTiedStirrupOnThreeRods", "PathSectionLeftTiedStirrupOnThreeRods",
                            "PathRightTiedStirrupOnThreeRods", "PathSectionRightTiedStirrupOnThreeRods",
                        },
                        Visibility.Hidden);
                else
                    SetVisibility(
                        new[]
                        {
                            "PathLeftTiedStirrupOnTwoRods", "PathSectionLeftTiedStirrupOnTwoRods",
                            "PathRightTiedStirrupOnTwoRods", "PathSectionRightTiedStirrupOnTwoRods",
                        },
                        Visibility.Hidden);

                // The same index-to-enum cast applies here; ByOpeningSide hides all four
                // ByRodsSize plan shapes across the left and right sides.
                if ((OpeningTiedStirrupLayout)CbVerticalTiedStirrupsLayout.SelectedIndex == OpeningTiedStirrupLayout.ByOpeningSide)
                    SetVisibility(
                        new[]
                        {
                            "PathLeftTiedStirrupOnTwoRodsByRodsSize", "PathLeftTiedStirrupOnThreeRodsByRodsSize",
                            "PathRightTiedStirrupOnTwoRodsByRodsSize", "PathRightTiedStirrupOnThreeRodsByRodsSize"
                        },
                        Visibility.Hidden);
            }
        }

        #endregion

        /// <summary>
        /// Recolours every Path returned by FindChildren whose Name contains any of the given
        /// parts. String.Contains is ordinal and case-sensitive, so one part such as
        /// PathTopHorizontal also matches PathTopHorizontal2 and PathTopHorizontal3. The Paths are
        /// looked up again on each call, and nothing is cached.
        /// </summary>
        private void SetColor(string[] namePart, Brush brush, bool setFill = true)
        {
            // A Path matching several parts is still visited only once, since Where filters each
            // Path a single time.
            foreach (var path in this.FindChildren<Path>()
                         .Where(p => namePart.Any(n => p.Name.Contains(n))))
            {
                path.Stroke = brush;
                // When setFill is false, Fill is left as it is and only the outline changes.
                if (setFill) path.Fill = brush;
            }
        }

        /// <summary>
        /// Sets Visibility on every Path whose Name contains any part, matched the same way as in
        /// SetColor. Hidden still reserves the shape's layout space, so hiding a bar does not
        /// reflow its neighbours in the schematic.
        /// </summary>
        private void SetVisibility(string[] namePart, Visibility visibility)
        {
            foreach (var path in this.FindChildren<Path>()
                         .Where(p => namePart.Any(n => p.Name.Contains(n))))
                path.Visibility = visibility;
        }
    }
}
