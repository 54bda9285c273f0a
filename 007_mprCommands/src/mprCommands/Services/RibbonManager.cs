/*
 * Collects the Revit ribbon's command buttons into AllCommands, records executed ones in the
 * recent-commands cache and refreshes key tips when shortcuts change. The constructor creates the
 * shortcuts service and subscribes to its Changed event and to ComponentManager.ItemExecuted, and
 * Dispose removes both subscriptions. SnoopAll drives a lazy walk over tabs, panels and nested
 * containers. It keeps only buttons whose Id resolves to a Revit command. Until SnoopAll has run,
 * AllCommands is empty, so execution tracking and RefreshKeyTips find nothing to act on.
 */
using System.Collections.Generic;
using Autodesk.Revit.UI;
using Autodesk.Windows;
using ModPlusAPI;
using ModPlusAPI.IO;
using mprCommands.Models;
using System;
using System.Linq;
using Autodesk.Internal.Windows;
using RibbonPanel = Autodesk.Windows.RibbonPanel;
using RibbonSplitButton = Autodesk.Windows.RibbonSplitButton;

namespace mprCommands.Services;

/// <summary>
/// Менеджер ленты
/// </summary>
public class RibbonManager : IDisposable
{
    /// <summary>
    /// One service instance is handed to every RibbonButtonInfo the walk creates, so all buttons
    /// read shortcuts from the same source.
    /// </summary>
    private readonly ShortcutsService _shortcutsService;
    
    public RibbonManager(string revitVersionNumber)
    {
        _shortcutsService = new(revitVersionNumber);
        _shortcutsService.Changed += OnShortcutsChanged;
        ComponentManager.ItemExecuted += ComponentManagerOnItemExecuted;
    }

    public HashSet<CommandInfo> AllCommands { get; } = [];

    private void ComponentManagerOnItemExecuted(object sender, RibbonItemExecutedEventArgs e)
    {
        try
        {
            // List-button variants report their id with this suffix; removing it lets, for
            // example, "ID_WALL_RibbonListButton" match the button "ID_WALL".
            string id = e.Item.Id.Replace("_RibbonListButton", string.Empty);
            // Items with no matching command, such as buttons that were not snooped, are ignored.
            var cmd = AllCommands.FirstOrDefault(c => c.Button.Id == id);
            if (cmd is not null)
            {
                // The cache is saved only when AddRecentCommand reports a change, so repeated
                // runs of an unchanged list do not rewrite the file.
                if (App.CommandsCache.AddRecentCommand(cmd)) 
                    App.CommandsCache.Save();
            }
        }
        catch (Exception exception)
        {
            // The exception is logged and not rethrown, so a cache failure does not escape into
            // the ribbon's event dispatch.
            App.Logger.Log(exception, ModPlusAPI.Enums.ResultItemType.Error, nameof(ComponentManagerOnItemExecuted));
        }
    }

    public event EventHandler? ShortcutsChanged;

    public bool HasShortcuts => _shortcutsService.HasShortcutsFile;

    public void SnoopAll()
    {
        SafeExecute.Execute(() =>
        {
            // Enumerating here is what runs the lazy walk; buttons are visited in order of their
            // Name.
            foreach (var button in GetRibbonButtons().OrderBy(b => b.Name, new OrdinalStringComparer()))
            {
                var rvtCommand = RevitCommandId.LookupCommandId(button.Id);
                // Buttons whose Id is not a Revit command id are dropped.
                if (rvtCommand is not null)
                {
                    AllCommands.Add(new(button, rvtCommand));
                }
            }
            
            LogToolTipDiagnostics("после SnoopAll");
        });
    }

    public void RefreshKeyTips()
    {
        try
        {
            foreach (var command in AllCommands)
            {
                // The try encloses the whole loop, so an exception on one button stops the refresh
                // of the remaining ones.
                command.Button.RefreshKeyTip();
            }
        }
        catch (Exception exception)
        {
            App.Logger.Log(exception, ModPlusAPI.Enums.ResultItemType.Error, nameof(RefreshKeyTips));
        }
    }

    public void LogToolTipDiagnostics(string stage)
    {
        _shortcutsService.LogToolTipDiagnostics(AllCommands.Select(c => c.Button.CommandItem), stage);
    }

    public void Dispose()
    {
        // Unsubscribing before disposal keeps Changed from reaching this manager while the service
        // shuts down.
        _shortcutsService.Changed -= OnShortcutsChanged;
        _shortcutsService.Dispose();
        ComponentManager.ItemExecuted -= ComponentManagerOnItemExecuted;
    }

    private void OnShortcutsChanged(object? sender, EventArgs e)
    {
        // Key tips are refreshed before subscribers are notified, so handlers already see the
        // updated tips.
        RefreshKeyTips();
        ShortcutsChanged?.Invoke(this, EventArgs.Empty);
    }

    private IEnumerable<RibbonButtonInfo> GetRibbonButtons()
    {
        foreach (var tab in ComponentManager.Ribbon.Tabs)
        {
            foreach (var panel in tab.Panels)
            {
                // Панель 'Параметры' вкладки 'Управление' пропускается
                if (tab.Title == "Управление" && panel.Source.Title == "Параметры")
                    continue;
                foreach (var item in panel.Source.Items)
                {
                    // Split buttons and row panels are containers and are never yielded
                    // themselves; only the command items inside them are.
                    if (item is RibbonSplitButton splitButton)
                    {
                        foreach (var ribbonCommand in GetRibbonButtons(splitButton.Items, panel))
                            yield return ribbonCommand;
                        continue;
                    }

                    if (item is RibbonRowPanel ribbonRowPanel)
                    {
                        foreach (var ribbonCommand in GetRibbonButtons(ribbonRowPanel.Items, panel))
                        {
                            yield return ribbonCommand;
                        }

                        continue;
                    }

                    if (item is RibbonCommandItem ribbonCommandItem)
                    {
                        if (IsValid(ribbonCommandItem)) 
                            yield return new(ribbonCommandItem, panel, _shortcutsService);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Recurses through row panels and split buttons to any depth and passes the top-level panel
    /// down, so nested buttons report the panel that holds them. A null collection yields nothing.
    /// </summary>
    private IEnumerable<RibbonButtonInfo> GetRibbonButtons(RibbonItemCollection items, RibbonPanel panel)
    {
        if (items is null)
            yield break;
        foreach (var ribbonItem in items)
        {
            if (ribbonItem is RibbonRowPanel ribbonRowPanel)
            {
                foreach (var ribbonCommand in GetRibbonButtons(ribbonRowPanel.Items, panel))
                {
                    yield return ribbonCommand;
                }

                continue;
            }

            if (ribbonItem is RibbonSplitButton ribbonSplitButton)
            {
                foreach (var ribbonCommand in GetRibbonButtons(ribbonSplitButton.Items, panel))
                {
                    yield return ribbonCommand;
                }
                continue;
            }
            
            if (ribbonItem is RibbonCommandItem ribbonCommandItem)
            {
                if (IsValid(ribbonCommandItem)) 
                    yield return new(ribbonCommandItem, panel, _shortcutsService);
            }
        }
    }

    /// <summary>
    /// Requires an Id plus a Name or a Text. For example, Id "X" with an empty Name and Text "Wall"
    /// passes, while an empty Id always fails.
    /// </summary>
    private bool IsValid(RibbonCommandItem ribbonCommandItem)
    {
        return !string.IsNullOrEmpty(ribbonCommandItem.Id) &&
               (!string.IsNullOrEmpty(ribbonCommandItem.Name) ||
                !string.IsNullOrEmpty(ribbonCommandItem.Text));
    }
}
