/*
 * Gives derived services a path from Revit's main window to its document tabs. The window handle
 * yields a root visual, the AvalonDock docking manager is found under it, and the document panes,
 * tab panels and tab items are found from there. A native document pointer is read both from a
 * Revit Document and from a tab, so tabs can be matched to documents.
 */
namespace RenbeRia.Services.Internal;

using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Windows;
using UIFramework;
using Xceed.Wpf.AvalonDock;
using Xceed.Wpf.AvalonDock.Controls;
using Xceed.Wpf.AvalonDock.Layout;

internal abstract class BaseTabsService
{
    protected BaseTabsService(
        UIApplication uiApplication,
        UIControlledApplication uiControlledApplication)
    {
        UiApplication = uiApplication;
        UiControlledApplication = uiControlledApplication;
    }

    protected UIApplication UiApplication { get; }

    protected UIControlledApplication UiControlledApplication { get; }

    protected DockingManager? GetDockingManager()
    {
        if (GetWindowRoot() is not { } root)
            return null;

        return MainWindow.FindFirstChild<DockingManager>(root);
    }

    protected IEnumerable<MultiRowDocumentPaneTabPanel> GetMultiRowDocumentPaneTabPanels()
    {
        if (GetDockingManager() is not { } dockingManager)
            return [];

        return dockingManager.FindVisualChildren<MultiRowDocumentPaneTabPanel>();
    }

    protected IEnumerable<LayoutDocumentPaneControl> GetLayoutDocumentPaneControls()
    {
        // Unlike the tab-panel lookup, a missing docking manager is not guarded here, so callers
        // need the main window to be built.
        return GetDockingManager()!.FindVisualChildren<LayoutDocumentPaneControl>();
    }

    protected long GetDocumentPointer(Document doc)
    {
        // The pointer is read through two non-public methods, getMFCDoc and then GetPointerValue
        // on its result; if either is missing, the final Invoke throws rather than returning -1.
        MethodInfo? miScope = doc.GetType().GetMethod(
            "getMFCDoc",
            BindingFlags.NonPublic | BindingFlags.Instance);
        object? uidoc = miScope?.Invoke(doc, null);
        miScope = uidoc?.GetType().GetMethod(
            "GetPointerValue",
            BindingFlags.NonPublic | BindingFlags.Instance);
        return ((nint)miScope!.Invoke(uidoc, null)!).ToInt64();
    }

    protected IEnumerable<TabItem> GetDocumentTabs(LayoutDocumentPaneControl? docPane)
    {
        return docPane == null
            ? new List<TabItem>()
            : docPane.FindVisualChildren<TabItem>();
    }

    protected long GetTabDocumentId(TabItem? tab)
    {
        if (tab == null)
            return -1;

        try
        {
            // A null or mismatched value anywhere in this cast chain lands in the catch, so -1
            // means the tab has no comparable pointer.
            return ((MFCMDIFrameHost)((MFCMDIChildFrameControl)((LayoutDocument)tab.Content).Content).Content).document.ToInt64();
        }
        catch
        {
            return -1;
        }
    }

    protected Visual? GetWindowRoot()
    {
        try
        {
            return HwndSource.FromHwnd(ComponentManager.ApplicationWindow)?.RootVisual;
        }
        catch
        {
            return null;
        }
    }
}
