namespace mprCommands.Services;

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using Autodesk.Windows;
using mprCommands.Contexts;
using mprCommands.UI;

/// <summary>
/// Встроенный режим: строка поиска команд в главном окне Revit, над его содержимым (сверху) или под ним
/// (снизу). Строка одна на все экземпляры сервиса
/// </summary>
public class BuiltInRunnerService
{
    private static FrameworkElement _control;

    /// <summary>
    /// Строка поиска добавлена
    /// </summary>
    public bool Added => _control != null;

    /// <summary>
    /// Добавить строку поиска (если она уже есть - переставить)
    /// </summary>
    /// <param name="onTop">Сверху, иначе снизу</param>
    public void Add(bool onTop)
    {
        Remove();
        var dockPanel = FindDockPanel(HwndSource.FromHwnd(ComponentManager.ApplicationWindow)?.RootVisual)
                        ?? throw new InvalidOperationException("The main window of Revit has no panel for the search box");
        var control = new BuiltInModeControl { DataContext = new BuiltInModeContext() };
        DockPanel.SetDock(control, onTop ? Dock.Top : Dock.Bottom);
        dockPanel.Children.Insert(0, control);
        _control = control;
    }

    /// <summary>
    /// Убрать строку поиска
    /// </summary>
    public void Remove()
    {
        if (_control?.Parent is Panel panel)
            panel.Children.Remove(_control);
        _control = null;
    }

    /// <summary>
    /// Первая панель с закреплением в дереве главного окна (ее последний элемент заполняет окно)
    /// </summary>
    private static DockPanel FindDockPanel(Visual visual)
    {
        if (visual is DockPanel dockPanel)
            return dockPanel;
        if (visual == null)
            return null;
        for (var i = 0; i < VisualTreeHelper.GetChildrenCount(visual); i++)
        {
            if (FindDockPanel(VisualTreeHelper.GetChild(visual, i) as Visual) is { } found)
                return found;
        }

        return null;
    }
}
