/*
 * View model behind the notes window in the CAD host: it extends the shared notes view model with
 * drawing actions and persisted settings. Double-click and insert actions hide the window, let the
 * user pick or place text in the active drawing, then show the window again. InsertMText places a
 * new MText through a jig, AddToMText appends to an existing one, and GetNoteFromExistTextObject
 * reads text from a picked object. Settings live in the user config file and are read on every
 * property get.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using HostMgd.EditorInput;
using HostMgd.ApplicationServices;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Windows;
using BelroLia;
using ModPlusStyle.Controls;
using Teigha.DatabaseServices;

namespace solnoriaNotes
{
    public class MainViewModel : BaseNotesViewModel
    {
        private readonly UserConfigFileUtils _userConfigFileUtils;
        private readonly ModPlusWindow _parentWindow;
        private string _textStyle;

        public MainViewModel(ModPlusWindow parentWindow)
            : base(parentWindow)
        {
            // Backs the settings properties below; each get and set goes straight to the user
            // config for this plugin.
            _userConfigFileUtils = new UserConfigFileUtils(ModPlusConnector.Instance);
            _parentWindow = parentWindow;
            // Runs in the constructor, so an active drawing must exist when the window is built;
            // failures are shown in a dialog rather than thrown.
            LoadTextStyles();

            // With a bought license the constructor returns here, leaving both message flags false
            // and TrialPeriodDaysLeft at 0.
            if (Registration.IsFunctionBought(ModPlusConnector.Instance))
                return;

            // During a trial the remaining days and the trial message are shown; otherwise the
            // no-license message is shown.
            if (Registration.TestPeriodIsOn(ModPlusConnector.Instance, out var testPeriodDays))
            {
                TrialPeriodDaysLeft = testPeriodDays;
                IsVisibleTrialVersionMessage = true;
            }
            else
            {
                IsVisibleTrialVersionMessage = false;
                IsVisibleNoLicenseMessage = true;
            }
        }

        public bool IsVisibleTrialVersionMessage { get; }

        public bool IsVisibleNoLicenseMessage { get; }

        public int TrialPeriodDaysLeft { get; }

        /// <summary>Добавить контекстное меню для текстовых объектов</summary>
        public bool TextContextMenu
        {
            // Off by default. Setting it saves the value and at once attaches or detaches the
            // context menu; Command.Initialize reads a setting of the same name at startup.
            get => _userConfigFileUtils.GetValue(false, nameof(TextContextMenu));
            set
            {
                _userConfigFileUtils.SetValue(value, nameof(TextContextMenu));
                OnPropertyChanged();
                if (value)
                {
                    ObjectContextMenu.Attach();
                }
                else
                {
                    ObjectContextMenu.Detach();
                }
            }
        }

        /// <summary>Вставить в качестве нового текста</summary>
        public bool StandardInsert
        {
            // Standard-note double-click mode: insert is on and add is off by default. These
            // setters save the value without raising PropertyChanged.
            get => _userConfigFileUtils.GetValue(true, nameof(StandardInsert));
            set => _userConfigFileUtils.SetValue(value, nameof(StandardInsert));
        }

        /// <summary>Добавить в существующий текст</summary>
        public bool StandardAdd
        {
            get => _userConfigFileUtils.GetValue(false, nameof(StandardAdd));
            set => _userConfigFileUtils.SetValue(value, nameof(StandardAdd));
        }

        /// <summary>Вставить в качестве нового текста</summary>
        public bool UserInsert
        {
            // User-note double-click modes, with the same defaults as the standard ones.
            get => _userConfigFileUtils.GetValue(true, nameof(UserInsert));
            set => _userConfigFileUtils.SetValue(value, nameof(UserInsert));
        }

        /// <summary>Добавить в существующий текст</summary>
        public bool UserAdd
        {
            get => _userConfigFileUtils.GetValue(false, nameof(UserAdd));
            set => _userConfigFileUtils.SetValue(value, nameof(UserAdd));
        }

        /// <summary>Редактировать при двойном клике</summary>
        public bool UserEdit
        {
            // When on, double-clicking a user note opens the editor instead of putting text into
            // the drawing.
            get => _userConfigFileUtils.GetValue(false, nameof(UserEdit));
            set => _userConfigFileUtils.SetValue(value, nameof(UserEdit));
        }

        /// <summary>Высота текста</summary>
        public double TextHeight
        {
            // Given in paper units. For non-annotative styles InsertMText multiplies it by the
            // annotation scale, so 2.5 at scale 100 becomes 250.
            get => _userConfigFileUtils.GetValue(2.5, nameof(TextHeight));
            set
            {
                _userConfigFileUtils.SetValue(value, nameof(TextHeight));
                OnPropertyChanged();
            }
        }

        /// <summary>Ширина текста</summary>
        public double TextWidth
        {
            // Default 180, scaled the same way: 18000 at scale 100.
            get => _userConfigFileUtils.GetValue(180.0, nameof(TextWidth));
            set
            {
                _userConfigFileUtils.SetValue(value, nameof(TextWidth));
                OnPropertyChanged();
            }
        }

        /// <summary>Все доступные стили текста</summary>
        public List<string> TextStyles { get; private set; }
        
        /// <summary>Выбранный стиль текста</summary>
        public string TextStyle
        {
            get => _textStyle;
            set
            {
                // Assigning also saves the style, so the style first chosen in LoadTextStyles is
                // written back to the config as well.
                if (_textStyle == value) return;
                _textStyle = value;
                OnPropertyChanged();
                _userConfigFileUtils.SetValue(value, nameof(TextStyle));
            }
        }

        /// <summary>Пользовательские заметки - событие при двойном нажатии мыши</summary>
        public override ICommand UserNotesDoubleClick => new RelayCommand(() =>
        {
            // A new command object is built on each read of the property. With UserEdit off, the
            // window hides while the user works in the drawing and is shown again afterwards. If
            // insert and add are both off, no text is placed, but the window still hides and
            // reappears.
            if (UserEdit)
            {
                EditSelectedUserNoteCommand.Execute(null);
            }
            else
            {
                _parentWindow.Hide();
                if (UserInsert)
                {
                    InsertMText(GetSelectedNotesContent());
                }
                else if (UserAdd)
                {
                    AddToExistText(GetSelectedNotesContent());
                }
                Application.ShowModelessWindow(Application.MainWindow.Handle, _parentWindow);
            }
        });

        /// <summary>Стандартные заметки - событие при двойном нажатии мыши</summary>
        public override ICommand BaseNotesDoubleClick => new RelayCommand(() =>
        {
            // Same flow for standard notes, driven by StandardInsert and StandardAdd; there is no
            // edit mode here.
            _parentWindow.Hide();
            if (StandardInsert)
            {
                InsertMText(GetSelectedNotesContent());
            }
            else if (StandardAdd)
            {
                AddToExistText(GetSelectedNotesContent());
            }
            Application.ShowModelessWindow(Application.MainWindow.Handle, _parentWindow);
        });

        /// <inheritdoc />
        public override string GetNoteFromExistTextObject()
        {
            // The window is hidden and the drawing focused so the user can pick an object. The
            // finally block shows the window again on every exit, including cancel and errors.
            _parentWindow.Hide();
            HostMgd.Internal.Utils.SetFocusToDwgView();

            var acDoc = Application.DocumentManager.MdiActiveDocument;
            var acCurDb = acDoc.Database;
            var ed = acDoc.Editor;
            try
            {
                var peo = new PromptEntityOptions("\n" + Language.GetItem("solnoriaNotes", "h49"));
                peo.SetRejectMessage("\n" + Language.GetItem("solnoriaNotes", "h50"));
                // With exactMatch false, derived text types can also be picked. The GetType checks
                // below match only DBText and MText exactly, so a picked derived entity yields an
                // empty string.
                peo.AddAllowedClass(typeof(DBText), false);
                peo.AddAllowedClass(typeof(MText), false);
                peo.AllowNone = true;
                var per = ed.GetEntity(peo);
                // Cancel, or Enter without a pick (allowed by AllowNone), returns an empty string.
                if (per.Status != PromptStatus.OK)
                    return string.Empty;

                var result = string.Empty;

                using (acDoc.LockDocument())
                {
                    using (var trans = acCurDb.TransactionManager.StartTransaction())
                    {
                        // The entity is opened for write because ConvertFieldToText changes the
                        // MText. The transaction is aborted so the drawing keeps its fields.
                        var ent = (Entity)trans.GetObject(per.ObjectId, OpenMode.ForWrite);
                        if (ent.GetType() == typeof(DBText))
                        {
                            var dbText = (DBText)ent;
                            result = dbText.TextString;
                        }
                        else if (ent.GetType() == typeof(MText))
                        {
                            var dbText = (MText)ent;
                            if (dbText.HasFields)
                            {
                                dbText.ConvertFieldToText();
                            }

                            result = dbText.Contents;
                        }

                        trans.Abort();
                    }
                }

                return result;
            }
            catch (System.Exception exception)
            {
                // Errors are shown to the user and reported as an empty result instead of being
                // rethrown.
                ExceptionBox.Show(exception);
                return string.Empty;
            }
            finally
            {
                Application.ShowModelessWindow(Application.MainWindow.Handle, _parentWindow);
            }
        }

        /// <inheritdoc />
        public override void InsertAsNewText(string note)
        {
            // Follows the same pattern as GetNoteFromExistTextObject: hide, focus the drawing,
            // act, show again. InsertMText handles its own errors.
            _parentWindow.Hide();
            HostMgd.Internal.Utils.SetFocusToDwgView();
            InsertMText(note);
            Application.ShowModelessWindow(Application.MainWindow.Handle, _parentWindow);
        }

        /// <inheritdoc />
        public override void AddToExistText(string note)
        {
            _parentWindow.Hide();
            HostMgd.Internal.Utils.SetFocusToDwgView();
            AddToMText(note);
            Application.ShowModelessWindow(Application.MainWindow.Handle, _parentWindow);
        }

        /// <inheritdoc />
        public override void ReplaceInExistText(string note)
        {
        }

        private void LoadTextStyles()
        {
            try
            {
                // Recreated here so each call starts from an empty list.
                TextStyles = new List<string>();
                var acDoc = Application.DocumentManager.MdiActiveDocument;
                var acCurDb = acDoc.Database;
                using (var acTrans = acDoc.TransactionManager.StartTransaction())
                {
                    var acTxtStyleTbl = (TextStyleTable)acTrans.GetObject(acCurDb.TextStyleTableId, OpenMode.ForRead);
                    foreach (var objectId in acTxtStyleTbl)
                    {
                        var tr = (TextStyleTableRecord)acTrans.GetObject(objectId, OpenMode.ForRead);
                        if (!string.IsNullOrEmpty(tr.Name))
                            TextStyles.Add(tr.Name);
                    }

                    // The drawing's current text style, used as the second choice.
                    var txtStyle = (TextStyleTableRecord)acTrans.GetObject(
                        acCurDb.Textstyle,
                        OpenMode.ForRead);
                    var savedTextStyle = _userConfigFileUtils.GetValue(nameof(TextStyle));
                    // Choice order: the saved style if it still exists in this drawing, then the
                    // current style, then the first style found, else an empty string.
                    if (TextStyles.Contains(savedTextStyle))
                    {
                        TextStyle = savedTextStyle;
                    }
                    else if (TextStyles.Contains(txtStyle.Name))
                    {
                        TextStyle = txtStyle.Name;
                    }
                    else
                    {
                        TextStyle = TextStyles.FirstOrDefault() ?? string.Empty;
                    }

                    // Nothing is modified; the commit only ends the read-only transaction.
                    acTrans.Commit();
                }
            }
            catch (System.Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
            }
        }

        private void InsertMText(string note)
        {
            var acDoc = Application.DocumentManager.MdiActiveDocument;
            var acCurDb = acDoc.Database;
            var ed = acDoc.Editor;
            // Computed before the transaction opens; it is 100 when the drawing has no current
            // annotation scale.
            var scale = Scale();

            try
            {
                using (acDoc.LockDocument())
                {
                    var acTrans = acCurDb.TransactionManager.StartTransaction();

                    using (acTrans)
                    {
                        var acTxtStyleTbl = (TextStyleTable)acTrans.GetObject(
                            acCurDb.TextStyleTableId,
                            OpenMode.ForRead);
                        // Looks the style up by the name in TextStyle, so that name must exist in
                        // this drawing; any error is shown by the catch below.
                        var acTextStyleTblRec = (TextStyleTableRecord)acTrans.GetObject(
                            acTxtStyleTbl[TextStyle],
                            OpenMode.ForRead);
                        var acBlkTbl = (BlockTableRecord)acTrans.GetObject(
                            acCurDb.CurrentSpaceId,
                            OpenMode.ForWrite);
                        var acMText = new MText
                        {
                            Contents = note,
                            TextStyleId = acTxtStyleTbl[TextStyle]
                        };

                        // The explicit width and height set after this call take precedence over
                        // any defaults it applies.
                        acMText.SetDatabaseDefaults(acCurDb);

                        // Non-annotative style: paper sizes times scale, e.g. 2.5 × 100 = 250
                        // drawing units. Annotative styles get the paper values unscaled.
                        if (acTextStyleTblRec.Annotative == AnnotativeStates.False)
                        {
                            acMText.Width = TextWidth * scale;
                            acMText.TextHeight = TextHeight * scale;
                        }
                        else
                        {
                            acMText.Width = TextWidth;
                            acMText.TextHeight = TextHeight;
                        }

                        // The jig lets the user place the text. On cancel the method returns
                        // before the MText is appended or the transaction committed, so nothing is
                        // added to the drawing.
                        var n = new NotesJig();
                        var pr = n.StartJig(acMText);
                        if (pr.Status != PromptStatus.OK)
                            return;

                        // Uses the point the user chose in the jig.
                        acMText.Location = n.Point();
                        acBlkTbl.AppendEntity(acMText);
                        acTrans.AddNewlyCreatedDBObject(acMText, true);
                        // Queues a graphics flush and regenerates so the new text appears at once.
                        acDoc.TransactionManager.QueueForGraphicsFlush();
                        ed.Regen();

                        acTrans.Commit();
                    }
                }
            }
            catch (System.Exception exception)
            {
                ExceptionBox.Show(exception);
            }
        }

        /// <summary>
        /// Prompts for an MText of exactly that type and appends the note on a new line: contents
        /// "A" plus note "B" become "A\nB". With replace true the note overwrites the contents
        /// instead. On cancel the method returns before Commit, so the text is left unchanged.
        /// </summary>
        private static void AddToMText(string note, bool replace = false)
        {
            var acDoc = Application.DocumentManager.MdiActiveDocument;
            var acCurDb = acDoc.Database;
            var ed = acDoc.Editor;
            try
            {
                using (acDoc.LockDocument())
                {
                    var acTrans = acCurDb.TransactionManager.StartTransaction();
                    using (acTrans)
                    {
                        var peo = new PromptEntityOptions("\n" + Language.GetItem("solnoriaNotes", "h52"));
                        peo.SetRejectMessage("\n" + Language.GetItem("solnoriaNotes", "h50"));
                        peo.AddAllowedClass(typeof(MText), true);
                        peo.AllowNone = true;
                        var per = ed.GetEntity(peo);
                        if (per.Status != PromptStatus.OK)
                            return;

                        var acMText = (MText)acTrans.GetObject(per.ObjectId, OpenMode.ForWrite);
                        acMText.Contents = replace ? note : acMText.Contents + "\n" + note;
                        ed.Regen();

                        acTrans.Commit();
                    }
                }
            }
            catch (System.Exception exception)
            {
                ExceptionBox.Show(exception);
            }
        }

        /// <summary>Возвращает масштаб</summary>
        private static double Scale()
        {
            // Converts the current annotation scale to drawing units per paper unit: a 1:100 scale
            // gives 100 / 1 = 100. Without a current AnnotationScale the result is 100.
            var acDoc = Application.DocumentManager.MdiActiveDocument;
            var acCurDb = acDoc.Database;

            var acObjContManager = acCurDb.ObjectContextManager;

            // Коллекция контекстов аннотативных масштабов
            var occ = acObjContManager.GetContextCollection("ACDB_ANNOTATIONSCALES");

            // Текущий масштаб ObjectContext
            if (occ.CurrentContext is AnnotationScale annotationScale)
                return annotationScale.DrawingUnits / annotationScale.PaperUnits;

            return 100;
        }
    }
}
