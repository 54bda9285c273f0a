  /*
   * Code-behind of a user control whose browse button hands folder selection to the window's view
   * model. The control carries a bool dependency property, InitSettings, which is set from XAML
   * and defaults to false. On click, that flag becomes the parameter of the MainContext
   * BrowseFolderCommand, so one command can serve more than one placement of this control.
   */
  using System.Windows;
  using System.Windows.Controls;
  using ModPlusAPI;
  using ModPlusAPI.Windows.Helpers;
  using mideDor.UI.ViewModels;

  namespace mideDor.UI.Windows
  {
      /// <summary>
      /// Interaction logic for ExportPathControl.xaml
      /// </summary>
      public partial class ExportPathControl
      {
          /// <summary>
          /// Identifies the <see cref="InitSettings"/> dependency property.
          /// </summary>
          public static readonly DependencyProperty InitSettingsProperty = DependencyProperty.Register(
              nameof(InitSettings), typeof(bool), typeof(ExportPathControl), new PropertyMetadata(default(bool)));

          /// <summary>
          /// Initializes a new instance of the <see cref="ExportPathControl"/> class.
          /// </summary>
          public ExportPathControl()
          {
              InitializeComponent();
              WindowHelpers.ChangeStyleForResourceDictionary(Resources);
              ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
              ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
          }

          /// <summary>
          /// Initialize settings load
          /// </summary>
          public bool InitSettings
          {
              get => (bool)GetValue(InitSettingsProperty);
              set => SetValue(InitSettingsProperty, value);
          }

          private void BrowseFolder_OnClick(object sender, RoutedEventArgs e)
          {
              // The control must sit in a window whose DataContext is a MainContext. Otherwise the
              // cast throws, and Window.GetWindow returns null when the control is not hosted in a
              // window at all.
              var vm = (MainContext)Window.GetWindow(this).DataContext;
              vm.BrowseFolderCommand.Execute(InitSettings);
          }
      }
  }
