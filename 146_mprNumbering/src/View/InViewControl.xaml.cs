/*
 * Code-behind for the in-view numbering panel. It builds the markup, then applies the shared style
 * and both the default and LangCommon language providers to its resources, and holds no other
 * logic.
 */
using System.Windows;
using System.Windows.Controls;
using ModPlusAPI.Abstractions;
using ModPlusAPI.IO;
using ModPlusAPI.Windows.Helpers;
using mprNumbering.Context;
using mprNumbering.Models;
using ComboBox = System.Windows.Controls.ComboBox;

namespace mprNumbering.View
{
    /// <summary>
    /// Логика взаимодействия для InViewControl.xaml
    /// </summary>
    public partial class InViewControl
    {
        /// <summary>
        /// Логика взаимодействия для InViewControl.xaml
        /// </summary>
        public InViewControl()
        {
            InitializeComponent();

            // Resources exist only after InitializeComponent, so styling and language setup follow
            // it.
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }
    }
}
