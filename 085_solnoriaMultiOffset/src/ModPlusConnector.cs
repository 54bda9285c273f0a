// ReSharper disable InconsistentNaming

namespace solnoriaMultiOffset;

using System.Collections.Generic;
using ModPlusAPI;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Enums;

/// <inheritdoc />
public class ModPlusConnector : IModPlusPlugin
{
    /// <summary>
    /// Created lazily on first access to Instance; no locking, so it relies on being touched from
    /// one thread.
    /// </summary>
    private static ModPlusConnector? _instance;

    /// <summary>
    /// Компонент подключения библиотеки в экосистему ModPlus (singleton)
    /// </summary>
    public static ModPlusConnector Instance =>
        _instance ?? (_instance = new ModPlusConnector());

    /// <inheritdoc />
    public SupportedProduct SupportedProduct => SupportedProduct.nanoCAD;

    /// <inheritdoc />
    public string Name => "solnoriaMultiOffset";

    /// <inheritdoc />
    public string Price => "0";

    /// <inheritdoc />
    public string? AvailProductExternalVersion => "26.0";

    /// <inheritdoc />
    public string FullClassName => string.Empty;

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
}
