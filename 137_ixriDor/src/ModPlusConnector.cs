/*
 * Fixed plugin description for the ModPlus host: a Revit command reached through the type name in
 * FullClassName, an availability class also named by string, a price of "1", and no sub-commands.
 * Both type-name strings must follow any rename or move of Command or CommandAvailability, and
 * every list property returns a new empty list on each read.
 */
namespace ixriDor;

using System.Collections.Generic;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Enums;
using RenbeRia.Abstractions;

/// <inheritdoc />
public class ModPlusConnector : IModPlusPlugin, IRibbonSettings
{
    /// <summary>
    /// Created on the first read of Instance through ??= and returned from then on.
    /// </summary>
    private static ModPlusConnector _instance;

    /// <summary>
    /// Singleton
    /// </summary>
    public static ModPlusConnector Instance => _instance ??= new ModPlusConnector();

    /// <inheritdoc />
    public SupportedProduct SupportedProduct => SupportedProduct.Revit;

    /// <inheritdoc />
    public string Name => "ixriDor";

    /// <inheritdoc />
    public string AvailProductExternalVersion => "2024";

    /// <inheritdoc />
    public string FullClassName => "ixriDor.Command";

    /// <inheritdoc />
    public string Price => "1";

    /// <inheritdoc />
    public bool CanAddToRibbon => true;

    /// <inheritdoc />
    public string ToolTipHelpImage => string.Empty;

    /// <inheritdoc />
    public List<string> SubPluginsNames => new();

    /// <inheritdoc />
    public List<string> SubHelpImages => new();

    /// <inheritdoc />
    public List<string> SubClassNames => new();

    /// <inheritdoc />
    public string AvailabilityClassName => "ixriDor.CommandAvailability";

    /// <inheritdoc />
    public List<string> AvailabilityClassNameForSubCommands => new();

    /// <inheritdoc />
    public bool BuildOnlySubCommands => false;
}
