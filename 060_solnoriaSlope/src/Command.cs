using System;
using HostMgd.ApplicationServices;
using ModPlus_nanoCAD;
using ModPlusAPI;
using ModPlusAPI.Windows;
using solnoriaSlope.Settings;
using Teigha.Runtime;

namespace solnoriaSlope;

/// <summary>
/// Entry point of the solnoriaSlope command; shows the settings window and, only if it is confirmed,
/// runs the drawing loop under a document lock.
/// </summary>
public class Command
{
    [CommandMethod("ModPlus", "solnoriaSlope", CommandFlags.Modal)]
    public static void StartFunction()
    {
        ModPlusAPI.Statistic.SendCommandStarting(ModPlusConnector.Instance);
        try
        {
            // A closed or cancelled window yields null or false, and nothing is drawn.
            if (!ShowSettingsWindow())
                return;

            Document document = Application.DocumentManager.MdiActiveDocument;
            // The lock is held for the whole picking and editing loop, since every step writes to
            // the active database.
            using (document.LockDocument())
            {
                PatternCreator patternCreator = new PatternCreator();
                patternCreator.CreateSlopePattern();
            }
        }
        catch (System.Exception exception)
        {
            ExceptionBox.Show(exception);
        }
    }

    public static bool ShowSettingsWindow()
    {
        SettingsWindow settingsWindow = new SettingsWindow();
        bool? answer = Application.ShowModalWindow(settingsWindow);
        return answer != null && answer.Value;
    }
}
