/*
 * Describes this plugin to the ModPlus host: its name, the supported product and minimum version,
 * its price and ribbon availability. It declares no sub-plugins and no help images. Only fixed
 * values are returned, through a single lazily created instance.
 */
using System.Collections.Generic;
using ModPlus_nanoCAD;
using ModPlusAPI.Enums;
using Teigha.DatabaseServices;
using Teigha.Runtime;

namespace solnoriaSlope;

public class ModPlusConnector : ModPlusAPI.Abstractions.IModPlusPlugin
{
    private static ModPlusConnector _instance;

    /// <summary>
    /// The instance is created on first access and reused after that, so statistics calls always
    /// report the same connector object.
    /// </summary>
    public static ModPlusConnector Instance => _instance ?? (_instance = new ModPlusConnector());

    #region Implementation of IModPlusPlugin
    public SupportedProduct SupportedProduct => SupportedProduct.nanoCAD;

    public string Name => "solnoriaSlope";

    public string Price => "1";

    public string AvailProductExternalVersion => "26.0";

    public string FullClassName => string.Empty;

    public bool CanAddToRibbon => true;

    public string ToolTipHelpImage => string.Empty;

    public List<string> SubPluginsNames => new List<string>();

    public List<string> SubHelpImages => new List<string>();

    public List<string> SubClassNames => new List<string>();
    #endregion
}
