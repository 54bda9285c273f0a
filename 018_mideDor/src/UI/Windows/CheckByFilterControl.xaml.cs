  /*
   * Builds a user control from its XAML, then prepares its own resource dictionary. Styling is
   * changed for that dictionary, and two language providers are set on it: the default one and one
   * under the name LangCommon.
   */
  using System.Windows.Controls;
  using ModPlusAPI;
  using ModPlusAPI.Windows.Helpers;

  namespace mideDor.UI.Windows
  {
      /// <summary>
      /// Логика взаимодействия для CheckByFilterControl.xaml
      /// </summary>
      public partial class CheckByFilterControl : UserControl
      {
          /// <summary>
          /// Инициализирует новый экземпляр класса <see cref="CheckByFilterControl"/>.
          /// </summary>
          public CheckByFilterControl()
          {
              InitializeComponent();
              WindowHelpers.ChangeStyleForResourceDictionary(Resources);
              ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
              ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
          }
      }
  }
