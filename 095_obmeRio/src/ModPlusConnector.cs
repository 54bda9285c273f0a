/*
 * Describes the plugin to the ModPlus host: it targets Revit, gives the display name, names the
 * command class and the availability class by full type name, and sets up a single ribbon button
 * with no sub-commands. The class names are plain strings, so they must match Command and
 * CommandAvailability in the obmeRio namespace.
 */
using System.Collections.Generic;
using ModPlusAPI.Abstractions;
using RenbeRia.Abstractions;

namespace obmeRio;

public class ModPlusConnector : IModPlusPlugin, IRibbonSettings
{
    /// <summary>
    /// Filled on the first read of Instance and reused after that; Command.Execute and the
    /// MainWindow title both read it.
    /// </summary>
    private static ModPlusConnector _instance;

    /// <summary>
    /// Статический экземпляр класса
    /// </summary>
    public static ModPlusConnector Instance => _instance ?? (_instance = new ModPlusConnector());

    /// <inheritdoc />
    public ModPlusAPI.Enums.SupportedProduct SupportedProduct => ModPlusAPI.Enums.SupportedProduct.Revit;

    /// <inheritdoc />
    public string Name => "obmeRio";

    /// <inheritdoc />
    // IModPlusPluginGeneral
    public string AvailProductExternalVersion => "2027";

    /// <inheritdoc />
    public string FullClassName => "obmeRio.Command";

    /// <inheritdoc />
    public string Price => "1";

    /// <inheritdoc />
    // IRibbonSettings
    public bool CanAddToRibbon => true;

    /// <inheritdoc />
    public string ToolTipHelpImage => string.Empty;

    /// <inheritdoc />
    public List<string> SubPluginsNames => new List<string>();

    /// <inheritdoc />
    public List<string> SubHelpImages => new List<string>();

    /// <inheritdoc />
    public List<string> SubClassNames => new List<string>();

    /// <inheritdoc />
    public string AvailabilityClassName => "obmeRio.CommandAvailability";

    /// <inheritdoc />
    public List<string> AvailabilityClassNameForSubCommands => new List<string>();

    /// <inheritdoc />
    public bool BuildOnlySubCommands => false;
}
