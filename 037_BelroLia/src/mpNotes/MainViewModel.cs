/*
 * Connects the shared notes view model to AutoCAD: it reads text from a picked DBText or MText,
 * inserts notes as new MText placed with a jig, and appends notes to an existing MText. Settings
 * for double-click behaviour, text size and the context menu are read from and written to the user
 * config file on every access rather than cached, while the chosen text style is kept in a field
 * and mirrored to the config. Each drawing action hides the parent window first and shows it
 * modeless again afterwards, so the user can pick in the drawing view. License state is worked out
 * once in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using ModPlus.Helpers;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Windows;
using BelroLia;
using ModPlusStyle.Controls;

namespace mpNotes
{
    /// <inheritdoc />
    public class MainViewModel : BaseNotesViewModel
    {
        private readonly ModPlusWindow _parentWindow;
        private string _textStyle;

        /// <inheritdoc />
        public MainViewModel(ModPlusWindow parentWindow) : base(parentWindow)
        {
            _parentWindow = parentWindow;
            // Text styles are loaded before the license check, so TextStyles and TextStyle are
            // already filled from the active drawing when construction ends.
            LoadTextStyles();

            // Only an unbought function shows a message: a running trial shows the days left, an
            // expired one shows the license message. When bought, both flags stay false and
            // TrialPeriodDaysLeft stays 0.
            if (!Registration.IsFunctionBought(ModPlusConnector.Instance))
            {
                if (Registration.TestPeriodIsOn(ModPlusConnector.Instance, out int daysLeft))
                {
                    TrialPeriodDaysLeft = daysLeft;
                    IsVisibleTrialVersionMessage = true;
                }
                else
                {
                    IsVisibleTrialVersionMessage = false;
                    IsVisibleNoLicenseMessage = true;
                }
            }
        }

        /// <summary>
        /// Видимость сообщения о пробной версии
        /// </summary>
        public bool IsVisibleTrialVersionMessage { get; }

        /// <summary>
        /// Видимость сообщения о необходимости приобретения лицензии
        /// </summary>
        public bool IsVisibleNoLicenseMessage { get; }

        /// <summary>
        /// Количество оставшихся дней
        /// </summary>
        public int TrialPeriodDaysLeft { get; }

        /// <summary>
        /// Возможность вызова контекстного меню mpnotes на объекте надписей 
        /// </summary>
        public bool TextContextMenu
        {
            get
            {
                // A missing or unparseable value reads as false.
                _ = bool.TryParse(
                    UserConfigFile.GetValue("mpNotes", "TextContextMenu"), out bool b);
                return b;
            }
            set
            {
                // The setting is persisted first and the menu attached or detached right away, so
                // the change takes effect without reloading the extension.
                UserConfigFile.SetValue("mpNotes", "TextContextMenu", value.ToString(), true);
                OnPropertyChanged();
                if (value)
                    ObjectContextMenu.Attach();
                else
                    ObjectContextMenu.Detach();
            }
        }

        #region Changing two-click actions

        /// <summary>
        /// Вставка текста заметки по двойному нажатию на стандартную заметку
        /// </summary>
        public bool StandardInsert
        {
            get
            {
                // Defaults to true: a failed TryParse (no stored value) gives !false = true, while
                // a stored "False" parses and returns false. UserInsert uses the same rule; the
                // Add and Edit options default to false.
                var standardInsert = bool.TryParse(
                    UserConfigFile.GetValue("mpNotes", "StandardInsert"), out bool b);
                return !standardInsert || b;
            }
            // Setters of the double-click options raise no change notification; the getters reread
            // the config on each read.
            set => UserConfigFile.SetValue("mpNotes", "StandardInsert", value.ToString(), true);
        }

        /// <summary>
        /// Добавление текста заметки по двойному нажатию на стандартную заметку
        /// </summary>
        public bool StandardAdd
        {
            get
            {
                _ = bool.TryParse(
                    UserConfigFile.GetValue("mpNotes", "StandardAdd"), out bool b);
                return b;
            }
            set => UserConfigFile.SetValue("mpNotes", "StandardAdd", value.ToString(), true);
        }

        /// <summary>
        /// Вставка текста заметки по двойному нажатию на пользовательскую заметку
        /// </summary>
        public bool UserInsert
        {
            get
            {
                var userInsert = bool.TryParse(
                    UserConfigFile.GetValue("mpNotes", "UserInsert"), out bool b);
                return !userInsert || b;
            }
            set => UserConfigFile.SetValue("mpNotes", "UserInsert", value.ToString(), true);
        }

        /// <summary>
        /// Добавление текста заметки по двойному нажатию на пользовательскую заметку
        /// </summary>
        public bool UserAdd
        {
            get
            {
                _ = bool.TryParse(
                    UserConfigFile.GetValue("mpNotes", "UserAdd"), out bool b);
                return b;
            }
            set => UserConfigFile.SetValue("mpNotes", "UserAdd", value.ToString(), true);
        }

        /// <summary>
        /// Редактирование выбранной пользовательской заметки по двойному нажатию
        /// </summary>
        public bool UserEdit
        {
            get
            {
                _ = bool.TryParse(
                    UserConfigFile.GetValue("mpNotes", "UserEdit"), out bool b);
                return b;
            }
            set => UserConfigFile.SetValue("mpNotes", "UserEdit", value.ToString(), true);
        }

        #endregion

        #region Text To Insert

        /// <summary>
        /// Высота текста
        /// </summary>
        public double TextHeight
        {
            get
            {
                // Stored with the invariant culture so "2.5" round-trips on systems that use a
                // decimal comma; anything unparseable falls back to 2.5 (and to 180 for width).
                return double.TryParse(
                    UserConfigFile.GetValue("mpNotes", "TextHeight"),
                    System.Globalization.NumberStyles.Float,
                    System.Globalization.CultureInfo.InvariantCulture,
                    out double d) ? d : 2.5;
            }
            set
            {
                UserConfigFile.SetValue(
                    "mpNotes",
                    "TextHeight", value.ToString(System.Globalization.CultureInfo.InvariantCulture), true);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Ширина текста
        /// </summary>
        public double TextWidth
        {
            get
            {
                return double.TryParse(
                    UserConfigFile.GetValue("mpNotes", "TextWidth"),
                    System.Globalization.NumberStyles.Float,
                    System.Globalization.CultureInfo.InvariantCulture,
                    out double d) ? d : 180;
            }
            set
            {
                UserConfigFile.SetValue(
                    "mpNotes",
                    "TextWidth", value.ToString(System.Globalization.CultureInfo.InvariantCulture), true);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Список текстовых стилей
        /// </summary>
        public List<string> TextStyles { get; private set; }

        /// <summary>
        /// Текущий стиль текста
        /// </summary>
        public string TextStyle
        {
            get => _textStyle;
            set
            {
                // Only a real change is notified and written to the config, so the style picked by
                // LoadTextStyles is persisted as well.
                if (_textStyle == value)
                    return;
                _textStyle = value;
                OnPropertyChanged();
                UserConfigFile.SetValue("mpNotes", "TextStyle", value, true);
            }
        }

        #endregion

        /// <inheritdoc />
        public override ICommand UserNotesDoubleClick => new RelayCommand(() =>
        {
            // Each read of the property builds a new command. Editing takes precedence; otherwise
            // Insert wins over Add, and if neither is set the window is only hidden and shown
            // again.
            if (UserEdit)
            {
                EditSelectedUserNoteCommand.Execute(null);
            }
            else
            {
                // The window is hidden so the jig or entity prompt can take input in the drawing.
                _parentWindow.Hide();
                if (UserInsert)
                    InsertMText(GetSelectedNotesContent());
                else if (UserAdd)
                    AddToExistText(GetSelectedNotesContent());

                Application.ShowModelessWindow(Application.MainWindow.Handle, _parentWindow, false);
            }
        });

        /// <inheritdoc />
        public override ICommand BaseNotesDoubleClick => new RelayCommand(() =>
        {
            // Same order as for user notes without the edit option: Insert is checked before Add.
            _parentWindow.Hide();
            if (StandardInsert)
                InsertMText(GetSelectedNotesContent());
            else if (StandardAdd)
                AddToExistText(GetSelectedNotesContent());

            Application.ShowModelessWindow(Application.MainWindow.Handle, _parentWindow, false);
        });

        /// <inheritdoc />
        public override string GetNoteFromExistTextObject()
        {
            // Hiding the window and focusing the drawing view lets the user pick an object; the
            // finally block shows the window again on every exit path, including cancel and error.
            _parentWindow.Hide();
            Autodesk.AutoCAD.Internal.Utils.SetFocusToDwgView();
            var doc = Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            var ed = doc.Editor;

            try
            {
                var peo = new PromptEntityOptions($"\n{Language.GetItem("mpNotes", "h49")}");
                peo.SetRejectMessage($"\n{Language.GetItem("mpNotes", "h50")}");
                // Only exact DBText and MText types are accepted, not subclasses; AllowNone lets
                // Enter end the prompt, which, like Esc, yields an empty string.
                peo.AddAllowedClass(typeof(DBText), false);
                peo.AddAllowedClass(typeof(MText), false);
                peo.AllowNone = true;
                var per = ed.GetEntity(peo);
                if (per.Status != PromptStatus.OK)
                    return string.Empty;

                var result = string.Empty;
                using (doc.LockDocument())
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    // Opened for write because converting fields changes the MText; the commit
                    // makes the conversion permanent, so the picked MText keeps plain text where
                    // its fields were. DBText is read as is.
                    var ent = (Entity)tr.GetObject(per.ObjectId, OpenMode.ForWrite);
                    if (ent.GetType() == typeof(DBText))
                    {
                        var txt = (DBText)ent;
                        result = txt.TextString;
                    }
                    else if (ent.GetType() == typeof(MText))
                    {
                        var txt = (MText)ent;
                        if (txt.HasFields)
                            txt.ConvertFieldToText();
                        // Contents is the raw MText string, so inline formatting codes come along
                        // into the note.
                        result = txt.Contents;
                    }

                    tr.Commit();
                }

                return result;
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
                return string.Empty;
            }
            finally
            {
                Application.ShowModelessWindow(Application.MainWindow.Handle, _parentWindow, false);
            }
        }

        /// <inheritdoc />
        public override void InsertAsNewText(string note)
        {
            _parentWindow.Hide();
            // Moves focus to the drawing so the jig receives input while the window is hidden.
            Autodesk.AutoCAD.Internal.Utils.SetFocusToDwgView();
            // ReSharper disable once LocalizableElement
            InsertMText(note);
            Application.ShowModelessWindow(Application.MainWindow.Handle, _parentWindow, false);
        }

        /// <inheritdoc />
        public override void AddToExistText(string note)
        {
            _parentWindow.Hide();
            Autodesk.AutoCAD.Internal.Utils.SetFocusToDwgView();
            // replace is left false, so the note is appended rather than substituted.
            AddToMText(note);
            Application.ShowModelessWindow(Application.MainWindow.Handle, _parentWindow, false);
        }

        /// <inheritdoc />
        public override void ReplaceInExistText(string note)
        {
        }

        /// <summary>
        /// Загрузка доступных стилей текста
        /// </summary>
        private void LoadTextStyles()
        {
            try
            {
                // The list is rebuilt on each call; styles with an empty name are skipped.
                TextStyles = new List<string>();
                var doc = Application.DocumentManager.MdiActiveDocument;
                var db = doc.Database;
                using (Transaction tr = doc.TransactionManager.StartTransaction())
                {
                    var ts = (TextStyleTable)tr.GetObject(db.TextStyleTableId, OpenMode.ForRead);
                    foreach (var oid in ts)
                    {
                        var record = (TextStyleTableRecord)tr.GetObject(oid, OpenMode.ForRead);
                        if (string.IsNullOrEmpty(record.Name))
                            continue;

                        TextStyles.Add(record.Name);
                    }

                    // db.Textstyle is the drawing's current text style, the fallback when the
                    // saved one is absent.
                    var st = (TextStyleTableRecord)tr.GetObject(db.Textstyle, OpenMode.ForRead);
                    var useStyle = UserConfigFile.GetValue("mpNotes", "TextStyle");
                    // Priority: saved config style if the drawing has it, then the drawing's
                    // current style, then the first listed name, then empty. Example: saved
                    // "Notes" missing and current "Standard" present picks "Standard", and the
                    // TextStyle setter then saves "Standard" over "Notes".
                    if (TextStyles.Contains(useStyle))
                        TextStyle = useStyle;
                    else if (TextStyles.Contains(st.Name))
                        TextStyle = st.Name;
                    else
                        TextStyle = TextStyles.FirstOrDefault() ?? string.Empty;

                    tr.Commit();
                }
            }
            catch (Exception exception)
            {
                // Errors are reported but not rethrown, so the view model is still created,
                // possibly with a partial style list.
                ExceptionBox.ShowInExceptionBox(exception);
            }
        }

        /// <summary>
        /// Вставка MText
        /// </summary>
        /// <param name="note">Текст заметки</param>
        private void InsertMText(string note)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            var ed = doc.Editor;
            
            // Returns without inserting when the helper reports the editor as not quiescent.
            if (!AutocadHelpers.IsEditorIsQuiescent(ed)) 
                return;
            
            // Current annotation scale factor, e.g. 100 for 1:100; see Scale.
            double scale = Scale();

            try
            {
                using (doc.LockDocument())
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    var ts = (TextStyleTable)tr.GetObject(db.TextStyleTableId, OpenMode.ForRead);
                    // The style indexer needs a name present in the table; an unknown or empty
                    // TextStyle makes it throw, and the catch below reports it.
                    var tsr = (TextStyleTableRecord)tr.GetObject(ts[TextStyle], OpenMode.ForRead);
                    var btr = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
                    var mText = new MText { Contents = note, TextStyleId = ts[TextStyle] };
                    mText.SetDatabaseDefaults(db);
                    // Style properties are applied after the database defaults, and the explicit
                    // sizes below are assigned afterwards so they win.
                    mText.SetFromStyle();
                    // Non-annotative text is sized in drawing units, so the paper sizes are
                    // multiplied by the scale: at 1:100 a height of 2.5 becomes 250 and a width of
                    // 180 becomes 18000. Annotative text keeps the paper values.
                    if (tsr.Annotative == AnnotativeStates.False)
                    {
                        mText.Width = TextWidth * scale;
                        mText.TextHeight = TextHeight * scale;
                    }
                    else
                    {
                        mText.Width = TextWidth;
                        mText.TextHeight = TextHeight;
                    }
                    
                    var jig = new NotesJig();
                    // The jig lets the user place the text; on cancel the method returns before
                    // Commit, so disposing the transaction leaves the drawing unchanged.
                    var promptResult = jig.StartJig(mText);
                    if (promptResult.Status != PromptStatus.OK)
                        return;
                    
                    mText.Location = jig.Point();

                    // The entity is appended only after placement succeeds, then registered with
                    // the transaction and the display refreshed before the commit.
                    btr.AppendEntity(mText);
                    tr.AddNewlyCreatedDBObject(mText, true);
                    doc.TransactionManager.QueueForGraphicsFlush();
                    ed.Regen();
                    tr.Commit();
                }
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
            }
        }

        /// <summary>
        /// Prompts for an MText (subclasses allowed) inside the lock and transaction; replace true
        /// swaps the contents, otherwise the note is appended after a newline, e.g. "A" with note
        /// "B" becomes "A\nB". Cancel returns before Commit, leaving the text untouched.
        /// </summary>
        private static void AddToMText(string note, bool replace = false)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            var ed = doc.Editor;

            if (!AutocadHelpers.IsEditorIsQuiescent(ed)) 
                return;

            try
            {
                using (doc.LockDocument())
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    var peo = new PromptEntityOptions($"\n{Language.GetItem("mpNotes", "h52")}");
                    peo.SetRejectMessage($"\n{Language.GetItem("mpNotes", "h50")}");
                    peo.AddAllowedClass(typeof(MText), true);
                    peo.AllowNone = true;
                    var per = ed.GetEntity(peo);
                    if (per.Status != PromptStatus.OK)
                    {
                        return;
                    }

                    var mText = (MText)tr.GetObject(per.ObjectId, OpenMode.ForWrite);
                    mText.Contents = replace ? note : mText.Contents + "\n" + note;
                    ed.Regen();
                    tr.Commit();
                }
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
            }
        }

        /// <summary>
        /// Returns DrawingUnits / PaperUnits of the drawing's current annotation scale, e.g. 50 for
        /// 1:50, or 100 when the current context is not an AnnotationScale.
        /// </summary>
        private static double Scale()
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            ObjectContextManager ocm = db.ObjectContextManager;
            ObjectContextCollection occ = ocm.GetContextCollection("ACDB_ANNOTATIONSCALES");
            return occ.CurrentContext is AnnotationScale annotScale
                ? annotScale.DrawingUnits / annotScale.PaperUnits
                : 100;
        }
    }
}
