/*
 * Handles mouse and keyboard input for a tree of strategy groups and strategies bound to a
 * StrategySelectionContext. Clicking a group header toggles its expansion. Clicking a strategy's
 * text, or pressing Enter on a selected strategy, passes it to the context's Select. Enter on a
 * selected group toggles it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;
using belviRex.Models;
using belviRex.ViewModels;
using UserControl = System.Windows.Controls.UserControl;

namespace belviRex.View.Controls
{
    public partial class StrategySelectionControl : UserControl
    {
        public StrategySelectionControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }

        /// <summary>
        /// Null when the DataContext is of another type; the Select calls below then do nothing.
        /// </summary>
        private StrategySelectionContext Context => DataContext as StrategySelectionContext;

        private void GroupHeader_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is not FrameworkElement el
                || el.DataContext is not StrategySelectionGroup group)
                return;

            // Only the first press of a click toggles: a double-click toggles once, because its
            // second press has ClickCount 2. The event is marked handled either way so it bubbles
            // no further.
            if (e.ClickCount == 1)
                group.IsExpanded = !group.IsExpanded;

            e.Handled = true;
        }

        private void StrategyText_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is not FrameworkElement el
                || el.DataContext is not StrategySelectionItem item)
                return;

            e.Handled = true;
            Context?.Select(item);
        }

        private void TreeView_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter)
                return;

            // Keys other than Enter, and Enter on any other item type, are left unhandled for the
            // tree's default behavior.
            switch (((TreeView)sender).SelectedItem)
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
