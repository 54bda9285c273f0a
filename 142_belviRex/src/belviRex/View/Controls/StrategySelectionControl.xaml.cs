/*
 * Code-behind for a tree of strategy groups and items, where clicks and the Return key either
 * toggle a group's expansion or pass an item to the data context's Select method. The constructor
 * applies the ModPlus style and the "LangCommon" language provider to the control's resources.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;

namespace belviRex.View.Controls
{
    /// <summary>
    /// Логика взаимодействия для StrategySelectionControl.xaml
    /// </summary>
    public partial class StrategySelectionControl
    {
        public StrategySelectionControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }

        /// <summary>
        /// This is null when DataContext is not a StrategySelectionContext, so selection calls use
        /// ?. and then do nothing.
        /// </summary>
        private StrategySelectionContext Context
            => DataContext as StrategySelectionContext;

        private void GroupHeader_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is FrameworkElement { DataContext: StrategySelectionGroup group })
            {
                // Only a single click toggles the group, so the second press of a double-click
                // (ClickCount 2) does not flip it back, though it is still marked handled.
                if (e.ClickCount == 1)
                    group.IsExpanded = !group.IsExpanded;

                e.Handled = true;
            }
        }

        private void StrategyText_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!(sender is FrameworkElement { DataContext: StrategySelectionItem item }))
                return;

            e.Handled = true;
            Context?.Select(item);
        }

        private void TreeView_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
                return;

            var selectedItem = ((TreeView)sender).SelectedItem;
            // Any other selection, including none, leaves the event unhandled, so Return keeps its
            // default TreeView behaviour.
            switch (selectedItem)
            {
                case StrategySelectionItem item:
                    e.Handled = true;
                    Context?.Select(item);
                    return;
                case StrategySelectionGroup group:
                    e.Handled = true;
                    group.IsExpanded = !group.IsExpanded;
                    break;
            }
        }
    }
}
