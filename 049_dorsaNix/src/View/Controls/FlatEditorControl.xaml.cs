/*
 * Code-behind for the flat (plan) editor control. It applies the style and language providers to
 * its resources and keeps the newly selected tree view item scrolled into view.
 */
using System.Windows;
using System.Windows.Controls;
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;

namespace dorsaNix.View.Controls
{
    /// <summary>
    /// Управление - Редактор квартир (планов)
    /// </summary>
    public partial class FlatEditorControl
    {
        /// <summary>
        /// Инициализация
        /// </summary>
        public FlatEditorControl()
        {
            InitializeComponent();
            
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }

        private void TreeViewSelectedItemChanged(object sender, RoutedEventArgs e)
        {
            // The selected item scrolls itself into view, and the routed event is marked handled
            // so that no further handlers up the tree run for it.
            if (sender is TreeViewItem treeViewItemSelected)
            {
                treeViewItemSelected.BringIntoView();
                e.Handled = true;
            }
        }
    }
}
