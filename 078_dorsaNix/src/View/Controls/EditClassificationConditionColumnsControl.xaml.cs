/*
 * Shows the condition column editor and keeps its list boxes from holding any selection.
 */
namespace dorsaNix.View.Controls
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for EditClassificationConditionColumnsControl.xaml
    /// </summary>
    public partial class EditClassificationConditionColumnsControl
    {
        /// <inheritdoc />
        public EditClassificationConditionColumnsControl()
        {
            InitializeComponent();
            ModPlusAPI.Windows.Helpers.WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }

        /// <summary>
        /// Any ListBox wired to this handler clears its selection as soon as one is made, so its
        /// items act as non-selectable; other senders are ignored.
        /// </summary>
        private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (sender as ListBox)?.UnselectAll();
        }
    }
}
