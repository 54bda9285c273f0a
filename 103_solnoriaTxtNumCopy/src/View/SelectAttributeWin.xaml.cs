/*
 * Dialog that lists the block attribute references it is given and lets the user confirm one. The
 * accept button is enabled on the first selection change in the list, and the outcome is returned
 * through DialogResult.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ModPlusAPI;
using Teigha.DatabaseServices;

namespace solnoriaTxtNumCopy.View
{
    /// <summary>
    /// Interaction logic for SelectAttributeWin.xaml
    /// </summary>
    public partial class SelectAttributeWin : ModPlusStyle.Controls.ModPlusWindow
    {
        /// <summary>
        /// Kept until the window loads, when it becomes the list's item source; the list is used as
        /// passed.
        /// </summary>
        private readonly List<AttributeReference> _blkAttributes;
        
        public SelectAttributeWin(List<AttributeReference> blkAttributes)
        {
            _blkAttributes = blkAttributes;
            InitializeComponent();
            Title = Language.GetItem("h1");
        }

        /// <summary>
        /// Binding is done in Loaded, so the list is filled after InitializeComponent has built the
        /// controls.
        /// </summary>
        private void SelectAttributeWin_OnLoaded(object sender, RoutedEventArgs e)
        {
            LvAttributes.ItemsSource = _blkAttributes;
        }

        private void LvAttributes_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            BtAccept.IsEnabled = true;
        }

        private void BtAccept_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void BtCancel_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
