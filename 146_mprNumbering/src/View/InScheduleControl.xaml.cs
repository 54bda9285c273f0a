/*
 * Code-behind for the schedule numbering panel. It only builds its markup and attaches the shared
 * style and the default and LangCommon language resources.
 */
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using ModPlusAPI.IO;
using ModPlusAPI.Windows.Helpers;
using mprNumbering.Models;

namespace mprNumbering.View
{
    /// <summary>
    /// Interaction logic for InScheduleControl.xaml
    /// </summary>
    public partial class InScheduleControl
    {
        /// <summary>
        /// Interaction logic for InScheduleControl.xaml
        /// </summary>
        public InScheduleControl()
        {
            InitializeComponent();
            // These calls work on Resources filled by InitializeComponent, so they must come after
            // it.
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }
    }
}
