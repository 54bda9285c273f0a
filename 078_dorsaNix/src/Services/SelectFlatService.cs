/*
 * Watches the Revit selection and offers a ribbon button that selects every room of the same flat.
 * When exactly one room with a flat-id parameter is selected and the setting allows it, a one-shot
 * timer fires 100 ms later and, on the UI dispatcher, adds a panel with the button to each visible
 * Modify tab. Each selection change first removes that panel. The three static fields are shared
 * between the selection handler and the timer callback, so Start must run on the UI thread before
 * any selection event is handled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Windows;
using RenbeRia.Models;
using dorsaNix.Enums;
using dorsaNix.Utils;
using ModPlusAPI;
using Orientation = System.Windows.Controls.Orientation;

namespace dorsaNix.Services
{
    /// <summary>
    /// Service for click on the room and select all room for flat
    /// </summary>
    internal static class SelectFlatService
    {
        /// <summary>
        /// Created in Start; a null timer here would make the handler throw, and that exception is
        /// swallowed.
        /// </summary>
        private static Timer _timer;
        private static Dispatcher _dispatcher;
        /// <summary>
        /// Set by the selection handler and read later on the dispatcher, so the button depends on
        /// the latest selection.
        /// </summary>
        private static bool _hasRoom;

        /// <summary>
        /// Start
        /// </summary>
        public static void Start()
        {
            // With AutoReset off, each Start call produces exactly one Elapsed event, after 100
            // ms.
            _timer = new Timer(100) { AutoReset = false };
            _timer.Elapsed += TimerOnElapsed;
            // Captured here because Elapsed is raised on a thread-pool thread, while ribbon
            // objects must be changed on this UI thread.
            _dispatcher = Dispatcher.CurrentDispatcher;
            RenbeRia.ModPlus.SelectionMonitor.OnSelectionChanged += SelectionMonitorOnOnSelectionChanged;
        }

        private static void SelectionMonitorOnOnSelectionChanged(object sender, ElementSelectionChangedEventArgs e)
        {
            // Nothing happens until configuration and settings are loaded.
            if (App.Configuration == null || App.Configuration.Settings == null)
                return;
            if (!App.Configuration.Settings.SelectFlatsBuiltInCommand)
                return;

            OnSelectionChanged(e.Document, e.SelectedElementIds);
        }

        private static void OnSelectionChanged(Document doc, IEnumerable<ElementId> selectedIds)
        {
            try
            {
                // The panel is removed on every selection change, so it stays visible only while a
                // qualifying selection exists.
                RemovePanel();
                _hasRoom = false;

                var selectionIds = selectedIds.ToList();

                // Only a single selected element counts; selecting, for example, two rooms of one
                // flat shows no panel.
                if (selectionIds is { Count: 1 } &&
                    selectionIds.Select(doc.GetElement) is { } elements)
                {
                    // The element must be a Room, and the lookup by the FlatId key must return a
                    // parameter; its value is not checked here.
                    if (elements.FirstOrDefault() is Room room &&
                        room.GetParameterByKeyName(ParameterKeyName.FlatId) is not null)
                    {
                        _hasRoom = true;
                    }

                    if (_hasRoom)
                        _timer.Start();
                }
                
            }
            catch (Exception)
            {
                // ignore
            }
        }
        
        /// <summary>
        /// Invoke blocks the timer thread until the ribbon work has finished on the captured
        /// dispatcher.
        /// </summary>
        private static void TimerOnElapsed(object sender, ElapsedEventArgs e)
        {
            _dispatcher.Invoke(
                new Action(() =>
                {
                    try
                    {
                        RibbonControl ribbon = ComponentManager.Ribbon;
                        foreach (RibbonTab tab in ribbon.Tabs)
                        {
                            // A separate panel is added to each visible tab whose Id contains
                            // "Modify".
                            if (tab.Id.Contains("Modify") && tab.IsVisible)
                            {
                                var panel = new RibbonPanel();
                                var source = new RibbonPanelSource
                                {
                                    Id = "ModPlus_Modify_dorsaNix",
                                    Name = "ModPlus",
                                    Title = "ModPlus"
                                };

                                // The button is added only if _hasRoom is still set when the timer
                                // fires.
                                if (_hasRoom)
                                    source.Items.Add(AddButton());

                                panel.Source = source;

                                tab.Panels.Add(panel);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // ignore
                    }
                }));
        }

        private static void RemovePanel()
        {
            try
            {
                RibbonControl ribbon = ComponentManager.Ribbon;
                foreach (RibbonTab tab in ribbon.Tabs)
                {
                    // The panels are copied to a list so they can be removed from the tab while
                    // the loop runs.
                    foreach (RibbonPanel panel in tab.Panels.ToList())
                    {
                        // Matches the Source Id set in TimerOnElapsed, so only panels added by
                        // this service are removed.
                        if (panel.Source.Id == "ModPlus_Modify_dorsaNix")
                        {
                            tab.Panels.Remove(panel);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // ignore
            }
        }

        private static RibbonButton AddButton()
        {
            return new RibbonButton
            {
                Id = "MODPLUS_SELECT_FLAT",
                Orientation = Orientation.Vertical,
                Size = RibbonItemSize.Large,
                ShowImage = true,
                ShowText = true,
                Text = RenbeRia.App.RibbonBuilder.ConvertLName(Language.GetItem("h223")),
                CommandHandler = new SelectFlatCommandHandler(),
                ToolTip = new RibbonToolTip
                {
                    Title = $"ModPlus: {Language.GetItem("h223")}",
                    Content = Language.GetItem("h225"),
                    IsHelpEnabled = false
                },
                LargeImage = GetLargeIcon("dorsaNixSelectFlat")
            };
        }
        
        /// <summary>
        /// Builds a pack URI to an embedded resource named from the base name, the 32x32 size and
        /// an optional _dark suffix.
        /// </summary>
        private static BitmapImage GetLargeIcon(string name)
        {
            return new BitmapImage(
                new Uri(
                    IsDarkTheme()
                        ? $"{GetIconBaseUri()}{name}_32x32_dark.png"
                        : $"{GetIconBaseUri()}{name}_32x32.png",
                    UriKind.RelativeOrAbsolute));
        }

        private static string GetIconBaseUri()
        {
            return "pack://application:,,,/dorsaNix;component/Resources/";
        }

        private static bool IsDarkTheme()
        {
            return false;
        }
        
        /// <summary>
        /// SelectFlatCommandHandler
        /// </summary>
        private class SelectFlatCommandHandler : ICommand
        {
            public event EventHandler CanExecuteChanged;

            public bool CanExecute(object parameter)
            {
                return true;
            }

            /// <summary>
            /// At click time the selection is read again, so the button acts on whatever is
            /// selected now, not on the room that showed the panel.
            /// </summary>
            public void Execute(object parameter) =>
				SafeExecute.Execute(() =>
	            {
	                var uiDoc = RevitInterop.UiApplication?.ActiveUIDocument;
	                if (uiDoc is null)
	                    return;

	                var ids = new HashSet<ElementId>();

	                // The flat id is read as a double and truncated to int: a value of 12.0 gives
	                // flat 12, while 0 or a negative value selects nothing.
	                if (uiDoc.Selection.GetElementIds()
	                        .Select(uiDoc.Document.GetElement).FirstOrDefault() is Room room &&
	                    room.GetParameterDoubleValue(ParameterKeyName.FlatId) is var flatId &&
	                    (int)flatId > 0)
	                {
	                    foreach (var roomId in ElementSelectorService.GetRoomIdsForFlat((int)flatId, new List<ElementId>()))
	                        ids.Add(roomId);
	                }

	                // The selection is replaced only when at least one room was found; otherwise
	                // it is left as it is.
	                if (ids.Any())
	                {
	                    uiDoc.Selection.SetElementIds(ids);
	                }
	            });
        }
    }
}
