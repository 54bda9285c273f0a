/*
 * Edits the document-tabs settings. A settings object from the running tabs service is shown in a
 * modal window, and accepted changes are saved and applied by initializing the service again.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RenbeRia.View.Internal;

namespace LanleTro
{
    /// <summary>
    /// Настройки вкладок документов: окно с копией настроек сервиса вкладок; принятые настройки сохраняются и
    /// применяются сервисом
    /// </summary>
    [Transaction(TransactionMode.ReadOnly)]
    public class TabsSettingsCommand : IExternalCommand
    {
        /// <inheritdoc />
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var tabsService = RenbeRia.ModPlus.TabsService;
            // The service exists only after the first Idling has created it, so a command before
            // that fails.
            if (tabsService == null)
                return Result.Failed;
            var settings = tabsService.LoadSettings();
            // Closing or cancelling the window discards the edited settings.
            if (RenbeRia.ModPlus.ShowModal(new TabsSettingsWindow { DataContext = settings }) != true)
                return Result.Cancelled;
            tabsService.SaveSettings(settings);
            // The flag is set before Initialize runs again with the saved settings.
            RenbeRia.ModPlus.IsSettingsApplied = true;
            tabsService.Initialize();
            return Result.Succeeded;
        }
    }
}
