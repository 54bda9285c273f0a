/*
 * Builds the filter control from its markup, then runs the ModPlusAPI style and language-provider
 * helpers on the control's own resource dictionary.
 */
using System.Windows.Controls;
using ModPlusAPI;

namespace evtaFen.UI
{
    /// <inheritdoc cref="UserControl"/>>
    public partial class FilterControl
    {
        /// <inheritdoc />
        public FilterControl()
        {
            InitializeComponent();
            ModPlusAPI.Windows.Helpers.WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources);
            // A second language provider is registered under the "LangCommon" name, in addition to
            // the default one set on the line above.
            Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }
    }
}
