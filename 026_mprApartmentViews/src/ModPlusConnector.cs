using System.Collections.Generic;
using ModPlusAPI;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Enums;
using RenbeRia.Abstractions;

namespace mprApartmentViews;

/// <inheritdoc />
/// <inheritdoc cref="IModPlusPlugin" />
// ReSharper disable once UnusedType.Global
public class ModPlusConnector : IModPlusPlugin, IModPlusPluginGeneral, IRibbonSettings
{
    /// <summary>
    /// (<see cref="ModPlusConnector"/>) Свойство получения экземпляра
    /// </summary>
    public static ModPlusConnector Instance => _instance ?? (_instance = new ModPlusConnector());

    /// <summary>
    /// Backing field for Instance, which Command passes as the plugin identity for statistics.
    /// FullClassName and AvailabilityClassName are plain strings, so renaming Command or
    /// CommandAvailability or their namespace needs the same change here. MainWindow builds a
    /// separate instance for its title, so these members must stay constant and hold no
    /// per-instance state.
    /// </summary>
    private static ModPlusConnector _instance;

    /// <inheritdoc />
    /// <inheritdoc cref="IModPlusPlugin.SupportedProduct" />
    public SupportedProduct SupportedProduct => SupportedProduct.Revit;

    /// <inheritdoc />
    /// <inheritdoc cref="IModPlusPlugin.Name" />
    public string Name => "mprApartmentViews";

    /// <inheritdoc />
    /// <inheritdoc cref="IModPlusPluginGeneral.Price" />
    public string Price => "1";

    /// <inheritdoc />
    /// <inheritdoc cref="IModPlusPluginGeneral.AvailProductExternalVersion" />
    public string AvailProductExternalVersion => "2027";


    /// <inheritdoc />
    /// <inheritdoc cref="IModPlusPlugin.FullClassName" />
    public string FullClassName => "mprApartmentViews.Command";

    /// <inheritdoc />
    /// <inheritdoc cref="IRibbonSettings.CanAddToRibbon" />
    public bool CanAddToRibbon => true;

    /// <inheritdoc />
    /// <inheritdoc cref="IRibbonSettings.ToolTipHelpImage" />
    public string ToolTipHelpImage => string.Empty;

    /// <inheritdoc />
    /// <inheritdoc cref="IRibbonSettings.SubPluginsNames" />
    public List<string> SubPluginsNames => new List<string>
    {
    };

    /// <inheritdoc />
    /// <inheritdoc cref="IRibbonSettings.SubHelpImages" />
    public List<string> SubHelpImages => new List<string>
    {
    };

    /// <inheritdoc />
    /// <inheritdoc cref="IRibbonSettings.SubClassNames" />
    public List<string> SubClassNames => new List<string>
    {
    };

    /// <inheritdoc />
    /// <inheritdoc cref="IRibbonSettings.AvailabilityClassName" />
    public string AvailabilityClassName => "mprApartmentViews.CommandAvailability";

    /// <inheritdoc />
    /// <inheritdoc cref="IRibbonSettings.AvailabilityClassNameForSubCommands" />
    public List<string> AvailabilityClassNameForSubCommands => new List<string>
    {
    };

    /// <inheritdoc />
    /// <inheritdoc cref="IRibbonSettings.BuildOnlySubCommands" />
    public bool BuildOnlySubCommands => false;
}
