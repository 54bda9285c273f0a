/*
 * Adds a right-click menu item to single-line and multiline texts in AutoCAD that turns the
 * selected text into a new note. Attach registers one extension per text class and keeps it in a
 * static field, so repeated calls never register twice. Detach removes those same instances and
 * clears the fields so Attach can run again. Each time the menu pops up, the item is enabled only
 * when exactly one object is preselected. Clicking it reads that object's text and passes it to
 * Command.StartWithCreateNote.
 */
using System;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
using ModPlusAPI;
using ModPlusAPI.Windows;
using AcApp = Autodesk.AutoCAD.ApplicationServices.Application;

namespace mpNotes
{
    /// <summary>
    /// Context menu of texts that makes a note of the selected text. One extension per text class,
    /// each registered once and removed on Detach.
    /// </summary>
    public class ObjectContextMenu
    {
        /// <summary>
        /// Null while not attached; removal needs the exact instance that was added.
        /// </summary>
        private static ContextMenuExtension _mpNotesCmeDBtext;
        private static ContextMenuExtension _mpNotesCmeMtext;

        /// <summary>
        /// Subscribe
        /// </summary>
        public static void Attach()
        {
            // The null-coalescing assignment keeps Attach from adding a second extension for the
            // same class.
            _mpNotesCmeDBtext ??= AttachTo(typeof(DBText));
            _mpNotesCmeMtext ??= AttachTo(typeof(MText));
        }

        /// <summary>
        /// Unsubscribe
        /// </summary>
        public static void Detach()
        {
            if (_mpNotesCmeDBtext != null)
            {
                // Removal needs the same RXClass and the same extension instance that AttachTo
                // registered.
                AcApp.RemoveObjectContextMenuExtension(RXObject.GetClass(typeof(DBText)), _mpNotesCmeDBtext);
                // Clearing the field lets a later Attach register a fresh extension.
                _mpNotesCmeDBtext = null;
            }

            if (_mpNotesCmeMtext != null)
            {
                AcApp.RemoveObjectContextMenuExtension(RXObject.GetClass(typeof(MText)), _mpNotesCmeMtext);
                _mpNotesCmeMtext = null;
            }
        }

        /// <summary>
        /// Builds an extension whose only item sits at index 0; ContextMenu_Popup relies on that
        /// position.
        /// </summary>
        private static ContextMenuExtension AttachTo(Type textType)
        {
            var contextMenuExtension = new ContextMenuExtension();
            var menuItem = new MenuItem(Language.GetItem("h75"));
            menuItem.Click += AddNewNote;
            contextMenuExtension.MenuItems.Add(menuItem);
            // The popup handler re-checks the selection every time the menu opens, so the enabled
            // state is never stale.
            contextMenuExtension.Popup += ContextMenu_Popup;
            AcApp.AddObjectContextMenuExtension(RXObject.GetClass(textType), contextMenuExtension);
            return contextMenuExtension;
        }

        private static void ContextMenu_Popup(object sender, EventArgs e)
        {
            // Ignores senders that are not a context menu extension.
            if (!(sender is ContextMenuExtension contextMenuExtension))
                return;

            var ed = AcApp.DocumentManager.MdiActiveDocument.Editor;
            var itemNewNote = contextMenuExtension.MenuItems[0];
            try
            {
                // Only a single selected object can become one note.
                var ss = ed.SelectImplied();
                itemNewNote.Enabled = ss.Status == PromptStatus.OK && ss.Value.GetObjectIds().Length == 1;
            }
            catch
            {
                // Any failure while reading the selection simply disables the item instead of
                // breaking the menu.
                itemNewNote.Enabled = false;
            }
        }

        /// <summary>
        /// Открыть палитру заметок с новой заметкой из текста выбранного объекта
        /// </summary>
        public static void AddNewNote(object o, EventArgs e)
        {
            // Without a configured notes path there is nowhere to store the note.
            if (string.IsNullOrEmpty(UserConfigFile.GetValue("mpNotes", "path")))
            {
                // Warns and returns before the document is touched.
                MessageBox.Show(Language.GetItem("h41"), MessageBoxIcon.Warning);
                return;
            }

            var doc = AcApp.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            var ed = doc.Editor;

            try
            {
                // Uses the first preselected object; the popup enabled the item only when there
                // was exactly one.
                var oid = ed.SelectImplied().Value[0].ObjectId;
                // If the object is neither text type, v stays empty and an empty string is passed
                // on.
                var v = string.Empty;
                // The click comes from a context menu rather than a command, so the document is
                // locked before its database is written.
                using (doc.LockDocument())
                {
                    using (var tr = db.TransactionManager.StartTransaction())
                    {
                        // Opened for write because field conversion modifies the MText.
                        var ent = (Entity)tr.GetObject(oid, OpenMode.ForWrite);
                        if (ent is DBText dbText)
                        {
                            // A line break is appended after the text.
                            v += dbText.TextString + Environment.NewLine;
                        }
                        else if (ent is MText mText)
                        {
                            // Fields are turned into plain text before Contents is read. This
                            // changes the MText, which is why it was opened for write.
                            if (mText.HasFields)
                                mText.ConvertFieldToText();
                            v += mText.Contents + Environment.NewLine;
                        }

                        // Committing keeps the field-to-text conversion in the drawing.
                        tr.Commit();
                    }
                }

                // Runs after the transaction and the document lock are released.
                Command.StartWithCreateNote(v);
            }
            catch (System.Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
            }
        }
    }
}
