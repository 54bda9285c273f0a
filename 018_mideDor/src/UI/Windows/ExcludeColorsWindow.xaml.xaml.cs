  using System.Windows;
  using System.Windows.Controls;
  using ModPlusAPI;
  using ModPlusStyle.Controls;

  namespace mideDor.UI.Windows
  {
      /// <summary>
      /// Окно для исключения цветов из печати
      /// </summary>
      public partial class ExcludeColorsWindow : ModPlusWindow
      {
          /// <summary>
          /// Initializes a new instance of the <see cref="ExcludeColorsWindow"/> class.
          /// </summary>
          public ExcludeColorsWindow()
          {
              // Components are created first so the Title set next applies to the loaded window.
              InitializeComponent();
              Title = ModPlusAPI.Language.GetItem("h8");
              // Width is fitted to content only once the window has loaded, after its content has
              // been laid out.
              Loaded += (_, _) => SizeToContent = SizeToContent.Width;
          }

          private void BtClose_OnClick(object sender, RoutedEventArgs e)
          {
              Close();
          }
      }
  }
