/*
 * Builds the notes control from its markup, then applies the shared window styling and attaches
 * language providers to its resources, once with the default dictionary and once with
 * "LangCommon", so localized strings from both resolve.
 */
using System.Windows.Controls;
using ModPlusAPI.Windows.Helpers;
using ModPlusStyle.Controls;

namespace BelroLia
{
    /// <inheritdoc cref="UserControl" />
    /// <summary>
    /// Логика взаимодействия для NotesMainControl.xaml
    /// </summary>
    public partial class NotesMainControl
    {
        /// <inheritdoc />
        public NotesMainControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }
    }
}
