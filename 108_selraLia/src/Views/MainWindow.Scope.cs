namespace selraLia.Views
{
    using System.Windows;
    using ModPlusAPI.Enums;
    using ModPlusAPI.Windows.Controls;
    using ViewModels;

    /// <summary>
    /// The scope buttons of the window: the selection, the active view, the project, as the parts of the context's
    /// split button command
    /// </summary>
    public partial class MainWindow
    {
        private void Execute_OnClick(object sender, RoutedEventArgs e)
        {
            var option = ReferenceEquals(sender, BtSelected) ? ButtonOption.Left
                : ReferenceEquals(sender, BtActiveView) ? ButtonOption.Center
                : ButtonOption.Right;
            var command = ((MainContext)DataContext).ExecuteCommand;
            var args = new ButtonWithOptionsArgs(this, option);
            if (command.CanExecute(args))
                command.Execute(args);
        }
    }
}
