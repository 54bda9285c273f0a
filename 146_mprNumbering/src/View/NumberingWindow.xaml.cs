using System.Windows;
using RenbeRia;
using RenbeRia.Utils;
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;
using mprNumbering.Context;
using mprNumbering.Models;
using ModPlusAPI.Abstractions;

namespace mprNumbering.View;

/// <summary>
/// Окно плагина
/// </summary>
public partial class NumberingWindow
{
    /// <summary>
    /// Инициализация окна
    /// </summary>
    public NumberingWindow()
    {
        InitializeComponent();
        // The title is the plugin's localized name.
        Title = ModPlusAPI.Language.GetPluginLocalName(new ModPlusConnector());
    }

    /// <summary>
    /// Подгонка высоты окна под содержимое
    /// </summary>
    public void FitHeightToContent()
    {
        // Height fits the content once; width stays as it is.
        SizeToContent = SizeToContent.Height;

        // После рендера возвращаем Manual, чтобы пользователь мог менять размер вручную
        Dispatcher.BeginInvoke(
            System.Windows.Threading.DispatcherPriority.ContextIdle,
            new System.Action(() => SizeToContent = SizeToContent.Manual));
    }
}
