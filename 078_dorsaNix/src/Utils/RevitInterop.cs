namespace dorsaNix.Utils;

using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using RenbeRia;

/// <summary>
/// Представляет свойства и методы, которые соответствуют свойствам и методам интерфейса API Revit
/// </summary>
public static class RevitInterop
{
    private static bool _initialized;

    /// <summary>
    /// Gets the Autodesk.Revit.UI.UIApplication.
    /// </summary>
    public static UIApplication UiApplication { get; private set; }

    /// <summary>
    /// Gets the Autodesk.Revit.UI.UIDocument.
    /// </summary>
    public static UIDocument UiDocument => UiApplication?.ActiveUIDocument;

    /// <summary>
    /// Gets the Autodesk.Revit.Document.
    /// </summary>
    public static Document Document => UiDocument?.Document;

    /// <summary>
    /// Gets the Autodesk.Revit.DB.View.
    /// </summary>
    public static View ActiveGraphicalView => UiDocument.ActiveGraphicalView;

    /// <summary>
    /// Gets <see cref="RevitEvent"/>
    /// </summary>
    public static RevitEvent RevitEvent { get; private set; }

    /// <summary>
    /// Initialize <see cref="RevitInterop"/>
    /// </summary>
    /// <param name="uiApplication"><see cref="UIApplication"/></param>
    public static void Init(UIApplication uiApplication)
    {
        // Repeat calls keep the first UIApplication and never subscribe ViewActivated twice.
        if (_initialized)
            return;

        UiApplication = uiApplication;
        // Subscribed once and never removed, so the handler lives for the rest of the session.
        UiApplication.ViewActivated += UiApplicationOnViewActivated;
        RevitEvent = new RevitEvent();
        _initialized = true;
    }

    private static void UiApplicationOnViewActivated(object sender, ViewActivatedEventArgs e)
    {
        // Activating a family document closes the open window, and in that case the registered
        // actions are not run.
        if (e.Document.IsFamilyDocument && Command.Win != null)
        {
            Command.Win.Close();
        }
        else
        {
            // Actions run in list order on the UI thread; an exception in one stops the ones after
            // it.
            foreach (var viewActivatedAction in ViewActivatedActions)
            {
                viewActivatedAction.Invoke(e.Document);
            }
        }
    }

    /// <summary>
    /// Gets/sets the view activated event actions
    /// </summary>
    public static List<System.Action<Document>> ViewActivatedActions { get; set; } = [];
}
