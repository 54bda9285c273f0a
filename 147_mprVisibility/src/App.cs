/*
 * Moves registration of the plugin's dockable panel from startup to Revit's first idle moment, and
 * handles that moment only once.
 */
namespace mprVisibility
{
    using Autodesk.Revit.UI;
    using Autodesk.Revit.UI.Events;
    using RenbeRia.Abstractions;

    /// <inheritdoc />
    public class App : IApplicationEntryPoint
    {
        private UIControlledApplication _application;

        /// <inheritdoc />
        public void OnStartup(UIControlledApplication application)
        {
            // Панель регистрируется при первом простое Revit: тогда отправитель события - UIApplication
            _application = application;
            application.Idling += OnIdling;
        }

        /// <inheritdoc />
        public void OnShutdown(UIControlledApplication application)
        {
        }

        private void OnIdling(object sender, IdlingEventArgs e)
        {
            if (sender is UIApplication uiApplication)
            {
                // Unsubscribing through the stored startup object stops further Idling calls, so
                // Register runs once per session.
                _application.Idling -= OnIdling;
                PanelRegistration.Register(uiApplication);
            }
        }
    }
}
