/*
 * Opens the plugin's main window from the ribbon, keeping at most one main window alive through a
 * static reference. A repeat call brings the existing main window or report window to the front
 * instead of creating another. Opening a new window refreshes the full-version flag and notifies
 * the palette context. Closing it clears the reference and notifies the palette after the close
 * finishes.
 */
namespace belviRex
{
    using System;
    using System.Windows;
    using System.Windows.Threading;
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using RenbeRia;
    using ModPlusAPI;
    using ModPlusAPI.Windows;
    using View.Windows;

    /// <summary>
    /// Команда запуска плагина из ленты
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class Command : IExternalCommand
    {
        /// <summary>
        /// Главное окно плагина
        /// </summary>
        public static MainWindow MainWindow { get; private set; }

        /// <summary>
        /// Окно отчетов
        /// </summary>
        public static ReportWindow ReportWindow { get; set; }

        /// <summary>
        /// Имя пользователя, вошедшего в Revit в настоящий момент.<br/>
        /// Параметр задается при каждом запуске плагина.
        /// </summary>
        public static string RevitUsername { get; private set; }

        /// <summary>
        /// Открывает окно плагина
        /// </summary>
        public static void ShowMainWindow()
        {
            App.Logger.LogInfo("Запрошено открытие окна плагина", nameof(ShowMainWindow));
            // Refreshed on every call, even when an existing window is only activated.
            RevitUsername = ModPlus.UiApplication.Application.Username;
            
            if (MainWindow is not null)
            {
                MainWindow.ActivateAndExpandContent();
                return;
            }
            
            // An open report window also blocks creating a new main window.
            if (ReportWindow is not null)
            {
                ReportWindow.ActivateAndExpandContent();
                return;
            }
            
            // The license check runs only when a new window is created, not when an existing one
            // is activated.
            Interop.IsFullVersion = Registration.IsFunctionBought(ModPlusConnector.Instance);

            var mainContext = new MainContext();
            
            MainWindow = new MainWindow { DataContext = mainContext };
            MainWindow.Closed += (sender, _) =>
            {
                App.Logger.LogInfo("Окно плагина закрыто", nameof(ShowMainWindow));
                // Clearing the static reference lets the next call build a fresh window.
                MainWindow = null;

                // ReSharper disable once PossibleInvalidCastException
                if (sender is Window window && PaletteRegistration.Context is { } context)
                {
                    // Background priority queues the palette notification to run after the current
                    // Closed handling has finished.
                    window.Dispatcher.BeginInvoke(new Action(context.OnMainWindowClosed), DispatcherPriority.Background);
                }
            };
            PaletteRegistration.Context?.OnMainWindowOpened();
            App.Logger.LogInfo("Окно плагина открыто", nameof(ShowMainWindow));
            ModPlus.ShowModeless(MainWindow);
        }

        /// <inheritdoc />
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Statistic.SendCommandStarting(ModPlusConnector.Instance);
            try
            {
                ShowMainWindow();
                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                // Any exception from opening the window is shown to the user and reported to Revit
                // as Failed.
                ExceptionBox.ShowInExceptionBox(ex);
                return Result.Failed;
            }
        }
    }
}
