/*
 * Describes the plugin to ModPlus, including the target product, its name, the command classes,
 * the price and the ribbon options. The main button maps to StartupCommand, which is gated by
 * StartupCommandAvailability. A single sub-command maps to WindowModeCommand, which is gated by
 * WindowModeCommandAvailability. Each Sub list holds one entry for that sub-command. Instance
 * hands out one shared connector, which the commands and BackgroundWindow pass to Statistic and
 * Registration.
 */
namespace mprContextFilter;

using System.Collections.Generic;
using RenbeRia.Abstractions;
using ModPlusAPI;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Enums;

/// <inheritdoc/>
public class ModPlusConnector : IModPlusPlugin, IRibbonSettings
{
    /// <summary>
    /// Built by the first read of Instance and reused afterwards.
    /// </summary>
    private static ModPlusConnector _instance;

    /// <summary>
    /// Instance of connector
    /// </summary>
    public static ModPlusConnector Instance => _instance ??= new ModPlusConnector();

    /// <inheritdoc/>
    public SupportedProduct SupportedProduct => SupportedProduct.Revit;

    /// <inheritdoc/>
    public string Name => "mprContextFilter";

    /// <inheritdoc/>
    public string AvailProductExternalVersion => "2026";

    /// <inheritdoc/>
    public string FullClassName => "mprContextFilter.StartupCommand";

    /// <inheritdoc/>
    public string Price => "1";

    /// <inheritdoc/>
    public bool CanAddToRibbon => true;

    /// <inheritdoc/>
    public string ToolTipHelpImage => string.Empty;

    /// <inheritdoc/>
    public List<string> SubPluginsNames => new List<string>
    {
        "mprContextFilterWindowMode"
    };

    /// <inheritdoc/>
    public List<string> SubHelpImages => new List<string>
    {
        string.Empty
    };

    /// <inheritdoc/>
    public List<string> SubClassNames => new List<string>
    {
        "mprContextFilter.WindowModeCommand"
    };

    /// <inheritdoc/>
    public string AvailabilityClassName => "mprContextFilter.StartupCommandAvailability";

    /// <inheritdoc/>
    public List<string> AvailabilityClassNameForSubCommands => new List<string>
    {
        "mprContextFilter.WindowModeCommandAvailability"
    };

    /// <inheritdoc/>
    public bool BuildOnlySubCommands => false;
}
