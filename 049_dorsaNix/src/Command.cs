/*
 * Main plugin command that opens the single modeless main window, or brings it to the front if it
 * is already open. The static Win keeps the window between invocations and is cleared when the
 * window closes, so the next run creates a fresh one. Cancellation exceptions map to Cancelled,
 * and any other exception is shown in an exception box and returns Failed.
 */
namespace dorsaNix
{
    using System;
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using Contexts;
    using RenbeRia;
    using ModPlusAPI;
    using ModPlusAPI.Windows;
    using Utils;
    using View;

    /// <summary>
    /// Основная внешняя команда
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class Command : IExternalCommand
    {
        /// <summary>
        /// Основное окно плагина
        /// </summary>
        public static MainWindow Win { get; private set; }

        /// <inheritdoc />
        public Result Execute(
            ExternalCommandData commandData,
            ref string message,
            ElementSet elements)
        {
            try
            {
                Statistic.SendCommandStarting(ModPlusConnector.Instance);
                // Family documents are rejected with a localized message before any interop is
                // initialized.
                if (commandData.Application.ActiveUIDocument.Document.IsFamilyDocument)
                {
                    MessageBox.Show(Language.GetItem("msg22"), MessageBoxIcon.Alert);
                    return Result.Cancelled;
                }

                // Init runs on every invocation, including when an existing window is only
                // reactivated.
                RevitInterop.Init(commandData.Application);
                if (Win != null)
                {
                    Win.ActivateAndExpandContent();
                    return Result.Succeeded;
                }

                Win = new MainWindow();
                var mainContext = new MainContext(Win);
                Win.DataContext = mainContext;
                // Context initialization is deferred until the window has rendered, so the window
                // appears before the data is loaded.
                Win.ContentRendered += (_, _) => mainContext.Initialization();
                // Resetting Win on close is what lets a later invocation build a new window.
                Win.Closed += (_, _) => Win = null;
                ModPlus.ShowModeless(Win);

                return Result.Succeeded;
            }
            catch (System.OperationCanceledException)
            {
                return Result.Cancelled;
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                return Result.Cancelled;
            }
            catch (Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
                return Result.Failed;
            }
        }
    }
}
