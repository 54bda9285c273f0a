/*
 * Code-behind for a control that loads its markup, then applies the ModPlus window style and
 * language providers to the control's own resource dictionary.
 */
namespace dorsaNix.View.Controls
{
    /// <summary>
    /// Логика взаимодействия для RoomMatrixCellAddressControl.xaml
    /// </summary>
    public partial class RoomMatrixCellAddressControl
    {
        public RoomMatrixCellAddressControl()
        {
            InitializeComponent();
            ModPlusAPI.Windows.Helpers.WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            // As in the other controls here, the LangCommon provider is registered in addition to
            // the default provider set on the line above.
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }
    }
}
