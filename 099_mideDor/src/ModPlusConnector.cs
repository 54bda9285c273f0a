using System.Collections.Generic;
using System.Windows;
using RenbeRia.Abstractions;
using ModPlusAPI;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Enums;
using ModPlusAPI.Windows;

namespace mideDor;

/// <summary>
/// Connector that registers the fenlara command with the host; the class names below are built
/// from Name, so renaming Name also changes which types are looked up.
/// </summary>
public class ModPlusConnector : IModPlusPlugin, IRibbonSettings
{
    public SupportedProduct SupportedProduct => SupportedProduct.Revit;
    public string Name => "mideDor";
    public string Price => "1";
    public string AvailProductExternalVersion => "2021";
    /// <summary>
    /// Resolves to "mideDor.Commands.PrintCommand", so the command class must stay in that
    /// namespace.
    /// </summary>
    public string FullClassName => $"{Name}.Commands.PrintCommand";
    public bool CanAddToRibbon => true;
    public string ToolTipHelpImage => string.Empty;
    public List<string> SubPluginsNames => new List<string>();
    public List<string> SubHelpImages => new List<string>();
    public List<string> SubClassNames => new List<string>();
    public string AvailabilityClassName => $"{Name}.Commands.CommandAvailability";
    public List<string> AvailabilityClassNameForSubCommands => new List<string>();
    public bool BuildOnlySubCommands => false;
}
