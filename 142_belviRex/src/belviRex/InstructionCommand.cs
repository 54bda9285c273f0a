/*
 * Ribbon command that opens the expression help window as a modal dialog, running it through the
 * SafeExecute wrapper.
 */
namespace belviRex
{
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using ModPlusAPI;
    using View.Windows;

    /// <summary>
    /// Команда открытия окна со справкой по выражениям
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class InstructionCommand : IExternalCommand
    {
        /// <inheritdoc />
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            SafeExecute.Execute(() =>
            {
                var instructionWindow = new FormulaInstructionWindow();
                // ShowDialog blocks until the help window is closed.
                instructionWindow.ShowDialog();
            });
            // The returned result does not depend on the dialog's outcome.
            return Result.Succeeded;
        }
    }
}
