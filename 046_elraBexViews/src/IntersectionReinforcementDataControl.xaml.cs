/*
 * Code-behind for a WPF control that edits reinforcement data for beam intersections. Assigning
 * IntersectionsGroup reveals the setup grids, shows only the group boxes for the intersection
 * kinds present, and makes the matching ReinforcementData the DataContext. Combo box handlers
 * enable or disable a second detail grid based on the selected reinforcement type. Mouse enter and
 * leave handlers recolor the matching detail shapes in the diagrams, using two brushes that are
 * assigned in the Loaded handler.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using elraBex.Application;
using elraBex.Models;
using ModPlusAPI.Windows.Helpers;
using Reinforcement.Common.Enums;
using Reinforcement.Common.Models.Intersections;

namespace elraBex.Views
{
    /// <summary>
    /// Interaction logic for IntersectionReinforcementDataControl.xaml
    /// </summary>
    public partial class IntersectionReinforcementDataControl
    {
        /// <summary>
        /// Fill used for hovered detail shapes; null until Loaded runs.
        /// </summary>
        private SolidColorBrush _highlightBrush;
        /// <summary>
        /// Fill that restores detail shapes on mouse leave, taken from the BlackBrush resource.
        /// </summary>
        private SolidColorBrush _black;

        /// <summary>
        /// Dependency property for <see cref="IntersectionsGroup"/>
        /// </summary>
        public static readonly DependencyProperty IntersectionsGroupProperty =
            DependencyProperty.Register(
                "IntersectionsGroup",
                typeof(object),
                typeof(IntersectionReinforcementDataControl),
                new PropertyMetadata(null));

        /// <summary>
        /// Initializes a new instance of the <see cref="IntersectionReinforcementDataControl"/> class.
        /// </summary>
        public IntersectionReinforcementDataControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            // Setup grids stay collapsed until a value is assigned to IntersectionsGroup; this
            // runs after InitializeComponent so the named grids exist.
            ChangeSetupGridsVisibility(false);
            Loaded += (_, _) =>
            {
                // Green-yellow on a dark theme, red otherwise.
                _highlightBrush = Command.IsDarkTheme() ? Brushes.GreenYellow : Brushes.Red;
                // FindResource throws if no resource with this key is reachable from the control.
                _black = (SolidColorBrush)FindResource("BlackBrush");
            };
        }

        /// <summary>
        /// Intersections group
        /// </summary>
        public object IntersectionsGroup
        {
            get => GetValue(IntersectionsGroupProperty);
            // This logic runs only when the value is assigned through this CLR property; a value
            // set with SetValue or by a binding updates the dependency property without running
            // it.
            set
            {
                // Grids are shown on every assignment, including null or an unrecognized object.
                ChangeSetupGridsVisibility(true);
                SetValue(IntersectionsGroupProperty, value);
                if (value is IntersectionsGroup group)
                {
                    // For example, a group holding one Corner and two Cross intersections shows
                    // GbCorner and GbCross and collapses GbTshaped.
                    ChangeControlsVisibilityByIntersectionsType(group.Intersections
                        .Select(wi => wi.IntersectionType)
                        .ToList());
                    DataContext = group.ReinforcementData;
                }
                else if (value is BeamsIntersection intersection)
                {
                    // A single intersection is wrapped in a one-item list so the same visibility
                    // logic applies.
                    ChangeControlsVisibilityByIntersectionsType(new List<IntersectionType>
                    {
                        intersection.IntersectionType
                    });
                    DataContext = intersection.ReinforcementData;
                }
                else
                {
                    // Any other value shows all three boxes and leaves DataContext as it was.
                    GbCorner.Visibility = Visibility.Visible;
                    GbCross.Visibility = Visibility.Visible;
                    GbTshaped.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Each box is visible only if at least one listed type matches it, so an empty list
        /// collapses all three.
        /// </summary>
        private void ChangeControlsVisibilityByIntersectionsType(List<IntersectionType> intersectionTypes)
        {
            GbCorner.Visibility = intersectionTypes.Any(it => it == IntersectionType.Corner)
                ? Visibility.Visible
                : Visibility.Collapsed;
            GbCross.Visibility = intersectionTypes.Any(it => it == IntersectionType.Cross)
                ? Visibility.Visible
                : Visibility.Collapsed;
            GbTshaped.Visibility = intersectionTypes.Any(it => it == IntersectionType.Tshaped)
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        private void CbCornerReinforcementType_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected; that case is skipped and leaves the
            // grid state unchanged.
            if (sender is ComboBox { SelectedIndex: not -1 } comboBox)
            {
                // The index is cast straight to the enum, so the combo items must be in the same
                // order as the enum values.
                switch ((IntersectionCornerReinforcementType)comboBox.SelectedIndex)
                {
                    case IntersectionCornerReinforcementType.TypeA:
                    case IntersectionCornerReinforcementType.TypeB:
                    case IntersectionCornerReinforcementType.TypeE:
                        // Types A, B and E disable the second corner detail grid; any other type
                        // enables it.
                        GridCornerDetailTwo.IsEnabled = false;
                        break;
                    default:
                        GridCornerDetailTwo.IsEnabled = true;
                        break;
                }
            }
        }

        private void CornerDetailOne_OnMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Highlights detail one in every corner type diagram at once, since all of them are
            // assigned together.
            ImageCornerTypeADetailOne.Fill =
                ImageCornerTypeBDetailOne1.Fill =
                    ImageCornerTypeBDetailOne2.Fill =
                        ImageCornerTypeCDetailOne.Fill =
                            ImageCornerTypeDDetailOne.Fill =
                                ImageCornerTypeEDetailOne1.Fill =
                                    ImageCornerTypeEDetailOne2.Fill = _highlightBrush;
        }

        private void CornerDetailOne_OnMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Restores the same seven shapes that the enter handler highlights.
            ImageCornerTypeADetailOne.Fill =
                ImageCornerTypeBDetailOne1.Fill =
                    ImageCornerTypeBDetailOne2.Fill =
                        ImageCornerTypeCDetailOne.Fill =
                            ImageCornerTypeDDetailOne.Fill =
                                ImageCornerTypeEDetailOne1.Fill =
                                    ImageCornerTypeEDetailOne2.Fill = _black;
        }

        private void CornerDetailTwo_OnMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Only the corner C and D diagrams have a second detail to highlight.
            ImageCornerTypeCDetailTwo1.Fill =
                ImageCornerTypeCDetailTwo2.Fill =
                    ImageCornerTypeDDetailTwo.Fill = _highlightBrush;
        }

        private void CornerDetailTwo_OnMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Resets the same three shapes that the enter handler highlights.
            ImageCornerTypeCDetailTwo1.Fill =
                ImageCornerTypeCDetailTwo2.Fill =
                    ImageCornerTypeDDetailTwo.Fill = _black;
        }

        private void CbTshapedReinforcementType_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ComboBox { SelectedIndex: not -1 } comboBox)
            {
                switch ((IntersectionTshapedReinforcementType)comboBox.SelectedIndex)
                {
                    case IntersectionTshapedReinforcementType.TypeA:
                    case IntersectionTshapedReinforcementType.TypeC:
                        // T-shaped types A and C disable the second detail grid; any other type
                        // enables it.
                        GridTshapedDetailTwo.IsEnabled = false;
                        break;
                    default:
                        GridTshapedDetailTwo.IsEnabled = true;
                        break;
                }
            }
        }

        private void GridTshapedDetailOne_OnMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Highlights detail one across the T-shaped A–D diagrams; C and D each have two
            // shapes.
            ImageTshapedTypeADetailOne.Fill =
                ImageTshapedTypeBDetailOne.Fill =
                    ImageTshapedTypeCDetailOne1.Fill =
                        ImageTshapedTypeCDetailOne2.Fill =
                            ImageTshapedTypeDDetailOne1.Fill =
                                ImageTshapedTypeDDetailOne2.Fill = _highlightBrush;
        }

        private void GridTshapedDetailOne_OnMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Restores the same six shapes that the enter handler highlights.
            ImageTshapedTypeADetailOne.Fill =
                ImageTshapedTypeBDetailOne.Fill =
                    ImageTshapedTypeCDetailOne1.Fill =
                        ImageTshapedTypeCDetailOne2.Fill =
                            ImageTshapedTypeDDetailOne1.Fill =
                                ImageTshapedTypeDDetailOne2.Fill = _black;
        }

        private void GridTshapedDetailTwo_OnMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Only the T-shaped B and D diagrams have a second detail.
            ImageTshapedTypeBDetailTwo1.Fill =
                ImageTshapedTypeBDetailTwo2.Fill =
                    ImageTshapedTypeDDetailTwo.Fill = _highlightBrush;
        }

        private void GridTshapedDetailTwo_OnMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Resets the same three shapes that the enter handler highlights.
            ImageTshapedTypeBDetailTwo1.Fill =
                ImageTshapedTypeBDetailTwo2.Fill =
                    ImageTshapedTypeDDetailTwo.Fill = _black;
        }

        private void GridCrossDetailOne_OnMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Only the four shapes of cross type A are recolored.
            ImageCrossTypeADetailOne1.Fill =
                ImageCrossTypeADetailOne2.Fill =
                    ImageCrossTypeADetailOne3.Fill =
                        ImageCrossTypeADetailOne4.Fill = _highlightBrush;
        }

        private void GridCrossDetailOne_OnMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Resets the same four cross shapes.
            ImageCrossTypeADetailOne1.Fill =
                ImageCrossTypeADetailOne2.Fill =
                    ImageCrossTypeADetailOne3.Fill =
                        ImageCrossTypeADetailOne4.Fill = _black;
        }

        /// <summary>
        /// Toggles every Grid descendant of this control whose name starts with "SetupGrid".
        /// </summary>
        private void ChangeSetupGridsVisibility(bool isVisible)
        {
            // Matching is by name prefix, so a grid renamed in XAML without this prefix is no
            // longer shown or hidden here.
            foreach (var grid in VisualTreeHelpers.FindChildren<Grid>(this).Where(g => g.Name.StartsWith("SetupGrid")))
            {
                grid.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
            }
        }
    }
}
