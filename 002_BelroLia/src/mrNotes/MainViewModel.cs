/*
 * Connects the shared notes view model to the open Renga project. Notes are written into a single
 * selected text object, either replacing its paragraphs or appending to them, and a selected text
 * object's content can be captured as a new user note. Every project action first checks that a
 * project is open, then resolves the selection through TryGetSingleTextEntity, which also yields
 * the model whose undo operation wraps the edit. Double-click behaviour follows the stored
 * settings flags, and licence state decides which banner is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Input;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Windows;
using BelroLia;
using ModPlusStyle.Controls;
using Renga;
using MessageBox = ModPlusAPI.Windows.MessageBox;

namespace mrNotes
{
    public class MainViewModel : BaseNotesViewModel
    {
        private readonly Application _application;
        private readonly UserConfigFileUtils _userConfigFileUtils;

        public MainViewModel(ModPlusWindow parentWindow, Application application)
            : base(parentWindow)
        {
            _application = application;
            _userConfigFileUtils = new UserConfigFileUtils(ModPlusConnector.Instance);
            ShowInsertButton = false;
            ShowAddToExistButton = true;
            ShowReplaceInExistButton = true;

            // A bought function leaves both banner flags at their default false value and skips
            // the trial check.
            if (Registration.IsFunctionBought(ModPlusConnector.Instance))
            {
                return;
            }

            // Without a purchase, an active trial shows the days left; otherwise the no-licence
            // message is shown instead.
            if (Registration.TestPeriodIsOn(ModPlusConnector.Instance, out var daysLeftTrial))
            {
                TrialPeriodDaysLeft = daysLeftTrial;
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

        /// <summary>
        /// Each of these flags is read and written through the user config utility on every access,
        /// with no backing field in this class.
        /// </summary>
        public bool StandardReplace
        {
            get => _userConfigFileUtils.GetValue(true);
            set => _userConfigFileUtils.SetValue(value);
        }

        public bool StandardAdd
        {
            get => _userConfigFileUtils.GetValue(false);
            set => _userConfigFileUtils.SetValue(value);
        }

        public bool UserReplace
        {
            get => _userConfigFileUtils.GetValue(true);
            set => _userConfigFileUtils.SetValue(value);
        }

        public bool UserAdd
        {
            get => _userConfigFileUtils.GetValue(false);
            set => _userConfigFileUtils.SetValue(value);
        }

        public bool UserEdit
        {
            get => _userConfigFileUtils.GetValue(false);
            set => _userConfigFileUtils.SetValue(value);
        }

        /// <summary>
        /// Replace takes priority over add. When neither is set, the selected user note is opened
        /// for editing instead.
        /// </summary>
        public override ICommand UserNotesDoubleClick => new RelayCommand(() =>
        {
            if (UserReplace)
                AddToMText(GetSelectedNotesContent(), true);
            else if (UserAdd)
                AddToMText(GetSelectedNotesContent(), false);
            else
                EditSelectedUserNoteCommand.Execute(null);
        });

        /// <summary>
        /// Uses the same priority as for user notes, but with neither flag set a double click does
        /// nothing.
        /// </summary>
        public override ICommand BaseNotesDoubleClick => new RelayCommand(() =>
        {
            if (StandardReplace)
                AddToMText(GetSelectedNotesContent(), true);
            else if (StandardAdd)
                AddToMText(GetSelectedNotesContent(), false);
        });

        /// <summary>
        /// Rebuilds the selected text as plain text by concatenating each paragraph's tokens and
        /// joining paragraphs with Environment.NewLine, so paragraphs ["A","B"] and ["C"] give
        /// "AB", a newline, then "C", and all formatting is lost. No open project, no single text
        /// selection or whitespace-only text ends the command without adding a note.
        /// </summary>
        public ICommand AddNewUserNoteFromExistTextCommand => new RelayCommand(() =>
        {
            try
            {
                if (_application.Project == null)
                {
                    return;
                }

                if (!TryGetSingleTextEntity(out var textObject, out _))
                {
                    return;
                }

                var stringBuilder = new StringBuilder();
                var richText = textObject.GetRichTextDocument();
                for (var i = 0; i < richText.ParagraphCount; i++)
                {
                    var paragraph = richText.GetParagraph(i);
                    for (var j = 0; j < paragraph.TokenCount; j++)
                    {
                        stringBuilder.Append(paragraph.GetToken(j).Text);
                    }

                    // No separator follows the last paragraph, so splitting on the same newline
                    // later yields one line per non-empty paragraph.
                    if (i != richText.ParagraphCount - 1)
                    {
                        stringBuilder.Append(Environment.NewLine);
                    }
                }
                
                var text = stringBuilder.ToString();

                if (string.IsNullOrWhiteSpace(text))
                {
                    return;
                }

                AddNewUserNoteFromExistText(text);
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
            }
        });

        public override string GetNoteFromExistTextObject()
        {
            return string.Empty;
        }

        public override void InsertAsNewText(string note)
        {
            // Not used
        }

        /// <summary>
        /// Both public entry points delegate to AddToMText and differ only in whether existing
        /// paragraphs are removed first.
        /// </summary>
        public override void AddToExistText(string note)
        {
            AddToMText(note, false);
        }

        public override void ReplaceInExistText(string note)
        {
            AddToMText(note, true);
        }

        /// <summary>
        /// Change the text of annotation object
        /// </summary>
        /// <param name="note">Text for replace</param>
        /// <param name="replace">True - replace, false - add at end of current text</param>
        private void AddToMText(string note, bool replace)
        {
            try
            {
                if (_application.Project == null)
                {
                    return;
                }

                if (!TryGetSingleTextEntity(out var textObject, out var ownerModel))
                {
                    return;
                }

                // The undo operation is opened on the model that owns the text object. The early
                // return below rolls it back, and the normal path applies it as one step.
                var insertOperation = _application.Project.CreateOperationWithUndo(ownerModel.Id);
                insertOperation.Start();

                var richText = textObject.GetRichTextDocument();
                // Blank lines are dropped by RemoveEmptyEntries, so "a", a blank line, "b" yields
                // two paragraphs, not three.
                var noteLines = note
                    .Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).ToList();

                var tokens = new List<RichTextToken>();
                var existTextParagraphs = richText.ParagraphCount;
                // New lines copy the first token's font, style, cap size and colour, so text with
                // no paragraphs or an empty first paragraph cannot be styled and the edit is
                // abandoned.
                if (richText.ParagraphCount == 0 || richText.GetParagraph(0).TokenCount == 0)
                {
                    insertOperation.Rollback();
                    return;
                }
                
                var existToken = richText.GetParagraph(0).GetToken(0);
                for (var i = 0; i < noteLines.Count; i++)
                {
                    var lineText = noteLines[i];
                    var token = new RichTextToken
                    {
                        Text = lineText,
                        FontFamily = existToken.FontFamily,
                        FontStyle = existToken.FontStyle,
                        FontCapSize = existToken.FontCapSize,
                        FontColor = existToken.FontColor
                    };
                    tokens.Add(token);
                }

                // The paragraph count captured before any edits drives the loop, which keeps
                // removing index 0 until all original paragraphs are gone.
                if (replace)
                {
                    for (; existTextParagraphs > 0; existTextParagraphs--)
                    {
                        richText.RemoveParagraph(0);
                    }
                }

                // Each note line becomes its own single-token paragraph, appended after whatever
                // paragraphs remain.
                foreach (var token in tokens)
                {
                    richText.AppendParagraph(new[] { token });
                }

                insertOperation.Apply();
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
            }
        }

        /// <summary>
        /// Requires exactly one selected id. The id is looked up in the project model and in every
        /// drawing entity that is itself a model, and the first drawing containing it becomes the
        /// owner. The lookup succeeds if either result is a text object, preferring the drawing's
        /// object.
        /// </summary>
        private bool TryGetSingleTextEntity(out ITextObject textObject, out IModel ownerModel)
        {
            ownerModel = null;

            var selection = _application.Selection;
            var rootModel = _application.Project.Model;
            var viewEntities = _application.Project.Drawings2;
            var rootObjects = rootModel.GetObjects();
            var selectedIds = (int[])selection.GetSelectedObjects();
            // Zero or several selected objects show the same message as a non-text selection.
            if (selectedIds.Length != 1)
            {
                MessageBox.Show(Language.GetItem("h49"));
                textObject = null;
                ownerModel = null;
                return false;
            }

            IModelObject selectedObject = null;
            var selectedModelObject = rootObjects.GetById(selectedIds[0]);
            for (var i = 0; i < viewEntities.Count; i++)
            {
                var viewEntity = viewEntities.GetByIndex(i);
                if (viewEntity is not IModel viewModel)
                {
                    continue;
                }

                var viewObjects = viewModel.GetObjects();
                selectedObject = viewObjects.GetById(selectedIds[0]);
                if (selectedObject == null)
                {
                    continue;
                }

                ownerModel = viewModel;
                break;
            }

            if (selectedModelObject is not ITextObject && selectedObject is not ITextObject)
            {
                MessageBox.Show(Language.GetItem("h49"));
                textObject = null;
                ownerModel = null;
                return false;
            }

            // When no drawing held the id, the text object came from the project model, so that
            // model owns the undo operation.
            ownerModel ??= rootModel;
            textObject = selectedObject as ITextObject ?? (ITextObject)selectedModelObject;
            return true;
        }
    }
}
