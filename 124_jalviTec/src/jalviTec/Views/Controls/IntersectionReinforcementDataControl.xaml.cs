/*
 * Shows the wall-intersection reinforcement settings for whatever is assigned to
 * IntersectionsGroup, which may be a group of intersections or a single intersection. The setup
 * grids stay collapsed until a value is assigned. Assigning a value then shows the group box for
 * each intersection type present and makes that object's ReinforcementData the DataContext.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using jalviTec.Models;
using ModPlusAPI.Windows.Helpers;
using Reinforcement.Common.Enums;

namespace jalviTec.Views.Controls
{
    /// <summary>
    /// Данные армирования пересечений стен: группы пересечений или единичного пересечения
    /// </summary>
    public partial class IntersectionReinforcementDataControl
    {
        /// <summary>
        /// Dependency property for <see cref="IntersectionsGroup"/>
        /// </summary>
        public static readonly DependencyProperty IntersectionsGroupProperty =
            DependencyProperty.Register(
                nameof(IntersectionsGroup),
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
            // Keeps the setup grids hidden until IntersectionsGroup is first assigned.
            ChangeSetupGridsVisibility(false);
        }

        /// <summary>
        /// Группа пересечений стен или единичное пересечение
        /// </summary>
        public object IntersectionsGroup
        {
            get => GetValue(IntersectionsGroupProperty);
            set
            {
                // Runs before the type checks. So a value that is neither an IntersectionsGroup
                // nor a WallsIntersection still shows the grids, and DataContext keeps its
                // previous value.
                ChangeSetupGridsVisibility(true);
                SetValue(IntersectionsGroupProperty, value);
                if (value is IntersectionsGroup group)
                {
                    // Gathers the type of every member intersection. For example, a group of two
                    // Corner intersections and one Cross shows GbCorner and GbCross and collapses
                    // GbTshaped. Repeated types do no harm because only Contains is checked.
                    ChangeControlsVisibilityByIntersectionsType(
                        group.Intersections.Select(i => i.IntersectionType).ToList());
                    // The group's ReinforcementData becomes the DataContext, so the bound controls
                    // read and edit that data for the whole group.
                    DataContext = group.ReinforcementData;
                }
                else if (value is WallsIntersection intersection)
                {
                    ChangeControlsVisibilityByIntersectionsType(
                        new List<IntersectionType> { intersection.IntersectionType });
                    DataContext = intersection.ReinforcementData;
                }
            }
        }

        /// <summary>
        /// Each group box appears only if its type is in the list, so an empty list collapses all
        /// three.
        /// </summary>
        private void ChangeControlsVisibilityByIntersectionsType(List<IntersectionType> intersectionTypes)
        {
            GbCorner.Visibility = intersectionTypes.Contains(IntersectionType.Corner) ? Visibility.Visible : Visibility.Collapsed;
            GbTshaped.Visibility = intersectionTypes.Contains(IntersectionType.Tshaped) ? Visibility.Visible : Visibility.Collapsed;
            GbCross.Visibility = intersectionTypes.Contains(IntersectionType.Cross) ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ChangeSetupGridsVisibility(bool isVisible)
        {
            // The three setup grids are always shown or hidden together.
            foreach (var grid in new[] { SetupGridCorner, SetupGridTShaped, SetupGridCross })
                grid.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
