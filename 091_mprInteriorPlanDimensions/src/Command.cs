namespace mprInteriorPlanDimensions
{
    using System;
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using Configurations;
    using ModPlusAPI;
    using ModPlusAPI.Windows;
    using View;

    /// <summary>
    /// Размеры на плане по стенам, перекрытиям, колоннам, сваям и зонам армирования
    /// </summary>
    [Regeneration(RegenerationOption.Manual)]
    [Transaction(TransactionMode.Manual)]
    public class Command : IExternalCommand
    {
        /// <inheritdoc />
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                Statistic.SendCommandStarting(ModPlusConnector.Instance);

                // The selections pick in the model from the modal window (it hides for them); the dimensions are
                // made by the services after the window closes.
                var window = new ConfigurationWindow();
                window.DataContext = new ConfigurationContext(window, commandData.Application);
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
