/*
 * Opens the material manager as one modeless window bound to a new MainContext and keeps it in the
 * static Window property until it closes. A repeat start reuses the open window. The Closed
 * handler clears the property so the next start builds a fresh one. Any exception is shown in a
 * box and reported as a failed command.
 */
namespace mprMaterialManager
{
    using System;
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using DataContexts;
    using ModPlusAPI;
    using ModPlusAPI.Windows;
    using RenbeRia;
    using Views;

    /// <summary>
    /// Менеджер материалов: немодальное окно материалов активного документа
    /// </summary>
    [Regeneration(RegenerationOption.Manual)]
    [Transaction(TransactionMode.Manual)]
    public class Command : IExternalCommand
    {
        /// <summary>
        /// Открытое окно плагина или null
        /// </summary>
        public static MainWindow Window { get; private set; }

        /// <inheritdoc />
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                // Statistics go out before the open-window check, so a start that only brings the
                // window forward is still counted.
                Statistic.SendCommandStarting(ModPlusConnector.Instance);

                // The window is modeless and single: a second start brings the open one forward.
                if (Window != null)
                {
                    Window.Activate();
                    return Result.Succeeded;
                }

                // The application is stored only when nothing was stored before; later starts keep
                // the earlier value.
                ModPlus.UiApplication ??= commandData.Application;
                var context = new MainContext
                {
                    IsFamilyDocument = commandData.Application.ActiveUIDocument.Document.IsFamilyDocument
                };
                Window = new MainWindow { DataContext = context };
                // Without this reset the property would keep the closed window, and the next start
                // would try to activate it instead of creating a new one.
                Window.Closed += (_, _) => Window = null;
                ModPlus.ShowModeless(Window);
                return Result.Succeeded;
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
                return Result.Failed;
            }
        }
    }
}
