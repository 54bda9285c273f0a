  /*
   * Dialog window built around a RetryMessageBoxVm that is created from the given file names.
   */
  using System.Collections.Generic;
  using ModPlusAPI;
  using ModPlusStyle.Controls;
  using mideDor.Enum;
  using mideDor.UI.ViewModels;

  namespace mideDor.UI.Windows
  {
      public partial class RetryMessageBox : ModPlusWindow
      {
          internal ExistFileResult ReturnValue { get; private set; }

          public RetryMessageBox(IEnumerable<string> fileNames)
          {
              var vm = new RetryMessageBoxVm(fileNames);

              InitializeComponent();

              DataContext = vm;

              // On the view model's close signal, the chosen answer is copied into ReturnValue
              // before the window closes. If the window closes any other way, ReturnValue keeps
              // its default.
              vm.OnClose += () =>
              {
                  ReturnValue = vm.ReturnValue;
                  Close();
              };

              vm.OnSuccess += () => { DialogResult = true; };
          }
      }
  }
