/*
 * Describes the plugin to the host plugin framework: its name, target product, command class and
 * availability class, and that it adds one ribbon button with no sub-commands. Every value is a
 * constant, and the FullClassName and AvailabilityClassName strings spell out the full names of
 * Command and CommandAvailability, so renaming those classes would leave the strings out of step.
 */
using System.Collections.Generic;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Enums;
using RenbeRia.Abstractions;
using AbstractionModPlusPlugin = ModPlusAPI.Abstractions.IModPlusPlugin;
using AbstractionModPlusPluginGeneral = ModPlusAPI.Abstractions.IModPlusPluginGeneral;
using AbstractionRibbonSettings = RenbeRia.Abstractions.IRibbonSettings;

namespace mprQRCode;

/// <summary>
/// Plugin from Abstraction
/// </summary>
public class ModPlusConnector : AbstractionModPlusPlugin, AbstractionRibbonSettings
{
    /// <summary>
    /// Backing field for Instance, created on first access and returned on every later access.
    /// </summary>
    private static ModPlusConnector _instance;

    /// <summary>
    /// Static self instance
    /// </summary>
    public static ModPlusConnector Instance => _instance ?? (_instance = new ModPlusConnector());

    /// <inheritdoc />
    public SupportedProduct SupportedProduct => SupportedProduct.Revit;

    /// <inheritdoc />
    public string Name => "mprQRCode";

    /// <inheritdoc />
    public string Price => "0";

    /// <inheritdoc />
    public string AvailProductExternalVersion => "2026";

    /// <inheritdoc />
    public string FullClassName => "mprQRCode.Command";

    /// <inheritdoc />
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
    public string AvailabilityClassName => "mprQRCode.CommandAvailability";

    /// <inheritdoc />
    public List<string> AvailabilityClassNameForSubCommands => new List<string>();

    /// <inheritdoc />
    public bool BuildOnlySubCommands => false;
}
