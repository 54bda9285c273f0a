/*
 * A button-driven popup list that writes the picked item's Value into a text box supplied through
 * TargetTextBox. The button toggles the popup, and choosing an item closes it. Closing resets the
 * list selection to none, so choosing the same item again still raises a selection change. Items
 * and TargetTextBox are dependency properties, so both can be set by binding. Each event handler
 * runs its work through SafeExecute.Execute.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using dorsaNix.Models;
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;

namespace dorsaNix.View.Controls
{
    /// <summary>
    /// Interaction logic for SelectFromListControl.xaml
    /// </summary>
    internal partial class SelectFromListControl
    {
        /// <summary>
        /// TargetTextBox dependency property
        /// </summary>
        public static readonly DependencyProperty TargetTextBoxProperty = DependencyProperty.Register(
            nameof(TargetTextBox),
            typeof(TextBox),
            typeof(SelectFromListControl),
            new PropertyMetadata(default(TextBox)));

        /// <summary>
        /// Items dependency property
        /// </summary>
        public static readonly DependencyProperty ItemsProperty = DependencyProperty.Register(
            nameof(Items),
            typeof(IEnumerable<ListItem>),
            typeof(SelectFromListControl),
            new PropertyMetadata(default(IEnumerable<ListItem>)));

        /// <summary>
        /// Initializes a new instance of the <see cref="SelectFromListControl"/> class.
        /// </summary>
        public SelectFromListControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
        }

        /// <summary>
        /// Target textbox
        /// </summary>
        public TextBox TargetTextBox
        {
            get => (TextBox)GetValue(TargetTextBoxProperty);
            set => SetValue(TargetTextBoxProperty, value);
        }

        /// <summary>
        /// List items
        /// </summary>
        public IEnumerable<ListItem> Items
        {
            get => (IEnumerable<ListItem>)GetValue(ItemsProperty);
            set => SetValue(ItemsProperty, value);
        }

        /// <summary>
        /// Toggles, so a second click on the button closes an open popup.
        /// </summary>
        private void BtOpenPopup_OnClick(object sender, RoutedEventArgs e) =>
            SafeExecute.Execute(() => { PopupItems.IsOpen = !PopupItems.IsOpen; });

        /// <summary>
        /// Setting SelectedIndex to -1 raises SelectionChanged again with no added items, which the
        /// check in the selection handler ignores.
        /// </summary>
        private void PopupItems_OnClosed(object? sender, EventArgs e) =>
            SafeExecute.Execute(() => { LbItems.SelectedIndex = -1; });

        private void LbItems_OnSelectionChanged(object sender, SelectionChangedEventArgs e) =>
            SafeExecute.Execute(() =>
            {
                PopupItems.IsOpen = false;

                // Nothing is written when no item was added, as after the reset on close, or when
                // no target box is set. Otherwise only the first added item is used, cast to
                // ListItem.
                if (e.AddedItems.Count > 0 && TargetTextBox is { } textBox)
                    textBox.Text = ((ListItem)e.AddedItems[0]!).Value;
            });
    }
}
