  /*
   * Builds a settings user control from XAML, then restyles its resource dictionary and sets two
   * language providers on it: the default one and one under the name LangCommon.
   */
  using System.Windows.Controls;
  using ModPlusAPI;
  using ModPlusAPI.Windows.Helpers;

  namespace mideDor.UI.Windows
  {

      /// <summary>
      /// Interaction logic for SettingsControl.xaml
      /// </summary>
      public partial class SettingsControl : UserControl
      {
          public SettingsControl()
          {
              InitializeComponent();
              WindowHelpers.ChangeStyleForResourceDictionary(Resources);
              ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
              ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
          }
      }
  }
