/*
 * Code-behind for the shared notes control: after building the XAML it applies the ModPlus visual
 * style and binds localized strings in its own resources, for both the default and the LangCommon
 * dictionaries.
 */
using System.Windows;
using System.Windows.Controls;
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;

namespace BelroLia
{
    /// <summary>
    /// Логика взаимодействия для NotesMainControl.xaml
    /// </summary>
    public partial class NotesMainControl
    {
        public NotesMainControl()
        {
            InitializeComponent();

            // Стиль
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            // Язык
            Language.SetLanguageProviderForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }
    }
}
