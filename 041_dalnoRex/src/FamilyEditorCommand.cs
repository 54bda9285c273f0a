/*
 * Opens the family editor window with an EditFamilyContext as its data context. The order of steps
 * is fixed. The window is created and registered as the current window first, then the context is
 * attached as DataContext, and only then is it initialized. The window is shown last. Succeeded is
 * returned after ShowModal returns, and any exception is shown and reported as Failed.
 */
namespace dalnoRex
{
    using System;
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using ModPlusAPI;
    using ModPlusAPI.Windows;
    using PartContexts;
    using Views;

    /// <summary>
    /// Редактор типоразмеров и параметров текущего семейства
    /// </summary>
    [Regeneration(RegenerationOption.Manual)]
    [Transaction(TransactionMode.Manual)]
    public class FamilyEditorCommand : IExternalCommand
    {
        /// <inheritdoc />
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                Statistic.SendCommandStarting(ModPlusConnector.Instance);

                var window = new FamilyEditorWindow();
                // Registered as the current window before the context is created or initialized.
                Interop.SetCurrentWindow(window);
                var context = new EditFamilyContext();
                window.DataContext = context;
                context.Initialize();
                RenbeRia.ModPlus.ShowModal(window);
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
