/*
 * Builds the shared notes control and hooks its resource dictionary to ModPlus styling and to two
 * language providers: the default one and the one keyed "LangCommon".
 */
using System.Windows;
using System.Windows.Controls;
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;

namespace BelroLia
{
    /// <summary>
    /// Interaction logic for NotesMainControl.xaml
    /// </summary>
    public partial class NotesMainControl
    {
        /// <summary> Constructor </summary>
        public NotesMainControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }
    }
}
