/*
 * Code-behind for the main plugin window, which sets its title from the plugin's localized name
 * and switches the layout between two modes. In the normal mode the dimensions, elevations and
 * tags groups each take one of three grid columns, and each group has an expand button in the
 * matching column. Expanding a group hides the other two groups and all expand buttons, shows the
 * collapse button, and stretches that group across all three columns. Collapsing calls
 * RestoreExpandCollapseButtons and then RestoreGroups to rebuild the normal layout. Two handlers
 * open, close or toggle the popup for processing selected elements.
 */
using System.Windows;
using System.Windows.Controls;
using ModPlusAPI;
using ModPlusAPI.Abstractions;

namespace elveRa.View
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : IClosable
    {
        /// <summary>
        /// Создание окна
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            Title = Language.GetPluginLocalName(ModPlusConnector.Instance);
        }

        /// <summary>
        /// Only the column span is changed here, because GroupDimensions belongs in column 0, the
        /// column RestoreGroups gives it. A span of 3 from column 0 fills the whole row.
        /// </summary>
        private void BtExpandDimensions_OnClick(object sender, RoutedEventArgs e)
        {
            BtCollapse.Visibility = Visibility.Visible;
            BtExpandDimensions.Visibility = Visibility.Collapsed;
            BtExpandElevations.Visibility = Visibility.Collapsed;
            BtExpandTags.Visibility = Visibility.Collapsed;
            GroupElevations.Visibility = Visibility.Collapsed;
            GroupTags.Visibility = Visibility.Collapsed;
            Grid.SetColumnSpan(GroupDimensions, 3);
        }

        private void BtExpandElevations_OnClick(object sender, RoutedEventArgs e)
        {
            BtCollapse.Visibility = Visibility.Visible;
            BtExpandDimensions.Visibility = Visibility.Collapsed;
            BtExpandElevations.Visibility = Visibility.Collapsed;
            BtExpandTags.Visibility = Visibility.Collapsed;
            GroupDimensions.Visibility = Visibility.Collapsed;
            GroupTags.Visibility = Visibility.Collapsed;
            // Elevations normally sit in column 1, and a span of 3 from there would run past the
            // third column. Moving the group to column 0 first lets it fill the row; RestoreGroups
            // puts it back in column 1.
            Grid.SetColumn(GroupElevations, 0);
            Grid.SetColumnSpan(GroupElevations, 3);
        }

        private void BtExpandTags_OnClick(object sender, RoutedEventArgs e)
        {
            BtCollapse.Visibility = Visibility.Visible;
            BtExpandDimensions.Visibility = Visibility.Collapsed;
            BtExpandElevations.Visibility = Visibility.Collapsed;
            BtExpandTags.Visibility = Visibility.Collapsed;
            GroupDimensions.Visibility = Visibility.Collapsed;
            GroupElevations.Visibility = Visibility.Collapsed;
            // Tags normally sit in column 2, so they are moved to column 0 before the span is
            // widened; RestoreGroups returns them to column 2.
            Grid.SetColumn(GroupTags, 0);
            Grid.SetColumnSpan(GroupTags, 3);
        }

        private void BtCollapse_OnClick(object sender, RoutedEventArgs e)
        {
            // Both restores are needed: the expand handlers change button visibility as well as
            // group visibility, column and span.
            RestoreExpandCollapseButtons();
            RestoreGroups();
        }

        /// <summary>
        /// Puts the three expand buttons back in columns 0, 1 and 2 with a span of 1, and hides the
        /// collapse button again.
        /// </summary>
        private void RestoreExpandCollapseButtons()
        {
            BtCollapse.Visibility = Visibility.Collapsed;
            BtExpandDimensions.Visibility = Visibility.Visible;
            BtExpandElevations.Visibility = Visibility.Visible;
            BtExpandTags.Visibility = Visibility.Visible;
            Grid.SetColumn(BtExpandDimensions, 0);
            Grid.SetColumnSpan(BtExpandDimensions, 1);
            Grid.SetColumn(BtExpandElevations, 1);
            Grid.SetColumnSpan(BtExpandElevations, 1);
            Grid.SetColumn(BtExpandTags, 2);
            Grid.SetColumnSpan(BtExpandTags, 1);
        }

        /// <summary>
        /// Undoes every SetColumn and SetColumnSpan call made by the expand handlers, whichever
        /// group was expanded, so all three groups show side by side.
        /// </summary>
        private void RestoreGroups()
        {
            GroupDimensions.Visibility = Visibility.Visible;
            GroupElevations.Visibility = Visibility.Visible;
            GroupTags.Visibility = Visibility.Visible;
            Grid.SetColumn(GroupDimensions, 0);
            Grid.SetColumnSpan(GroupDimensions, 1);
            Grid.SetColumn(GroupElevations, 1);
            Grid.SetColumnSpan(GroupElevations, 1);
            Grid.SetColumn(GroupTags, 2);
            Grid.SetColumnSpan(GroupTags, 1);
        }

        private void ProcessSelectedElements_OnClick(object sender, RoutedEventArgs e)
        {
            // Toggling means a second click on the same button closes the popup that the first
            // click opened.
            PopupProcessSelectedElements.IsOpen = !PopupProcessSelectedElements.IsOpen;
        }

        private void ClosePopup_OnClick(object sender, RoutedEventArgs e)
        {
            // Closes the popup whatever its current state.
            PopupProcessSelectedElements.IsOpen = false;
        }
    }
}
