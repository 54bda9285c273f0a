/*
 * Supplies Revit with the panel's dock settings and, acting as its own element creator, the WPF
 * content.
 */
namespace mprVisibility
{
    using Autodesk.Revit.UI;
    using mprVisibility.Contexts;
    using mprVisibility.UI;

    /// <summary>
    /// Панель плагина: основной элемент управления создается, когда Revit впервые показывает панель
    /// </summary>
    public class PanelProvider : IDockablePaneProvider, IFrameworkElementCreator
    {
        /// <inheritdoc />
        public void SetupDockablePane(DockablePaneProviderData data)
        {
            data.FrameworkElementCreator = this;
            // The panel starts hidden and tabbed, at least 250 wide, so it stays out of view until
            // it is shown, for example by the command.
            data.VisibleByDefault = false;
            data.InitialState = new DockablePaneState
            {
                DockPosition = DockPosition.Tabbed,
                MinimumWidth = 250
            };
        }

        /// <inheritdoc />
        public FrameworkElement CreateFrameworkElement()
        {
            // Every control created here shares the single MainContext.Instance as its data
            // context.
            return new MainControl { DataContext = MainContext.Instance };
        }
    }
}
