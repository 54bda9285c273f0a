/*
 * Builds the structure settings control from its markup, then runs the ModPlusAPI style helper and
 * the language-provider helpers on the control's own resource dictionary.
 */
using System.Windows.Controls;
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;

namespace evtaFen.UI
{
    /// <inheritdoc cref="UserControl"/>>
    public partial class StructureSettingsControl
    {
        /// <inheritdoc />
        public StructureSettingsControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources);
            // A second language provider is registered under the "LangCommon" name, alongside the
            // default one.
            Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }
    }
}
