/*
 * Registers, shows and hides one dockable pane identified by PanelGuid and hosting a PanelControl.
 * App's Idling handler calls Register. Show and Hide look the pane up through GetPane, which
 * returns null until registration, so before then both do nothing. IsShown is the remembered
 * visibility that App reads to restore the pane for the first document.
 */
using System;
using Autodesk.Revit.UI;
using RenbeRia;
using mprFilterSelection.Contexts;
using mprFilterSelection.UI;
using ModPlusAPI;
using ModPlusAPI.Windows;

namespace mprFilterSelection;

/// <summary>
/// Panel registration
/// </summary>
public class PanelRegistration
{
    /// <summary>
    /// Panel unique identifier
    /// </summary>
    public static readonly Guid PanelGuid = Guid.Parse("04d14250-29c9-41ac-a84f-b9d017772713");

    /// <summary>
    /// Assigned in Register and used by Show to refresh its context; null before Register runs.
    /// </summary>
    private static PanelControl? _panelControl;

    /// <summary>
    /// Panel is shown
    /// </summary>
    public static bool IsShown { get; set; }

    /// <summary>
    /// Panel is registered
    /// </summary>
    public static bool IsRegistered => DockablePane.PaneIsRegistered(new DockablePaneId(PanelGuid));

    /// <summary>
    /// Register panel
    /// </summary>
    public static void Register(UIApplication application)
    {
        try
        {
            _panelControl = new PanelControl
            {
                DataContext = new PanelContext()
            };

            // Hidden by default, docked as a tab and at least 200 wide, so the pane appears only
            // after an explicit Show or a restore by App.
            var provider = new DockablePaneProviderData
            {
                FrameworkElement = _panelControl,
                VisibleByDefault = false,
                InitialState = new DockablePaneState
                {
                    DockPosition = DockPosition.Tabbed,
                    MinimumWidth = 200,
                }
            };
            var paneId = new DockablePaneId(PanelGuid);
            // The pane title is the localised plugin name.
            if (!DockablePane.PaneIsRegistered(paneId))
                application.RegisterDockablePane(
                    paneId,
                    Language.GetPluginLocalName(ModPlusConnector.Instance),
                    new PanelProvider(provider));
        }
        catch (Exception exception)
        {
            ExceptionBox.ShowInExceptionBox(exception);
        }
    }

    /// <summary>
    /// Show panel
    /// </summary>
    public static void Show()
    {
        var dockablePane = GetPane();
        if (dockablePane == null)
            return;

        // The context is refreshed before showing so the pane opens with current data.
        if (_panelControl?.DataContext is PanelContext context)
            context.Refresh();

        if (!dockablePane.IsShown())
            dockablePane.Show();

        // Stores the state Revit reports rather than assuming Show succeeded.
        IsShown = dockablePane.IsShown();
    }

    /// <summary>
    /// Hide panel
    /// </summary>
    public static void Hide()
    {
        try
        {
            var dockablePane = GetPane();
            if (dockablePane == null)
                return;

            if (dockablePane.IsShown())
                dockablePane.Hide();

            // Cleared even when the pane was already hidden, so App will not reopen it for the
            // next first document.
            IsShown = false;
        }
        catch (Exception exception)
        {
            if (exception is OperationCanceledException ||
                exception is OutOfMemoryException)
            {
                return;
            }

            // ignore
        }
    }

    private static DockablePane? GetPane()
    {
        var paneId = new DockablePaneId(PanelGuid);
        // Looks the pane up through the host's shared UiApplication, so callers need no
        // application argument.
        return !DockablePane.PaneIsRegistered(paneId) ? null : RenbeRia.ModPlus.UiApplication.GetDockablePane(paneId);
    }
}
