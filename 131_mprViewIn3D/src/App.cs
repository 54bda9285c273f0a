/*
 * At Revit startup, reshapes the "view_shr" panel on the Modify ribbon tab so that a button for
 * this plugin sits among the built-in view tools. A single row panel holding exactly seven items
 * is split into two row panels, and the last slot of the second panel goes to the new button. That
 * button's command checks availability through CommandAvailability and runs Command.Execute
 * through RenbeRiaEvent.Run. Any error while editing the ribbon is swallowed, so Revit still
 * starts.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Autodesk.Revit.UI;
using Autodesk.Windows;
using RenbeRia;
using RenbeRia.Abstractions;
using RenbeRia.App;
using ModPlusAPI;
using RibbonButton = Autodesk.Windows.RibbonButton;
using RibbonPanel = Autodesk.Windows.RibbonPanel;

namespace mprViewIn3D
{
    /// <summary>App</summary>
    public class App : IApplicationEntryPoint
    {
        /// <summary>
        /// Id given to the injected ribbon button.
        /// </summary>
        private const string BtnId = "MODPLUS_OSTVIEW3D_DUPLICATE";

        /// <inheritdoc />
        public void OnStartup(UIControlledApplication application)
        {
            try
            {
                // Errors here are caught below, so a ribbon layout that cannot be edited only
                // means the button is missing.
                AddButtonToModifyTab();
            }
            catch
            {
                // ignore
            }
        }

        /// <inheritdoc />
        public void OnShutdown(UIControlledApplication application)
        {
        }

        private static void AddButtonToModifyTab()
        {
            // The lambda runs once for each matching panel; if no panel matches, nothing changes.
            InvokeInPanelRow(ribbonPanel =>
            {
                // The panel is only edited when its layout matches exactly: one item, which is a
                // row panel with seven children. Any other layout is left as it is.
                if (ribbonPanel.Source.Items.Count == 1 &&
                    ribbonPanel.Source.Items.FirstOrDefault() is RibbonRowPanel rowPanel &&
                    rowPanel.Items.Count == 7)
                {
                    // The first new column takes original items 0, 3 and 6, with row breaks
                    // between them so each sits on its own row.
                    var newPanel1 = new RibbonRowPanel();
                    newPanel1.Items.Add(rowPanel.Items[0]);
                    newPanel1.Items.Add(new RibbonRowBreak());
                    newPanel1.Items.Add(rowPanel.Items[3]);
                    newPanel1.Items.Add(new RibbonRowBreak());
                    newPanel1.Items.Add(rowPanel.Items[6]);

                    // The second column takes original items 1 and 4, then the new button. Items 2
                    // and 5 of the original row are placed in neither column.
                    var newPanel2 = new RibbonRowPanel();
                    newPanel2.Items.Add(rowPanel.Items[1]);
                    newPanel2.Items.Add(new RibbonRowBreak());
                    newPanel2.Items.Add(rowPanel.Items[4]);
                    newPanel2.Items.Add(new RibbonRowBreak());
                    newPanel2.Items.Add(GetButton());

                    // The old row panel is removed before the two columns are added, so the panel
                    // ends up holding exactly these two.
                    ribbonPanel.Source.Items.Remove(rowPanel);
                    ribbonPanel.Source.Items.Add(newPanel1);
                    ribbonPanel.Source.Items.Add(newPanel2);
                }
            });
        }

        /// <summary>
        /// Walks every tab in ComponentManager.Ribbon, skips any tab whose Id is not "Modify", and
        /// invokes the action on each panel whose source Id is "view_shr".
        /// </summary>
        private static void InvokeInPanelRow(Action<RibbonPanel> action)
        {
            var ribbon = ComponentManager.Ribbon;

            foreach (var ribbonTab in ribbon.Tabs)
            {
                if (ribbonTab.Id != "Modify")
                    continue;

                foreach (var ribbonPanel in ribbonTab.Panels)
                    if (ribbonPanel.Source.Id == "view_shr")
                        action.Invoke(ribbonPanel);
            }
        }

        /// <summary>
        /// Builds the button that is placed in the second column. ShowText is false, so on the
        /// ribbon only the image shows; the localized name and description appear in the tooltip.
        /// </summary>
        private static RibbonButton GetButton()
        {
            var localName = Language.GetPluginLocalName(new ModPlusConnector());

            return new RibbonButton
            {
                Id = BtnId,
                CommandHandler = new Command(),
                Orientation = Orientation.Horizontal,
                Size = RibbonItemSize.Standard,
                ShowImage = true,
                ShowText = false,
                Text = RibbonBuilder.ConvertLName(localName),
                ToolTip = new RibbonToolTip
                {
                    Title = "ModPlus: " + localName,
                    Content = Language.GetPluginShortDescription(new ModPlusConnector()),
                    IsHelpEnabled = false
                },
                Image = GetSmallIcon(),
                LargeImage = GetLargeIcon()
            };
        }

        private static BitmapImage GetSmallIcon()
        {
            var uri = IsDarkTheme()
                ? new Uri("pack://application:,,,/mprViewIn3D_2023;component/Resources/mprViewIn3D_16x16_dark.png")
                : new Uri("pack://application:,,,/mprViewIn3D_2023;component/Resources/mprViewIn3D_16x16.png");
            return new BitmapImage(uri);
        }

        private static BitmapImage GetLargeIcon()
        {
            var uri = IsDarkTheme()
                ? new Uri("pack://application:,,,/mprViewIn3D_2023;component/Resources/mprViewIn3D_32x32_dark.png")
                : new Uri("pack://application:,,,/mprViewIn3D_2023;component/Resources/mprViewIn3D_32x32.png");
            return new BitmapImage(uri);
        }

        private static bool IsDarkTheme()
        {
            return false;
        }

        /// <summary>
        /// Connects the WPF ribbon button to the plugin's availability check and its command.
        /// </summary>
        private class Command : ICommand
        {
            public event EventHandler CanExecuteChanged;

            /// <summary>
            /// Gathers the categories of the selected elements into a CategorySet and asks
            /// CommandAvailability whether the command may run.
            /// </summary>
            public bool CanExecute(object parameter)
            {
                try
                {
                    var doc = ModPlus.UiApplication.ActiveUIDocument.Document;
                    var cats = new Autodesk.Revit.DB.CategorySet();

                    foreach (var cat in
                             ModPlus.UiApplication.ActiveUIDocument.Selection
                                 .GetElementIds().Select(e => doc.GetElement(e).Category))
                        cats.Insert(cat);

                    return new CommandAvailability().IsCommandAvailable(ModPlus.UiApplication, cats);
                }
                catch
                {
                    // Any exception, for example when there is no active document, leaves the
                    // button enabled.
                    return true;
                }
            }

            public void Execute(object parameter)
            {
                // The command runs through RenbeRiaEvent.Run, the same route the view model uses
                // for its Revit API work.
                RenbeRiaEvent.Run(() =>
                    SafeExecute.Execute(() => mprViewIn3D.Command.Execute(ModPlus.UiApplication)));
            }
        }
    }
}
