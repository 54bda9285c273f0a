/*
 * Code-behind for a control that keeps its list boxes free of selection: every list box wired to
 * the handler below clears its selection as soon as it changes.
 */
using System.Windows;
using System.Windows.Controls;
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;
using ModPlusStyle.Controls;

namespace dorsaNix.View.Controls
{
    public partial class EditClassificationConditionColumnsControl : UserControl
    {
        public EditClassificationConditionColumnsControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }

        private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Senders that are not a ListBox are ignored.
            if (sender is ListBox listBox)
                listBox.UnselectAll();
        }
    }
}
