/*
 * Adds one menu item to the right-click menu of single-line and multiline text objects, which
 * collects the selected text and starts note creation. Attach registers a separate extension for
 * each text class at most once, and Detach unregisters them and clears the fields, so a later
 * Attach registers them again. On each popup the item is enabled only when exactly one object is
 * pre-selected. Clicking it reads that object's text inside an aborted transaction and passes the
 * text to Command.StartWithCreateNote.
 */
using System;
using HostMgd.ApplicationServices;
using HostMgd.EditorInput;
using HostMgd.Windows;
using ModPlusAPI;
using ModPlusAPI.Windows;
using Teigha.DatabaseServices;
using Teigha.Runtime;
using MenuItem = HostMgd.Windows.MenuItem;

namespace solnoriaNotes
{
    public class ObjectContextMenu
    {
        private static ContextMenuExtension _solnoriaNotesCmeDBtext;
        private static ContextMenuExtension _solnoriaNotesCmeMtext;

        public static void Attach()
        {
            // The null check keeps repeated Attach calls from registering a second menu item for
            // the same class.
            if (_solnoriaNotesCmeDBtext == null)
            {
                _solnoriaNotesCmeDBtext = new ContextMenuExtension();
                var mi = new MenuItem(Language.GetItem("h75"));
                mi.Click += AddNewNote;
                _solnoriaNotesCmeDBtext.MenuItems.Add(mi);
                _solnoriaNotesCmeDBtext.Popup += contextMenu_Popup;
                var rxClass = RXObject.GetClass(typeof(DBText));
                Application.AddObjectContextMenuExtension(rxClass, _solnoriaNotesCmeDBtext);
            }

            if (_solnoriaNotesCmeMtext == null)
            {
                _solnoriaNotesCmeMtext = new ContextMenuExtension();
                var mi = new MenuItem(Language.GetItem("h75"));
                mi.Click += AddNewNote;
                _solnoriaNotesCmeMtext.MenuItems.Add(mi);
                _solnoriaNotesCmeMtext.Popup += contextMenu_Popup;
                var rxClass = RXObject.GetClass(typeof(MText));
                Application.AddObjectContextMenuExtension(rxClass, _solnoriaNotesCmeMtext);
            }
        }

        public static void Detach()
        {
            if (_solnoriaNotesCmeDBtext != null)
            {
                var rxClass = RXObject.GetClass(typeof(DBText));
                Application.RemoveObjectContextMenuExtension(rxClass, _solnoriaNotesCmeDBtext);
                _solnoriaNotesCmeDBtext = null;
            }

            if (_solnoriaNotesCmeMtext != null)
            {
                var rxClass = RXObject.GetClass(typeof(MText));
                Application.RemoveObjectContextMenuExtension(rxClass, _solnoriaNotesCmeMtext);
                _solnoriaNotesCmeMtext = null;
            }
        }

        private static void contextMenu_Popup(object sender, EventArgs e)
        {
            if (!(sender is ContextMenuExtension contextMenuExtension)) return;
            
            var doc = Application.DocumentManager.MdiActiveDocument;
            var ed = doc.Editor;
            // Each extension adds only this one item, so index 0 is the note item.
            var itemNewNote = contextMenuExtension.MenuItems[0];
            try
            {
                var ss = ed.SelectImplied();
                if (ss.Status == PromptStatus.OK)
                {
                    var selSet = ss.Value;
                    var objIds = selSet.GetObjectIds();
                    // Zero or several selected objects disable the item, because AddNewNote reads
                    // only the first id.
                    itemNewNote.Enabled = objIds.Length == 1;
                }
                else
                {
                    itemNewNote.Enabled = false;
                }
            }
            catch
            {
                // Any failure while reading the selection leaves the item disabled.
                itemNewNote.Enabled = false;
            }
        }

        public static void AddNewNote(object o, EventArgs e)
        {
            var notesPath = UserConfigFile.GetValue("mpNotes", "path");
            // Without a configured notes path, only the warning is shown and nothing is read from
            // the drawing.
            if (string.IsNullOrEmpty(notesPath))
            {
                MessageBox.Show(Language.GetItem("h41"), MessageBoxIcon.Warning);
                return;
            }

            var doc = Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            var ed = doc.Editor;

            try
            {
                var ss = ed.SelectImplied();
                // This relies on the pre-selection checked in the popup handler; a missing
                // selection makes this throw, which the catch below reports.
                var oid = ss.Value[0].ObjectId;
                
                // Value
                var v = string.Empty;
                using (doc.LockDocument())
                {
                    using (var tr = db.TransactionManager.StartTransaction())
                    {
                        // Opened for write because field conversion modifies the MText; the
                        // transaction is aborted so the drawing keeps its fields.
                        var ent = (Entity)tr.GetObject(oid, OpenMode.ForWrite);
                        // Any other entity type leaves v empty, and the empty string still starts
                        // note creation.
                        if (ent is DBText dbText) v += dbText.TextString + Environment.NewLine;
                        else if (ent is MText mText)
                        {
                            // Field conversion replaces the field codes with their values, so
                            // Contents holds the displayed text.
                            if (mText.HasFields) mText.ConvertFieldToText();
                            v += mText.Contents + Environment.NewLine;
                        }

                        tr.Abort();
                    }
                }

                // This runs after the lock and transaction are released, and passes the text with
                // its trailing newline.
                Command.StartWithCreateNote(v);
            }
            catch (System.Exception exception)
            {
                exception.ShowInExceptionBox();
            }
        }
    }
}
