/*
 * Adds a menu item to the right-click menu of selected entities and implements the mpProductInfo
 * command it triggers. Attach registers the item and Detach removes it, and both use the one
 * extension held in a static field. Clicking the item sends MPPRODUCTINFO to the command line. The
 * command then takes the single pre-selected entity, reads the product data stored on it, looks up
 * the matching database product and shows it in a MainWindow opened with creation disabled.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;

namespace mpProductInsert
{
    using Autodesk.AutoCAD.Windows;
    using mpProductInt;
    using ModPlus;
    using System;
    using ModPlusAPI;
    using Models;
    using ModPlusAPI.Windows;
    using View;
    using ViewModels;
    using AcApp = Autodesk.AutoCAD.ApplicationServices.Application;
    using ModPlusApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

    /// <summary>
    /// Контекстное меню для отображения данных вставленного компонента
    /// </summary>
    public class ShowProductDataContextMenu
    {
        /// <summary>
        /// Kept static so that Detach removes the exact object Attach registered.
        /// </summary>
        private static ContextMenuExtension _contextMenuExtension;

        /// <summary>
        /// Subscribe
        /// </summary>
        public static void Attach() => SafeExecute.Execute(() =>
        {
            // The menu item is built only once, so repeated Attach calls do not add duplicate
            // items, but registration below still runs on every call.
            if (_contextMenuExtension == null)
            {
                _contextMenuExtension = new ContextMenuExtension();
                var item = new MenuItem(Language.GetItem("msg9"));
                item.Click += ShowProductInfoCommand;
                _contextMenuExtension.MenuItems.Add(item);
            }

            // Registering on the Entity class makes the item appear for any selected entity type
            // that derives from it.
            var rxClass = RXObject.GetClass(typeof(Entity));
            AcApp.AddObjectContextMenuExtension(rxClass, _contextMenuExtension);
        });

        /// <summary>
        /// Unsubscribe
        /// </summary>
        public static void Detach() => SafeExecute.Execute(() =>
        {
            // Detach leaves the field set, so a later Attach registers the same extension again
            // without rebuilding it.
            if (_contextMenuExtension != null)
            {
                var rxClass = RXObject.GetClass(typeof(Entity));
                AcApp.RemoveObjectContextMenuExtension(rxClass, _contextMenuExtension);
            }
        });

        private static void ShowProductInfoCommand(object sender, EventArgs e) => SafeExecute.Execute(() =>
        {
            // The trailing space acts as Enter and the "_." prefix requests the global,
            // undefined-safe command name; going through the command line lets the UsePickSet
            // command see the current selection.
            ModPlusApp.DocumentManager.MdiActiveDocument.SendStringToExecute("_.MPPRODUCTINFO ", true, false, false);
        });

        /// <summary>
        /// Отобразить список данных для выбранного компонента
        /// </summary>
        [CommandMethod("ModPlus", "mpProductInfo", CommandFlags.UsePickSet)]
        public void ShowProductInfo() => SafeExecute.Execute(() =>
        {
            var doc = ModPlusApp.DocumentManager.MdiActiveDocument;
            var ed = doc.Editor;
            var db = doc.Database;
            // SelectImplied returns the pickfirst set, which the UsePickSet flag keeps available;
            // with nothing selected the command exits silently.
            var selRes = ed.SelectImplied();
            if (selRes.Status != PromptStatus.OK)
                return;
            // Only a single selected object is handled; selecting two or more does nothing.
            if (selRes.Value.Count > 1)
                return;

            using (doc.LockDocument())
            {
                using (var tr = db.TransactionManager.StartTransaction())
                {
                    try
                    {
                        var objId = selRes.Value.GetObjectIds()[0];
                        var entity = tr.GetObject(objId, OpenMode.ForRead) as Entity;

                        // Nothing is shown when the entity carries no product data that
                        // NewFromEntity can turn into an MpProductToSave.
                        if (XDataHelpersForProducts.NewFromEntity(entity) is MpProductToSave productToSave)
                        {
                            var dbProduct = DbProduct.GetProductFromSaved(productToSave);
                            if (dbProduct != null)
                            {
                                // Passing false to both the window and the context opens it in
                                // view-only mode, which also gives the window its non-creation
                                // title.
                                var window = new MainWindow(false);
                                var context = new MainContext(window, false);
                                window.DataContext = context;
                                // Loading waits for ContentRendered so the window is drawn before
                                // its data is filled in.
                                window.ContentRendered += (_, _) => context.Load(dbProduct);
                                window.ShowDialog();
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        // The transaction is never committed; it only reads, and disposing it ends
                        // it.
                        ExceptionBox.Show(exception);
                    }
                }
            }
        });
    }
}
