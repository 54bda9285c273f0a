namespace solnoriaMultiScale;

using System.Collections.Generic;
using ModPlusAPI;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Enums;
using System.Reflection;

/// <summary>
/// ModPlus connector class
/// </summary>
public class ModPlusConnector : IModPlusPlugin
{
    /// <summary>
    /// Supported product
    /// </summary>
    public SupportedProduct SupportedProduct => SupportedProduct.nanoCAD;

    /// <summary>
    /// Localizations key name. It's will be uses for search other names localizations
    /// </summary>
    public string Name => nameof(solnoriaMultiScale);

    /// <summary>
    /// <see cref="IModPlusPluginGeneral.AvailProductExternalVersion"/>
    /// </summary>
    public string AvailProductExternalVersion => "26.0";

    /// <summary>
    /// Can add to ribbon
    /// </summary>
    public bool CanAddToRibbon => true;

    /// <summary>
    /// Price in EUR
    /// </summary>
    public string Price => "0";

    /// <summary>
    /// Attached file path.
    /// Пример: @"{cf92e0ec-03fa-4410-865b-b62c11a72d90}/Tasks.pdf";
    /// </summary>
    public string ToolTipHelpImage => string.Empty;

    /// <summary>
    /// Sub-plugins names for search localization in classes
    /// </summary>
    public List<string> SubPluginsNames => new List<string>();

    /// <summary>
    /// Sub-plugins help images paths
    /// </summary>
    public List<string> SubHelpImages =>
        new List<string>();

    /// <summary>
    /// Sub-plugins class names with namespace for correct creating class instance
    /// <para>Для создания экземпляра используется метод <see cref="Assembly.CreateInstance(string)"/></para>
    /// <para>Поэтому первый элемент в коллекции - класс команды</para>
    /// </summary>
    public List<string> SubClassNames => new List<string>();

    /// <summary>
    /// Full class name (with namespace) for get resources from Resources.dll
    /// <para>For example: nnn.App</para>
    /// <para>If this null uses ClassName</para>
    /// </summary>
    public string FullClassName => string.Empty;
}
