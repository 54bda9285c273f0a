/*
 * Command starts the plugin inside Revit: it reports the launch to usage statistics, then builds a
 * MainContext from the active graphical view, wraps it in a MainWindow and shows that window
 * modeless. ModPlusConnector describes the plugin to the ModPlus host and points by full type name
 * at Command and at CommandAvailability, so those strings must be kept in step with any rename of
 * the classes.
 */
namespace obnoTro;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using ModPlusAPI;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Enums;
using RenbeRia;
using RenbeRia.Abstractions;
using View;
using ViewModel;

/// <summary>
/// Команда
/// </summary>
[Regeneration(RegenerationOption.Manual)]
[Transaction(TransactionMode.Manual)]
public class Command : IExternalCommand
{
    /// <inheritdoc />
    public Result Execute(ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
    {
        // Reported before the window is built, so a launch is counted even if opening it fails.
        Statistic.SendCommandStarting(ModPlusConnector.Instance);
        // Result.Succeeded is returned only when the wrapped action reports success; otherwise
        // Revit receives Failed.
        if (SafeExecute.Execute(() =>
            {
                var uiDoc = commandData.Application.ActiveUIDocument;
                var viewModel = new MainContext(uiDoc.ActiveGraphicalView);
                var window = new MainWindow(viewModel);
                // Modeless display lets Execute return while the window stays open.
                ModPlus.ShowModeless(window);
            }))
            return Result.Succeeded;
        return Result.Failed;
    }
}

/// <summary>
/// Информация о плагине
/// </summary>
public class ModPlusConnector : IModPlusPlugin, IRibbonSettings
{
    private static ModPlusConnector? _instance;
    /// <summary>
    /// Created on first access and reused afterwards.
    /// </summary>
    public static ModPlusConnector Instance => _instance ??= new();

    /// <inheritdoc />
    public SupportedProduct SupportedProduct => SupportedProduct.Revit;

    /// <inheritdoc />
    public string Name => "obnoTro";

    /// <inheritdoc />
    public string Price => "1";

    /// <inheritdoc />
    public string AvailProductExternalVersion => "2025";

    /// <inheritdoc />
    public string FullClassName => "obnoTro.Command";

    /// <inheritdoc />
    public bool CanAddToRibbon => true;

    /// <inheritdoc />
    public string ToolTipHelpImage => string.Empty;

    /// <inheritdoc />
    public List<string> SubPluginsNames => [];

    /// <inheritdoc />
    public List<string> SubHelpImages => [];

    /// <inheritdoc />
    public List<string> SubClassNames => [];

    /// <inheritdoc />
    public string AvailabilityClassName => "obnoTro.CommandAvailability";

    /// <inheritdoc />
    public List<string> AvailabilityClassNameForSubCommands => [];

    /// <inheritdoc />
    public bool BuildOnlySubCommands => false;
}
