/*
 * A button that toggles a popup list of ListItem values and writes the chosen Value into a bound
 * TextBox. Items and TargetTextBox are dependency properties, so they can be set from XAML
 * bindings. Choosing an item closes the popup. Closing the popup resets the selection to -1, so
 * picking the same item again still raises SelectionChanged. Every handler runs inside
 * SafeExecute.Execute.
 */
namespace dorsaNix.View.Controls
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using ModPlusAPI;
    using ModPlusAPI.Windows.Helpers;
    using Models;

    internal partial class SelectFromListControl
    {
        /// <summary>
        /// If this is left unset, a selection only closes the popup and writes nothing.
        /// </summary>
        public static readonly DependencyProperty TargetTextBoxProperty = DependencyProperty.Register(
            nameof(TargetTextBox), typeof(TextBox), typeof(SelectFromListControl), new PropertyMetadata(default(TextBox)));

        public static readonly DependencyProperty ItemsProperty = DependencyProperty.Register(
            nameof(Items), typeof(IEnumerable<ListItem>), typeof(SelectFromListControl), new PropertyMetadata(default(IEnumerable<ListItem>)));

        public SelectFromListControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
        }

        public TextBox TargetTextBox
        {
            get => (TextBox)GetValue(TargetTextBoxProperty);
            set => SetValue(TargetTextBoxProperty, value);
        }

        public IEnumerable<ListItem> Items
        {
            get => (IEnumerable<ListItem>)GetValue(ItemsProperty);
            set => SetValue(ItemsProperty, value);
        }

        private void BtOpenPopup_OnClick(object sender, RoutedEventArgs e)
        {
            // The popup state is toggled, so a second click on the button closes the open list.
            SafeExecute.Execute(() => { PopupItems.IsOpen = !PopupItems.IsOpen; });
        }

        private void PopupItems_OnClosed(object sender, System.EventArgs e)
        {
            // This reset raises SelectionChanged with no added items, which the handler below
            // ignores.
            SafeExecute.Execute(() => { LbItems.SelectedIndex = -1; });
        }

        private void LbItems_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SafeExecute.Execute(() =>
            {
                PopupItems.IsOpen = false;
                // The Count check skips the event raised by the reset to -1. The cast assumes that
                // Items holds only ListItem objects.
                if (e.AddedItems.Count > 0 && TargetTextBox is { } tb)
                    tb.Text = ((ListItem)e.AddedItems[0]).Value;
            });
        }
    }
}
