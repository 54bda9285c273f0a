/*
 * Registers the modal command: it shows the settings window and, only when that window closes with
 * a true result, locks the active document and hands the drawing work to PatternCreator. Any
 * exception from these steps is shown in an exception box.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using mpSlope.Settings;
using ModPlusAPI;
using ModPlusAPI.Windows;

namespace mpSlope
{
    /// <summary>
    /// Тут указываем команду, которая будет выполнена
    /// </summary>
    public class Command
    {
        /// <summary>
        /// Создание уклона
        /// </summary>
        [Autodesk.AutoCAD.Runtime.CommandMethod(
            nameof(ModPlus), nameof(mpSlope),
            Autodesk.AutoCAD.Runtime.CommandFlags.Modal)]
        public static void StartFunction()
        {
            // The start is reported before the settings window opens, so it is sent even when the
            // user cancels.
            Statistic.SendCommandStarting(ModPlusConnector.Instance);
            
            try
            {
                var isOk = ShowSettingsWindow();
                if (!isOk) return;
                //Все основные действия делаем в классе PatternCreator
                var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                // The lock covers the whole interactive loop in CreateSlopePattern, which opens
                // transactions and writes entities.
                using (doc.LockDocument())
                {
                    PatternCreator creator = new PatternCreator();
                    creator.CreateSlopePattern();
                }
            }
            catch (System.Exception ex)
            {
                ExceptionBox.Show(ex);
            }
        }

        public static bool ShowSettingsWindow()
        {
            var settingsWindow = new Settings.SettingsWindow();
            // ShowModalWindow returns a nullable bool, and comparing it to true turns both false
            // and null into false.
            return Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowModalWindow(settingsWindow) == true;
        }
    }
}
