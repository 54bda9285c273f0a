namespace solnoriaCalc.Utils;

using System.Windows;
using ModPlusAPI;
using ModPlusStyle;

/// <summary>
/// Ресурсы стиля ModPlus для элементов окон
/// </summary>
public static class ResourcesExtensions
{
    /// <summary>
    /// Applies the theme chosen for the plugins' windows to the resources of a control, so controls
    /// shown inside the calculator look like its window.
    /// </summary>
    public static void SetModPlusResources(this ResourceDictionary resources)
    {
        ThemeManager.ChangeTheme(resources, ThemeManager.GetTheme(Variables.PluginStyle));
    }
}
