namespace mideDor.UI.Windows;

using System.Collections.Generic;
using ModPlusStyle.Controls;
using ViewModels;

/// <summary>
/// Interaction logic for RetryMessageBox.xaml
/// </summary>
public partial class RetryMessageBox
{
    /// <summary>
    /// Инициализирует новый экземпляр класса <see cref="RetryMessageBox"/>.
    /// </summary>
    /// <param name="fileNames"></param>
    public RetryMessageBox(IEnumerable<string> fileNames)
    {
        // The view model is built before InitializeComponent; its events are wired only after
        // DataContext is set.
        var vm = new RetryMessageBoxVm(fileNames);
        InitializeComponent();
        DataContext = vm;
        vm.OnClose += () =>
        {
            // ReturnValue is copied before Close so callers can read it after the dialog ends,
            // even when DialogResult was never set.
            ReturnValue = vm.ReturnValue;
            Close();
        };
        // Setting DialogResult on a modal window also closes it; this only works when the box is
        // shown with ShowDialog.
        vm.OnSuccess += () => DialogResult = true;
    }

    internal Enum.ExistFileResult ReturnValue { get; private set; }
}
