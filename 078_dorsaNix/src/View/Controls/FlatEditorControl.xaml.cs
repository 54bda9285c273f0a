/*
 * Hosts the flat editor, localising its resources with both the default and LangCommon providers
 * and scrolling tree items into view.
 */
namespace dorsaNix.View.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using ModPlusAPI;
    using ModPlusAPI.Windows.Helpers;

    /// <summary>
    /// Логика взаимодействия для FlatEditorControl.xaml
    /// </summary>
    public partial class FlatEditorControl
    {
        /// <inheritdoc />
        public FlatEditorControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }

        /// <summary>
        /// Marking the event handled stops it from bubbling further, so enclosing TreeViewItems
        /// that route the same event do not scroll too.
        /// </summary>
        private void TreeViewSelectedItemChanged(object sender, RoutedEventArgs e)
        {
            if (sender is TreeViewItem item)
            {
                item.BringIntoView();
                e.Handled = true;
            }
        }
    }
}
